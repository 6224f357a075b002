/*
 * Helpers that let integration tests drive a running site over HTTP and read or extend its JSON
 * data files. All requests share one client that does not follow redirects, so tests see redirect
 * responses directly. Text and Json build on Send, and Login builds on Json. Seed reads the
 * existing rows through Rows before rewriting the file. Mail and WaitFor poll with fixed sleeps
 * until a result appears or their attempts run out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Raldatro.LocationService.Infrastructure;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APPAPIServices.Tests
{
    /// <summary>
    /// The running site (SITE_URL), its data files and the stand-ins' results.
    /// </summary>
    public static class Site
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        /// <summary>
        /// Climbs five directories up from the test binaries' folder to the repository root;
        /// App_Data and stubs/mail are resolved from here.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string AppData = Path.Combine(Root, "src", "App_Data");
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public static HttpResponseMessage Send(string path, IDictionary<string, string> form = null, HttpContent body = null)
        {
            // An explicit body wins over form; with neither, the request is a GET, otherwise a
            // POST.
            body = body ?? (form == null ? null : new FormUrlEncodedContent(form));
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Url + path) { Content = body };
            // Blocking on Result wraps a send failure in an AggregateException, which WaitFor
            // swallows while the site restarts.
            return client.SendAsync(request).Result;
        }

        public static string Text(string path, IDictionary<string, string> form = null)
        {
            return Send(path, form).Content.ReadAsStringAsync().Result;
        }

        public static JObject Json(string path, IDictionary<string, string> form = null)
        {
            return JObject.Parse(Text(path, form));
        }

        public static string Unique()
        {
            // Twelve hex characters of a new GUID, with no dashes.
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static List<T> Rows<T>()
        {
            var file = Path.Combine(AppData, typeof(T).Name + ".json");
            // The file is named after the type's short name, so Rows<User> reads User.json; a
            // missing file gives an empty list.
            return File.Exists(file) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(file), Extend.JsonSettings) : new List<T>();
        }

        public static void Seed<T>(params T[] rows)
        {
            var all = Rows<T>();
            all.AddRange(rows);
            // Rewrites the whole file with the old and new rows, so seeding an identical row twice
            // stores it twice.
            File.WriteAllText(Path.Combine(AppData, typeof(T).Name + ".json"), JsonConvert.SerializeObject(all, Extend.JsonSettings));
        }

        /// <summary>
        /// Logs in through GetDataService and returns the mds.
        /// </summary>
        public static string Login(string name, string password, string type = "ENTERPRISE")
        {
            // Name and password go into the query string unescaped.
            var answer = Json("/APPAPIServices/GetDataService.aspx?method=loginSystem&LoginName=" + name + "&LoginPassword=" + password + "&LoginType=" + type);
            return (string)answer["data"]["mds"];
        }

        /// <summary>
        /// The text of the first mail in stubs/mail/ that holds the marker, or null after a few seconds.
        /// </summary>
        public static string Mail(string marker)
        {
            var folder = Path.Combine(Root, "stubs", "mail");
            // 50 tries 100 ms apart give about five seconds.
            for (var i = 0; i < 50; i++)
            {
                var text = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(marker)) : null;
                if (text != null) return text;
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>
        /// Polls until the check holds (the site restarts after a Web.config change).
        /// </summary>
        public static bool WaitFor(Func<bool> check)
        {
            // 120 tries 500 ms apart give about a minute; exceptions other than AggregateException
            // escape from check.
            for (var i = 0; i < 120; i++)
            {
                try { if (check()) return true; } catch (AggregateException) { }
                Thread.Sleep(500);
            }
            return false;
        }
    }
}
