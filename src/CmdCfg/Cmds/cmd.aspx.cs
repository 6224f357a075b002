/*
 * Fills the command page's fields from raw request values and the logged-in session; userid,
 * custid, username, isDealer and userType are copied unchanged from the request. For a GpsUser
 * login, the session's GpsUserSort decides which JavaScript menu statements go into cmdStr and
 * cmdSetStr and supplies loginName. Otherwise cmdStr is empty and loginName comes from the GpsUser
 * loaded by the session id.
 */
using System;
using System.Web;
using System.Web.UI;
using Raldatro.XMLSystem;
using Raldatro.Authe;
using Raldatro.GpsBasicsBll.UserSort;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;
using Raldatro.UserCenter;

namespace Raldatro.APPAPIServices.CmdCfg.Cmds
{
    public partial class cmd : ValidationBase
    {
        protected string userid;
        protected string custid;
        protected string username;
        protected string isDealer;
        protected string userType;

        protected void Page_Load(object sender, EventArgs e)
        {
            userid = Request["userid"];
            custid = Request["custid"];
            username = Request["username"];
            isDealer = Request["isDealer"];
            userType = Request["userType"];
            imgUrl = confings("imgUrl");
            if (LogingSession.LoginType == LoginTypeEnum.GpsUser)
            {
                var repFactory = Raldatro.LocationService.Infrastructure.ServiceLocator.Instance.GetService<IRepositoryFactory>();
                // There is no try/catch here, so an exception from this load escapes Page_Load.
                GpsUserSort custData = repFactory.CreateGpsUserSort().Load(LogingSession.id);
                if (custData.deepth == 1 || custData.deepth == 2)//服务商
                {
                    cmdStr += "opt.links = [{ id: data['59'], txt: lgcItem.serState}];";//服务状态
                    cmdStr += "arr.push(menuLine2(opt));";
                    cmdSetStr = "opt.name = lgcItem.jammerPWD;";
                    cmdSetStr += "opt.links = [{ id: data[\"68\"], txt: lgcItem.set }];";
                    cmdSetStr += "arr.push(menuLine(opt));";//断油点击时
                }

                // Appended after the service-provider statements, so both can appear in cmdStr in
                // that order.
                if (custData.grade != 8)//个人
                {
                    cmdStr += "opt.links = [{ id: data['39'], txt: lgcItem.passthrough}];";//透传
                    cmdStr += "arr.push(menuLine2(opt));";
                }
                loginName = custData.deptname;
            }
            else
            {
                cmdStr = "";
                var repFactory = Raldatro.LocationService.Infrastructure.ServiceLocator.Instance.GetService<IRepositoryFactory>();
                var repGpsUser = repFactory.CreateGpsUser();
                // In this branch the session id is used as a GpsUser id.
                GpsUser gpsUser = repGpsUser.Load(LogingSession.id);
                loginName = gpsUser.fullName;
            }
            if (!string.IsNullOrEmpty(Request["cmd_id"]))
            {
                // The value is escaped and wrapped in double quotes; for example, cmd_id 7 gives
                // showForm("7");.
                cmd_Id_Script = "showForm(" + HttpUtility.JavaScriptStringEncode(Request["cmd_id"], true) + ");";
            }
        }
        protected string imgUrl = "";
        protected string cmdStr = "";
        protected string cmdSetStr = "";
        protected string loginName = "";
        protected string cmd_Id_Script = "";
    }
}
