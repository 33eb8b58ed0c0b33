/*
 * Configures logging and loads logon settings when the application starts. Each request is checked
 * for a valid forms cookie arriving with a brand-new session; such requests are signed out and
 * sent back to the same URL. Unhandled errors are logged at the application level.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.IO;
using log4net.Config;
using RalbeTec.Configuration;

namespace RalbeTec.ILLiad.WebCirculation
{
    public class Global : System.Web.HttpApplication
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected void Application_Start(object sender, EventArgs e)
        {
            // Logging is configured only when log.config exists; ConfigureAndWatch also reloads it
            // whenever the file changes.
            if (File.Exists(Server.MapPath("~/App_Data/log.config")))
            {
                XmlConfigurator.ConfigureAndWatch(new FileInfo(Server.MapPath("~/App_Data/log.config")));
            }

            // initialize settings
            Settings.ApplicationName = "ILLiad Web Circulation";
            Settings.Product = Product.Circulation;

            try
            {
                // When Logon.dbc cannot be loaded, the error is logged as a warning and startup
                // carries on without those settings.
                Settings.InitializeLogonSettings(Server.MapPath("~/App_Data/Logon.dbc"));
            }
            catch (Exception logonException)
            {
                log.Warn("ERROR: Unable to find logon.dbc");
                if (log.IsDebugEnabled)
                {
                    log.Debug(logonException);
                }
            }
            if (log.IsDebugEnabled) { log.Debug("Application Start"); }
        }

        public void Application_AcquireRequestState(Object sender, EventArgs e)
        {
            if (log.IsDebugEnabled) { log.Debug("Verifying session state."); }
            // An authenticated user with a new session means the cookie outlived the session
            // values set at logon. Signing out and reloading the same URL makes the request arrive
            // unauthenticated.
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                if (HttpContext.Current.Session != null && HttpContext.Current.Session.IsNewSession)
                {
                    log.Error("Session has expired before authentication.  Signing user out and redirecting...");
                    FormsAuthentication.SignOut();
                    // Redirect with false plus CompleteRequest ends the pipeline without the
                    // thread abort that Response.End would raise.
                    HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.ToString(), false);
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                }
            }
        }

        public void Application_Error(object sender, EventArgs e)
        {
            Exception ex = Server.GetLastError().GetBaseException();
            // The exact-type test skips only ArgumentException itself; derived types such as
            // ArgumentNullException are still logged as fatal.
            if (ex.GetType() != typeof(ArgumentException))
            {
                // Code that runs when an unhandled error occurs
                log.Fatal("An unhandled exception has been caught at the application level.", ex);
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            log.Debug("Application End");
        }
    }
}
