/*
 * Gives the pages typed access to per-user values kept in the ASP.NET session: the selected and
 * assigned site, last page, last username, tab indexes, last circulation operation, pending status
 * messages and current staff username. Each getter reads its key from HttpContext.Current.Session
 * and falls back to a default when the key is absent or null: an empty string, 0, CheckOut, or a
 * fresh empty list. Setters write the key directly, and debug logging records each read and write.
 * Every member needs a current request with session state.
 */
using System.Collections.Generic;
using System.Web;
using System.Reflection;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Data.SqlClient;


using log4net;


using RalbeTec.Configuration;

namespace RalbeTec.ILLiad.WebCirculation
{
	static class SessionSettings
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Removes every key, so afterwards each property returns its default until it is set
        /// again.
        /// </summary>
        internal static void Clear()
        {
            HttpContext.Current.Session.Clear();
        }
        internal static string UserSelectedSite
        {
            get
            {
                string userSelectedSite = string.Empty;
                // The value may come from this setter or from Default.aspx writing the same key
                // directly; ToString turns it back into a string, and absence yields an empty
                // string rather than null.
                object UserSelectedSiteObject = HttpContext.Current.Session["UserSelectedSite"];
                if (UserSelectedSiteObject != null)
                {
                    userSelectedSite = UserSelectedSiteObject.ToString();
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get UserSelectedSite: {0}", userSelectedSite); }
                return userSelectedSite;
            }
            set
            {
                // Storing null leaves the key present, but the getter then returns an empty
                // string.
                HttpContext.Current.Session["UserSelectedSite"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set UserSelectedSite: {0}", value); }
            }
        }

        internal static string UserSite
        {
            get
            {
                string usersite = string.Empty;
                // Holds the site the user is assigned to; Default.aspx treats the value ALL as
                // access to every site.
                object UserSiteObject = HttpContext.Current.Session["UserSite"];
                if (UserSiteObject != null)
                {
                    usersite = UserSiteObject.ToString();
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get UserSite: {0}", usersite); }
                return usersite;
            }
            set
            {
                HttpContext.Current.Session["UserSite"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set UserSite: {0}", value); }
            }
        }

        internal static string LastPage
        {
            get
            {
                string lastpage = string.Empty;
                // ViewRequest.CirculateItem redirects here after an operation and appends a
                // Username query only when this equals ViewUser.aspx.
                object LastPageObject = HttpContext.Current.Session["LastPage"];
                if (LastPageObject != null)
                {
                    lastpage = LastPageObject.ToString();
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get LastPage: {0}", lastpage); }
                return lastpage;
            }
            set
            {
                HttpContext.Current.Session["LastPage"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set LastPage: {0}", value); }
            }
        }
        internal static string LastUsername
        {
            get
            {
                string lastUsername  = string.Empty;
                object LastUsernameObject = HttpContext.Current.Session["LastUsername"];
                if (LastUsernameObject != null)
                {
                    lastUsername = LastUsernameObject.ToString();
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get LastUsername: {0}", lastUsername); }
                return lastUsername;
            }
            set
            {
                HttpContext.Current.Session["LastUsername"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set LastUsername: {0}", value); }
            }
        }
        internal static int LastDefaultTabIndex
        {
            get
            {
                int lastTabIndex = 0;
                object LastTabIndexObject = HttpContext.Current.Session["LastDefaultTabIndex"];
                if (LastTabIndexObject != null)
                {
                    // Unboxing cast: the stored object must be a boxed int, as the setter writes,
                    // or an InvalidCastException is thrown. An absent key means tab 0.
                    lastTabIndex = (int)LastTabIndexObject;
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get LastDefaultTabIndex: {0}", lastTabIndex.ToString()); }
                return lastTabIndex;
            }
            set
            {
                HttpContext.Current.Session["LastDefaultTabIndex"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set LastDefaultTabIndex: {0}", value.ToString()); }
            }
        }
        internal static int LastSearchTabIndex
        {
            get
            {
                int lastTabIndex = 0;
                object LastTabIndexObject = HttpContext.Current.Session["LastSearchTabIndex"];
                if (LastTabIndexObject != null)
                {
                    // Same unboxing rule as LastDefaultTabIndex; it defaults to 0.
                    lastTabIndex = (int)LastTabIndexObject;
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get LastSearchTabIndex: {0}", lastTabIndex.ToString()); }
                return lastTabIndex;
            }
            set
            {
                HttpContext.Current.Session["LastSearchTabIndex"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set LastsearchTabIndex: {0}", value.ToString()); }
            }
        }
        internal static Circulation.CirculationOperation CirculationType
        {
            get
            {
                // CheckOut is returned when no operation has been recorded in this session.
                Circulation.CirculationOperation lastOperation = Circulation.CirculationOperation.CheckOut;
                object LastOperationObject = HttpContext.Current.Session["CirculationType"];
                if (LastOperationObject != null)
                {
                    // Enum unboxing; ViewRequest sets this before each circulation attempt,
                    // whether or not the attempt succeeds.
                    lastOperation = (Circulation.CirculationOperation)LastOperationObject;
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get CirculationType: {0}", lastOperation); }
                return lastOperation;
            }
            set
            {
                HttpContext.Current.Session["CirculationType"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set CirculationType: {0}", value); }
            }
        }
        internal static List<StatusMessage> Messages
        {
            get
            {
                // The fresh empty list is not written back, so anything added to it is kept only
                // if the setter is called afterwards, as ViewRequest does before redirecting.
                List<StatusMessage> messages = new List<StatusMessage>();
                object MessagesObject = HttpContext.Current.Session["Messages"];
                if (MessagesObject != null)
                {
                    messages = (List<StatusMessage>)MessagesObject;
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get Message: Count - {0}", messages.Count.ToString()); }
                return messages;
            }
            set
            {
                // Pages set null after displaying messages so each one appears once; the getter
                // then yields an empty list.
                HttpContext.Current.Session["Messages"] = value;
                if (log.IsDebugEnabled) { log.Debug("[Session] Set Messages"); }
            }
        }
        internal static string CurrentStaffUsername
        {
            get
            {
                string currentStaffUsername = string.Empty;
                // Passed as the staff username to each Circulation operation in ViewRequest; empty
                // when never set.
                object CurrentStaffUsernameObject = HttpContext.Current.Session["CurrentStaffUsername"];
                if (CurrentStaffUsernameObject != null)
                {
                    currentStaffUsername = CurrentStaffUsernameObject.ToString();
                }
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Get CurrentStaffUsername: {0}", currentStaffUsername); }
                return currentStaffUsername;
            }
            set
            {
                HttpContext.Current.Session["CurrentStaffUsername"] = value;
                if (log.IsDebugEnabled) { log.DebugFormat("[Session] Set CurrentStaffUsername: {0}", value); }
            }
        }
	}
}
