/*
 * Base pages for the web UI. They provide parameter and user-agent helpers and a shared config
 * version. ValidationBase resolves the login session from the mds token before Page_Load runs and
 * writes JSON or JSONP responses.
 */
using System;
using System.Text;
using System.Web.UI;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.LocationService.Infrastructure;
using Raldatro.XMLSystem;
using RaldatroKit.SQLUtlis;

namespace Raldatro.Authe
{
    public class RaldatroWebHttpPage : Page
    {
        protected string Requests(string name)
        {
            // Strips quotes, semicolons and double dashes from the raw request value; a missing
            // parameter stays null.
            return Request[name].ValidateQuery();
        }

        /// <summary>
        /// 客户端系统：ios、android 或 pc
        /// </summary>
        public static string Filter(string userAgent)
        {
            var agent = (userAgent ?? "").ToLower();
            // Apple checks run first, matching by substring on the lowercased agent; null or
            // unmatched agents give pc.
            if (agent.Contains("iphone") || agent.Contains("ipad") || agent.Contains("ios")) return "ios";
            if (agent.Contains("android")) return "android";
            return "pc";
        }
    }

    public class PublicAttribute : RaldatroWebHttpPage
    {
        /// <summary>
        /// Read once, at type initialization, and shared by all pages.
        /// </summary>
        public static string CONFIG_VERSION = XMLAPI.confings("CONFIG_VERSION");
    }

    /// <summary>
    /// 需要登录的页面：Page_Load 前按 mds 取会话，没有时回 401
    /// </summary>
    public class ValidationBase : PublicAttribute
    {
        protected LogingSession LogingSession { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            // Runs before base.OnLoad, so a derived Page_Load only runs with a non-null session.
            // Without a session, the 401 JSON is written and the response ends.
            LogingSession = TokenManags.Get(Requests("mds"));
            if (LogingSession == null)
            {
                Responses(new ResponseData().Fail("未登录或登录已失效", 401).ToJson());
                Response.End();
                return;
            }
            base.OnLoad(e);
        }

        protected void Responses(StringBuilder json)
        {
            Responses(json.ToString());
        }

        protected void Responses(string json)
        {
            // Only a callback that passes the name check wraps the JSON: callback=app.cb gives
            // app.cb({...}). Any other value is dropped and plain JSON is written.
            var callback = Request["callback"].ValidateCallback();
            if (!string.IsNullOrEmpty(callback))
                Response.Write(string.Format("{0}({1})", callback, json));
            else
                Response.Write(json);
        }

        protected string confings(string key)
        {
            return XMLAPI.confings(key);
        }

        protected string lang(string key)
        {
            // Falls back to the key itself when no config entry exists, so a missing translation
            // shows its key.
            return XMLAPI.confings(key) ?? key;
        }
    }
}
