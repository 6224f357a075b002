/*
 * Opens a shared location link: the id request value selects a WechatLocationShare. While the
 * share has not expired, the page resolves its device account and customer, then logs in as that
 * customer to obtain mds. An expired share leaves Macid empty, a missing share leaves every field
 * except language and id unset, and a missing account or customer ends the load early.
 */
using System;
using Raldatro.Authe;
using Raldatro.GpsBasicsBll.WeiXin;
using Raldatro.LocationService.Dtos.BaseDtos;
using Raldatro.GpsModel.WeiXin;
using Raldatro.LocationService.Infrastructure;
using Raldatro.GpsBasicsBll.UserAlarm;
using Raldatro.GpsModel.Alarm.Request;
using Raldatro.GpsModel.Alarm.Response;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.GpsModel.States;
using Raldatro.GpsModel;
using Raldatro.LocationService.Dtos.LoginDtos;
using Raldatro.GpsBasicsBll;
using Raldatro.GpsBasicsBll.UserSort;
using Raldatro.GpsModel.ProductMall;
using Raldatro.GpsModel.BdWeiXin;

namespace Raldatro.APPAPIServices.PriraLor
{
    public partial class CheTTgetPosition : PublicAttribute
    {
        protected string mds { get; set; }
        protected string Macid { get; set; }
        protected string language { get; set; }
        protected string custid { get; set; }
        protected string school_id { get; set; }
        protected string objectid { get; set; }
        protected string loginUrl { get; set; }
        protected Guid id { get; set; }
        protected string custname { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            language = "cn";
            // A missing id becomes Guid.Empty, while a present but malformed id makes Guid.Parse
            // throw.
            id = string.IsNullOrEmpty(Requests("id")) ? Guid.Empty : Guid.Parse(Requests("id"));
            WechatLocationShare wechatLocationShare = new SetShareLocationBll().GetShareInfo(id);
            if (wechatLocationShare != null)
            {
                // Expiry is AddTime plus Duration hours compared with UtcNow; for example, AddTime
                // 08:00 with Duration 2 stays valid until 10:00.
                if (DateTime.UtcNow > wechatLocationShare.AddTime.AddHours(wechatLocationShare.Duration))
                {
                    Macid = "";
                }
                else
                {
                    Macid = wechatLocationShare.Macid;
                    //根据物理编号找到账户
                    var gpsUser = new GpsUserBll().LoadByMacid(Macid);
                    if (gpsUser == null)
                        return;
                    var gpsUserSort = new GpsUserSortBll().Load(gpsUser.SortID);
                    if(gpsUserSort!=null)
                    {
                        // The "n" format gives 32 hex digits without hyphens, and school_id gets
                        // the same string.
                        custid = gpsUserSort.Id.ToString("n");
                        school_id = custid;
                    }
                    
                    if (gpsUser != null)
                    {
                        objectid = gpsUser.Id.ToString();
                        custname = gpsUser.fullName;
                    }
                    // objectid and custname are already set by this check, so they stay filled
                    // even when no customer is found.
                    if (gpsUserSort == null)
                        return;

                    //客户登录
                    LoginResultDto result = new LoginManage().loginService(new LogingParam()
                    {
                        apply = "WeiXing",
                        ISMD5 = false,
                        LoginName = gpsUserSort.username,
                        LoginPassword = gpsUserSort.password,
                        LoginType = "ENTERPRISE",
                        loginUrl = "",
                        login_ip = "",
                        pushid = "",
                        timeZone = 8.0,
                        language = "cn"
                    });
                    // The login uses the customer's stored username and password with the
                    // ENTERPRISE type, and only mds from the result is kept.
                    mds = result.mds;
                }
            }
        }
    }
}
