/*
 * Prepares the H5 command page for one device account. It resolves the GpsUser by macid or, when
 * macid is empty, by the userid request value, then fills fields with the account name, the
 * equipment macname, the image host, the session id and a filtered user agent. For a GpsUser login
 * it loads the session's GpsUserSort and builds JavaScript menu statements in cmdStr and cmdSetStr
 * according to deepth and grade; any other login leaves cmdStr empty. A cmd_id request value adds
 * a showForm call.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Raldatro.XMLSystem;
using Raldatro.Authe;
using Raldatro.GpsBasicsBll.UserSort;
using Raldatro.GpsModel;
using Raldatro.GpsModel.States;
using Raldatro.LocationService.Infrastructure;
using Raldatro.UserCenter;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.Framework.Log;

namespace Raldatro.APPAPIServices.CmdCfg.Cmds
{
    /// <summary>
    /// H5首页
    /// </summary>
    public partial class CmdH5 : ValidationBase
    {
        /// <summary>
        /// 账户的ID
        /// </summary>
        protected Guid userid { get; set; }
        /// <summary>
        /// 物理编号
        /// </summary>
        protected string macid { get; set; }
        /// <summary>
        /// 客户
        /// </summary>
        protected Guid custid { get; set; }
        /// <summary>
        /// 账户名称
        /// </summary>
        protected string username { get; set; }
        /// <summary>
        /// 是否代理
        /// </summary>
        protected string isDealer { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        protected string userType { get; set; }
        /// <summary>
        /// 图片域名
        /// </summary>
        protected string imgUrl { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        protected string loginName { get; set; }
        /// <summary>
        /// 登陆类型
        /// </summary>
        protected string UserAgent { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            macid = Requests("macid");
            var repFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var repGpsUser = repFactory.CreateGpsUser();
            GpsUser gpsUser = null;
            // With a macid the account is found by query. Without one, userid must be a parseable
            // Guid, or Guid.Parse throws.
            if (!string.IsNullOrEmpty(macid))
            {
                gpsUser = repGpsUser.Query().Where(row => row.macid == macid).FirstOrDefault();
                userid = gpsUser.Id;
                macid = gpsUser.macid;
            }
            else
            {
                userid = Guid.Parse(Requests("userid"));
                gpsUser = repGpsUser.Load(userid);
                macid = gpsUser.macid;
            }
            UserAgent = RaldatroWebHttpPage.Filter(Request.UserAgent);
            username = gpsUser.fullName;
            GpsEquipment gpsEquipment = new GpsEquipmentBll().LoadOrDefault(gpsUser.macid);
            userType = gpsEquipment.macname;
            imgUrl = confings("imgUrl");
            // custid is the logged-in session's id, not the id of the account looked up above.
            custid = LogingSession.id;

            if (LogingSession.LoginType == LoginTypeEnum.GpsUser)
            {

                // A failure while loading the sort data is logged with the session id only. cmdStr
                // and cmdSetStr keep whatever was appended so far, and loginName stays unset.
                try
                {
                    GpsUserSort custData = repFactory.CreateGpsUserSort().Load(LogingSession.id);
                    if (custData.deepth == 1 || custData.deepth == 2)//服务商
                    {
                        // Statements are appended in order, so with deepth 1 or 2 and a grade
                        // other than 8, cmdStr holds the service-state link first and the
                        // passthrough link second. cmdSetStr is assigned only in this branch.
                        cmdStr += "opt.links = [{ id: data['59'], txt: lgcItem.serState}];";//服务状态
                        cmdStr += "arr.push(menuLine2(opt));";
                        cmdSetStr = "opt.name = lgcItem.jammerPWD;";
                        cmdSetStr += "opt.links = [{ id: data[\"68\"], txt: lgcItem.set }];";
                        cmdSetStr += "arr.push(menuLine(opt));";//断油点击时
                    }

                    if (custData.grade != 8)//个人
                    {
                        cmdStr += "opt.links = [{ id: data['39'], txt: lgcItem.passthrough}];";//透传
                        cmdStr += "arr.push(menuLine2(opt));";
                    }
                    loginName = custData.deptname;
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("H5指令:{0}", LogingSession.id);
                }
            }
            else
            {
                cmdStr = "";
                loginName = gpsUser.fullName;
            }
            // JavaScriptStringEncode with quoting escapes the value and wraps it, so cmd_id 12
            // yields showForm("12");.
            if (!string.IsNullOrEmpty(Requests("cmd_id"))) { cmd_Id_Script = string.Format("showForm({0});", HttpUtility.JavaScriptStringEncode(Requests("cmd_id"), true)); }
        }
        protected string cmdStr = "";
        protected string cmdSetStr = "";
        protected string cmd_Id_Script = "";
    }
}
