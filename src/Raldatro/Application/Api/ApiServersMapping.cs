using System;
using Raldatro.Authe;
using Raldatro.GpsBasicsBll;
using Raldatro.LocationService.Dtos.LoginDtos;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.Application.Api
{
    /// <summary>
    /// APP 接口注册
    /// </summary>
    public class ApiServersMapping : ApiServers
    {
        public ApiServersMapping()
        {
            Register<LoginSystemHandler>("loginSystem");
            Register<LoginOutHandler>("LoginOut");
        }
    }

    /// <summary>
    /// 登录
    /// </summary>
    public class LoginSystemHandler : HandleResponseBase
    {
        public override object Output()
        {
            bool isMd5;
            double timeZone;
            bool.TryParse(Param("ISMD5"), out isMd5);
            double.TryParse(Param("timeZone"), out timeZone);
            var result = new LoginManage().loginService(new LogingParam
            {
                apply = Param("apply"),
                ISMD5 = isMd5,
                LoginName = Param("LoginName"),
                LoginPassword = Param("LoginPassword"),
                LoginType = Param("LoginType"),
                loginUrl = Param("loginUrl"),
                login_ip = Param("login_ip"),
                pushid = Param("pushid"),
                timeZone = timeZone,
                language = Param("language")
            });
            if (!result.success) return Factory.Fail(result.msg).ToJson();
            return Factory.Success("登录成功", new { result.mds, result.id }).ToJson();
        }
    }

    /// <summary>
    /// 退出
    /// </summary>
    public class LoginOutHandler : HandleResponseBase
    {
        public override object Output()
        {
            TokenManags.Remove(Param("mds"));
            return Factory.Success("退出成功").ToJson();
        }
    }
}
