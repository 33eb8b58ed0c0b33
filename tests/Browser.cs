using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace WebCirculation.Tests
{
    /// <summary>
    /// Drives the site as a browser does: follows redirects, keeps cookies, and posts the page's
    /// form back with its hidden fields, the typed values and the clicked control.
    /// </summary>
    public class Browser
    {
        readonly HttpClient http;
        public readonly CookieContainer Cookies = new CookieContainer();
        public Uri Url { get; private set; }
        public string Html { get; private set; }

        public Browser(Site site)
        {
            http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies }) { BaseAddress = new Uri(site.BaseUrl) };
        }

        /// <summary>The page's text with tags dropped and entities decoded.</summary>
        public string Text
        {
            get { return WebUtility.HtmlDecode(Regex.Replace(Html, "<[^>]*>", " ")); }
        }

        public string Page
        {
            get { return Url.Segments.Last(); }
        }

        public Browser Get(string path)
        {
            return Read(http.GetAsync(path).Result);
        }

        public Browser LogOn(string username, string password = "circ123")
        {
            Get("Logon.aspx");
            return Click("ButtonLogin", ("TextBoxUsername", username), ("TextBoxPassword", password));
        }

        /// <summary>
        /// Posts the form as a click on the control whose ID ends the given name: a LinkButton goes
        /// through __EVENTTARGET, a button by its own name and value.
        /// </summary>
        public Browser Click(string id, params (string id, string value)[] typed)
        {
            var form = new Dictionary<string, string>();
            foreach (Match hidden in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                form[Attribute(hidden.Value, "name")] = WebUtility.HtmlDecode(Attribute(hidden.Value, "value") ?? "");
            }
            foreach (var field in typed)
            {
                form[Name(field.id)] = field.value;
            }
            Match postBack = Regex.Match(Html, "__doPostBack\\(&#39;([^&]*?\\$?" + id + ")&#39;|__doPostBack\\('([^']*?\\$?" + id + ")'");
            if (postBack.Success)
            {
                form["__EVENTTARGET"] = postBack.Groups[1].Success && postBack.Groups[1].Value != "" ? postBack.Groups[1].Value : postBack.Groups[2].Value;
                form["__EVENTARGUMENT"] = "";
            }
            else
            {
                string button = Regex.Match(Html, "<input[^>]*name=\"[^\"]*?\\$?" + id + "\"[^>]*>").Value;
                form[Attribute(button, "name")] = WebUtility.HtmlDecode(Attribute(button, "value") ?? "");
            }
            string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            return Read(http.PostAsync(new Uri(Url, action), new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>Clicks the LinkButton that shows the given text.</summary>
        public Browser ClickLink(string text)
        {
            Match link = Regex.Match(Html, "__doPostBack\\((?:'|&#39;)([^'&]*)(?:'|&#39;)[^>]*>" + Regex.Escape(text) + "</a>");
            return Click(Regex.Escape(link.Groups[1].Value));
        }

        /// <summary>The name of the form field whose name ends with the given ID.</summary>
        string Name(string id)
        {
            Match field = Regex.Match(Html, "name=\"([^\"]*?\\$?" + id + ")\"");
            if (!field.Success)
            {
                throw new InvalidOperationException("No field " + id + " on " + Url + ": " + Text);
            }
            return field.Groups[1].Value;
        }

        static string Attribute(string tag, string name)
        {
            Match value = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return value.Success ? value.Groups[1].Value : null;
        }

        Browser Read(HttpResponseMessage response)
        {
            Url = response.RequestMessage.RequestUri;
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }
    }
}
