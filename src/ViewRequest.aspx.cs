/*
 * Detail page for one circulating transaction, chosen by the TransactionNumber request parameter.
 * Page_Load picks the site's customization, pulls pending status messages from the session,
 * validates the number and wires the four master-page circulation buttons to CirculateItem. On the
 * first load only, it fetches and binds the transaction row, stores the number in ViewState, works
 * out whether the user is blocked from circulation, and sets the buttons and the cleared label. A
 * button postback runs Page_Load again and then CirculateItem, which performs the chosen operation
 * on the ViewState number, stores the outcome as a session message and redirects to
 * SessionSettings.LastPage.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Text;
using System.Data.SqlClient;


using log4net;


using RalbeTec.Configuration;

namespace RalbeTec.ILLiad.WebCirculation
{
    public class ViewRequest : System.Web.UI.Page
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loaded from the parsed number on every request; CirculateItem uses its Username to build
        /// the return path to ViewUser.aspx.
        /// </summary>
        Transaction transactionRequest;
        /// <summary>
        /// Owner of the transaction, whose blocked, disavowed, new and cleared flags drive the
        /// cleared label and circulationBlock.
        /// </summary>
        User transactionUser;
        protected FormView TransactionFormView;
        /// <summary>
        /// Hides Page.Master with a typed Default reference so the master page's panels and buttons
        /// can be reached directly.
        /// </summary>
        public new Default Master
		{
			get { return (Default)base.Master; }
		}
        /// <summary>
        /// Customization for the selected site on a shared server, or the installation default
        /// otherwise; it is set at the start of Page_Load and read by the visibility and block
        /// checks.
        /// </summary>
        Customization key;

        /// <summary>
        /// Starts true and is recomputed only on the first load, just before
        /// SetCirculationMenuItems reads it.
        /// </summary>
        private bool circulationBlock = true;

		/// <summary>
		/// Shows or hides each whole operation panel from its customization key, read with true as
		/// the second argument; enabling the buttons inside is left to SetCirculationMenuItems.
		/// </summary>
		private void SetCirculationMenuVisibility()
		{
            Master.TransactionCheckOutPanel.Visible = key.ReadBoolean("WebCircEnableCheckOut", true);
            Master.TransactionCheckInPanel.Visible = key.ReadBoolean("WebCircEnableCheckIn", true);
            Master.TransactionMarkInTransitPanel.Visible = key.ReadBoolean("WebCircEnableMarkInTransit", true);
            Master.TransactionRenewPanel.Visible= key.ReadBoolean("WebCircEnableRenew", true);


            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Check Out Visible: {0}", Master.TransactionCheckOutPanel.Visible);
                log.DebugFormat("Check In Visible: {0}", Master.TransactionCheckInPanel.Visible);
                log.DebugFormat("Mark In Transit Visible: {0}", Master.TransactionMarkInTransitPanel.Visible);
                log.DebugFormat("Renew Visible: {0}", Master.TransactionRenewPanel.Visible);
            }
        }

        /// <summary>
        /// Called only on the first load.
        /// </summary>
        private void CreateTransactionMenuItems()
        {
            SetCirculationMenuVisibility();
        }

        /// <summary>
        /// Check Out and Renew need both a valid state from Circulation and no circulationBlock,
        /// while Check In and Mark In Transit depend on state alone. Example: for a blocked user's
        /// item that could otherwise be checked out, Check Out is disabled and both debug messages
        /// are logged, because the enabled test follows the block test.
        /// </summary>
        private void SetCirculationMenuItems(Transaction transactionRequest)
        {
            Master.CheckOutTransactionButton.Enabled = Circulation.IsCheckOutValid(transactionRequest) && !circulationBlock;
            if (log.IsDebugEnabled)
            {
                 if (circulationBlock)
                {
                     log.DebugFormat("Check Out Disabled due to Circulation Block for {0}", transactionRequest.Username);
                }
                 if (!Master.CheckOutTransactionButton.Enabled)
                 {
                     log.DebugFormat("Check Out Disabled because transaction status is {0}", transactionRequest.TransactionStatus);
                 }
            }

            Master.CheckInTransactionButton.Enabled = Circulation.IsCheckInValid(transactionRequest);
            if (log.IsDebugEnabled && !Master.CheckInTransactionButton.Enabled)
            {
                log.DebugFormat("Check In Disabled because transaction status is {0}", transactionRequest.TransactionStatus);
            }

            Master.MarkInTransitTransactionButton.Enabled = Circulation.IsMarkInTransitValid(transactionRequest);
            if (log.IsDebugEnabled && !Master.MarkInTransitTransactionButton.Enabled)
            {
                log.DebugFormat("Mark In Tansit Disabled because transaction status is {0}", transactionRequest.TransactionStatus);
            }

            Master.RenewTransactionButton.Enabled = Circulation.IsRenewalValid(transactionRequest) && !circulationBlock;
            if (log.IsDebugEnabled)
            {
                if (circulationBlock)
                {
                    log.DebugFormat("Renew Disabled due to Circulation Block for {0}", transactionRequest.Username);
                }
                if (!Master.RenewTransactionButton.Enabled)
                {
                    log.DebugFormat("Renew Disabled because transaction status is {0}", transactionRequest.TransactionStatus);
                }
            }
        }

        /// <summary>
        /// Builds the detail query, fills the caller's table and caches it in ViewState under
        /// RequestDetail. Only rows whose status is one of the listed circulating states, starts
        /// with Customer Notified via, or starts with Renewed by Customer match. An item in any
        /// other state yields zero rows, and Page_Load then redirects.
        /// </summary>
        private void RetrieveTransactionDataTable(DataTable transaction)
        {
            StringBuilder sql = new StringBuilder();
            string AdditionalSite = string.Empty;
            if (Settings.IsSharedServer)
            {
                if (!string.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                {
                    // On a shared server the Users table is qualified with the bracketed site
                    // name, with each closing bracket doubled, so site A]B becomes [A]]B]. and the
                    // user's own site is used when no site is selected.
                    AdditionalSite = string.Format("[{0}].", SessionSettings.UserSelectedSite.Replace("]", "]]"));
                }
                else
                {
                    AdditionalSite = string.Format("[{0}].", SessionSettings.UserSite.Replace("]", "]]"));
                }
            }
            // isnull gives the delivery location's value, or the user's NVTGC when the LEFT JOIN
            // finds no DeliveryLocations row for that symbol.
            sql.AppendFormat("SELECT *, isnull(l.value, u.NVTGC) as DeliveryLocation FROM Transactions t INNER JOIN {0}Users u ON t.Username = u.Username ", AdditionalSite);
            sql.AppendLine("LEFT JOIN DeliveryLocations l ON u.NVTGC = l.Symbol");
            sql.AppendLine("WHERE TransactionNumber = @TransactionNumber");
            sql.AppendLine(" AND (");
            sql.AppendLine("(TransactionStatus IN ('Awaiting Customer Contact','Checked Out to Customer','In Transit','Renewal Requested') )");
            sql.AppendLine("OR (TransactionStatus LIKE 'Customer Notified via %' )");
            sql.AppendLine("OR (TransactionStatus LIKE 'Renewed by Customer%')");
            sql.AppendLine(")");

            using(SqlConnection connection = RalbeTec.Configuration.Settings.CreateConnection())
            {
                SqlCommand sqlCommand = connection.CreateCommand();
                sqlCommand.CommandText = sql.ToString();
                // The raw parameter string is bound, not the parsed int; Request.Params searches
                // the query string, form, cookies and server variables.
                sqlCommand.Parameters.AddWithValue("@TransactionNumber", Request.Params["TransactionNumber"]);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                adapter.Fill(transaction);

                // The table is kept in ViewState, so it is serialized into the page for later
                // requests.
                ViewState["RequestDetail"] = transaction;

                if (log.IsDebugEnabled) { log.Debug("Transaction DataTable inserted into ViewState"); }
            }
        }

        /// <summary>
        /// Runs on every request, including the postback of a button click, before CirculateItem.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Settings.IsSharedServer)
            {
                // Customizations follow the selected site on a shared server; CacheEnabled is then
                // turned off for this instance.
                key = Customization.Create(SessionSettings.UserSelectedSite);
            }
            else
            {
                key = Customization.Create();
            }
            key.CacheEnabled = false;

            int intTransactionNumber;
            List<StatusMessage> messages = new List<StatusMessage>();
            // The getter never returns null, so messages becomes the stored list or an empty one;
            // the session entry is then cleared so each message is shown once.
            if(SessionSettings.Messages != null)
            {
                messages = SessionSettings.Messages;
                SessionSettings.Messages = null;
                if(log.IsDebugEnabled){log.Debug("Messages for display found in Session");}
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Request Transaction Number: {0}", Request.Params["TransactionNumber"]);
                if (Page.IsPostBack)
                {
                    log.DebugFormat("ViewState Transaction Number {0}", ViewState["TransactionNumber"].ToString());
                }
            }

            // The query string is tried first, then the number saved in ViewState. Example:
            // TransactionNumber=abc on a first load leaves ViewState empty, Convert.ToString gives
            // an empty string, both parses fail, and the user is sent to Default.aspx with the
            // invalid-transaction message for Empty. Redirect with true ends the request, so later
            // code always has a parsed number.
            if (!int.TryParse(Request.Params["TransactionNumber"], out intTransactionNumber) &&
                !int.TryParse(Convert.ToString(ViewState["TransactionNumber"]), out intTransactionNumber))
            {
                messages.Add(new StatusMessage(string.Format(Resources.WebResources.InvalidTransaction, "Empty"), "failure"));
                SessionSettings.Messages = messages;
                Response.Redirect("Default.aspx", true);
            }

            // Handlers added in code are not kept between requests, so all four are attached on
            // every load, ahead of the event phase that raises Click; one handler serves all four
            // and tells them apart by button ID.
            Master.CheckInTransactionButton.Click += new EventHandler(CirculateItem);
            Master.CheckOutTransactionButton.Click += new EventHandler(CirculateItem);
            Master.MarkInTransitTransactionButton.Click += new EventHandler(CirculateItem);
            Master.RenewTransactionButton.Click += new EventHandler(CirculateItem);

            // Created on every request; transactionUser is then loaded from the transaction's
            // Username.
            transactionRequest = new Transaction(intTransactionNumber);
            transactionUser = new User(transactionRequest.Username);

            if (log.IsDebugEnabled)
            {
                if(!Page.IsPostBack)
                {
                    log.Debug("Page is not a postback");
                }
                else
                {
                    log.Debug("Page is a postback");
                }
            }

            // Display work runs on the first load only; a postback skips it and goes on to the
            // button handler.
            if (!Page.IsPostBack)
            {
                Master.QuickTasksContainer.Visible = false;
                Master.TransactionTasksPanel.Visible = true;

                CreateTransactionMenuItems();
                Title = string.Format("{0} - {1}", Resources.WebResources.ApplicationTitle, string.Format(Resources.WebResources.PageTitleViewRequestFormat, Request.Params["TransactionNumber"]));

                DataTable transaction = new DataTable();
                //Try and retrieve the value transaction from the ViewState
                //If it did not exist or is empty retrieve it from the database
                if (ViewState["RequestDetail"] == null)
                {
                   // The empty table is passed in and filled in place, so transaction holds the
                   // rows afterwards.
                   RetrieveTransactionDataTable(transaction);
                }
                else
                {
                    transaction = ViewState["RequestDetail"] as DataTable;
                    if (log.IsDebugEnabled) { log.Debug("Retrieved Transaction DataTable from Viewstate"); }
                }

                // Binding happens before the row check, so a wrong count still redirects after the
                // form has been bound.
                TransactionFormView.DataSource = transaction;
                if (log.IsDebugEnabled) { log.Debug("Set TransactionFormView DataSource"); }

                TransactionFormView.DataBind();
                if (log.IsDebugEnabled) { log.Debug("TransactionFormView Binded to DataSource"); }

                //If we have multiple records then we have a problem somewhere
                //More than once should never occur. If it happens then we have other issues
                //If we have 0 records they put an invalid transaction number on the query string
                // or the transaction number was not found so redirect them to the default page with an error message
                if (transaction.Rows.Count != 1)
                {
                    if (log.IsDebugEnabled) { log.Debug("No rows found in Transaction Data Table. Redirecting to Default.aspx"); }
                    messages.Add(new StatusMessage(string.Format(Resources.WebResources.InvalidTransaction, Request.Params["TransactionNumber"]), "failure"));
                    SessionSettings.Messages = messages;
                    // Redirect(string) ends the request, so the steps below run only when exactly
                    // one row was found; the message echoes the requested number.
                    Response.Redirect("default.aspx");
                } 

                // Saved so the postback handler and the ViewState fallback parse in Page_Load both
                // know the number.
                ViewState["TransactionNumber"] = transactionRequest.TransactionNumber;
                if (log.IsDebugEnabled) { log.Debug("Transaction Number has been inserted into the ViewState."); }

                // The block applies only when WebCircEnableCirculationForBlockedUser reads false
                // and the user is blocked or disavowed. Example: the key false with a disavowed
                // user gives true, which adds a warning and disables Check Out and Renew. The key
                // true gives false whatever the user's flags.
                circulationBlock = (key.ReadBoolean("WebCircEnableCirculationForBlockedUser", true) == false && (transactionUser.IsBlocked || transactionUser.IsDisavowed));
                if (log.IsDebugEnabled && circulationBlock)
                {
                    if (key.ReadBoolean("WebCircAllowBlockedUsers", true))
                    {
                        log.DebugFormat("User {0} has blocks on their account. To disable Check Out and Renew operations for blocked users, change the WebCircEnableCirculationForBlockedUser customization key.", transactionUser.Username);
                    }
                    else
                    {
                        log.DebugFormat("User {0} has blocks on their account disabling Check outs and Renewals. To enable Check Out and Renew operations for blocked users, change the WebCircEnableCirculationForBlockedUser setting.", transactionUser.Username);
                    }
                }
                if (circulationBlock)
                {
                    messages.Add(new StatusMessage(string.Format(Resources.WebResources.VerifyUserCleared, transactionUser.Username), "warning"));
                }

                // Must follow the circulationBlock calculation, because Check Out and Renew read
                // it.
                SetCirculationMenuItems(transactionRequest);

                // The first matching test wins: blocked before disavowed before new before plain
                // not cleared, so a user who is both blocked and new is shown as blocked. A
                // cleared user skips all of these tests.
                Label labelUserCleared = (Label)ControlUtility.FindControl("labelCleared", Controls);
                if (!transactionUser.IsCleared)
                {
                    if (log.IsDebugEnabled)
                    {
                    log.DebugFormat("Setting the Cleared label because User {0} is not cleared.", transactionUser.Username);
                    }

                if(transactionUser.IsBlocked)
                    {
                        log.InfoFormat("User {0} is blocked", transactionUser.Username);
                        labelUserCleared.Text = Resources.WebResources.UserBlocked;
                        labelUserCleared.CssClass = Resources.WebResources.UserBlockedCssClass;
                    }
                    else if(transactionUser.IsDisavowed)
                    {
                        log.InfoFormat("User {0} is disavowed", transactionUser.Username);
                        labelUserCleared.Text = Resources.WebResources.UserDisavowed;
                        labelUserCleared.CssClass = Resources.WebResources.UserDisavowedCssClass;
                    }
                    else if(transactionUser.IsNew)
                    {
                        log.InfoFormat("User {0} is new", transactionUser.Username);
                        labelUserCleared.Text = Resources.WebResources.UserNew;
                        labelUserCleared.CssClass = Resources.WebResources.UserNewCssClass;
                    }
                    else
                    {
                        log.InfoFormat("User {0} was not cleared", transactionUser.Username);
                        labelUserCleared.Text = Resources.WebResources.UserNotCleared;
                        labelUserCleared.CssClass = Resources.WebResources.UserNotClearedCssClass;
                    }
                }
                else
                {
                    log.InfoFormat("User {0} is cleared",transactionUser.Username);
                    labelUserCleared.Text = Resources.WebResources.UserCleared;
                    labelUserCleared.CssClass = Resources.WebResources.UserClearedCssClass;
                }

                if(log.IsDebugEnabled){log.DebugFormat("{0} Status Messages exist for display.", messages.Count.ToString());}
                // Shows this request's messages, including any block warning, in the master page's
                // repeater and clears the session entry again.
                if (messages.Count > 0)
                {
                    Master.RepeaterStatusMessages.DataSource = messages;
                    Master.RepeaterStatusMessages.DataBind();
                    SessionSettings.Messages = null;
                }
            }
        }

        /// <summary>
        /// Runs on a button postback after Page_Load. It reads the number from ViewState rather
        /// than the query string and sets SessionSettings.CirculationType to the chosen operation
        /// before trying it. It turns the result into one success or failure message. For any
        /// LinkButton sender it then saves the messages and redirects, even when the button ID is
        /// unrecognised.
        /// </summary>
        protected void CirculateItem(object sender, EventArgs e)
        {
            List<StatusMessage> messages = new List<StatusMessage>();

            if (sender.GetType() == typeof(LinkButton))
            {
                int transactionNumber;
                bool isSuccess = false;

                // ViewState holds the number from the first load; if the parse fails, a generic
                // invalid-transaction message is saved and the redirect still happens.
                if (int.TryParse(ViewState["TransactionNumber"].ToString(), out transactionNumber))
                {
                    // Each operation receives this separate Transaction instance, built from the
                    // ViewState number.
                    Transaction transaction = new Transaction(transactionNumber);
                    if (log.IsDebugEnabled) { log.DebugFormat("LinkButton {0} was pressed", ((LinkButton)sender).ID); }
                    
                    switch (((LinkButton)sender).ID)
                    {
                        case "ButtonTransactionCheckOut":

                            SessionSettings.CirculationType = Circulation.CirculationOperation.CheckOut;
                            try
                            {
                                // An exception is logged and then reported as a plain failure,
                                // because isSuccess stays false.
                                isSuccess = Circulation.CheckOut(transaction, SessionSettings.CurrentStaffUsername);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);

                            }

                            if (isSuccess)
                            {
                                // The messages quote the raw query-string value rather than the
                                // parsed number.
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.CheckOutSuccess, Request.Params["TransactionNumber"]), "success"));
                            }
                            else
                            {
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.CheckOutFailure, Request.Params["TransactionNumber"]), "failure"));
                            }

                            break;

                        case "ButtonTransactionMarkInTransit":
                            SessionSettings.CirculationType = Circulation.CirculationOperation.InTransit;
                            try
                            {
                                // Same pattern as Check Out: an exception is logged and then
                                // reported as a failure.
                                isSuccess = Circulation.MarkInTransit(transaction, SessionSettings.CurrentStaffUsername);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);

                            }

                            if (isSuccess)
                            {
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.InTransitSuccess, Request.Params["TransactionNumber"]), "success"));
                            }
                            else
                            {
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.InTransitFailure, Request.Params["TransactionNumber"]), "failure"));
                            }

                            break;

                        case "ButtonTransactionCheckIn":

                            SessionSettings.CirculationType = Circulation.CirculationOperation.CheckIn;
                            try
                            {
                                isSuccess =Circulation.CheckIn(transaction, SessionSettings.CurrentStaffUsername);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);

                            }
                            
                            if (isSuccess)
                            {
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.CheckInSuccess, Request.Params["TransactionNumber"]), "success"));
                            }
                            else
                            {
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.CheckInFailure, Request.Params["TransactionNumber"]), "failure"));
                            }

                            break;

                        case "ButtonTransactionRenew":
                            SessionSettings.CirculationType = Circulation.CirculationOperation.Renew;
                            // A renewal is refused up front when RenewalsAllowed is missing or
                            // false or there is no due date; otherwise the request period is
                            // checked, and only then is Circulation.Renew called.
                            if (!transaction.RenewalsAllowed.HasValue || !transaction.RenewalsAllowed.Value || !transaction.DueDate.HasValue)
                            {
                                messages.Add(new StatusMessage(string.Format(Resources.WebResources.RenewalInvalid, Request.Params["TransactionNumber"], string.Format(Resources.WebResources.RenewalsNotAllowed,transaction.TransactionNumber)), "failure"));
                            }
                            else if (!Circulation.IsRenewalRequestPeriodValid(transaction.TransactionNumber))
                            {
                                // The message includes the transaction's renewal window from
                                // RenewalsBegin and RenewalsEnd, formatted as short dates.
                                messages.Add(new StatusMessage(string.Format(
                                        Resources.WebResources.RenewalInvalid, 
                                        Request.Params["TransactionNumber"],
                                        string.Format(Resources.WebResources.InvalidRenewalPeriod, 
                                            transaction.TransactionNumber, 
                                            transaction.RenewalsBegin.Value.ToShortDateString(), 
                                            transaction.RenewalsEnd.Value.ToShortDateString()
                                        )
                                    ),
                                "failure"));
                            }
                            else
                            {
                                try
                                {
                                    isSuccess = Circulation.Renew(transaction, SessionSettings.CurrentStaffUsername);
                                }
                                catch (Exception ex)
                                {
                                    log.Error(ex);
                                }
                                
                                if (isSuccess)
                                {
                                    // Reloaded after a successful renewal so the success message
                                    // shows the transaction's status as stored after renewing.
                                    transaction = new Transaction(transaction.TransactionNumber);

                                    messages.Add(new StatusMessage(string.Format(
                                        Resources.WebResources.RenewalSuccess, 
                                        Request.Params["TransactionNumber"],
                                        transaction.TransactionStatus),
                                    "success"));
                                }
                                else
                                {
                                    messages.Add(new StatusMessage(string.Format(Resources.WebResources.RenewalFailure, Request.Params["TransactionNumber"]), "failure"));
                                }
                            }

                            break;

                        default:
                            if(log.IsDebugEnabled){log.Debug("Default Case. No Action taken.");}
                            break;
                    }
                }
                else
                {
                    messages.Add(new StatusMessage(Resources.WebResources.InvalidTransaction, "failure"));
                }

                SessionSettings.Messages = messages;
                if(log.IsDebugEnabled){log.Debug("Status Messages saved to session");}

                // The return path starts from LastPage, and only ViewUser.aspx gets the owner
                // appended. Example: LastPage ViewUser.aspx and username ab cd give
                // ViewUser.aspx?Username=ab+cd, because Server.UrlEncode writes a space as a plus.
                StringBuilder sbReturnPath = new StringBuilder(SessionSettings.LastPage);
                if (SessionSettings.LastPage.Equals("ViewUser.aspx", StringComparison.OrdinalIgnoreCase))
                {
                    sbReturnPath.AppendFormat("?Username={0}", Server.UrlEncode(transactionRequest.Username));
                }

                if (log.IsDebugEnabled) { log.DebugFormat("Redirecting to {0}", sbReturnPath.ToString()); }
                Response.Redirect(sbReturnPath.ToString());
            }
            else
            {
                // Any other sender stores no messages and does not redirect.
                if(log.IsDebugEnabled){log.DebugFormat("The Circulate Item event was called on a non LinkButton. Type: {0}", sender.GetType().ToString());}
            }
        }
    }
}
