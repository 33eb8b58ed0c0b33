/*
 * Site-selection page. Every load, including postbacks, runs InitializeSiteMenu before any click
 * handler. On a shared server, a user whose UserSite is ALL gets a repeater of the parent sites,
 * and the first of them becomes the selected site if none is chosen yet. Every other user has the
 * selected site pinned to their own site and is redirected to Default.aspx. A menu click whose
 * CommandArgument is Site stores the button's text as the selected site before the same redirect.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using log4net;


using RalbeTec.Configuration;


namespace RalbeTec.ILLiad.WebCirculation
{
    /// <summary>
    /// Pairs message text with the CSS class used to display it; ViewRequest builds these with
    /// success, failure or warning and passes lists of them between requests through
    /// SessionSettings.Messages.
    /// </summary>
    public class StatusMessage
    {
        private string statusMessage = string.Empty;
        private string cssClass = string.Empty;

        public StatusMessage(string message, string cssClass)
        {
            Message = message; 
            CssClass= cssClass;
        }
        public string Message
        {
            get { return statusMessage; }
            set { statusMessage = value; }
        }
        public string CssClass
        {
            get { return cssClass; }
            set { cssClass = value; }
        }
    }

    public class WebForm1 : System.Web.UI.Page
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected Repeater RepeaterSites;
     
        protected void Page_Load(object sender, EventArgs e)
        {
            InitializeSiteMenu();
        }
        private void InitializeSiteMenu()
        {
            if (Settings.IsSharedServer)
            {
                string userSite = SessionSettings.UserSite;
                // An empty UserSite falls to the else branch; the comparison ignores case, so all
                // or All also unlock the menu.
                if (!string.IsNullOrEmpty(userSite) && 0 == string.Compare(userSite, "ALL", StringComparison.OrdinalIgnoreCase))
                {
                    log.InfoFormat("Displaying site menu options for User {0}.", Settings.StaffUsername);

                    Sites MultiSite = new Sites();
                    List<string> sites = new List<string>();
                    for (int i = 0; i < MultiSite.Parents.Count; i++)
                    {
                        sites.Add(MultiSite.Parents[i]);
                        // Writes the same session key that SessionSettings.UserSelectedSite uses.
                        // Example: parents Main and Branch with nothing selected leave Main
                        // selected, while an existing choice is kept.
                        if (i == 0 && Session["UserSelectedSite"] == null)
                        {
                            Session["UserSelectedSite"] = MultiSite.Parents[i];
                        }
                    }
                    RepeaterSites.DataSource = sites;
                    RepeaterSites.DataBind();
                }
                else
                {
                    log.InfoFormat("User {0} attempted to change their current site but only has access to {1}. Redirecting to Default.aspx.", RalbeTec.Configuration.Settings.StaffUsername, SessionSettings.UserSite);
                    // Pins the selection to the user's own site, so later pages that prefer
                    // UserSelectedSite still work against that site.
                    SessionSettings.UserSelectedSite = userSite;
                    RepeaterSites.Visible = false;
                    Response.Redirect("Default.aspx");
                }
            }
            else
            {
                log.InfoFormat("User {0} attempted to change their current site but this is not a Shared Server installation. Redirecting to Default.aspx.", Settings.StaffUsername, SessionSettings.UserSite);
                log.InfoFormat("Setting currently selected site to {0}.", SessionSettings.UserSite);
                SessionSettings.UserSelectedSite = SessionSettings.UserSite;
                RepeaterSites.Visible = false;
                Response.Redirect("Default.aspx");
            }
        }

        protected void mainMenu_Click(object sender, EventArgs e)
        {
            // The cast throws if the sender is not a LinkButton, and the button's Text itself is
            // taken as the site name.
            LinkButton lb = (LinkButton)sender;
            if (lb.CommandArgument.Equals("Site", StringComparison.OrdinalIgnoreCase))
            {
                SessionSettings.UserSelectedSite = lb.Text;
            }

            Response.Redirect("Default.aspx");
        }
    }
}
