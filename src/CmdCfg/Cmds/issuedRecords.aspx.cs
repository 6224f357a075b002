/*
 * On each load, reads the macid request value and a filtered copy of the browser user agent into
 * public properties; nothing else is done.
 */
using Raldatro.Authe;
using System;
using System.Web;

namespace Raldatro.APPAPIServices.CmdCfg.Cmds
{
    /// <summary>
    /// 下发记录
    /// </summary>
    public partial class issuedRecords : ValidationBase
    {
        /// <summary>
        /// macid
        /// </summary>
        public string macid { get; set; }
        /// <summary>
        /// 操作系统
        /// </summary>
        public string UserAgent { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            macid = Requests("macid");
            UserAgent = RaldatroWebHttpPage.Filter(Request.UserAgent);
        }
    }
}
