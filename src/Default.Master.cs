/*
 * Provides the shared page frame for the circulation screens. On first load it sets the menu link
 * texts, settles the session's selected site and shows or hides each quick-task panel from
 * customization flags. On postback it handles menu clicks and quick circulation requests. A
 * quick-task click passes through three CirculateItem overloads: the event handler picks the
 * operation and text box by button ID, the string overload parses the number and loads the
 * Transaction, and the Transaction overload checks site ownership and the operation's rules before
 * calling Circulation. Results gather in statusList and are bound to the status repeater
 * afterward, unless a case needing staff review saves them in SessionSettings.Messages and
 * redirects to ViewRequest.aspx.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using RalbeTec.Configuration;
using System.Web.Security;
using RalbeTec.ILLiad;

namespace RalbeTec.ILLiad.WebCirculation
{
    public partial class Default : System.Web.UI.MasterPage
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found through reflection, so
        /// log output can be filtered per class.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Status messages for the current request only; each page instance starts with an empty
        /// list, and SetStatusRepeater binds whatever was added while the click was handled.
        /// </summary>
        private List<StatusMessage> statusList = new List<StatusMessage>();
        /// <summary>
        /// Customization settings, assigned only in the first non-postback load of Page_Load; on
        /// postbacks this class never assigns it.
        /// </summary>
        private Customization key;

        /// <summary>
        /// Does its setup only on the first request for the page; postbacks skip all of it and go
        /// straight to the event handlers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Page is not a postback");
                }

                // initialize client interface	
                ((LinkButton)ControlUtility.FindControl("logoffLink", this.Controls)).Text = string.Format(Resources.WebResources.LogoffMenuText, this.Page.User.Identity.Name);

                // Must run before the customization key is built, because on a shared server it
                // may fill UserSelectedSite, which the Create call below reads.
                InitializeSiteMenu();

                // initialize settings
                if (Settings.IsSharedServer)
                {
                    // On a shared server, settings are read for the site chosen in the session,
                    // e.g. the first parent site that InitializeSiteMenu just picked for an
                    // all-sites user.
                    key = Customization.Create(SessionSettings.UserSelectedSite);
                }
                else
                {
                    key = Customization.Create();
                }

                // Set before the reads below so that they run with caching switched off.
                key.CacheEnabled = false;
                // Each quick-task panel is shown unless its setting says otherwise; true is passed
                // as the fallback, so a missing WebCircEnableCheckOut entry leaves the check-out
                // panel visible.
                QuickCheckOutPanel.Visible = key.ReadBoolean("WebCircEnableCheckOut", true);
                QuickCheckInPanel.Visible = key.ReadBoolean("WebCircEnableCheckIn", true);
                QuickRenewPanel.Visible = key.ReadBoolean("WebCircEnableRenew", true);
                QuickMarkInTransitPanel.Visible = key.ReadBoolean("WebCircEnableMarkInTransit", true);
            }
        }

        /// <summary>
        /// Sets up the Change Site link and makes sure UserSelectedSite holds a value.
        /// Shared-server users whose UserSite is "All" may switch sites and get the first parent
        /// site when none is chosen yet. Other shared-server users are tied to their own site with
        /// the link disabled. On a non-shared server the link is hidden.
        /// </summary>
        private void InitializeSiteMenu()
        {
            // An empty UserSite means the values stored at logon are gone from the session, so the
            // user is sent back to sign in again.
            if (string.IsNullOrEmpty(SessionSettings.UserSite))
            {
                if (log.IsDebugEnabled) { log.Debug("UserSite in Session is empty. Redirecting to logon page"); }
                // return user to logon page to reset session settings
                Response.Redirect("Logon.aspx");
                // Response.Redirect with one argument ends the response by aborting the thread;
                // the return keeps the rest of the method from running either way.
                return;
            }


            if (Settings.IsSharedServer)
            {
                // The comparison ignores case, so "all" or "ALL" also grants access to every site.
                if (SessionSettings.UserSite.Equals("All", StringComparison.OrdinalIgnoreCase))
                {
                    log.InfoFormat("User {0} has access to all sites. Change Site button is enabled.", Settings.StaffUsername);
                    changeSiteLink.Visible = true;
                    if (string.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                    {
                        log.InfoFormat("No currently selected site for {0}", Settings.StaffUsername);
                        // initialize the first site in the list to Selected Site - ideally would be user default site
                        Sites sites = new Sites();
                        // With no parent sites, the selection stays empty and the link text below
                        // is formatted with an empty site name.
                        if (sites.Parents.Count > 0)
                        {
                            SessionSettings.UserSelectedSite = sites.Parents[0];
                            log.DebugFormat("User {0} selected site set to first parent {1}", Settings.StaffUsername, sites.Parents[0]);
                        }
                        else
                        {
                            log.WarnFormat("Unable to find parent sites - Verify SQL permissions for retrieving TABLE_SCHEMA.");
                        }
                    }
                }
                else
                {
                    // non global user - ensure only their site is visible
                    if (string.IsNullOrEmpty(SessionSettings.UserSelectedSite))
                    {
                        // Filled only when empty, so a site already held in the session is kept.
                        SessionSettings.UserSelectedSite = SessionSettings.UserSite;
                    }

                    // disable changesite link
                    changeSiteLink.Enabled = false;
                    log.InfoFormat("User {0} only has access to {1}. Change Site button is disabled.", Settings.StaffUsername, SessionSettings.UserSite);

                }
                // Runs for both kinds of shared-server user after the selected site is settled, so
                // the text names the site now in the session.
                changeSiteLink.Text = string.Format(Resources.WebResources.ChangeSiteMenuText, SessionSettings.UserSelectedSite);
            }
            else
            {
                changeSiteLink.Visible = false;
                if (log.IsDebugEnabled) { log.Debug("Not Shared Server. Change Site button hidden."); }
            }
        }

        /// <summary>
        /// Shared click handler for the main-menu LinkButtons, which it tells apart by control ID.
        /// Logoff clears the session values and the forms cookie; change-site and change-password
        /// go to their own pages. Any other button reloads Default.aspx, first taking a new
        /// selected site when the button is a site button.
        /// </summary>
        protected void mainMenu_Click(object sender, EventArgs e)
        {
            LinkButton clickedButton = (LinkButton)sender;

            if (clickedButton.ID != null && clickedButton.ID.Equals("logoffLink", StringComparison.OrdinalIgnoreCase))
            {
                log.InfoFormat("Logging {0} off of ILLiad Web Circulation", Settings.StaffUsername);
                // Both the session values and the authentication cookie are dropped, so a later
                // visit must go through Logon.aspx again.
                SessionSettings.Clear();
                FormsAuthentication.SignOut();
                Response.Redirect("Logon.aspx");
            }
            else if (clickedButton.ID.Equals("changeSiteLink", StringComparison.OrdinalIgnoreCase))
            {
                log.InfoFormat("Redirecting {0} to ChangeSite.aspx", Settings.StaffUsername);
                Response.Redirect("ChangeSite.aspx");
            }
            else if (clickedButton.ID.Equals("changePasswordLink", StringComparison.OrdinalIgnoreCase))
            {
                log.InfoFormat("Redirecting {0} to ChangePassword.aspx", Settings.StaffUsername);
                Response.Redirect("ChangePassword.aspx");
            }
            else
            {
                if (log.IsDebugEnabled) { log.DebugFormat("Another button on the main menu was clicked. Redirecting to Default.aspx"); }
                // A button whose CommandArgument is "Site" carries the site name in its Text. For
                // example, Text "EAST" makes "EAST" the selected site that later ownership checks
                // compare against.
                if (clickedButton.CommandArgument.Equals("Site", StringComparison.OrdinalIgnoreCase))
                {
                    SessionSettings.UserSelectedSite = clickedButton.Text;
                }
                Response.Redirect("Default.aspx");
            }
        }

        /// <summary>
        /// Parses the typed transaction number, loads the Transaction and hands it to the
        /// Transaction overload. Any failure on the way becomes a single failure message naming the
        /// raw input.
        /// </summary>
        private void CirculateItem(string transactionInput, Circulation.CirculationOperation circOperation)
        {
            try
            {
                int transactionNumber = 0;
                // Non-numeric or out-of-range input, such as "abc", an empty box or "3000000000",
                // fails TryParse and is reported as an invalid transaction without any lookup.
                if (int.TryParse(transactionInput, out transactionNumber))
                {
                    Transaction transactionRequest = null;
                    // Only exceptions from the Transaction constructor reach the catches below,
                    // because errors from the inner call are stopped by its own catch first. An
                    // ApplicationException here is therefore reported as an invalid transaction
                    // number.
                    try
                    {
                        // Attempt to lookup the transaction using TransactionNumber
                        transactionRequest = new Transaction(transactionNumber);

                        try
                        {
                            // The inner method reports its own failures. Errors that escape it, such
                            // as a failed user or site lookup, add a generic failure.
                            CirculateItem(transactionRequest, circOperation);
                        }
                        catch (Exception ex)
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug(ex);
                            }
                            // The text uses the raw input; for input "1234" the GenericFailure
                            // resource receives "Circulate 1234".
                            AppendStatus(string.Format(Resources.WebResources.GenericFailure, string.Format("Circulate {0}", transactionInput)), "failure");
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(ex);
                        }
                        AppendStatus(string.Format(Resources.WebResources.InvalidTransaction, transactionInput), "failure");
                    }
                    catch (Exception ex)
                    {
                        // Any other lookup failure, such as a database error, adds a generic
                        // failure.
                        if (log.IsDebugEnabled)
                        {
                            log.Debug(ex);
                        }
                        AppendStatus(string.Format(Resources.WebResources.GenericFailure, string.Format("Circulate {0}", transactionInput)), "failure");
                    }
                }
                else
                {
                    if (log.IsDebugEnabled) { log.Debug("TransactionNumber not entered."); }
                    AppendStatus(string.Format(Resources.WebResources.InvalidTransaction, transactionInput), "failure");
                }
            }
            catch (Exception ex)
            {
                //If the transaction was not processed successfully, then add the errors to the repeater control
                if (log.IsDebugEnabled)
                {
                    log.Debug(ex);
                }
                // Catches anything the inner handlers themselves throw, for example while
                // formatting a resource message, so a click never ends with an unhandled error.
                AppendStatus(string.Format(Resources.WebResources.GenericFailure, string.Format("Circulate {0}", transactionInput)), "failure");
            }
        }

        /// <summary>
        /// Adds one entry to the request's status list. Null or empty messages are dropped, and an
        /// empty CSS class falls back to "success", so AppendStatus("Done", null) adds a success
        /// entry. Some branches of the Transaction overload add to statusList directly and skip
        /// these rules.
        /// </summary>
        private void AppendStatus(string message, string cssClass)
        {
            if (!string.IsNullOrEmpty(message))
            {
                if (string.IsNullOrEmpty(cssClass))
                {
                    cssClass = "success";
                }
                this.statusList.Add(new StatusMessage(message, cssClass));
            }
        }

        /// <summary>
        /// Must be called after the circulation work so that the list holds this request's results
        /// when the repeater binds.
        /// </summary>
        private void SetStatusRepeater(Repeater statusRepeater)
        {
            statusRepeater.DataSource = this.statusList;
            statusRepeater.DataBind();
        }

        /// <summary>
        /// Click handler shared by the four quick-task buttons. The button ID selects the operation
        /// and its transaction text box. The input is then processed, the status repeater is
        /// rebound, and the box is cleared and focused for the next entry.
        /// </summary>
        protected void CirculateItem(object sender, EventArgs e)
        {
            // The check is for the exact type, so a LinkButton or a class derived from Button is
            // only logged and ignored.
            if (sender.GetType() == typeof(Button))
            {
                Button clickedButton = (Button)sender;
                // The initial CheckOut value never takes effect alone: an ID that matches no case
                // leaves transactionNumberInput null, and nothing is processed.
                var circOperation = Circulation.CirculationOperation.CheckOut;
                TextBox transactionNumberInput = null;

                switch (clickedButton.ID)
                {
                    case "ButtonCheckOut":
                        circOperation = Circulation.CirculationOperation.CheckOut;
                        transactionNumberInput = (TextBox)ControlUtility.FindControl("TextBoxCheckOutTransaction", this.Controls);
                        break;
                    case "ButtonCheckIn":
                        circOperation = Circulation.CirculationOperation.CheckIn;
                        transactionNumberInput = (TextBox)ControlUtility.FindControl("TextBoxCheckInTransaction", this.Controls);
                        break;
                    case "ButtonRenew":
                        circOperation = Circulation.CirculationOperation.Renew;
                        transactionNumberInput = (TextBox)ControlUtility.FindControl("TextBoxRenewTransaction", this.Controls);
                        break;
                    case "ButtonMarkInTransit":
                        circOperation = Circulation.CirculationOperation.InTransit;
                        transactionNumberInput = (TextBox)ControlUtility.FindControl("TextBoxMarkInTransitTransaction", this.Controls);
                        break;
                }

                // Null when the button ID matched none of the cases above.
                if (transactionNumberInput != null)
                {
                    if (log.IsDebugEnabled) { log.DebugFormat("Action: {0} | Input: {1}", circOperation.ToString(), transactionNumberInput.Text); }
                    // When a branch below redirects with false, control still returns here, so the
                    // repeater is rebound and the box cleared before the redirect response goes
                    // out.
                    CirculateItem(transactionNumberInput.Text, circOperation);
                    //Update status repeater
                    SetStatusRepeater(this.RepeaterStatusMessages);

                    if (log.IsDebugEnabled) { log.Debug("Clearing Textbox and Resetting Focus"); }

                    // Cleared whatever the outcome, since the status messages already name the
                    // number that was entered.
                    transactionNumberInput.Text = "";
                    FocusControl(transactionNumberInput);
                }
            }
            else
            {
                if (log.IsDebugEnabled) { log.DebugFormat("Invalid CirculateItem Event called by {0}", sender.ToString()); }
            }
        }

        /// <summary>
        /// Applies one operation to a loaded transaction. On a shared server, the patron's location
        /// must map to the selected site's parent. Each operation then checks its own status rule
        /// and either redirects staff to ViewRequest.aspx with the messages so far saved in
        /// SessionSettings.Messages, or calls Circulation and reports success or failure.
        /// </summary>
        private void CirculateItem(Transaction transactionRequest, Circulation.CirculationOperation circOperation)
        {
            bool validTransactionOwner = true;
            // The value is recomputed from the user's flags before any use, so this starting value
            // never decides anything.
            bool clearUser = true;
            // The transaction's Username is looked up to get the patron's location and the
            // disavowed and blocked flags used below.
            var user = new User(transactionRequest.Username);
            var sites = new Sites();

            if (Settings.IsSharedServer)
            {
                // For example, if the patron's location maps to parent "MAIN" while "BRANCH" is
                // selected, InvalidTransactionOwner is reported and no operation runs.
                if (sites.GetParent(user.Location) != SessionSettings.UserSelectedSite) {
                    log.InfoFormat("Transaction does not belong to current site. Transaction: {0} / Current Site: {1}", user.Location, SessionSettings.UserSelectedSite);
                    validTransactionOwner = false;
                    AppendStatus(string.Format(Resources.WebResources.InvalidTransactionOwner, transactionRequest.TransactionNumber, SessionSettings.UserSelectedSite, user.Location), "failure");
                }
            }

            if (validTransactionOwner) {
                // A disavowed or blocked patron sends check-out and renewal to review.
                // Mark-in-transit only adds a warning and still goes ahead.
                clearUser = user.IsDisavowed || user.IsBlocked;

                try
                {
                    switch (circOperation)
                    {
                        case Circulation.CirculationOperation.CheckOut:
                            if (!Circulation.IsCheckOutValid(transactionRequest))
                            {
                                // Added straight to statusList, so the empty-message and
                                // default-class rules of AppendStatus do not apply here.
                                statusList.Add(new StatusMessage(string.Format(Resources.WebResources.InvalidTransactionStatusForCheckOut, transactionRequest.TransactionNumber, transactionRequest.TransactionStatus), "failure"));
                            }
                            else if (clearUser)
                            {
                                statusList.Add(new StatusMessage(string.Format(Resources.WebResources.VerifyUserCleared, user.Username), "warning"));
                                // The list so far, including the warning just added, is stored for
                                // the next page to show. Redirect with false does not end the
                                // request, so the calling handler still finishes.
                                SessionSettings.Messages = statusList;
                                Response.Redirect(string.Format("ViewRequest.aspx?TransactionNumber={0}", transactionRequest.TransactionNumber), false);
                            }
                            else if (Circulation.CheckOut(transactionRequest, SessionSettings.CurrentStaffUsername))
                            {
                                AppendStatus(string.Format(Resources.WebResources.CheckOutSuccess, transactionRequest.TransactionNumber), "success");
                            }
                            else
                            {
                                AppendStatus(string.Format(Resources.WebResources.CheckOutFailure, transactionRequest.TransactionNumber), "failure");
                            }
                            break;
                        case Circulation.CirculationOperation.CheckIn:
                            if (!Circulation.IsCheckInValid(transactionRequest))
                            {
                                statusList.Add(new StatusMessage(string.Format(Resources.WebResources.InvalidTransactionStatusForCheckIn, transactionRequest.TransactionNumber, transactionRequest.TransactionStatus), "failure"));
                            }
                            else if (transactionRequest.Pieces > 1)
                            {
                                statusList.Add(new StatusMessage(Resources.WebResources.VerifyPieces, "warning"));
                                SessionSettings.Messages = statusList;
                                Response.Redirect(string.Format("ViewRequest.aspx?TransactionNumber={0}", transactionRequest.TransactionNumber), false);
                            }
                            else if (Circulation.CheckIn(transactionRequest, SessionSettings.CurrentStaffUsername))
                            {
                                AppendStatus(string.Format(Resources.WebResources.CheckInSuccess, transactionRequest.TransactionNumber), "success");

                            }
                            else
                            {
                                AppendStatus(string.Format(Resources.WebResources.CheckInFailure, transactionRequest.TransactionNumber), "failure");

                            }
                            break;
                        case Circulation.CirculationOperation.Renew:
                            // Only an explicit false blocks renewal; a null RenewalsAllowed lets
                            // the request go on to the renewal period check.
                            if (transactionRequest.RenewalsAllowed.HasValue && !transactionRequest.RenewalsAllowed.Value)
                            {
                                AppendStatus(string.Format(Resources.WebResources.RenewalInvalid, transactionRequest.TransactionNumber, string.Format(Resources.WebResources.RenewalsNotAllowed, transactionRequest.TransactionNumber)), "failure");
                            }
                            else if (!Circulation.IsRenewalRequestPeriodValid(transactionRequest.TransactionNumber))
                            {
                                // The message shows the renewal window as short dates in the
                                // current culture.
                                AppendStatus(string.Format(Resources.WebResources.RenewalInvalid, transactionRequest.TransactionNumber, string.Format(Resources.WebResources.InvalidRenewalPeriod, transactionRequest.TransactionNumber, transactionRequest.RenewalsBegin.Value.ToShortDateString(), transactionRequest.RenewalsEnd.Value.ToShortDateString())), "failure");
                            }
                            else if (clearUser)
                            {
                                statusList.Add(new StatusMessage(string.Format(Resources.WebResources.VerifyUserCleared, user.Username), "warning"));
                                SessionSettings.Messages = statusList;
                                Response.Redirect(string.Format("ViewRequest.aspx?TransactionNumber={0}", transactionRequest.TransactionNumber), false);
                            }
                            else if (Circulation.Renew(transactionRequest, SessionSettings.CurrentStaffUsername))
                            {
                                // Reloaded after a successful renewal so that the success message
                                // shows the status as it stands after the renewal, not the one
                                // loaded earlier.
                                transactionRequest = new Transaction(transactionRequest.TransactionNumber);
                                AppendStatus(string.Format(Resources.WebResources.RenewalSuccess, transactionRequest.TransactionNumber, transactionRequest.TransactionStatus), "success");
                            }
                            else
                            {
                                AppendStatus(string.Format(Resources.WebResources.RenewalFailure, transactionRequest.TransactionNumber), "failure");
                            }
                            break;
                        case Circulation.CirculationOperation.InTransit:
                            if (!Circulation.IsMarkInTransitValid(transactionRequest))
                            {
                                statusList.Add(new StatusMessage(string.Format(Resources.WebResources.InvalidTransactionStatusForInTransit, transactionRequest.TransactionNumber, transactionRequest.TransactionStatus), "failure"));
                            }
                            else if (transactionRequest.Pieces > 1)
                            {
                                statusList.Add(new StatusMessage(Resources.WebResources.VerifyPieces, "warning"));
                                SessionSettings.Messages = statusList;
                                Response.Redirect(string.Format("ViewRequest.aspx?TransactionNumber={0}", transactionRequest.TransactionNumber), false);
                            }
                            else
                            {
                                // The warning is queued ahead of the result message, and the item
                                // is still marked in transit.
                                if (clearUser)
                                {
                                    statusList.Add(new StatusMessage(string.Format(Resources.WebResources.VerifyUserCleared, user.Username), "warning"));
                                }

                                if (Circulation.MarkInTransit(transactionRequest, SessionSettings.CurrentStaffUsername))
                                {
                                    AppendStatus(string.Format(Resources.WebResources.InTransitSuccess, transactionRequest.TransactionNumber), "success");
                                }
                                else
                                {
                                    AppendStatus(string.Format(Resources.WebResources.InTransitFailure, transactionRequest.TransactionNumber), "failure");
                                }
                            }
                            break;
                    }
                }
                catch (ApplicationException ex)
                {
                    // ApplicationException messages raised inside the operation are shown as they
                    // are. Any other exception is logged and reported as an invalid transaction
                    // number.
                    AppendStatus(ex.Message, "failure");
                }
                catch (Exception ex)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug(ex);
                    }
                    AppendStatus(string.Format(Resources.WebResources.InvalidTransaction, transactionRequest.TransactionNumber), "failure");
                }
            }
        }

        private void FocusControl(Control control)
        {
            // Focus is set through the ScriptManager so that it also applies when the click came
            // from a partial-page postback.
            ScriptManagerMaster.SetFocus(control);
        }

        protected void RepeaterStatus_DataBinding(object sender, EventArgs e)
        {
            // Sets the repeater visible whenever the event this handles is raised, even when the
            // bound list is empty.
            RepeaterStatusMessages.Visible = true;
        }

        /// <summary>
        /// These public properties expose the master's panels, buttons and status repeater to
        /// content pages, which can then show, hide or wire them.
        /// </summary>
        public Panel QuickTasksContainer
        {
            get { return quickTasksPanel; }
        }

        public Panel TransactionTasksPanel
        {
            get { return transactionTasksPanel; }
        }

        public Panel TransactionCheckOutPanel
        {
            get { return PanelTransactionCheckOut; }
        }

        public Panel TransactionMarkInTransitPanel
        {
            get { return PanelTransactionMarkInTransit; }
        }

        public Panel TransactionCheckInPanel
        {
            get { return PanelTransactionCheckIn; }
        }

        public Panel TransactionRenewPanel
        {
            get { return PanelTransactionRenew; }
        }

        public LinkButton CheckOutTransactionButton
        {
            get { return ButtonTransactionCheckOut; }
        }

        public LinkButton CheckInTransactionButton
        {
            get { return ButtonTransactionCheckIn; }
        }

        public LinkButton MarkInTransitTransactionButton
        {
            get { return ButtonTransactionMarkInTransit; }
        }

        public LinkButton RenewTransactionButton
        {
            get { return ButtonTransactionRenew; }
        }

        /// <summary>
        /// CirculateItem binds the collected status messages to this repeater.
        /// </summary>
        public Repeater RepeaterStatusMessages
        {
            get { return RepeaterStatus; }
        }
    }
}
