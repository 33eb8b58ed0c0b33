/*
 * End-to-end tests against one single-site server, shared through the "single site" xUnit
 * collection fixture, so every class here sees the same running site and database. Each test opens
 * a fresh Browser, logs on (mostly as desk), clicks controls or requests pages, and checks the
 * resulting page name, URL query, HTML or text. Database effects are checked through the Site
 * helpers Status, Scalar and Column. Tests that write use transactions or users that no other test
 * here writes to. The only test that adds customization rows removes them again in a finally
 * block.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace WebCirculation.Tests
{
    /// <summary>
    /// Binds the collection name to the SingleSite fixture, so all four classes below get the same
    /// instance.
    /// </summary>
    [CollectionDefinition("single site")]
    public class SingleSiteCollection : ICollectionFixture<SingleSite>
    {
    }

    /// <summary>Signing on and off, passwords, session and logging.</summary>
    [Collection("single site")]
    public class LogonTests
    {
        readonly Site site;

        /// <summary>
        /// xUnit passes the shared SingleSite, which is stored as a Site.
        /// </summary>
        public LogonTests(SingleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void SignedOutPageLeadsToLogon()
        {
            // Browser records the URL after HttpClient has followed redirects, so a page requested
            // while signed out is reported as Logon.aspx.
            Assert.Equal("Logon.aspx", new Browser(site).Get("ViewUser.aspx?Username=jsmith").Page, true);
        }

        [Fact]
        public void LogOnWithRightPasswordOpensHome()
        {
            Assert.Equal("Default.aspx", new Browser(site).LogOn("desk").Page, true);
            // Username matching ignores case: DESK opens the same home page.
            Assert.Equal("Default.aspx", new Browser(site).LogOn("DESK").Page, true);
        }

        [Theory]
        [InlineData("desk", "wrong", "Incorrect Password")]
        [InlineData("nobody", "circ123", "Unknown Username")]
        [InlineData("noaccess", "circ123", "Unauthorized Access")]
        [InlineData("nopass", "", "Unable to validate password")]
        public void LogOnRefusals(string username, string password, string message)
        {
            // Each refusal stays on Logon.aspx with its message; the nopass case posts an empty
            // password.
            var browser = new Browser(site).LogOn(username, password);
            Assert.Equal("Logon.aspx", browser.Page, true);
            Assert.Contains(message, browser.Text);
        }

        [Fact]
        public void LogOffSignsOut()
        {
            var browser = new Browser(site).LogOn("desk").Click("logoffLink");
            Assert.Equal("Logon.aspx", browser.Page, true);
            // Requesting the home page again after logoff redirects to logon, which shows the
            // sign-out outlasts the one response.
            Assert.Equal("Logon.aspx", browser.Get("Default.aspx").Page, true);
        }

        [Fact]
        public void ChangePasswordStoresTheNewOneEncrypted()
        {
            var browser = new Browser(site).LogOn("pwuser").Click("changePasswordLink");
            Assert.Equal("ChangePassword.aspx", browser.Page, true);
            // A mismatched confirmation and then an empty pair are each refused, and the browser
            // stays on the change page.
            browser.Click("ChangePasswordButton", ("TextBoxPassword", "new456"), ("TextBoxConfirmPassword", "other"));
            Assert.Equal("ChangePassword.aspx", browser.Page, true);
            browser.Click("ChangePasswordButton", ("TextBoxPassword", ""), ("TextBoxConfirmPassword", ""));
            Assert.Equal("ChangePassword.aspx", browser.Page, true);
            // After both refusals the column must still equal this fixed text, so neither attempt
            // wrote a password.
            Assert.Equal("xJMN/rV5nZol+zUXhaWWIS6yt4ARMzA/krdmujo3fgK=", site.Scalar("SELECT Password FROM Staff WHERE Username = 'pwuser'"));

            browser.Click("ChangePasswordButton", ("TextBoxPassword", "new456"), ("TextBoxConfirmPassword", "new456"));
            Assert.Equal("Default.aspx", browser.Page, true);
            // The expected column is Base64 of the SHA-256 hash of the UTF-8 bytes of the new
            // password.
            string stored = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("new456")));
            Assert.Equal(stored, site.Scalar("SELECT Password FROM Staff WHERE Username = 'pwuser'"));
            // The default circ123 that LogOn sends now fails, and only the new password opens
            // home.
            Assert.Contains("Incorrect Password", new Browser(site).LogOn("pwuser").Text);
            Assert.Equal("Default.aspx", new Browser(site).LogOn("pwuser", "new456").Page, true);
        }

        [Fact]
        public void LostSessionSignsOut()
        {
            var browser = new Browser(site).LogOn("desk");
            // Marking the session cookie expired in the container keeps it from being sent, so the
            // next request looks like one whose session is lost.
            browser.Cookies.GetCookies(new Uri(site.BaseUrl))["ASP.NET_SessionId"].Expired = true;
            browser.Get("Default.aspx");
            Assert.Equal("Logon.aspx", browser.Page, true);
            // The redirect to logon carries ReturnUrl, and the .ASPXAUTH cookie is gone from the
            // container afterwards.
            Assert.Contains("ReturnUrl", browser.Url.Query);
            Assert.Null(browser.Cookies.GetCookies(new Uri(site.BaseUrl))[".ASPXAUTH"]);
        }

        [Fact]
        public void LogConfigLogsAndUnhandledErrorsAreFatal()
        {
            var browser = new Browser(site).LogOn("desk");
            // The logon writes this line into the site log.
            Assert.Contains("desk successfully logged in.", site.Log);
            // 999999 is refused elsewhere as not a valid Transaction Number; opening its request
            // page directly must log a FATAL entry from Global.
            browser.Get("ViewRequest.aspx?TransactionNumber=999999");
            Assert.Contains("FATAL RalbeTec.ILLiad.WebCirculation.Global An unhandled exception", site.Log);
        }
    }

    /// <summary>The two searches on the home page.</summary>
    [Collection("single site")]
    public class SearchTests
    {
        readonly Site site;

        /// <summary>
        /// Gets the shared SingleSite from the collection fixture.
        /// </summary>
        public SearchTests(SingleSite site)
        {
            this.site = site;
        }

        [Fact]
        public void RequestSearch()
        {
            var browser = new Browser(site).LogOn("desk");
            // The term matches 2030 and 2031 but not 2032, so the home page lists links to the
            // first two only.
            browser.Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "Search Alpha"));
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("ViewRequest.aspx?TransactionNumber=2030", browser.Html);
            Assert.Contains("ViewRequest.aspx?TransactionNumber=2031", browser.Html);
            Assert.DoesNotContain("ViewRequest.aspx?TransactionNumber=2032", browser.Html);
            Assert.Contains("Search Alpha One", browser.Get("ViewRequest.aspx?TransactionNumber=2030").Text);
        }

        [Fact]
        public void RequestSearchOneMatchOpensIt()
        {
            var browser = new Browser(site).LogOn("desk");
            // A single hit redirects to its request page, whether it matches by number or by words
            // from the title.
            browser.Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "2031"));
            Assert.Equal("ViewRequest.aspx", browser.Page, true);
            Assert.Equal("?TransactionNumber=2031", browser.Url.Query);
            browser.Get("Default.aspx").Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "Alpha One"));
            Assert.Equal("?TransactionNumber=2030", browser.Url.Query);
            // 2032 doesn't redirect to its request page; the browser stays on Default.aspx.
            browser.Get("Default.aspx").Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "2032"));
            Assert.Equal("Default.aspx", browser.Page, true);
        }

        [Fact]
        public void PatronSearch()
        {
            var browser = new Browser(site).LogOn("desk");
            browser.Click("ButtonSearchUsers", ("TextBoxCriteriaUsers", "Geology"));
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("ViewUser.aspx?Username=fcount", browser.Html);
            // The pattern finds the row for the username and requires a cell holding exactly 2
            // before that row's </tr> (0 for gzero below); newlines are replaced first because .
            // doesn't match them.
            Assert.Matches("fcount(?:(?!</tr>).)*>\\s*2\\s*<", browser.Html.Replace("\n", " "));
            Assert.Matches("gzero(?:(?!</tr>).)*>\\s*0\\s*<", browser.Html.Replace("\n", " "));
            // Noton has a single match, so the search redirects to enot's page.
            browser.Click("ButtonSearchUsers", ("TextBoxCriteriaUsers", "Noton"));
            Assert.Equal("ViewUser.aspx", browser.Page, true);
            Assert.Equal("?Username=enot", browser.Url.Query);
        }

        [Fact]
        public void PatronSearchNeverListsDisavowed()
        {
            var browser = new Browser(site).LogOn("desk");
            browser.Click("ButtonSearchUsers", ("TextBoxCriteriaUsers", "Historian"));
            Assert.Contains("ViewUser.aspx?Username=jsmith", browser.Html);
            Assert.Contains("ViewUser.aspx?Username=bjones", browser.Html);
            // dgone must not appear anywhere in the HTML, not only as a link.
            Assert.DoesNotContain("dgone", browser.Html);
        }

        [Fact]
        public void BlankSearchesShowTheMessage()
        {
            var browser = new Browser(site).LogOn("desk");
            // Whitespace-only and empty criteria give the same message for both search boxes.
            browser.Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "  "));
            Assert.Contains("is not a valid search for a Transaction or Username", browser.Text);
            browser.Click("ButtonSearchUsers", ("TextBoxCriteriaUsers", ""));
            Assert.Contains("is not a valid search for a Transaction or Username", browser.Text);
        }
    }

    /// <summary>The master page's quick tasks.</summary>
    [Collection("single site")]
    public class QuickTaskTests
    {
        readonly Site site;

        public QuickTaskTests(SingleSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Runs one quick task in a new browser logged on as desk: it types into one box and clicks
        /// one button, then returns the browser on the page reached after the postback and any
        /// redirect.
        /// </summary>
        Browser Quick(string button, string box, string input)
        {
            return new Browser(site).LogOn("desk").Click(button, (box, input));
        }

        Browser CheckOut(string input)
        {
            return Quick("ButtonCheckOut", "TextBoxCheckOutTransaction", input);
        }

        [Fact]
        public void CheckOutLoan()
        {
            Assert.Contains("Successfully Checked Out transaction #2001", CheckOut("2001").Text);
            Assert.Equal("Checked Out to Customer", site.Status(2001));
            // Exactly one tracking row is expected, and its ChangedBy is the logged-on staff name.
            Assert.Equal(new[] { "desk" }, site.Column("SELECT ChangedBy FROM Tracking WHERE TransactionNumber = 2001"));
            Assert.Contains("Successfully Checked Out transaction #2018", CheckOut("2018").Text);
        }

        [Fact]
        public void CheckOutArticleFinishesIt()
        {
            Assert.Contains("Successfully Checked Out transaction #2002", CheckOut("2002").Text);
            // An article check out writes two tracking rows in this order and leaves the request
            // finished.
            Assert.Equal(new[] { "Article Picked Up", "Request Finished" }, site.Column("SELECT ChangedTo FROM Tracking WHERE TransactionNumber = 2002"));
            Assert.Equal("Request Finished", site.Status(2002));
        }

        [Fact]
        public void CheckOutRefusals()
        {
            // A finished request, a non-numeric value and an unknown number each give their own
            // message.
            Assert.Contains("Transaction 2013 status is \"Request Finished\". Check Out only", CheckOut("2013").Text);
            Assert.Contains("abc is not a valid Transaction Number", CheckOut("abc").Text);
            Assert.Contains("999999 is not a valid Transaction Number", CheckOut("999999").Text);
            // 2006 doesn't check out: the click lands on its request page with the clearance
            // warning, and its status stays the same.
            var blocked = CheckOut("2006");
            Assert.Equal("ViewRequest.aspx", blocked.Page, true);
            Assert.Contains("Beware setting a user as cleared to borrow!", blocked.Text);
            Assert.Equal("Awaiting Customer Contact", site.Status(2006));
        }

        [Fact]
        public void CheckIn()
        {
            var browser = Quick("ButtonCheckIn", "TextBoxCheckInTransaction", "2003");
            Assert.Contains("Successfully Checked In transaction #2003", browser.Text);
            // Check-in writes two tracking rows, both by desk, and one EspUpdates row whose Action
            // is Returned.
            Assert.Equal(new[] { "Item Checked In", "Awaiting Return Label Printing" }, site.Column("SELECT ChangedTo FROM Tracking WHERE TransactionNumber = 2003"));
            Assert.Equal(new[] { "desk", "desk" }, site.Column("SELECT ChangedBy FROM Tracking WHERE TransactionNumber = 2003"));
            Assert.Equal(new[] { "Returned" }, site.Column("SELECT Action FROM EspUpdates WHERE TransactionNumber = 2003"));
            Assert.Equal("Awaiting Return Label Printing", site.Status(2003));
        }

        [Fact]
        public void CheckInOfRenewalRequestedIsNotPickedUp()
        {
            Quick("ButtonCheckIn", "TextBoxCheckInTransaction", "2004");
            // For 2004 the first tracking row reads Item Not Picked Up instead of the Item Checked
            // In seen for 2003.
            Assert.Equal(new[] { "Item Not Picked Up", "Awaiting Return Label Printing" }, site.Column("SELECT ChangedTo FROM Tracking WHERE TransactionNumber = 2004"));
        }

        [Fact]
        public void CheckInAndInTransitRefusals()
        {
            // 2013 is finished, so both tasks are refused with messages stating their status
            // rules.
            Assert.Contains("Check In is only available when status is", Quick("ButtonCheckIn", "TextBoxCheckInTransaction", "2013").Text);
            Assert.Contains("Mark In Transit is available when status is", Quick("ButtonMarkInTransit", "TextBoxMarkInTransitTransaction", "2013").Text);
            foreach (var quick in new[] { ("ButtonCheckIn", "TextBoxCheckInTransaction"), ("ButtonMarkInTransit", "TextBoxMarkInTransitTransaction") })
            {
                // For 2005 both tasks stop on its request page with the verify message instead of
                // acting; the final asserts show neither 2005 nor 2013 changed status.
                var pieces = Quick(quick.Item1, quick.Item2, "2005");
                Assert.Equal("ViewRequest.aspx", pieces.Page, true);
                Assert.Contains("Please VERIFY THAT ALL TRANSACTIONS HAVE BEEN CHECKED.OUT", pieces.Text);
            }
            Assert.Equal("Checked Out to Customer", site.Status(2005));
            Assert.Equal("Request Finished", site.Status(2013));
        }

        [Fact]
        public void AutomaticRenewal()
        {
            var browser = Quick("ButtonRenew", "TextBoxRenewTransaction", "2007");
            Assert.Contains("Successfully processed Renewal for Transaction 2007", browser.Text);
            // DueDate is parsed with the invariant culture, so the check doesn't depend on the
            // test machine's locale; the renewal moves it to 24 January 2027.
            DateTime due = DateTime.Parse(site.Scalar("SELECT DueDate FROM Transactions WHERE TransactionNumber = 2007"), CultureInfo.InvariantCulture);
            Assert.Equal(new DateTime(2027, 1, 24), due.Date);
            // The request page shows the same date as 01/24/2027.
            Assert.Matches(@"Due date\s+01/24/2027\s+Renewals allowed", browser.Get("ViewRequest.aspx?TransactionNumber=2007").Text);
            Assert.Equal("No", site.Scalar("SELECT RenewalsAllowed FROM Transactions WHERE TransactionNumber = 2007"));
            Assert.StartsWith("Renewed by Customer to ", site.Status(2007));
            // RenewalsAllowed is now No, so a second renewal of 2007 is refused.
            Assert.Contains("Renewals are not accepted for transaction 2007", Quick("ButtonRenew", "TextBoxRenewTransaction", "2007").Text);
        }

        [Fact]
        public void RenewalRefusals()
        {
            // 2008 and 2009 are refused for different reasons: renewals not accepted, or not
            // allowed at this time.
            string notAllowed = Quick("ButtonRenew", "TextBoxRenewTransaction", "2008").Text;
            Assert.Contains("Transaction 2008 is not eligible for Renewal", notAllowed);
            Assert.Contains("Renewals are not accepted for transaction 2008", notAllowed);
            string outside = Quick("ButtonRenew", "TextBoxRenewTransaction", "2009").Text;
            Assert.Contains("Transaction 2009 is not eligible for Renewal", outside);
            Assert.Contains("Renewals are not allowed at this time", outside);
            // 2010 goes to its request page with the clearance warning instead of renewing.
            var blocked = Quick("ButtonRenew", "TextBoxRenewTransaction", "2010");
            Assert.Equal("ViewRequest.aspx", blocked.Page, true);
            Assert.Contains("Beware setting a user as cleared to borrow!", blocked.Text);
            // Distinct collapses the three statuses, so the one-element expectation means all
            // three are still Checked Out to Customer.
            Assert.Equal(new[] { "Checked Out to Customer" }, new[] { 2008, 2009, 2010 }.Select(site.Status).Distinct());
        }

        [Fact]
        public void MarkInTransit()
        {
            Assert.Contains("Successfully marked transaction #2012 as In Transit", Quick("ButtonMarkInTransit", "TextBoxMarkInTransitTransaction", "2012").Text);
            Assert.Equal("In Transit", site.Status(2012));
        }

        [Fact]
        public void MarkInTransitForBlockedPatronWarnsAndMarks()
        {
            // Unlike check out and renew, marking 2011 in transit still succeeds despite the
            // warning and stays on Default.aspx.
            var browser = Quick("ButtonMarkInTransit", "TextBoxMarkInTransitTransaction", "2011");
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("Beware setting a user as cleared to borrow!", browser.Text);
            Assert.Contains("Successfully marked transaction #2011 as In Transit", browser.Text);
            Assert.Equal("In Transit", site.Status(2011));
        }
    }

    /// <summary>The request and patron pages and the customization switches.</summary>
    [Collection("single site")]
    public class PageTests
    {
        readonly Site site;

        public PageTests(SingleSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// A button counts as offered when a postback target ending in $name is followed by a
        /// closing quote, written raw or entity-encoded.
        /// </summary>
        static bool Offered(Browser browser, string button)
        {
            return browser.Html.Contains("$" + button + "'") || browser.Html.Contains("$" + button + "&#39;");
        }

        [Fact]
        public void ViewRequestRunsTheButtonAndReturnsHome()
        {
            // 2014's page shows its title, the desk and the cleared label, and offers check out
            // but not check in.
            var browser = new Browser(site).LogOn("desk").Get("ViewRequest.aspx?TransactionNumber=2014");
            Assert.Contains("Unique Zebra Title", browser.Text);
            Assert.Contains("Main Library Desk", browser.Text);
            Assert.Contains("User in Cleared Group.", browser.Text);
            Assert.True(Offered(browser, "ButtonTransactionCheckOut"));
            Assert.False(Offered(browser, "ButtonTransactionCheckIn"));
            // The page's own check-out button performs the check out and returns home with the
            // result message.
            browser.Click("ButtonTransactionCheckOut");
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("Successfully Checked Out transaction #2014", browser.Text);
            Assert.Equal("Checked Out to Customer", site.Status(2014));
        }

        [Fact]
        public void ViewRequestReturnsToThePatronPage()
        {
            // After visiting the patron page first, the request page's action returns to that
            // patron, with the same username in the query.
            var browser = new Browser(site).LogOn("desk").Get("ViewUser.aspx?Username=jsmith").Get("ViewRequest.aspx?TransactionNumber=2015");
            browser.Click("ButtonTransactionCheckIn");
            Assert.Equal("ViewUser.aspx", browser.Page, true);
            Assert.Equal("?Username=jsmith", browser.Url.Query);
            Assert.Contains("Successfully Checked In transaction #2015", browser.Text);
        }

        [Fact]
        public void ViewRequestRefusals()
        {
            // A request page without a number, or for 2013, sends the browser home with a message;
            // 2013 is rejected here as not a valid Transaction Number.
            var browser = new Browser(site).LogOn("desk").Get("ViewRequest.aspx");
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("Empty is not a valid Transaction Number", browser.Text);
            browser.Get("ViewRequest.aspx?TransactionNumber=2013");
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("2013 is not a valid Transaction Number", browser.Text);
        }

        [Fact]
        public void CirculationBlockDisablesCheckOutAndRenew()
        {
            // 2017's patron is in the disavowed group: renew isn't offered, check in still is, and
            // 2006 offers no check out.
            var browser = new Browser(site).LogOn("desk").Get("ViewRequest.aspx?TransactionNumber=2017");
            Assert.Contains("User in Disavowed Group.", browser.Text);
            Assert.Contains("Beware setting a user as cleared to borrow!", browser.Text);
            Assert.False(Offered(browser, "ButtonTransactionRenew"));
            Assert.True(Offered(browser, "ButtonTransactionCheckIn"));
            Assert.False(Offered(browser.Get("ViewRequest.aspx?TransactionNumber=2006"), "ButtonTransactionCheckOut"));
        }

        [Fact]
        public void ViewPatron()
        {
            // jsmith's page links 2005 but not 2013, and the patron page without a Username goes
            // home.
            var browser = new Browser(site).LogOn("desk").Get("ViewUser.aspx?Username=jsmith");
            Assert.Contains("Smith", browser.Text);
            Assert.Contains("Main Library Desk", browser.Text);
            Assert.Contains("User in Cleared Group.", browser.Text);
            Assert.Contains("ViewRequest.aspx?TransactionNumber=2005", browser.Html);
            Assert.DoesNotContain("ViewRequest.aspx?TransactionNumber=2013", browser.Html);
            Assert.Equal("Default.aspx", browser.Get("ViewUser.aspx").Page, true);
        }

        [Theory]
        [InlineData("bjones", "User in Blocked Group.")]
        [InlineData("cnew", "User in New Group.")]
        [InlineData("enot", "User in Not Cleared Group.")]
        public void ClearedLabel(string username, string label)
        {
            // Each username shows its group label on the patron page.
            Assert.Contains(label, new Browser(site).LogOn("desk").Get("ViewUser.aspx?Username=" + username).Text);
        }

        [Fact]
        public void SwitchesHideQuickTasksAndButtons()
        {
            string[] keys = { "WebCircEnableCheckOut", "WebCircEnableCheckIn", "WebCircEnableRenew", "WebCircEnableMarkInTransit" };
            foreach (string key in keys)
            {
                // Adds a No row for each quick-task switch with an empty NVTGC; Scalar runs the
                // statement with @p0 bound to the key.
                site.Scalar("INSERT INTO Customization (CustKey, NVTGC, Value) VALUES (@p0, '', 'No')", key);
            }
            try
            {
                var browser = new Browser(site).LogOn("desk");
                foreach (string button in new[] { "ButtonCheckOut", "ButtonCheckIn", "ButtonRenew", "ButtonMarkInTransit" })
                {
                    // Home-page buttons appear as name="...$ButtonX"; the closing double quote
                    // keeps a longer name from matching.
                    Assert.DoesNotContain("$" + button + "\"", browser.Html);
                }
                browser.Get("ViewRequest.aspx?TransactionNumber=2031");
                foreach (string button in new[] { "ButtonTransactionCheckOut", "ButtonTransactionCheckIn", "ButtonTransactionRenew", "ButtonTransactionMarkInTransit" })
                {
                    // On the request page no action button name may appear at all.
                    Assert.DoesNotContain(button, browser.Html);
                }
            }
            finally
            {
                // The rows are deleted in finally, even when an assertion fails, because the other
                // classes share this database.
                foreach (string key in keys)
                {
                    site.Scalar("DELETE FROM Customization WHERE CustKey = @p0", key);
                }
            }
            // After cleanup a fresh logon shows the check-out button again.
            Assert.Contains("$ButtonCheckOut\"", new Browser(site).LogOn("desk").Html);
        }

        [Fact]
        public void SingleSiteHasNoChangeSite()
        {
            var browser = new Browser(site).LogOn("desk");
            // A single site has no change-site link, and its page redirects home.
            Assert.DoesNotContain("changeSiteLink", browser.Html);
            Assert.Equal("Default.aspx", browser.Get("ChangeSite.aspx").Page, true);
        }
    }
}
