/*
 * Shows one user's details and active requests, chosen by the Username request value. On the first
 * load it queries the Users row, joined to its delivery location, and the user's matching
 * transactions. It caches both DataTables in ViewState, and on postbacks it reuses those cached
 * tables as data sources instead of querying again. Binding and the status label only happen on
 * the first load. Every pass then records the page as the last one visited and shows, then clears,
 * any pending session messages.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using log4net;
using RalbeTec.Configuration;
using RalbeTec.Security.Authentication;
using System.Data.SqlClient;
using RalbeTec.Security;
using RalbeTec.ILLiad.Results;
using RalbeTec.ILLiad;
using Resources;
using DevExpress.Web;
using DevExpress.Web.ASPxGridView;

namespace RalbeTec.ILLiad.WebCirculation
{
    public class ViewUser : System.Web.UI.Page
    {
        #region "Variables"
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region "Events"
        protected void Page_Load(object sender, EventArgs e)
        {

            //Check if the username was send in the request to view a user. If not send the staff user back to the homepage.
            if (String.IsNullOrEmpty(Request.Params["Username"]))
            {
                if (log.IsDebugEnabled)
                    log.Debug("Username was not found in the Request Parameters. Redirecting to default.aspx.");
                // Passing true ends the response, so a missing or empty Username never reaches the
                // queries.
                Response.Redirect("default.aspx", true);
            }

            //Set Page Title
            Title = String.Format("{0} - {1}", WebResources.ApplicationTitle, String.Format(WebResources.PageTitleViewUsernameFormat, (Request.Params["Username"])));

            //Populate the FormView
            if (ViewState["UserDetail"] == null)
            {
                if (log.IsDebugEnabled)
                    log.Debug("User Detail not found in ViewState. Performing Data Queries.");

                // The connection is disposed when the using block ends, after the query and
                // caching.
                using (SqlConnection conn = Settings.CreateConnection())
                {
                    SqlCommand comm = conn.CreateCommand();
                    string dbName = String.Empty;
                    if (Settings.IsSharedServer && !String.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                    {
                        // On a shared server the site chosen in session becomes a bracketed
                        // database prefix. Doubling any closing bracket keeps the name inside the
                        // brackets. With no site chosen, the default Users table is read.
                        dbName = String.Format("[{0}].", Convert.ToString(Session["UserSelectedSite"]).Replace("]", "]]"));
                    }

                    // ILL-5335 Adds CLEARED <> 'DIS' to exclude users with the DIS cleared value
                    comm.CommandText = String.Format("SELECT u.*, isnull(l.value, u.NVTGC) as DeliveryLocation FROM {0}Users u LEFT JOIN DeliveryLocations l ON u.NVTGC = l.Symbol WHERE u.Username = @Username AND u.Cleared <> 'DIS'", dbName);
                    // Like the check above, the title and the requests query, the lookup reads
                    // Request.Params, which also covers form, cookie and server values.
                    comm.Parameters.AddWithValue("@Username", Request.Params["Username"]);

                    // The table is created before the try so that a table always exists to cache
                    // and bind, even if the fill throws.
                    DataTable dt = new DataTable();
                    try
                    {
                        if (log.IsDebugEnabled)
                            log.Debug(comm.CommandText);
                        var adapter = new SqlDataAdapter(comm);
                        // A failed query is logged and shown as a failure message. The empty
                        // table is still cached and bound.
                        adapter.Fill(dt);

                        if (log.IsDebugEnabled)
                            log.Debug("User Detail DataTable filled");
                    }
                    catch (Exception err)
                    {
                        log.Error(err);
                        // The list is read, extended and assigned back, so the session holds the
                        // updated list.
                        var messages = SessionSettings.Messages;
                        messages.Add(new StatusMessage(WebResources.GenericFailure, "failure"));
                        SessionSettings.Messages = messages;
                    }

                    //Put Datatable into ViewState
                    ViewState["UserDetail"] = dt;
                    if (log.IsDebugEnabled)
                        log.Debug("User Detail inserted into ViewState");

                    // This only sets the source; binding waits for the first-load block below.
                    FormView.DataSource = dt;
                }
            }

            else if (ViewState["UserDetail"] != null)
            {
                // On a postback the cached table is reused, and no query runs.
                FormView.DataSource = ViewState["UserDetail"];
                if (log.IsDebugEnabled)
                    log.Debug("UserDetail DataTable retrieved from ViewState");
            }

            // The requests table has its own cache entry, so it is checked apart from the user
            // detail.
            if (ViewState["UserRequestsDataTable"] != null)
            {
                ((ASPxGridView)FormView.FindControl("GridViewUserRequests")).DataSource = ViewState["UserRequestsDataTable"];

                if (log.IsDebugEnabled)
                    log.Debug("User Request DataGrid linked to ViewState DataSource");
            }

            else
            {
                if (log.IsDebugEnabled)
                    log.Debug("User Requests DataTable not in ViewState. Performing Data Queries.");

                //Populate the UserRequestsGrid
                using (SqlConnection conn = Settings.CreateConnection())
                {
                    // Requests are only queried when exactly one user row came back. If the user
                    // is missing, has Cleared 'DIS' or the query failed, this yields 0 rows: no
                    // requests table is cached, the grid later gets null, and each postback comes
                    // back into this branch.
                    if (((DataTable)this.ViewState["UserDetail"]).Rows.Count == 1)
                    {
                        SqlCommand comm = conn.CreateCommand();
                        StringBuilder selectSql = new StringBuilder();
                        selectSql.AppendLine("SELECT t.*,");
                        // For a RequestType of 'Loan', Title and Author come from the loan
                        // columns. Any other type, including NULL, takes the photo-journal
                        // columns.
                        selectSql.AppendLine("Title = CASE t.RequestType WHEN 'Loan' THEN t.LoanTitle ELSE t.PhotoJournalTitle END,");
                        selectSql.AppendLine("Author = CASE t.RequestType WHEN 'Loan' THEN t.LoanAuthor ELSE t.PhotoArticleAuthor END");
                        if (Settings.IsSharedServer && !String.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                        {
                            // Like the user query, this escapes closing brackets in the site name.
                            // Only Users is read from the site database, while Transactions is
                            // read from the connection's default one.
                            selectSql.AppendLine(String.Format("FROM Transactions t INNER JOIN [{0}].Users u ON t.Username = u.Username", Convert.ToString(Session["UserSelectedSite"]).Replace("]", "]]")));
                        }
                        else
                        {
                            selectSql.AppendLine("FROM Transactions t INNER JOIN Users u ON t.Username = u.Username");
                        }

                        selectSql.AppendLine("WHERE");
                        //ILL-5440 Adds renewal-related statuses. Also adds a LIKE for notification (regardless of method used)
                        selectSql.AppendLine("(TransactionStatus like 'Customer notified%' or TransactionStatus like 'Renewed by Customer to %' or TransactionStatus IN ('Awaiting Customer Contact','Checked Out to Customer','Loans Recalled from Patrons','In Transit'))");
                        selectSql.AppendLine("AND (U.Username = @Username)");
                        comm.CommandText = selectSql.ToString();
                        // The username is passed as a parameter, never joined into the SQL text.
                        comm.Parameters.AddWithValue("@Username", Request.Params["Username"]);

                        // The failure handling matches the user query. An empty table is still
                        // cached after an error.
                        DataTable dt = new DataTable();
                        try
                        {
                            if (log.IsDebugEnabled)
                                log.Debug(comm.CommandText);
                            var adapter = new SqlDataAdapter(comm);
                            adapter.Fill(dt);

                            if (log.IsDebugEnabled)
                                log.Debug("User Request DataTable filled");
                        }
                        catch (Exception err)
                        {
                            log.Error(err);
                            var messages = SessionSettings.Messages;
                            messages.Add(new StatusMessage(WebResources.GenericFailure, "failure"));
                            SessionSettings.Messages = messages;
                        }

                        //Put Datatable into ViewState
                        ViewState["UserRequestsDataTable"] = dt;
                        if (log.IsDebugEnabled)
                            log.Debug("User Request DataGrid inserted into ViewState");
                    }
                }

            }
            //Fill Grids Only if this is not a postback
            if (this.Page.IsPostBack == false)
            {
                // The as-cast gives null rather than throwing if the cached value is not a
                // DataTable.
                FormView.DataSource = ViewState["UserDetail"] as DataTable;
                // FormView creates its template controls while binding. This has to come before
                // the FindControl calls for the grid below.
                FormView.DataBind();
                if (log.IsDebugEnabled)
                    log.Debug("User Information Binded to FormView");



                //Populate the UserRequestsGrid
                ((ASPxGridView)FormView.FindControl("GridViewUserRequests")).DataSource = ViewState["UserRequestsDataTable"] as DataTable;
                ((ASPxGridView)FormView.FindControl("GridViewUserRequests")).DataBind();
                if (log.IsDebugEnabled)
                    log.Debug("User Requests Binded to GridViewUserRequests");

                // The status label comes from this User object, not from the queried table.
                User u = new User(Request.Params["Username"]);

                if (log.IsDebugEnabled)
                    log.DebugFormat("User initialized using {0}", Request.Params["Username"]);

                //Setup Cleared Label.
                Label userStatus = (Label)ControlUtility.FindControl("labelCleared", this.Controls);
                // The checks run in a fixed order and the first match wins. A user who is both
                // blocked and new shows as blocked. Only a user who matches none of the three gets
                // the not-cleared text.
                if (!u.IsCleared)
                {
                    if (log.IsDebugEnabled)
                        log.DebugFormat("Setting the Cleared label because User {0} is not cleared.", u.Username);

                    if (u.IsBlocked)
                    {
                        log.InfoFormat("User {0} is blocked", u.Username);
                        userStatus.Text = WebResources.UserBlocked;
                        userStatus.CssClass = WebResources.UserBlockedCssClass;
                    }
                    else if (u.IsDisavowed)
                    {
                        log.InfoFormat("User {0} is disavowed", u.Username);
                        userStatus.Text = WebResources.UserDisavowed;
                        userStatus.CssClass = WebResources.UserDisavowedCssClass;
                    }
                    else if (u.IsNew)
                    {
                        log.InfoFormat("User {0} is new", u.Username);
                        userStatus.Text = WebResources.UserNew;
                        userStatus.CssClass = WebResources.UserNewCssClass;
                    }
                    else
                    {
                        log.InfoFormat("User {0} was not cleared", u.Username);
                        userStatus.Text = WebResources.UserNotCleared;
                        userStatus.CssClass = WebResources.UserNotClearedCssClass;
                    }
                }
                else
                {
                    // A cleared user gets the cleared text and CSS class whatever their other
                    // flags are.
                    log.InfoFormat("User {0} is cleared", u.Username);
                    userStatus.Text = WebResources.UserCleared;
                    userStatus.CssClass = WebResources.UserClearedCssClass;
                }
            }

            // Only the file name is kept. A path of /illiad/ViewUser.aspx is stored as
            // ViewUser.aspx.
            SessionSettings.LastPage = Path.GetFileName(Request.Url.AbsolutePath);

            //Insert Messages
            if (log.IsDebugEnabled && SessionSettings.Messages != null)
                log.DebugFormat("{0} messages to display.", SessionSettings.Messages.Count);

            // These include any failure messages added by the queries above during this same
            // request.
            if (SessionSettings.Messages != null && SessionSettings.Messages.Count > 0)
            {
                Master.RepeaterStatusMessages.DataSource = SessionSettings.Messages;
                Master.RepeaterStatusMessages.DataBind();
                if (log.IsDebugEnabled)
                    log.Debug("Session Messages DataBinded to RepeaterStatusMessages");

                // Clearing the list after binding means each message is shown once. The null check
                // above handles the cleared state on the next request.
                SessionSettings.Messages = null;
                if (log.IsDebugEnabled)
                    log.Debug("Session Messages cleared");
            }

        }
        #endregion

        /// <summary>
        /// The cast throws InvalidCastException if the page is given a master page of another type.
        /// </summary>
        public Default Master { get { return (Default)Page.Master; } }

        #region "WebControls"
        /// <summary>
        /// This holds the user details and contains the GridViewUserRequests grid that is looked up
        /// by ID.
        /// </summary>
        protected FormView FormView;
        #endregion
    }
}
