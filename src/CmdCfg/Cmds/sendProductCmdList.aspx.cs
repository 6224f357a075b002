/*
 * Stores the macid request value in a property on each page load; no other processing happens.
 */
using Raldatro.Authe;
using System;
using System.Web;

namespace Raldatro.APPAPIServices.CmdCfg.Cmds
{
    /// <summary>
    /// 汽车综合通讯共指令列表
    /// </summary>
    public partial class sendProductCmdList : ValidationBase
    {
        protected string macid { get; set; }
        public string userid { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            macid = Requests("macid");
        }

    }
}
