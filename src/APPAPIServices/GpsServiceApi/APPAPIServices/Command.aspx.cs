/*
 * Handles device command requests from the app. Page_Load routes the "method" value either to
 * sending a command or to polling the status of a sent one. Sending first passes a role permission
 * check and a trial-account check, then picks batch or single mode by SendType. Both modes resolve
 * the command type from the "cmd" text, verify the login password and then the per-device command
 * password, and hand off to CommandSend.SendData. Batch mode drops failing devices silently, while
 * single mode rejects the request. Every outcome is written as a JSON object through Responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Authe;
using Raldatro.EquipmentCommand;
using Raldatro.GpsBasicsBll.Authe;
using Raldatro.GpsBasicsBll.Command;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.APPAPIServices
{
    public partial class Command : ValidationBase
    {
        /// <summary>
        /// Shared by both send paths. It decides trial-account status and whether a device belongs
        /// to another account.
        /// </summary>
        private readonly BusinessVerification authentication = new BusinessVerification();
        protected void Page_Load(object sender, EventArgs e)
        {
            // Requests comes from ValidationBase. Any other method value, or none, falls through
            // the switch without writing a JSON reply.
            switch (Requests("method"))
            {
               
                case "sendCommand":
                    SendCommand();
                    break;
                case "getCmdStatus":
                    getCmdStatus();
                    break;
            }
        }
        #region 发送命令
        private void SendCommand()
        {
            // The role check comes first, so an account without command rights is refused before
            // the trial check or any password work.
            if (!LogingSession.Role.IsAuthority(OperationAuthorityType.CMD_INTIAITIVE))
            {
                //无权限返回
                Responses(new { success = "false", error = CmmmandSendResultType.PERMISSION_DENIED.ToString(), cmdid = "" }.ToJson());
                return;
            }

            #region 用户是不是试用账户（单个与批量都不能发）
            // Trial accounts get a localized warning with code 401 through ResponseData, unlike
            // the anonymous objects used elsewhere in this class.
            if (authentication.IsExperienceAccount(LogingSession) == VerificationEnum.Experience)
            {
                Responses(new ResponseData().Fail(lang("ExperienceAccountWarn"), 401).ToJson());
                return;
            } 
            #endregion

            var sendType = Requests("SendType");

            // Only the exact text BATCH picks batch mode. Any other value, including a missing
            // one, sends to a single device.
            switch (sendType)
            {
                case "BATCH":
                    BatchCommand();
                    break;
                default:
                    SingleCommand();
                    break;
            }
        }


        public void BatchCommand()
        {
            // Example: "A,B,C" yields three device ids in request order.
            List<string> devices = Request["mac_ids"].Split(',').ToList();

            // Without sendTime the command is stamped with the current UTC time. Otherwise
            // Extend.GetDateTime parses the supplied text.
            var sendTime = string.IsNullOrEmpty(Request["sendTime"]) ? DateTime.UtcNow : Extend.GetDateTime(Request["sendTime"]);//发送命令时间

            CommandSend send = new CommandSend();
            CommandTypeEnum cmdType = default(CommandTypeEnum);

            // IsCommandType writes the parsed type into cmdType by reference. cmdType starts as
            // the enum default and is tested against EMPTY further down.
            send.IsCommandType(Request["cmd"], ref cmdType);

            // The login password is checked once for the whole batch, before any device is
            // inspected.
            if (!send.AuthPassWord(LogingSession.id, Request["pwd"], cmdType, LogingSession.LoginType))
            {
                //密码不正确
                Responses(new { success = "false", error = "PWD_ERROR" }.ToJson());
                return;
            }
            //别的账户的设备与命令密码不对的设备不发
            devices.RemoveAll(macid => authentication.IsOtherAccountDevice(LogingSession, macid) || !send.AotuCmdPassWord(macid, cmdType, Request["cmdPwd"]));

            // By this point, devices of other accounts and devices whose command password fails
            // have been removed without any report. The batch can therefore shrink without an
            // error naming them.
            if (cmdType == CommandTypeEnum.EMPTY)
            {
                Responses(new { success = "false", error = "SEND_FAIL", cmdid = "" }.ToJson());
            }
            else
            {
                // SendData returns results grouped by CmmmandSendResultType. The batch counts as
                // sent when at least one device lands in SUCCESS, even if others failed.
                var result = send.SendData(devices, sendTime, cmdType, Request["param"]);

                if (result[CmmmandSendResultType.SUCCESS].Count > 0)
                {
                    Responses(new { success = "true", error = "", cmdid = "" }.ToJson());
                }
                else
                {
                    Responses(new { success = "false", error = "SEND_FAIL", cmdid = "" }.ToJson());
                }

            }


        }


        public void SingleCommand()
        {
            IRepositoryFactory repositoryFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();

            var macid = Request["macid"]; //设备id
            var userid = Request["user_id"]; //用户id
            var param = Request["param"];//参数
            var cmd = Request["cmd"];//命令类型
            var pwd = Request["pwd"];//登陆密码
            var cmdPwd = Request["cmdPwd"];//命令密码
            var sendTime = string.IsNullOrEmpty(Request["sendTime"]) ? DateTime.UtcNow : Extend.GetDateTime(Request["sendTime"]);//发送命令时间
            // When macid is absent, the device is taken from the user record named by user_id. A
            // client may therefore address a command by user instead of by device.
            if (string.IsNullOrEmpty(macid))
            {
                var gpsUserRepository = repositoryFactory.CreateGpsUser();

                var gpsUser = gpsUserRepository.Load(new Guid(userid));

                macid = gpsUser.macid;
            }

            // Ownership is checked after macid is resolved, so the user_id path gets the same
            // check.
            if (authentication.IsOtherAccountDevice(LogingSession, macid))
            {
                //别的账户的设备
                Responses(new { success = "false", error = CmmmandSendResultType.PERMISSION_DENIED.ToString(), cmdid = "" }.ToJson());
                return;
            }


            CommandSend send = new CommandSend();

            CommandTypeEnum cmdType = default(CommandTypeEnum);

            send.IsCommandType(cmd, ref cmdType);


            // Unlike batch mode, each failure here stops the request. The login password is
            // checked first, then the device's command password, and both failures are reported as
            // PWD_ERROR.
            if (!send.AuthPassWord(LogingSession.id, pwd, cmdType, LogingSession.LoginType))
            {
                //密码不正确
                Responses(new { success = "false", error = "PWD_ERROR" }.ToJson());
                return;
            }


            if (!send.AotuCmdPassWord(macid, cmdType, cmdPwd))
            {
                //命令密码不正确
                Responses(new { success = "false", error = "PWD_ERROR" }.ToJson());
                return;
            }


            // The single-device overload returns one result whose IsError decides the reply. On
            // error the CommandId is still returned.
            var result = send.SendData(macid, sendTime, cmdType, param);
            if (result.IsError)
            {
                Responses(new { success = "false", error = result.CmmmandSendResult.ToString(), cmdid = result.CommandId }.ToJson());
                return;
            }

            var equipmentBll = new GpsEquipmentBll();
            // Loaded only to report the device's mactype in the reply.
            var gpsequipment = equipmentBll.LoadOrDefault(macid);


            // A result without a user reports Guid.Empty and an empty plate number instead of
            // failing.
            Responses(new
            {
                success = "true",
                error = 0,
                cmdid = result.CommandId,
                result = result.CmmmandSendResult.ToString(),
                cmd = cmd,
                mac_id = macid,
                mactype = gpsequipment.mactype,
                gpsusergroupid = result.User == null ? Guid.Empty : result.User.Id,
                sendpwd = true,
                plate_number = result.User == null ? "" : result.User.platenumber,
            }.ToJson()
            );

        } 
        #endregion

        #region 取服务端命令发送状态
        /// <summary>
        /// 取服务端命令发送状态
        /// </summary>
        private void getCmdStatus()
        {
            // CmdNo must be a GUID string. Guid.Parse throws on anything else.
            var cmdid = Guid.Parse(Request["CmdNo"]);
            IRepositoryFactory repositoryFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var cmdRepository = repositoryFactory.CreateEquipmentCmd();
            var cmdState = cmdRepository.Load(cmdid);
            // A command id with no stored record is reported as OK with empty info, the same state
            // as a finished command. Only a stored record that is not OK yields CmdFail. The state
            // is sent as the enum's hash code, not its name.
            if (cmdState == null || cmdState.IsOK == true)
                Responses(new { CmdNo = cmdid, state = ResponseTypeEnum.OK.GetHashCode(), info = cmdState == null ? "" : cmdState.Msg }.ToJson());
            else//命令id存在，状态返回服务端返回信息
                Responses(new { CmdNo = cmdid, state = ResponseTypeEnum.CmdFail.GetHashCode(), info = "" }.ToJson());
        } 
        #endregion
    }
}
