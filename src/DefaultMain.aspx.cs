/*
 * Runs the circulation search page, which has one search for active requests and one for patrons.
 * Each button handler trims and checks its text box, then runs a parameterized SQL query against
 * Transactions or Users, using the selected site's Users table on a shared server. Exactly one
 * match redirects to that record's page. Otherwise the result table is bound to its grid and kept
 * in ViewState, and Page_Load rebinds it on later postbacks. Session messages queued elsewhere are
 * shown once in Page_Load, while messages raised during a search go through statusList and
 * DisplayStatusMessages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RalbeTec.Configuration;

namespace RalbeTec.ILLiad.WebCirculation
{
    public partial class DefaultMain : System.Web.UI.Page
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Messages raised during the current request, filled by the click handlers and shown by
        /// DisplayStatusMessages; it starts empty for each page instance.
        /// </summary>
        private List<StatusMessage> statusList = new List<StatusMessage>();

        /// <summary>
        /// Trimmed, so input made only of spaces counts as empty and is rejected by the search
        /// handler.
        /// </summary>
        private string CriteriaRequests
        {
            get { return TextBoxCriteriaRequests.Text.Trim(); }
        }

        private string CriteriaUsers
        {
            get { return TextBoxCriteriaUsers.Text.Trim(); }
        }

        /// <summary>
        /// Runs before the button click handlers, so the grid sources restored here may then be
        /// replaced by a fresh search in the same postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            /* Fix: COLILLD-5: IE11 caching ASPxGrid Content. */
            /* See http://stackoverflow.com/questions/13822104/ie10-caching-ajax-results-disable-ajax-caching */
            Response.Cache.SetNoStore();

            /* fix: preserve search results after postback */
            if (IsPostBack)
            {
                // Gives the grid its last result table again on postback without querying the
                // database a second time.
                if (ViewState["SearchResultsRequestsDataTable"] != null)
                {
                    GridViewRequests.DataSource = (DataTable)ViewState["SearchResultsRequestsDataTable"];
                    ViewState["SearchResultsRequestsDataTable"] = ViewState["SearchResultsRequestsDataTable"] as DataTable;
                }

                if (ViewState["SearchResultsUsersDataTable"] != null)
                {
                    GridViewUsers.DataSource = (DataTable)ViewState["SearchResultsUsersDataTable"];
                    ViewState["SearchResultsUsersDataTable"] = ViewState["SearchResultsUsersDataTable"] as DataTable;
                }
            }

            /* Fix COLILLDEV-8: Status Messages are not populating after both formatting STATUS_FORMAT requests and editing customer FCM. */
            if (SessionSettings.Messages != null && SessionSettings.Messages.Count > 0)
            {
                // Messages another page left in the session are bound once and then cleared, so
                // they do not appear again on the next load.
                Master.RepeaterStatusMessages.DataSource = SessionSettings.Messages;
                Master.RepeaterStatusMessages.DataBind();
                SessionSettings.Messages = null;
            }
            else
            {
                // Starts hidden; DisplayStatusMessages can make it visible again later in the same
                // request.
                Master.RepeaterStatusMessages.Visible = false;
            }

            // Stores only the file name, so "/circ/DefaultMain.aspx" is saved as
            // "DefaultMain.aspx".
            SessionSettings.LastPage = Path.GetFileName(Request.Url.AbsolutePath);
        }

        /// <summary>
        /// Doubles each closing bracket so a site name stays inside its [ ] delimiters, for example
        /// "a]b" becomes "a]]b"; null is returned unchanged.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Builds one SELECT over Transactions joined to Users and fills a new table, which is
        /// empty when nothing matches.
        /// </summary>
        private DataTable SearchRequests(string searchParameter)
        {
            DataTable searchResults = new DataTable();
            using (SqlConnection connection = RalbeTec.Configuration.Settings.CreateConnection())
            {
                SqlCommand command = connection.CreateCommand();
                StringBuilder sb = new StringBuilder();

                /* Note: Used View Request columns*/
                sb.AppendLine("SELECT t.*,");
                // Title and Author take the loan columns for 'Loan' requests and the photo columns
                // for any other RequestType.
                sb.AppendLine("Title = CASE t.RequestType WHEN 'Loan' THEN t.LoanTitle ELSE t.PhotoJournalTitle END,");
                sb.AppendLine("Author = CASE t.RequestType WHEN 'Loan' THEN t.LoanAuthor ELSE t.PhotoArticleAuthor END");
                sb.AppendLine("FROM Transactions t");

                // With a shared server and a selected site, the join reads that site's
                // schema-qualified Users table instead of the default one.
                if (RalbeTec.Configuration.Settings.IsSharedServer && !String.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                {
                    sb.AppendLine(String.Format("INNER JOIN [{0}].Users u ON (t.Username = u.Username)", EscapeIdentifier(SessionSettings.UserSelectedSite)));
                }
                else
                {
                    sb.AppendLine("INNER JOIN Users u ON (t.Username = u.Username)");
                }

                sb.AppendLine("WHERE");

                sb.AppendLine("(");
                // Limits matches to requests still in active circulation, including any "Customer
                // Notified via ..." or "Renewed by Customer..." status.
                sb.AppendLine("(TransactionStatus IN ('Awaiting Customer Contact','Checked Out to Customer','In Transit','Renewal Requested') )");
                sb.AppendLine("OR (TransactionStatus LIKE 'Customer Notified via %' )");
                sb.AppendLine("OR (TransactionStatus LIKE 'Renewed by Customer%')");
                sb.AppendLine(")");

                // Leaves out transactions whose username equals the selected site's name.
                sb.AppendLine("AND (u.Username <> @CurrentSite)");

                int tn;
                // Numeric input is matched exactly: "12345" becomes @Criteria "12345" against
                // three number columns. Any other text, such as "smith", becomes "%smith%" for a
                // substring LIKE across six title, author and ISSN columns.
                if (int.TryParse(searchParameter, out tn))
                {
                    sb.AppendLine("AND ((TransactionNumber = @Criteria) OR (ILLNumber = @Criteria) OR (ISSN = @Criteria))");
                    command.Parameters.AddWithValue("@Criteria", String.Format("{0}", tn));
                }
                else
                {
                    sb.AppendLine("AND (");
                    sb.AppendLine("(LoanTitle LIKE @Criteria)");
                    sb.AppendLine("OR (LoanAuthor LIKE @Criteria)");
                    sb.AppendLine("OR (PhotoJournalTitle LIKE @Criteria)");
                    sb.AppendLine("OR (PhotoArticleAuthor LIKE @Criteria)");
                    sb.AppendLine("OR (PhotoArticleTitle LIKE @Criteria)");
                    sb.AppendLine("OR (ISSN LIKE @Criteria))");
                    command.Parameters.AddWithValue("@Criteria", String.Format("%{0}%", searchParameter));
                }

                /* COLILLDEV-126 */
                command.Parameters.AddWithValue("@CurrentSite", SessionSettings.UserSelectedSite);

                command.CommandText = sb.ToString();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                // Fill opens the connection itself and closes it again when it is done.
                adapter.Fill(searchResults);
            }
            return searchResults;
        }

        private void DisplayStatusMessages()
        {
            // Binds the messages collected in this request, or hides the repeater when there are
            // none.
            if (statusList.Count > 0)
            {
                Master.RepeaterStatusMessages.Visible = true;
                Master.RepeaterStatusMessages.DataSource = statusList;
                Master.RepeaterStatusMessages.DataBind();
            }
            else
            {
                Master.RepeaterStatusMessages.Visible = false;
            }
        }

        /// <summary>
        /// Handles the search button 
        /// </summary>
        protected void ButtonSearchRequests_Click(object sender, EventArgs e)
        {
            // An empty term adds a failure message and runs no query.
            if (String.IsNullOrEmpty(CriteriaRequests))
            {
                statusList.Add(new StatusMessage(String.Format(Resources.WebResources.InvalidSearchTerm, CriteriaRequests), "failure"));
            }
            else
            {
                DataTable searchResults = SearchRequests(TextBoxCriteriaRequests.Text.Trim());
                // Response.Redirect ends the response here, so the grid is not bound and
                // DisplayStatusMessages is not reached for a single match.
                if (searchResults.Rows.Count == 1)
                {
                    Response.Redirect(String.Format("ViewRequest.aspx?TransactionNumber={0}", searchResults.Rows[0]["TransactionNumber"]));
                }
                else
                {
                    // Zero or several matches are stored in ViewState for later postbacks and
                    // bound to the grid.
                    ViewState["SearchResultsRequestsDataTable"] = searchResults;
                    GridViewRequests.DataSource = searchResults;
                    GridViewRequests.DataBind();
                }
            }
            DisplayStatusMessages();
        }

        protected void ButtonSearchUsers_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(CriteriaUsers))
            {
                statusList.Add(new StatusMessage(String.Format(Resources.WebResources.InvalidSearchTerm, CriteriaUsers), "failure"));
            }
            else
            {
                using (SqlConnection connection = RalbeTec.Configuration.Settings.CreateConnection())
                {
                    StringBuilder sb = new StringBuilder();

                    // Each patron row gets an ActiveRequests count from a correlated subquery over
                    // that patron's transactions. The status values come from the parameters added
                    // below rather than from literals.
                    sb.AppendLine("SELECT *, (SELECT COUNT(TransactionNumber) AS ActiveRequests FROM Transactions t WHERE t.Username = u.Username AND (t.TransactionStatus like @CustomerNotified or t.TransactionStatus like @RenewedByCustomer or t.TransactionStatus IN (@AwaitingCustomerContact,@CheckedOutToCustomer,@LoansRecalledFromPatrons,@InTransit))) AS ActiveRequests");

                    // On a shared server the patron search is limited to the selected site's Users
                    // table, and the site's own account row is left out. With no site selected it
                    // reads the default Users table, as SearchRequests does.
                    if (RalbeTec.Configuration.Settings.IsSharedServer && !String.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                    {
                        /* Fix: COLILLD-254: This will need to do a search based on the currenly selected site, if so. */
                        sb.AppendLine(String.Format("FROM [{0}].Users u", EscapeIdentifier(SessionSettings.UserSelectedSite)));
                    }
                    else
                    {
                        sb.AppendLine("FROM Users u");
                    }
                    
                    sb.AppendLine("WHERE");

                    sb.AppendLine("(");
                    sb.AppendLine("(u.Username LIKE @Criteria)");
                    sb.AppendLine("OR (u.FirstName LIKE @Criteria)");
                    sb.AppendLine("OR (u.LastName LIKE @Criteria)");
                    sb.AppendLine("OR (u.Department LIKE @Criteria)");
                    sb.AppendLine("OR (u.SSN LIKE @Criteria)");
                    // The same "%term%" pattern is tested against six patron columns.
                    sb.AppendLine("OR (u.Status LIKE @Criteria))");

                    // Patrons whose Cleared value is 'DIS' are never returned.
                    sb.AppendLine("AND (u.Cleared <> 'DIS')");

                    // The site's own account row is excluded only on a shared server. @CurrentSite
                    // is added below under the same condition, so the two checks must change
                    // together.
                    if (RalbeTec.Configuration.Settings.IsSharedServer)
                    {
                        sb.AppendLine("AND (u.Username <> @CurrentSite)");
                    }
                    
                    sb.AppendLine("ORDER BY u.Username");

                    SqlCommand myCommand = connection.CreateCommand();
                    myCommand.CommandText = sb.ToString();
                    myCommand.Parameters.AddWithValue("@Criteria", String.Format("%{0}%", TextBoxCriteriaUsers.Text.Trim()));
                    // The trailing % makes these LIKE patterns, so "Customer Notified via %"
                    // matches any notification method.
                    myCommand.Parameters.AddWithValue("@CustomerNotified", String.Format("Customer Notified via {0}", "%"));
                    myCommand.Parameters.AddWithValue("@RenewedByCustomer", String.Format("Renewed by Customer {0}", "%"));
                    myCommand.Parameters.AddWithValue("@AwaitingCustomerContact", "Awaiting Customer Contact");
                    myCommand.Parameters.AddWithValue("@CheckedOutToCustomer", "Checked Out to Customer");
                    myCommand.Parameters.AddWithValue("@LoansRecalledFromPatrons", "Loans Recalled from Patrons");
                    myCommand.Parameters.AddWithValue("@InTransit", "In Transit");

                    if (RalbeTec.Configuration.Settings.IsSharedServer)
                    {
                        myCommand.Parameters.AddWithValue("@CurrentSite", SessionSettings.UserSelectedSite);
                    }

                    SqlDataAdapter adapter = new SqlDataAdapter(myCommand);
                    DataTable searchResults = new DataTable();
                    adapter.Fill(searchResults);
                    if (searchResults.Rows.Count == 1)
                    {
                        // One match opens that patron directly. UrlEncode keeps usernames with
                        // special characters intact in the query string.
                        Response.Redirect(String.Format("ViewUser.aspx?Username={0}", Server.UrlEncode(Convert.ToString(searchResults.Rows[0]["Username"]))));
                    }
                    else
                    {
                        // Saved in ViewState so Page_Load can rebind the grid on postback.
                        ViewState["SearchResultsUsersDataTable"] = searchResults;
                        GridViewUsers.DataSource = searchResults;
                        GridViewUsers.DataBind();
                    }
                }
            }
            DisplayStatusMessages();
        }

        /// <summary>
        /// Places the cursor on a specific control
        /// </summary>
        /// <param name="control"></param>
        private void FocusControl(Control control)
        {
            // Finds the master page's ScriptManager by its ID; when none is found, focus is left
            // unchanged.
            ScriptManager sm = (ScriptManager)Master.FindControl("ScriptManagerMaster");
            if (sm != null)
                sm.SetFocus(control);
        }

        /// <summary>
        /// Hides the base Master property so callers get the Default master type and its
        /// RepeaterStatusMessages.
        /// </summary>
        public new Default Master
        {
            get { return (Default)base.Master; }
        }
    }
}
