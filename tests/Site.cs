/*
 * Gives the tests their access to the running site, its PostgreSQL database and its delivered
 * mail. Site holds the shared controller and the board member's email, finds the repository root,
 * makes fresh emails and members, runs one-off SQL and waits for mail files. Browser keeps one
 * cookie session against the site on port 8080: Get and Post store the final path and page body,
 * and each Post sends back the hidden fields of the page read last. Tests therefore load a page
 * before posting to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Membersystem.Controller;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Membersystem.Tests
{
    /// <summary>The started site (bash start.sh), its database and its mail, as the tests use them.</summary>
    public static class Site
    {
        /// <summary>
        /// The member signed in as the board and recorded as approver of every member that
        /// AddMember creates.
        /// </summary>
        public const string BoardMember = "bestyrelse@k19svenner.example";
        public static readonly MemberController Members = new MemberController();

        public static string Root
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        /// <summary>
        /// "m" plus 12 hex characters of a new GUID, so each call gives an unused address.
        /// </summary>
        public static string NewEmail() => "m" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";

        /// <summary>Adds a member through the controller and returns its email.</summary>
        public static string AddMember(string name, string memberType = "Medlem")
        {
            var email = NewEmail();
            // AddMember reports success with "approved"; every member gets the same address, zip
            // 8000 and birthday.
            Assert.Equal("approved", Members.AddMember(name, email, "1990-05-01", "22334455", "Vej 1", "Aarhus C",
                "8000", memberType, BoardMember, null));
            return email;
        }

        public static object Scalar(string sql, params object[] values)
        {
            // Opens its own Npgsql connection, so results carry PostgreSQL's types, for example a
            // long for COUNT.
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=membersystem;Username=membersystem;Password=membersystem"))
            {
                connection.Open();
                var command = new NpgsqlCommand(sql, connection);
                // Values bind by position to @p0, @p1 and onward.
                for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }

        /// <summary>The parts of the one mail with this subject to this address, decoded, by their headers.</summary>
        public static Dictionary<string, byte[]> Mail(string to, string subject)
        {
            // Polls the mail/new folder up to 50 times, 100 ms apart, so a mail has about five
            // seconds to arrive.
            for (var i = 0; i < 50; i++)
            {
                var mail = Directory.GetFiles(Path.Combine(Root, "mail", "new")).Select(File.ReadAllText)
                    .FirstOrDefault(m => m.Contains("\nTo: " + to) && m.Contains("\nSubject: " + subject));
                if (mail != null)
                {
                    var boundary = Regex.Match(mail, "boundary=\"?([^\"\\r\\n]+)").Groups[1].Value;
                    // Splitting at "--" plus the boundary leaves a preamble, which Skip drops,
                    // then the parts; each part splits at its first blank line into headers and
                    // body. The closing "--" piece has no blank line and is dropped. Every body
                    // must be base64.
                    return mail.Split(new[] {"--" + boundary}, StringSplitOptions.None).Skip(1)
                        .Select(part => part.Split(new[] {"\n\n", "\r\n\r\n"}, 2, StringSplitOptions.None))
                        .Where(part => part.Length == 2)
                        .ToDictionary(part => part[0], part => Convert.FromBase64String(part[1]));
                }
                Thread.Sleep(100);
            }
            throw new Exception("no mail '" + subject + "' to " + to);
        }
    }

    /// <summary>A browser's session on the site: it posts a page's form back with its hidden fields.</summary>
    public class Browser
    {
        /// <summary>
        /// The cookie container keeps the session cookie, so a sign-in holds for later requests
        /// from this Browser.
        /// </summary>
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler {CookieContainer = new CookieContainer()})
            {BaseAddress = new Uri("http://127.0.0.1:8080/")};

        public string Url { get; set; }
        public string Page { get; set; }

        public Browser Get(string path)
        {
            return Read(_client.GetAsync(path).Result);
        }

        public Browser Post(params string[] fields)
        {
            // Collects hidden inputs written as name, id, value in that order, such as ASP.NET's
            // view state, from the last page.
            var form = Regex.Matches(Page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Fields come as name/value pairs: "Price", "100" sets Price to 100, overriding a
            // hidden field of that name.
            for (var i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
            return Read(_client.PostAsync(Url, new FormUrlEncodedContent(form)).Result);
        }

        public string Call(string path, string json)
        {
            // Returns the raw response body and leaves Url and Page as they were.
            return _client.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).Result
                .Content.ReadAsStringAsync().Result;
        }

        public Browser SignIn(string email)
        {
            return Get("Default.aspx").Post("Email", email, "SignIn", "Log ind");
        }

        private Browser Read(HttpResponseMessage response)
        {
            // The request message is the last one after redirects, so Url is where the site
            // finally sent the browser.
            Url = response.RequestMessage.RequestUri.AbsolutePath;
            Page = response.Content.ReadAsStringAsync().Result;
            return this;
        }
    }
}
