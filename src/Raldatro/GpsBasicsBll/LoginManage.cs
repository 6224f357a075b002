/*
 * Checks a login name and password and opens a session. ENTERPRISE logins match
 * GpsUserSort.username and IMEI logins match GpsUser.macid; any other type finds no account and
 * fails. On success the new session goes into TokenManags and its mds token is returned for later
 * requests.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Raldatro.Authe;
using Raldatro.LocationService.Dtos.LoginDtos;
using Raldatro.LocationService.Infrastructure;
using Raldatro.UserCenter;

namespace Raldatro.GpsBasicsBll
{
    /// <summary>
    /// 登录：ENTERPRISE 按 GpsUserSort.username，IMEI 按 GpsUser.macid
    /// </summary>
    public class LoginManage
    {
        public LoginResultDto loginService(LogingParam param)
        {
            var factory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            Guid id = Guid.Empty;
            string password = null, authority = null;
            var loginType = LoginTypeEnum.GpsUser;
            if (param.LoginType == "ENTERPRISE")
            {
                // With duplicate names, the first row the query yields wins.
                var sort = factory.CreateGpsUserSort().Query().FirstOrDefault(o => o.username == param.LoginName);
                if (sort != null) { id = sort.Id; password = sort.password; authority = sort.authority; }
            }
            else if (param.LoginType == "IMEI")
            {
                var user = factory.CreateGpsUser().Query().FirstOrDefault(o => o.macid == param.LoginName);
                if (user != null) { id = user.Id; password = user.password; authority = user.authority; }
                // Enterprise logins keep LoginTypeEnum.GpsUser, which CommandSend.AuthPassWord
                // reads as a GpsUserSort id.
                loginType = LoginTypeEnum.Equipment;
            }
            // With ISMD5, the client sends the MD5 of the stored password, compared ignoring case
            // because Md5 yields lowercase hex. Otherwise the plain password must match exactly. A
            // missing account and a wrong password get the same message.
            if (password == null || !string.Equals(param.LoginPassword, param.ISMD5 ? Md5(password) : password,
                param.ISMD5 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                return new LoginResultDto { success = false, msg = "用户名或密码错误" };
            }
            // mds is a new Guid in N format, 32 hex digits with no hyphens, and later requests
            // pass it as the mds parameter.
            var session = new LogingSession
            {
                id = id,
                mds = Guid.NewGuid().ToString("N"),
                LoginName = param.LoginName,
                LoginType = loginType,
                Role = new Role { authority = authority },
                loginUrl = param.loginUrl,
                language = param.language
            };
            TokenManags.Add(session);
            return new LoginResultDto { success = true, msg = "", mds = session.mds, id = id };
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                // Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
