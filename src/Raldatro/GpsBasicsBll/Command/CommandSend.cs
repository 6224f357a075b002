/*
 * Checks and queues commands for devices. IsCommandType resolves the command, AuthPassWord checks
 * the session account's password and AotuCmdPassWord checks the device's command password. These
 * are separate calls: SendData itself checks only that the type is not EMPTY and the device
 * exists, then stores an EquipmentCmd marked not done and commits it. The list overload runs the
 * single send for each macid and groups the macids by outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldatro.EquipmentCommand;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;
using Raldatro.UserCenter;

namespace Raldatro.GpsBasicsBll.Command
{
    public class CommandSendResult
    {
        public bool IsError { get; set; }
        public CmmmandSendResultType CmmmandSendResult { get; set; }
        public Guid CommandId { get; set; }
        public GpsUser User { get; set; }
    }

    /// <summary>
    /// 命令下发：存一条 EquipmentCmd，由设备网关送到设备
    /// </summary>
    public class CommandSend
    {
        private readonly IRepositoryFactory factory = ServiceLocator.Instance.GetService<IRepositoryFactory>();

        /// <summary>
        /// 命令名或编号对应的类型，不认识时为 EMPTY
        /// </summary>
        public bool IsCommandType(string cmd, ref CommandTypeEnum type)
        {
            CommandTypeEnum parsed;
            // Accepts a name or a number: "OIL_CUT" and "3" both give OIL_CUT. "7" parses but is
            // not defined, so it becomes EMPTY, as do "0" and text that does not parse. Name
            // matching is case-sensitive.
            type = Enum.TryParse(cmd, out parsed) && Enum.IsDefined(typeof(CommandTypeEnum), parsed) ? parsed : CommandTypeEnum.EMPTY;
            return type != CommandTypeEnum.EMPTY;
        }

        /// <summary>
        /// 会话账户的登录密码
        /// </summary>
        public bool AuthPassWord(Guid id, string pwd, CommandTypeEnum type, LoginTypeEnum loginType)
        {
            // The GpsUser login type marks an enterprise login, so the id is loaded as a
            // GpsUserSort; otherwise it is loaded as a GpsUser. This matches how LoginManage fills
            // the session id.
            var password = loginType == LoginTypeEnum.GpsUser
                ? factory.CreateGpsUserSort().Load(id)?.password
                : factory.CreateGpsUser().Load(id)?.password;
            // Uses plain, case-sensitive equality. An account that is not found or has no password
            // fails.
            return password != null && password == pwd;
        }

        /// <summary>
        /// 设备的命令密码，设备没有设时不用
        /// </summary>
        public bool AotuCmdPassWord(string macid, CommandTypeEnum type, string cmdPwd)
        {
            var cmdPassword = new GpsEquipmentBll().LoadOrDefault(macid).cmdPwd;
            // LoadOrDefault never returns null. A device with an empty or unset command password
            // lets any cmdPwd through.
            return string.IsNullOrEmpty(cmdPassword) || cmdPassword == cmdPwd;
        }

        public CommandSendResult SendData(string macid, DateTime sendTime, CommandTypeEnum type, string param)
        {
            var user = new GpsUserBll().LoadByMacid(macid);
            if (type == CommandTypeEnum.EMPTY || user == null)
            {
                // On failure, CommandId stays Guid.Empty and User stays null.
                return new CommandSendResult { IsError = true, CmmmandSendResult = CmmmandSendResultType.SEND_FAIL };
            }
            var cmd = new EquipmentCmd { Id = Guid.NewGuid(), macid = macid, CmdType = type, Param = param, SendTime = sendTime, IsOK = false, Msg = "" };
            factory.CreateEquipmentCmd().Insert(cmd);
            // Each command commits on its own, so in the list overload the earlier devices stay
            // queued if a later one throws.
            factory.GetUnitOfWork().Commit();
            return new CommandSendResult { CmmmandSendResult = CmmmandSendResultType.SUCCESS, CommandId = cmd.Id, User = user };
        }

        public Dictionary<CmmmandSendResultType, List<string>> SendData(List<string> macids, DateTime sendTime, CommandTypeEnum type, string param)
        {
            // Every result type starts with an empty list, so callers can index any key. This
            // method fills only SUCCESS and SEND_FAIL, and a repeated macid is queued and listed
            // twice.
            var result = Enum.GetValues(typeof(CmmmandSendResultType)).Cast<CmmmandSendResultType>().ToDictionary(t => t, t => new List<string>());
            foreach (var macid in macids)
            {
                result[SendData(macid, sendTime, type, param).CmmmandSendResult].Add(macid);
            }
            return result;
        }
    }
}
