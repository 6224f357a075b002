/*
 * Produces JavaScript text for the map page: global settings and a loader for scripts that run
 * after the page loads.
 */
using System.Web;
using Raldatro.XMLSystem;

namespace Raldatro.GpsBasicsBll
{
    /// <summary>
    /// 地图页加载脚本
    /// </summary>
    public class loaderManage
    {
        /// <summary>
        /// 服务配置：LANGUAGE、LOGIN_URL、GEO_CODER_URL
        /// </summary>
        public string serviceConfig(string lang, string url)
        {
            // Each value is escaped for a JavaScript string, so a quote or backslash in lang or
            // url cannot end the single-quoted literal.
            return string.Format("var LANGUAGE='{0}';var LOGIN_URL='{1}';var GEO_CODER_URL='{2}';",
                HttpUtility.JavaScriptStringEncode(lang), HttpUtility.JavaScriptStringEncode(url),
                HttpUtility.JavaScriptStringEncode(XMLAPI.confings("GEO_CODER_URL")));
        }

        /// <summary>
        /// 页面加载后按 AFTER_PRELOAD 逐个追加 script
        /// </summary>
        public string dynamicLoadScript()
        {
            // The page must already define the global array AFTER_PRELOAD, and null entries are
            // skipped. Added scripts load asynchronously, so they may run out of array order.
            return "window.addEventListener('load',function(){for(var i=0;i<AFTER_PRELOAD.length;i++){if(AFTER_PRELOAD[i]!=null){"
                + "var s=document.createElement('script');s.src=AFTER_PRELOAD[i];document.body.appendChild(s);}}});";
        }
    }
}
