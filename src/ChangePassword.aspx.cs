/*
 * Lets the signed-in staff user set a new password. When the click handler finds the page valid,
 * it loads the staff user named in session, stores the encrypted contents of the password box,
 * saves the record and redirects to Default.aspx. If validation fails, nothing is saved and the
 * page renders again with the validation summary.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using log4net;
using System.Data.SqlClient;
using RalbeTec.ILLiad.Results;
using RalbeTec.Configuration;
using RalbeTec.Security;
using RalbeTec.Security.Authentication;
using Resources;

namespace RalbeTec.ILLiad.WebCirculation
{
    public class ChangePassword : System.Web.UI.Page
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Event Handlers

        protected void ChangePasswordButton_Click(object sender, EventArgs e)
        {
            // Page.IsValid reflects the validators declared below, so an empty or failing entry
            // never reaches the save.
            if (Page.IsValid)
            {
                //Get Staff row
                StaffUser currentStaffUser = new StaffUser(SessionSettings.CurrentStaffUsername);

                //Setting new Password
                currentStaffUser.Password = Password.Encrypt(TextBoxPassword.Text);
                // The save has to finish before the redirect, because the redirect ends the
                // request and nothing after it runs.
                currentStaffUser.Save();

                log.InfoFormat("Redirecting {0} to Default.aspx", SessionSettings.CurrentStaffUsername);
                // Response.Redirect(string) ends the response, so the method stops here.
                Response.Redirect("Default.aspx");

            }
        }
        #endregion

        #region Web Controls
        /// <summary>
        /// These controls are matched by ID to the page markup.
        /// </summary>
        protected RequiredFieldValidator RequiredFieldValidatorPassword;
        protected CompareValidator PasswordValidator;
        protected ValidationSummary ValidationSummary;
        protected TextBox TextBoxPassword;
        protected TextBox TextBoxConfirmPassword;
        protected Button ChangePasswordButton;
        #endregion
    }
}
