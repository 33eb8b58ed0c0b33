/*
 * Checks whether an interlibrary loan transaction may be checked out, checked in, marked in
 * transit or renewed, and then performs that step by changing its status. On a shared server, each
 * action method first requires that the session's selected site match the parent site code of the
 * transaction user's location. It then runs the matching validity test on the status. CheckOut,
 * CheckIn and MarkInTransit throw ApplicationException when either check fails, while Renew
 * returns false instead. CirculateItem picks the action from an enum value and passes it the
 * current staff username from the session.
 */
using RalbeTec.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Reflection;

namespace RalbeTec.ILLiad.WebCirculation
{
    /// <summary>
    /// Holds no state of its own apart from the shared logger declared at the end.
    /// </summary>
    internal static class Circulation
    {
        /// <summary>
        /// Check Out only available for borrowing transactions when TransactionStatus 
        /// starts with 'Awaiting Customer Contact' or 'Customer Notified via '.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static bool IsCheckOutValid(Transaction request)
        {
            // A transaction with no process type is refused. Status tests ignore case.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Check Out only available for borrowing transactions when status starts with 'Awaiting Customer Contact' or 'Customer Notified via '. Current Status for Transaction {0}: {1}", request.TransactionNumber.ToString(), request.TransactionStatus);
            }

            // required: borrowing
            return request.ProcessType == ProcessType.Borrowing
                && (request.TransactionStatus.StartsWith("Awaiting Customer Contact", StringComparison.OrdinalIgnoreCase)
                || request.TransactionStatus.StartsWith("Customer Notified via ", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// TransactionStatus must be non-null, because the StartsWith call dereferences it when the
        /// first exact match fails. Three statuses must match exactly, and the renewal status is
        /// matched by prefix, all ignoring case.
        /// </summary>
        public static bool IsCheckInValid(Transaction request)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Check In only available when status is 'Checked Out to Customer', 'Renewal Requested', 'In Transit' or starts with 'Renewed by Customer'. Current Status for Transaction {0}: {1}",
                request.TransactionNumber.ToString(), request.TransactionStatus);
            }

            // statuses required to be check-able in
            bool valid;
            // The prefix test accepts the status that an automatic renewal in Renew writes,
            // 'Renewed by Customer to' followed by the new short date. A manual renewal writes
            // 'Renewal Requested', which the exact match covers.
            valid = String.Equals(request.TransactionStatus, "Checked Out to Customer", StringComparison.OrdinalIgnoreCase)
                || request.TransactionStatus.StartsWith("Renewed by Customer", StringComparison.OrdinalIgnoreCase)
                || String.Equals(request.TransactionStatus, "Renewal Requested", StringComparison.OrdinalIgnoreCase)
                || String.Equals(request.TransactionStatus, "In Transit", StringComparison.OrdinalIgnoreCase);

            // does not specifically check ProcessType or RequestType

            return valid;
        }

        /// <summary>
        /// Accepts the same first three statuses as IsCheckInValid, but swaps the 'In Transit'
        /// match for the 'Customer Notified via ' prefix. An item already in transit is refused
        /// here, yet CheckIn still accepts it. 'Awaiting Customer Contact' passes the check out
        /// test but not this one.
        /// </summary>
        public static bool IsMarkInTransitValid(Transaction request)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Check In only available when status is 'Checked Out to Customer', 'Renewal Requested' or starts with 'Renewed by Customer'. Current Status for Transaction {0}: {1}",
                request.TransactionNumber.ToString(), request.TransactionStatus);
            }

            bool valid;
            valid = String.Equals(request.TransactionStatus, "Checked Out to Customer", StringComparison.OrdinalIgnoreCase)
                || request.TransactionStatus.StartsWith("Renewed by Customer", StringComparison.OrdinalIgnoreCase)
                || String.Equals(request.TransactionStatus, "Renewal Requested", StringComparison.OrdinalIgnoreCase)
                || request.TransactionStatus.StartsWith("Customer Notified via ", StringComparison.OrdinalIgnoreCase);

            // does not specifically check ProcessType or RequestType

            return valid;
        }

        /// <summary>
        /// Both DueDate and RenewalsAllowed must have values, and the flag must be true. The date
        /// window is then tested through the overload that takes a transaction number. That
        /// overload reads RenewalsBegin and RenewalsEnd from a newly built Transaction, not from
        /// this request object.
        /// </summary>
        public static bool IsRenewalValid(Transaction request)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Renew is only available if renewals are allowed and within the valid renewal period.");
                log.DebugFormat("Renewals Allowed for Transaction {0}: {1}", request.TransactionNumber, request.RenewalsAllowed.ToString());
                if (!request.DueDate.HasValue)
                {
                    log.DebugFormat("Transaction {0} had no due date. Renewals not allowed.", request.TransactionNumber);
                }
            }

            // A null RenewalsAllowed is treated the same as false.
            if (request.DueDate.HasValue && request.RenewalsAllowed.HasValue)
            {
                if (request.RenewalsAllowed.Value)
                    return IsRenewalRequestPeriodValid(request.TransactionNumber);
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The window includes RenewalsBegin and excludes RenewalsEnd, and both are compared with
        /// the local DateTime.Now. If RenewalsEnd falls at midnight starting some day, a request
        /// one minute before passes and a request at that midnight fails.
        /// </summary>
        public static bool IsRenewalRequestPeriodValid(Transaction request)
        {
            bool validRenewalPeriod = DateTime.Now >= request.RenewalsBegin && DateTime.Now < request.RenewalsEnd;

            // This runs at Info level on every call, whether or not the period turns out valid.
            log.InfoFormat("Renewal period for Transaction {0} is valid from {1} through {2}",
                request.TransactionNumber, request.RenewalsBegin, request.RenewalsEnd);
            if (!validRenewalPeriod)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("The current date is not in a valid renewal timespan for TN {0}", request.TransactionNumber);
                }
                return false;
            }
            else
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Renewal Requests are valid for TN {0}", request.TransactionNumber);
                }
                return true;
            }
        }

        /// <summary>
        /// Builds a Transaction from the number and applies the period test to it. IsRenewalValid
        /// calls this overload.
        /// </summary>
        public static bool IsRenewalRequestPeriodValid(int transactionNumber)
        {
            Transaction request = new Transaction(transactionNumber);
            return IsRenewalRequestPeriodValid(request);
        }

        /// <summary>
        /// Runs the site ownership check first, then the status check, and throws
        /// ApplicationException with a formatted resource message if either fails. Article requests
        /// pass through 'Article Picked Up' and then 'Request Finished'. Every other request type
        /// goes straight to 'Checked Out to Customer'. Any call that does not throw returns true.
        /// </summary>
        public static bool CheckOut(Transaction request, string staffUsername)
        {
            log.InfoFormat("Check Out Transaction: {0}", request.TransactionNumber);

            bool updateComplete = false;

            // The user's Location feeds both the shared-server site comparison and the text of the
            // ownership error.
            User transactionUser = new User(request.Username);

            // check that the transaction belongs to the current site
            if (Settings.IsSharedServer)
            {
                // Compares the session's site with the code that Sites.GetParentSiteCode returns
                // for the user's location, not with the location itself.
                if (SessionSettings.UserSelectedSite != Sites.GetParentSiteCode(transactionUser.Location))
                {
                    log.WarnFormat(string.Format(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location));
                    throw new ApplicationException(string.Format(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location));
                }
            }

            // Ownership is tested before status. A transaction from another site therefore raises
            // the ownership error even if its status is also invalid.
            if (IsCheckOutValid(request) == false)
            {
                log.WarnFormat(string.Format(Resources.WebResources.InvalidTransactionStatusForCheckOut, request.TransactionNumber, request.TransactionStatus));
                throw new ApplicationException(string.Format(Resources.WebResources.InvalidTransactionStatusForCheckOut, request.TransactionNumber, request.TransactionStatus));
            }

            // if it is an article, check out will guide the requests through "Article Picked Up" and "Request Finished" as
            // this is really the only way to get an article to a customer.
            if (request.RequestType == RequestType.Article)
            {
                // guide article requests to request finished
                try
                {

                    // move to article picked up and then finished.
                    Transaction.SetStatus(request.TransactionNumber, "Article Picked Up", staffUsername);
                    // the go to request finished
                    Transaction.SetStatus(request.TransactionNumber, "Request Finished", staffUsername);
                }
                catch (Exception ilex)
                {
                    // If 'Article Picked Up' is set and the second SetStatus then throws, the
                    // transaction is left at 'Article Picked Up'. The exception is logged and
                    // passed on to the caller.
                    log.WarnFormat("Unable to Check Out TN {0}. [Caught Exception]", request.TransactionNumber);
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Exception: ", ilex);
                    }
                    throw (ilex);
                }
                updateComplete = true;
            }
            else
            {
                // This single update sits outside any try block, so a failure here reaches the
                // caller without the warning log.
                Transaction.SetStatus(request.TransactionNumber, "Checked Out to Customer", staffUsername);
                updateComplete = true;
            }

            if (!updateComplete)
            {
                log.InfoFormat("TN {0} was not checked out.", request.TransactionNumber);
            }

            return updateComplete;
        }

        /// <summary>
        /// Uses the same ownership-then-status guard order as CheckOut, with IsMarkInTransitValid
        /// as the status test. It then makes one status change, to 'In Transit', which CheckIn
        /// later accepts.
        /// </summary>
        public static bool MarkInTransit(Transaction request, string staffUsername)
        {
            log.InfoFormat("Mark In Transit Transaction: {0}", request.TransactionNumber);

            bool updateComplete = false;

            User transactionUser = new User(request.Username);

            // check that the transaction belongs to the current site
            if (Settings.IsSharedServer)
            {
                if (SessionSettings.UserSelectedSite != Sites.GetParentSiteCode(transactionUser.Location))
                {
                    log.WarnFormat(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location);
                    throw new ApplicationException(string.Format(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location));
                }
            }

            if (IsMarkInTransitValid(request) == false)
            {
                log.WarnFormat(string.Format(Resources.WebResources.InvalidTransactionStatusForInTransit, request.TransactionNumber, request.TransactionStatus));
                throw new ApplicationException(string.Format(Resources.WebResources.InvalidTransactionStatusForInTransit, request.TransactionNumber, request.TransactionStatus));
            }

            try
            {
                Transaction.SetStatus(request.TransactionNumber, "In Transit", staffUsername);
                updateComplete = true;
            }
            catch (Exception iex)
            {
                // If SetStatus throws, the status stays as it was. The bare throw below passes the
                // original exception on with its stack trace intact.
                log.WarnFormat("Unable to Mark Transaction {0} as In Transit. [Caught Exception]", request.TransactionNumber);
                if (log.IsDebugEnabled)
                {
                    log.Debug(iex);
                }
                throw;
            }

            if (!updateComplete && log.IsDebugEnabled)
            {
                log.DebugFormat("TN {0} was not marked In Transit.", request.TransactionNumber);
                log.DebugFormat("Process Type: ", request.ProcessType);
                log.DebugFormat("Request Type: ", request.RequestType);
            }

            return updateComplete;
        }

        /// <summary>
        /// Once the guards pass, records an ESP 'Returned' update first. It then moves the status
        /// through one intermediate value and ends at 'Awaiting Return Label Printing'.
        /// </summary>
        public static bool CheckIn(Transaction request, string staffUsername)
        {
            log.InfoFormat("Check In TN: {0}", request.TransactionNumber);

            bool updateComplete = false;

            User transactionUser = new User(request.Username);

            // check that the transaction belongs to the current site
            if (Settings.IsSharedServer)
            {
                if (SessionSettings.UserSelectedSite != Sites.GetParentSiteCode(transactionUser.Location))
                {
                    log.InfoFormat(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location);
                    throw new ApplicationException(string.Format(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location));
                }
            }

            if (IsCheckInValid(request) == false)
            {
                log.InfoFormat(Resources.WebResources.InvalidTransactionStatusForCheckIn, request.TransactionNumber, request.TransactionStatus);
                throw new ApplicationException(string.Format(Resources.WebResources.InvalidTransactionStatusForCheckIn, request.TransactionNumber, request.TransactionStatus));
            }

            log.InfoFormat("ESP update for Transaction {0}: Returned", request.TransactionNumber);
            // A null ProcessType falls back to Borrowing. This call comes before the try block, so
            // the ESP update is already recorded even if a later status change throws.
            Utility.AddEspUpdate(request.TransactionNumber, request.ProcessType ?? ProcessType.Borrowing, request.SystemId, request.IllNumber, "Returned");
            
            try
            {
                // 'Checked Out to Customer' and 'In Transit' lead to 'Item Checked In'. A status
                // such as 'Renewal Requested' or 'Renewed by Customer to' a date is neither, and
                // does not start with 'Cancelled', so it gets 'Item Not Picked Up'.
                if (request.TransactionStatus.StartsWith("Checked Out", StringComparison.OrdinalIgnoreCase)
                    || request.TransactionStatus.Equals("In Transit", StringComparison.OrdinalIgnoreCase))
                {
                    Transaction.SetStatus(request.TransactionNumber, "Item Checked In", staffUsername);
                }
                else if (!request.TransactionStatus.StartsWith("Cancelled", StringComparison.OrdinalIgnoreCase))
                {
                    Transaction.SetStatus(request.TransactionNumber, "Item Not Picked Up", staffUsername);
                }

                // Every path through this try block ends here, including the 'Cancelled' prefix
                // case that skips both intermediate statuses.
                Transaction.SetStatus(request.TransactionNumber, "Awaiting Return Label Printing", staffUsername);
                updateComplete = true;
            }
            catch (Exception ilex)
            {
                // A failure after the intermediate status was set leaves the transaction at 'Item
                // Checked In' or 'Item Not Picked Up'.
                log.WarnFormat("Unable to Check In Transaction {0}. [Caught Exception]", request.TransactionNumber);
                if (log.IsDebugEnabled)
                {
                    log.Debug(ilex);
                }
                throw;
            }

            if (!updateComplete && log.IsDebugEnabled)
            {
                log.DebugFormat("TN {0} was not checked in.", request.TransactionNumber);
                log.DebugFormat("Process Type: ", request.ProcessType);
                log.DebugFormat("Request Type: ", request.RequestType);
            }

            return updateComplete;
        }

        /// <summary>
        /// Returns false, without throwing, when renewal is not currently valid or the transaction
        /// belongs to another site. Exceptions from reading settings or from the updates are logged
        /// and rethrown. Settings come per location on a shared server and from the default
        /// customization otherwise. They decide between simply requesting a renewal and extending
        /// the due date at once.
        /// </summary>
        public static bool Renew(Transaction request, string staffUsername)
        {
            try
            {
                // Unlike the other actions, validity is tested before site ownership. A request
                // from another site that is also outside its renewal window is therefore refused
                // without the ownership log.
                if (IsRenewalValid(request) == false)
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Renewal Requests are not currently accepted for TN {0}", request.TransactionNumber);
                    }
                    return false;
                }

                Customization settings = null;
                User transactionUser = null;
                if (Settings.IsSharedServer)
                {
                    transactionUser = new User(request.Username);

                    // check that the transaction belongs to the current site
                    if (Settings.IsSharedServer)
                    {
                        if (SessionSettings.UserSelectedSite != Sites.GetParentSiteCode(transactionUser.Location))
                        {
                            log.InfoFormat(Resources.WebResources.InvalidTransactionOwner, request.TransactionNumber, SessionSettings.UserSelectedSite, transactionUser.Location);
                            return false;
                        }
                    }

                    Sites s = new Sites();
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Retrieving Customization Keys for {0}", transactionUser.Location);
                    }
                    // The settings are read for the transaction user's location, so each site can
                    // have its own renewal keys.
                    settings = Customization.Create(transactionUser.Location);
                }
                else
                {
                    settings = Customization.Create();
                }
                // Caching is switched off on this settings object before the two reads below.
                settings.CacheEnabled = false;

                // DueDate.Value cannot throw here, because IsRenewalValid returned true only when
                // DueDate has a value.
                DateTime currentDueDate = request.DueDate.Value;

                // False is passed as the default, so the manual 'Renewal Requested' path is used
                // unless the key reads true.
                bool automaticRenewals = settings.ReadBoolean("AutomaticRenewals", false);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Automatic renewals set to {0}", automaticRenewals.ToString());
                }

                // If automatic renewals are not set to be processed, update status to "Renewal Requested"
                if (!automaticRenewals)
                {
                    // Only the status changes here, and the due date and RenewalsAllowed stay as
                    // they were.
                    Transaction.SetStatus(request.TransactionNumber, "Renewal Requested", staffUsername);
                }
                else
                {
                    // Get the number of days for the renewal
                    int requestedRenewalDays = settings.ReadInteger("BorrowingRenewalDays", 14);
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Renewal days: DueDate + {0}", requestedRenewalDays);
                    }

                    // establish the new due date
                    DateTime newDueDate = request.DueDate.Value.AddDays(requestedRenewalDays);
                    // With the default BorrowingRenewalDays of 14, a due date on the 1st of a
                    // month becomes the 15th.
                    log.InfoFormat("New due date for transaction {0}: {1}", request.TransactionNumber, newDueDate.ToShortDateString());

                    // Change due date to the new due date
                    Transaction.SetFieldValue(request.TransactionNumber, "DueDate", newDueDate.ToString());

                    // Update renewal flag to 'No' since a renewal will have been processed
                    Transaction.SetFieldValue(request.TransactionNumber, "RenewalsAllowed", "No");
                    // The due date, the flag and the status are three separate updates. A failure
                    // partway leaves the earlier ones applied. Once RenewalsAllowed reads as not
                    // allowed, IsRenewalValid refuses any further renewal.
                    log.InfoFormat("A renewal has been requested on transaction {0}. Renewals are no longer allowed.", request.TransactionNumber);

                    // update transaction status to "Renewed by Customer" with the new due date
                    Transaction.SetStatus(request.TransactionNumber, String.Format("Renewed by Customer to {0}", newDueDate.ToShortDateString()), staffUsername);
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Renewed TN: {0}", request.TransactionNumber);
                }
                // True is returned for both a manual request and an automatic renewal.
                return true;
            }
            catch (Exception renewEx)
            {
                log.WarnFormat("Unable to Renew Transaction {0}. [Caught Exception]", request.TransactionNumber);
                if (log.IsDebugEnabled)
                {
                    log.Debug(renewEx);
                }
                throw;
            }
        }

        /// <summary>
        /// Each value selects one action method in CirculateItem.
        /// </summary>
        public enum CirculationOperation
        {
            CheckOut,
            CheckIn,
            Renew,
            InTransit
        }

        /// <summary>
        /// Passes the staff username from SessionSettings to the chosen action. An enum value
        /// outside the four named members matches no case, and false is returned. Exceptions from
        /// the actions reach the caller unchanged.
        /// </summary>
        public static bool CirculateItem(Transaction request, CirculationOperation operation)
        {
            bool updateComplete = false;

            try
            {
                switch (operation)
                {
                    case CirculationOperation.CheckOut:
                        updateComplete = CheckOut(request, SessionSettings.CurrentStaffUsername);
                        break;

                    case CirculationOperation.CheckIn:
                        updateComplete = CheckIn(request, SessionSettings.CurrentStaffUsername);
                        break;

                    case CirculationOperation.Renew:
                        updateComplete = Renew(request, SessionSettings.CurrentStaffUsername);
                        break;

                    case CirculationOperation.InTransit:
                        updateComplete = MarkInTransit(request, SessionSettings.CurrentStaffUsername);
                        break;
                }
            }
            catch
            {
                throw;
            }

            return updateComplete;
        }

        /// <summary>
        /// The logger is static and named after the declaring type, and every method here shares
        /// it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
