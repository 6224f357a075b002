/*
 * Sets the instruction-group page's flags from the login. For a GpsUser login, the session's
 * GpsUserSort gives loginName, ManagementLayer becomes "True" for deepth 1 or 2, and UserLayer
 * becomes "True" for grade 8. Any other login sets UserLayer to "True" with an empty loginName.
 * The flags are the strings "True" and "False", not booleans.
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
    public partial class InstructionGroup : ValidationBase
    {
        protected string cmd_Id_Script = "";
        protected string ManagementLayer = "False";
        protected string UserLayer = "False";
        protected string loginName = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (LogingSession.LoginType == LoginTypeEnum.GpsUser)
            {
                var repFactory = Raldatro.LocationService.Infrastructure.ServiceLocator.Instance.GetService<IRepositoryFactory>();
                GpsUserSort custData = repFactory.CreateGpsUserSort().Load(LogingSession.id);
                loginName = custData.deptname;
                if (custData.deepth == 1 || custData.deepth == 2)//服务商
                {
                    ManagementLayer = "True";
                }
                if (custData.grade == 8) { UserLayer = "True"; }
            }
            else
            {
                loginName = "";
                UserLayer = "True";
            }
            // cmd_id is JavaScript-encoded and quoted before it goes into the showForm call.
            if (!string.IsNullOrEmpty(Request["cmd_id"])) { cmd_Id_Script = "showForm(" + HttpUtility.JavaScriptStringEncode(Request["cmd_id"], true) + ");"; }
        }
    }
}
