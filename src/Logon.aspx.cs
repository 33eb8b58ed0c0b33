/*
 * Checks a staff username and password against the Staff table. On success it stores the staff
 * name and home site in settings and session, sets a forms cookie for the browser session and goes
 * to Default.aspx. Each failure shows a short reason in the status label and logs a warning;
 * database and other errors show "Connection Error" or "System Error".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using log4net;
using System.Data.SqlClient;
using RalbeTec.Configuration;
using RalbeTec.Security.Authentication;
using System.Web.Security;

namespace RalbeTec.ILLiad.WebCirculation
{
    public partial class Logon : System.Web.UI.Page
    {
        private readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected void Page_Load(object sender, EventArgs e)
        {
            // Puts the cursor in the username box on every load, postbacks included.
            TextBoxUsername.Focus();
        }

        protected void ButtonLogin_Click(object sender, EventArgs e)
        {
            if (log.IsDebugEnabled) { log.DebugFormat("Attempting to log in '{0}'", TextBoxUsername.Text); }

            try
            {
                // The username is passed as a parameter, and the using blocks close the connection
                // and reader on every path, including early exits and exceptions.
                using (SqlConnection connection = Settings.CreateConnection())
                {
                    SqlCommand select = new SqlCommand();
                    select.Connection = connection;
                    select.CommandText = "SELECT * FROM Staff WHERE Username = @Username";
                    select.Parameters.AddWithValue("@Username", TextBoxUsername.Text);


                    connection.Open();
                    using (SqlDataReader reader = select.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Only the first matching row is read and checked.
                            reader.Read();
                            string webCircAccess = reader["WebCircAccess"] as string;
                            // A NULL column reads as null through "as string". Access is refused
                            // for NULL, empty or "No" in any case, while any other value, such as
                            // "Yes", passes.
                            if (string.IsNullOrEmpty(webCircAccess) || string.Compare(webCircAccess, "No", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                LabelStatus.Text = "Unauthorized Access";
                                log.WarnFormat("Unauthorized access for user {0}", TextBoxUsername.Text);
                            }
                            else
                            {
                                // verify staff member has a valid password
                                string password = reader["Password"] as string;
                                if (!string.IsNullOrEmpty(password))
                                {

                                    // The typed password is run through Password.Encrypt and
                                    // compared to the stored value as an exact string match.
                                    if (Security.Authentication.Password.Encrypt(TextBoxPassword.Text) == password)
                                    {
                                        // verify user selected site - done here to load site data before redirecting 
                                        Settings.StaffUsername = TextBoxUsername.Text;
                                        SessionSettings.CurrentStaffUsername = TextBoxUsername.Text;
                                        log.InfoFormat("{0} successfully logged in.", TextBoxUsername.Text);
                                        SessionSettings.UserSite = reader["NVTGC"] as string;
                                        // false makes the cookie a session cookie rather than a
                                        // persistent one.
                                        FormsAuthentication.SetAuthCookie(TextBoxUsername.Text, false);
                                        // Redirect with false lets the handler finish normally, so
                                        // the reader and connection close before the response
                                        // ends.
                                        Response.Redirect("Default.aspx", false);
                                    }
                                    else
                                    {
                                        LabelStatus.Text = "Incorrect Password";
                                        log.WarnFormat("Incorrect password for user {0}", TextBoxUsername.Text);
                                    }
                                }
                                else
                                {
                                    LabelStatus.Text = "Unable to validate password";
                                    log.WarnFormat("Unable to validate password for user {0}", TextBoxUsername.Text);
                                }
                            }
                        }
                        else
                        {
                            LabelStatus.Text = "Unknown Username";
                            log.WarnFormat("Unknown username {0}", TextBoxUsername.Text);
                        }
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // SQL failures are caught ahead of the general case so that the user sees
                // "Connection Error" instead of "System Error".
                LabelStatus.Text = "Connection Error";
                log.Error(sqlException.Message);
                if (log.IsDebugEnabled)
                {
                    log.Debug(sqlException);
                }
            }
            catch (Exception ex)
            {
                LabelStatus.Text = "System Error";
                log.Error(ex.Message);
                if (log.IsDebugEnabled)
                {
                    log.Debug(ex);
                }
            }
        }
    }
}
