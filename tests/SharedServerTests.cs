/*
 * End-to-end tests of site selection and site scoping, each driving the web app through a Browser
 * that logs on, clicks controls and reads back pages, then checking the page text, the URL or
 * values read through the Site helpers. SharedServerTests gets one SharedServer from an xUnit
 * collection fixture, so its tests share one running site and its data. The other two classes each
 * build their own Site inside a using block and dispose it when the test ends.
 */
using System.IO;
using Xunit;

namespace WebCirculation.Tests
{
    /// <summary>
    /// Binds the name used by [Collection] to the SharedServer fixture; xUnit creates it once and
    /// hands the same instance to every class in the collection.
    /// </summary>
    [CollectionDefinition("shared server")]
    public class SharedServerCollection : ICollectionFixture<SharedServer>
    {
    }

    /// <summary>Site selection and site scoping on a shared server.</summary>
    [Collection("shared server")]
    public class SharedServerTests
    {
        readonly Site site;

        /// <summary>
        /// The fixture is kept as a Site, the type Browser and the Status helper are used through.
        /// </summary>
        public SharedServerTests(SharedServer site)
        {
            this.site = site;
        }

        [Fact]
        public void GlobalStaffChangesSite()
        {
            var browser = new Browser(site).LogOn("global");
            // Global staff start on ILL, and the header shows that site.
            Assert.Contains("Change Site (ILL)", browser.Text);
            // The change-site page lists one link per site, and ClickLink posts back the one whose
            // text is LAW.
            browser.Click("changeSiteLink");
            Assert.Equal("ChangeSite.aspx", browser.Page, true);
            Assert.Contains(">ILL</a>", browser.Html);
            browser.ClickLink("LAW");
            Assert.Equal("Default.aspx", browser.Page, true);
            Assert.Contains("Change Site (LAW)", browser.Text);
            // A patron search with a single hit redirects straight to that patron's page, so the
            // query names the user found under LAW.
            browser.Click("ButtonSearchUsers", ("TextBoxCriteriaUsers", "Lawson"));
            Assert.Equal("?Username=lawpat", browser.Url.Query);
            // Reloads the home page before posting, so the renew box and button are read from a
            // fresh form.
            browser.Get("Default.aspx").Click("ButtonRenew", ("TextBoxRenewTransaction", "2021"));
            Assert.Contains("Successfully processed Renewal for Transaction 2021", browser.Text);
            Assert.Equal("Renewal Requested", site.Status(2021));
        }

        [Fact]
        public void AnotherSitesRequestIsRefused()
        {
            // Logged on under ILL, checking out LAW's transaction is refused with a message naming
            // both sites, and the status is unchanged.
            var browser = new Browser(site).LogOn("global").Click("ButtonCheckOut", ("TextBoxCheckOutTransaction", "2020"));
            Assert.Contains("Transaction 2020 does not belong to a customer of ILL. 2020 belongs to LAWB.", browser.Text);
            Assert.Equal("Awaiting Customer Contact", site.Status(2020));
            // A search for another site's transaction stays on Default.aspx instead of opening the
            // request.
            browser.Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "2020"));
            Assert.Equal("Default.aspx", browser.Page, true);
            // 2022 belongs to the site's own account row, which searches leave out.
            browser.Click("ButtonSearchRequests", ("TextBoxCriteriaRequests", "2022"));
            Assert.Equal("Default.aspx", browser.Page, true);
        }

        [Fact]
        public void SiteStaffIsPinnedToItsSite()
        {
            var browser = new Browser(site).LogOn("lawdesk");
            Assert.Contains("Change Site (LAW)", browser.Text);
            // Entities are turned back into apostrophes first, so the postback call is caught
            // whichever quoting the page used.
            Assert.DoesNotContain("$changeSiteLink'", browser.Html.Replace("&#39;", "'"));
            // Asking for the change-site page directly sends site staff back home.
            Assert.Equal("Default.aspx", browser.Get("ChangeSite.aspx").Page, true);
        }
    }

    /// <summary>With no site schemas found, no site is selected and the default Users table is read.</summary>
    public class SharedServerWithoutSitesTests
    {
        [Fact]
        public void PatronSearchAndPatronPageReadTheDefaultUsers()
        {
            string data = File.ReadAllText(Path.Combine(Site.Root, "tests", "data.sql"));
            string file = Path.GetTempFileName();
            // Keeps the seed script up to its first CREATE SCHEMA, so the site is built without
            // site schemas; the script must contain that text, since IndexOf returning -1 makes
            // Substring throw.
            File.WriteAllText(file, data.Substring(0, data.IndexOf("CREATE SCHEMA")));
            using (var site = new Site(true, data: file))
            {
                var browser = new Browser(site).LogOn("global").Click("ButtonSearchUsers", ("TextBoxCriteriaUsers", "Historian"));
                Assert.Contains("ViewUser.aspx?Username=jsmith", browser.Html);
                Assert.Contains("Smith, Jane", browser.Get("ViewUser.aspx?Username=jsmith").Text);
            }
            // The temp file is deleted after the site is disposed, and only when the assertions
            // pass.
            File.Delete(file);
        }
    }

    /// <summary>A missing Logon.dbc is only logged; the logon then fails to connect.</summary>
    public class MissingLogonDbcTests
    {
        [Fact]
        public void LogOnReportsConnectionError()
        {
            using (var site = new Site(false, false))
            {
                // The logon page shows the connection error, and the site log records that
                // logon.dbc wasn't found.
                Assert.Contains("Connection Error", new Browser(site).LogOn("desk").Text);
                Assert.Contains("ERROR: Unable to find logon.dbc", site.Log);
            }
        }
    }
}
