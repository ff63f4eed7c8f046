/*
 * Drives the web part end to end: each test starts the site's server on a port of its own, sends
 * plain HTTP GETs and form POSTs, and checks the returned HTML. One test checks the missing-list
 * message before activation and the seven headings after it. The other saves editor settings with
 * Apply, checks that they shape the rendered page and the reopened editor, and checks that
 * changing the list posts back and rebinds the view and field choices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Easy.Announcement.Tests
{
    /// <summary>
    /// Through the page that the README's start command serves; each test has a site of its own,
    /// since the site keeps its web and settings for the life of its server.
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// Prefix of the posted names of the editor part's controls, which sit under the part with
        /// ID WebPart1; '$' separates the parts of an ASP.NET unique name, so names built on it
        /// must match exactly.
        /// </summary>
        private const string Editor = "WebPart1_editorPart1$";

        [Fact]
        public void PageShowsThePublishedAnnouncementsOnceTheFeatureIsActivated()
        {
            // Each test uses a different port, so the two servers, each holding its own web and
            // settings, never clash.
            using (var site = new Site(8190))
            {
                var page = site.Get("");
                Assert.Contains("Unable to locate \"Easy Announcement\" list in current web.", page);

                // Clicking Activate is a POST of the button's name and text plus the page's hidden
                // state fields; the response is the page rendered after activation.
                page = site.Post("", page, "Activate", "Activate feature");
                // Headings are HTML-decoded so that encoded characters compare as plain text;
                // Assert.Equal compares the two sequences in order.
                var titles = Regex.Matches(page, "<h3>(.*?)</h3>").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value));
                Assert.Equal(new[] {
                    "On board a ghost ship",
                    "Oracle lawyer says Google's Android generated $31 bln revenue",
                    "US Dollar - Appreciate or Depreciate?",
                    "More hospital beds to be added even as primary care sector is strengthened",
                    "1 dead in crash involving Metra, vehicle",
                    "Statue of Lenin pulled down in Ukraine's Kharkiv",
                    "Child Growth and Development" }, titles);
            }
        }

        [Fact]
        public void EditorSettingsAreKeptAndRendered()
        {
            using (var site = new Site(8192))
            {
                // With no list to show yet, the editor opens on "(None)" and Apply saves that.
                var editor = site.Get("?edit=1");
                Assert.Contains("<option selected=\"selected\" value=\"(None)\">", editor);
                // Apply runs each editor's ApplyChanges and then stores the part's personalizable
                // properties, which every later request reads back.
                site.Post("?edit=1", editor, Editor + "ListDDL", "(None)", "Apply", "Apply");

                // After activation, the fields picked once the list is chosen are the ones saved.
                site.Post("", site.Get(""), "Activate", "Activate feature");
                // Naming the list drop-down in __EVENTTARGET makes the post a postback raised by
                // that control, so the editor rebinds views and fields for the chosen list before
                // the next post picks from them.
                editor = site.Post("?edit=1", site.Get("?edit=1"), Editor + "ListDDL", "Easy Announcement", "__EVENTTARGET", Editor + "ListDDL");
                // SortByLB is given twice, as a multi-select list box posts one pair per selected
                // item, so Title and PublishDate both become sort keys.
                site.Post("?edit=1", editor,
                    Editor + "ListDDL", "Easy Announcement", Editor + "ViewDDL", "All Items", Editor + "FilterDDL", "EasyCategory",
                    Editor + "SortByLB", "Title", Editor + "SortByLB", "PublishDate", "Apply", "Apply");

                // A fresh GET proves the settings outlive the request: the category choice becomes
                // a filter button and a tile class ("Workspace Safety" to "workspace_safety"), and
                // the sort fields appear lower-cased in the sort data.
                var page = site.Get("");
                Assert.Contains("<button type=\"button\" data-filter=\".workspace_safety\">Workspace Safety</button>", page);
                Assert.Contains("class=\"easy-tile workspace_safety\"", page);
                Assert.Contains("getSortData: {\"title\":\".title\",\"publishdate\":\".publishdate\"}", page);

                editor = site.Get("?edit=1");
                Assert.Contains("<option selected=\"selected\" value=\"EasyCategory\">", editor);

                // Picking another list posts back and rebinds the views and fields to that list.
                editor = site.Post("?edit=1", editor, Editor + "ListDDL", "Documents", "__EVENTTARGET", Editor + "ListDDL");
                // The Documents library's only view is All Documents and it has no EasyCategory
                // field, so these two checks show both drop-downs were rebound.
                Assert.Contains("<option value=\"All Documents\">", editor);
                Assert.DoesNotContain("<option value=\"EasyCategory\">", editor);
            }
        }

        /// <summary>
        /// Runs the README's start command on its own port until disposed.
        /// </summary>
        private class Site : IDisposable
        {
            private readonly Process server;
            private readonly string url;

            public Site(int port)
            {
                url = "http://127.0.0.1:" + port + "/";
                // setsid starts the script as the leader of a new process group whose id is the
                // started process's id, so Dispose can signal the whole group.
                var start = new ProcessStartInfo("setsid", "./start") { UseShellExecute = false };
                start.WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..");
                start.EnvironmentVariables["PORT"] = port.ToString();
                server = Process.Start(start);
                // Polls once a second until a GET succeeds: no response or 502 Bad Gateway means
                // the server is still starting, any other error throws at once, and after 300
                // retries the exception propagates.
                for (int attempt = 0; ; attempt++)
                {
                    try
                    {
                        Get("");
                        return;
                    }
                    catch (WebException e) when (attempt < 300 && (e.Response == null || ((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.BadGateway))
                    {
                        Thread.Sleep(1000);
                    }
                }
            }

            public string Get(string query)
            {
                using (var client = new WebClient())
                    return client.DownloadString(url + query);
            }

            /// <summary>
            /// Posts the page's form back as a browser does: its hidden fields and the given name/value pairs.
            /// </summary>
            public string Post(string query, string page, params string[] fields)
            {
                // fields alternates names and values, so its length must be even.
                var pairs = new List<string>();
                for (int i = 0; i < fields.Length; i += 2)
                    pairs.Add(WebUtility.UrlEncode(fields[i]) + "=" + WebUtility.UrlEncode(fields[i + 1]));
                // The pattern matches only hidden inputs written with type, name and value in that
                // order; values are HTML-decoded from the markup, then URL-encoded for the body.
                foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
                {
                    // A hidden field the caller also names is skipped, so a given __EVENTTARGET
                    // replaces the page's own rather than being sent twice.
                    if (!fields.Contains(hidden.Groups[1].Value))
                        pairs.Add(hidden.Groups[1].Value + "=" + WebUtility.UrlEncode(WebUtility.HtmlDecode(hidden.Groups[2].Value)));
                }
                using (var client = new WebClient())
                {
                    // With this content type ASP.NET reads the body as form fields, which is how
                    // it sees the postback and the clicked button.
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return client.UploadString(url + query, string.Join("&", pairs));
                }
            }

            public void Dispose()
            {
                // A negative id makes kill signal the whole process group and '--' keeps it from
                // being read as an option; the second wait then holds until the server itself has
                // exited.
                Process.Start("kill", "-TERM -- -" + server.Id).WaitForExit();
                server.WaitForExit();
            }
        }
    }
}
