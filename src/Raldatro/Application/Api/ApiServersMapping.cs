/*
 * Maps app API method names to handler types and defines the login, logout and device-command
 * handlers. The mapping constructor registers each handler under one or more names, so several
 * aliases share one handler and its parameters. The login handler turns form strings into a
 * LogingParam for LoginManage. The command handler checks session, authority and device ownership
 * before sending through CommandSend.
 */
using System;
using System.Collections.Generic;
using Raldatro.Authe;
using Raldatro.EquipmentCommand;
using Raldatro.GpsBasicsBll;
using Raldatro.GpsBasicsBll.Authe;
using Raldatro.GpsBasicsBll.Command;
using Raldatro.LocationService.Dtos.LoginDtos;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.Application.Api
{
    /// <summary>
    /// APP 接口注册
    /// </summary>
    public class ApiServersMapping : ApiServers
    {
        /// <summary>
        /// Aliases that differ only by prefix or suffix reach the same Output with the same
        /// required parameters. AccountTests exercises this through RegisterNew, RegisterNewLx and
        /// azxuserRegisters.
        /// </summary>
        public ApiServersMapping()
        {
            Register<LoginSystemHandler>("loginSystem");
            Register<LoginOutHandler>("LoginOut");
            Register<UserStatusHandler>("setUserStatus", "gpsOnOffOld");
            Register<RegisterHandler>("userRegisters", "RegisterNew", "RegisterUserItracker", "azxuserRegisters", "cyterio_userRegisters", "RegisterNewLx");
            Register<ActivateHandler>("macActivatings", "macActivatingsItracker", "macActivatingsBridatia");
            Register<ResetPasswordHandler>("ResetPassword");
            Register<RetrievePasswordHandler>("retrievePassword");
            Register<VersionHandler>("getVersion");
            Register<LastVersionHandler>("getIsLastAppVersion");
            Register<AppUrlHandler>("getAppUrl");
            Register<DownVoiceHandler>("DownVoice");
            Register<CarLocationHandler>("getCarLocationOld");
            Register<CurCodeHandler>("getCurCodeOld");
            Register<ServiceProviderHandler>("serviceProvidersOld");
            Register<CarHardWareHandler>("getCarHardWareOld");
            Register<AlarmCountHandler>("getalarmcountOld");
            Register<HelpHandler>("getHelpOld");
            Register<ViolationHandler>("queryViolationOld");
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
            // TryParse leaves false and 0 when the value is missing or malformed, so such input is
            // passed on as ISMD5 false and timeZone 0.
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
            // The reply carries the token mds, which later calls pass back to find their session,
            // along with the id.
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
            // Reports success whether or not the token was known.
            TokenManags.Remove(Param("mds"));
            return Factory.Success("退出成功").ToJson();
        }
    }

    /// <summary>
    /// 设防撤防、断油电（status），GPS 开关（state on/off）
    /// </summary>
    public class UserStatusHandler : HandleResponseBase
    {
        /// <summary>
        /// Keys are case-sensitive: the status values are uppercase command names, while the state
        /// values are lowercase on and off.
        /// </summary>
        private static readonly Dictionary<string, CommandTypeEnum> States = new Dictionary<string, CommandTypeEnum>
        {
            { "DEFENSE", CommandTypeEnum.DEFENSE },
            { "UNDEFENSE", CommandTypeEnum.UNDEFENSE },
            { "OIL_CUT", CommandTypeEnum.OIL_CUT },
            { "OIL_RESUME", CommandTypeEnum.OIL_RESUME },
            { "on", CommandTypeEnum.GPS_ON },
            { "off", CommandTypeEnum.GPS_OFF }
        };

        public override object Output()
        {
            var session = Session;
            if (session == null) return NoSession();
            // The checks run in order: session, then the CMD_INTIAITIVE right, then ownership of
            // the macid. The ownership check passes for an unknown macid, leaving that case to the
            // send.
            if (!session.Role.IsAuthority(OperationAuthorityType.CMD_INTIAITIVE)) return Factory.Fail(CmmmandSendResultType.PERMISSION_DENIED.ToString()).ToJson();
            if (new BusinessVerification().IsOtherAccountDevice(session, Param("macid"))) return Factory.Fail(CmmmandSendResultType.PERMISSION_DENIED.ToString()).ToJson();
            CommandTypeEnum type;
            // status is used first, and state only when status is null. A value outside the table,
            // or neither parameter, fails as SEND_FAIL before anything is sent.
            if (!States.TryGetValue(Param("status") ?? Param("state") ?? "", out type)) return Factory.Fail(CmmmandSendResultType.SEND_FAIL.ToString()).ToJson();
            var result = new CommandSend().SendData(Param("macid"), DateTime.UtcNow, type, "");
            if (result.IsError) return Factory.Fail(result.CmmmandSendResult.ToString()).ToJson();
            // Success returns the id of the queued command, not a device reply.
            return Factory.Success("", new { cmdid = result.CommandId }).ToJson();
        }
    }
}
