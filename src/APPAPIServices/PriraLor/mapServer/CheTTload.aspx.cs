/*
 * Builds a JavaScript snippet for the map page named by the "page" request parameter and sends it
 * back through base.Responses. tracking and playback each set constant variables from
 * configuration, the session and the request. They then add service settings from loaderManage and
 * a single document.write call that loads language, mapping and library scripts. playback also
 * adds a dynamic load script and an AFTER_PRELOAD list.
 */
using Raldatro.Authe;
using Raldatro.XMLSystem;
using Raldatro.GpsBasicsBll;
using System;
using System.Text;
namespace Raldatro.APPAPIServices.PriraLor.mapServer
{
    public class CheTTload : ValidationBase
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {

            // Any value other than "tracking" or "playback", including a missing parameter, falls
            // through the switch and nothing is written.
            string page = base.Request["page"];

            switch (page)
            {
                case "tracking":
                    tracking();
                    break;
                case "playback":
                    playback();
                    break;

            }
        }
        //地图主页
        void tracking()
        {
            string lang = base.Request["lang"];
            string mapType = base.Request["mapType"].ToUpper();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //常量部分

            sb.Append("var SIGN='';");
            sb.Append("var IS_LOCAL='true';");
            sb.Append("var IS_CLIENT=false;");
            // int.Parse throws unless the configured value is an integer, and the parsed value is
            // written back as a bare numeric literal.
            sb.Append("var off_line_time = " + int.Parse(XMLAPI.confings("OFF_LINE_TIME")).ToString() + ";");
            sb.Append("var static_seconds = " + int.Parse(XMLAPI.confings("static_seconds")).ToString() + ";");
            sb.Append("var LOCAL_LOGO_URL='';var mds = '" + this.LogingSession.mds + "';");
            sb.Append("var CLIENT_IP='" + base.Request.ServerVariables.Get("Remote_Addr").ToString() + "';");
            loaderManage bll = new loaderManage();
            string url = this.LogingSession.loginUrl;
            // The service configuration comes from the request's lang and the session's login URL,
            // and is appended exactly as returned.
            sb.Append(bll.serviceConfig(lang, url));
            // The language script is chosen here from the session's language, whereas playback
            // uses the request's lang parameter.
            sb.Append("document.write('<script src=\"/language/" + ScriptPathSegment(base.LogingSession.language) + ".js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("<script src=\"/PriraLor/mapServer/js/urlMapperConfig.js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("<link rel=\"stylesheet\" href=\"/PriraLor/mapServer/css/tracking.css?v=" + PublicAttribute.CONFIG_VERSION + "\" />");
            sb.Append("<script src=\"/js/underscore.js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("<script src=\"/PriraLor/mapServer/js/core-c.js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            // Closes the single-quoted string and the document.write call opened above; the tags
            // use only escaped double quotes, so the string isn't ended early.
            sb.Append("');");

            base.Responses(sb);
        }
        //回放主页
        void playback()
        {
            string lang = base.Request["lang"];
            string mapType = base.Request["mapType"].ToUpper();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            //常量部分
            sb.Append("var SIGN='';");
            sb.Append("var IS_LOCAL='true';");
            sb.Append("var IS_CLIENT=false;");
            sb.Append("var off_line_time = " + int.Parse(XMLAPI.confings("OFF_LINE_TIME")).ToString() + ";");
            sb.Append("var static_seconds = " + int.Parse(XMLAPI.confings("static_seconds")).ToString() + ";");
            sb.Append("var LOCAL_LOGO_URL='';var mds = '" + this.LogingSession.mds + "';");
            sb.Append("var CLIENT_IP='" + base.Request.ServerVariables.Get("Remote_Addr").ToString() + "';");
            loaderManage bll = new loaderManage();
            string url = this.LogingSession.loginUrl;
            sb.Append(bll.serviceConfig(lang, url));
            // Only playback appends this dynamic load script, placing it before the document.write
            // call.
            sb.Append(bll.dynamicLoadScript());
            sb.Append("document.write('<script src=\"/language/" + ScriptPathSegment(lang) + ".js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("<script src=\"/PriraLor/mapServer/js/urlMapperConfig.js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("<script src=\"/js/underscore.js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("</script><script src=\"/PriraLor/mapServer/js/core-c.js?v=" + PublicAttribute.CONFIG_VERSION + "\">");
            sb.Append("</script><script src=\"/js/jquery-1.8.3.min.js?v=" + PublicAttribute.CONFIG_VERSION + "\"></script>");
            sb.Append("');");
            // Appended after document.write has closed, so it is a separate script statement.
            sb.Append(" var AFTER_PRELOAD=['/PriraLor/mapServer/js/playback.html.js',null];");
            base.Responses(sb);
        }

        private static string ScriptPathSegment(string value)
        {
            // Null becomes an empty segment, giving "/language/.js"; a value such as "en us"
            // becomes "en%20us".
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
