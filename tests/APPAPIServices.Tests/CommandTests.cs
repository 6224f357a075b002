/*
 * Checks the sendCommand, getCmdStatus and setUserStatus endpoints against a device owned by a
 * logged-in customer. Each test seeds a fresh customer and device through LoginTests and adds a
 * GpsEquipment row carrying the command password. It then logs in for a session token (mds) and
 * sends queries built by the Send helper. Results are read both from the JSON replies and from the
 * EquipmentCmd rows the site stores. Status checks depend on a gateway acknowledging commands, so
 * they poll with Site.WaitFor.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Raldatro.EquipmentCommand;
using Raldatro.GpsModel;
using Xunit;

namespace APPAPIServices.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Every request here is built on this prefix, with the method name following directly.
        /// </summary>
        private const string Page = "/APPAPIServices/GpsServiceApi/APPAPIServices/Command.aspx?method=";

        /// <summary>
        /// Seeds the device and an equipment row for its macid. cmdPwd is the per-device command
        /// password that requests must match; null leaves the device without one.
        /// </summary>
        private static GpsUser Device(GpsUserSort owner, string cmdPwd = "8888")
        {
            var device = LoginTests.Device(owner);
            Site.Seed(new GpsEquipment { Id = Guid.NewGuid(), macid = device.macid, macname = "GT06", mactype = "car", cmdPwd = cmdPwd });
            return device;
        }

        /// <summary>
        /// query is appended after mds without escaping, so its values must already be URL-safe.
        /// </summary>
        private static JObject Send(string mds, string query)
        {
            return Site.Json(Page + "sendCommand&mds=" + mds + "&" + query);
        }

        [Fact]
        public void SendCommand_stores_the_command()
        {
            var owner = LoginTests.Customer();
            var device = Device(owner);
            var mds = Site.Login(owner.username, "pw1");
            // cmd=39 is stored as a PASSTHROUGH command with param as its payload, and the reply
            // echoes the device's type, id and plate.
            var byMacid = Send(mds, "macid=" + device.macid + "&cmd=39&param=hi&pwd=pw1&cmdPwd=8888");
            Assert.Equal("true", (string)byMacid["success"]);
            Assert.Equal("car", (string)byMacid["mactype"]);
            Assert.Equal(device.Id.ToString(), (string)byMacid["gpsusergroupid"]);
            Assert.Equal(device.platenumber, (string)byMacid["plate_number"]);
            var stored = Site.Rows<EquipmentCmd>().Single(c => c.Id == (Guid)byMacid["cmdid"]);
            Assert.Equal(CommandTypeEnum.PASSTHROUGH, stored.CmdType);
            Assert.Equal("hi", stored.Param);

            // The device can also be named by its GpsUser id, and cmd may be a command name
            // instead of a number.
            var byUser = Send(mds, "user_id=" + device.Id + "&cmd=OIL_CUT&pwd=pw1&cmdPwd=8888");
            Assert.Equal(device.macid, (string)byUser["mac_id"]);
            Assert.Equal("OIL_CUT", (string)byUser["cmd"]);

            // sent at the same time, every command is kept
            var sent = Enumerable.Range(0, 20).AsParallel().WithDegreeOfParallelism(10).Select(i => (Guid)Send(mds, "macid=" + device.macid + "&cmd=39&pwd=pw1&cmdPwd=8888")["cmdid"]).ToList();
            // Counting stored rows by the returned ids shows that none of the twenty concurrent
            // sends, ten at a time, was lost or merged.
            Assert.Equal(20, Site.Rows<EquipmentCmd>().Count(c => sent.Contains(c.Id)));
        }

        [Fact]
        public void SendCommand_refuses()
        {
            var owner = LoginTests.Customer();
            var device = Device(owner);
            var mds = Site.Login(owner.username, "pw1");
            // Both the login password (pwd) and the device command password (cmdPwd) are checked,
            // and a mismatch in either gives PWD_ERROR.
            Assert.Equal("PWD_ERROR", (string)Send(mds, "macid=" + device.macid + "&cmd=39&pwd=pw2&cmdPwd=8888&callback=a%20b")["error"]);
            Assert.Equal("PWD_ERROR", (string)Send(mds, "macid=" + device.macid + "&cmd=39&pwd=pw1&cmdPwd=8889")["error"]);
            // An unknown command code or an unknown macid fails with SEND_FAIL rather than a
            // permission error.
            Assert.Equal("SEND_FAIL", (string)Send(mds, "macid=" + device.macid + "&cmd=nope&pwd=pw1&cmdPwd=8888")["error"]);
            Assert.Equal("SEND_FAIL", (string)Send(mds, "macid=unknown" + Site.Unique() + "&cmd=39&pwd=pw1")["error"]);

            // An account with an empty authority is refused, and so is a customer who does not own
            // the device.
            var reader = LoginTests.Customer(authority: "");
            Assert.Equal("PERMISSION_DENIED", (string)Send(Site.Login(reader.username, "pw1"), "macid=" + device.macid + "&cmd=39&pwd=pw1&cmdPwd=8888")["error"]);
            var other = Site.Login(LoginTests.Customer().username, "pw1");
            Assert.Equal("PERMISSION_DENIED", (string)Send(other, "macid=" + device.macid + "&cmd=39&pwd=pw1&cmdPwd=8888")["error"]);

            var experience = LoginTests.Customer();
            // The login name experience is treated as a restricted account: single and batch sends
            // both answer code 401 with a fixed message instead of an error string.
            experience.username = "experience";
            Site.Seed(experience);
            var warned = Send(Site.Login("experience", "pw1"), "macid=" + device.macid + "&cmd=39&pwd=pw1&cmdPwd=8888");
            Assert.Equal(401, (int)warned["code"]);
            Assert.Equal("体验账户不能下发命令", (string)warned["msg"]);
            Assert.Equal(401, (int)Send(Site.Login("experience", "pw1"), "SendType=BATCH&pwd=pw1&cmd=59&mac_ids=" + device.macid)["code"]);
        }

        [Fact]
        public void Batch_succeeds_when_any_device_takes_it()
        {
            var owner = LoginTests.Customer();
            // With cmdPwd null the device can take a batch, which carries no cmdPwd.
            var device = Device(owner, cmdPwd: null);
            var mds = Site.Login(owner.username, "pw1");
            // With mac_ids "macid,unknown" the batch succeeds because one of the two devices
            // accepted it; it fails only when none does.
            Assert.Equal("true", (string)Send(mds, "SendType=BATCH&pwd=pw1&cmd=59&mac_ids=" + device.macid + ",unknown")["success"]);
            Assert.Equal("SEND_FAIL", (string)Send(mds, "SendType=BATCH&pwd=pw1&cmd=59&mac_ids=unknown")["error"]);
            Assert.Equal("SEND_FAIL", (string)Send(mds, "SendType=BATCH&pwd=pw1&cmd=nope&mac_ids=" + device.macid)["error"]);
            // Without pwd the batch is refused with PWD_ERROR.
            Assert.Equal("PWD_ERROR", (string)Send(mds, "SendType=BATCH&cmd=59&mac_ids=" + device.macid)["error"]);
            // A device that has a command password rejects the batch, so the batch fails.
            Assert.Equal("SEND_FAIL", (string)Send(mds, "SendType=BATCH&pwd=pw1&cmd=59&mac_ids=" + Device(owner).macid)["error"]);
            // Another account's batch on this device reports SEND_FAIL, not PERMISSION_DENIED.
            Assert.Equal("SEND_FAIL", (string)Send(Site.Login(LoginTests.Customer().username, "pw1"), "SendType=BATCH&pwd=pw1&cmd=59&mac_ids=" + device.macid)["error"]);
        }

        [Fact]
        public void CmdStatus_waits_for_the_gateway()
        {
            var owner = LoginTests.Customer();
            var device = Device(owner);
            var mds = Site.Login(owner.username, "pw1");
            // A sendTime one day ahead schedules the command, so it stays in the CmdFail state for
            // the whole test.
            var later = Send(mds, "macid=" + device.macid + "&cmd=39&param=p1&pwd=pw1&cmdPwd=8888&sendTime=" + DateTime.UtcNow.AddDays(1).ToString("s"));
            var status = Page + "getCmdStatus&mds=" + mds + "&CmdNo=";
            Assert.Equal((int)ResponseTypeEnum.CmdFail, (int)Site.Json(status + later["cmdid"])["state"]);

            var now = Send(mds, "macid=" + device.macid + "&cmd=39&param=p2&pwd=pw1&cmdPwd=8888");
            // The immediate command turns OK once the gateway answers, and info then names the
            // command and its param.
            Assert.True(Site.WaitFor(() => (int)Site.Json(status + now["cmdid"])["state"] == (int)ResponseTypeEnum.OK));
            Assert.Equal("PASSTHROUGH(p2) OK", (string)Site.Json(status + now["cmdid"])["info"]);
            // The scheduled command is still CmdFail, which shows the gateway acted only on the
            // due one.
            Assert.Equal((int)ResponseTypeEnum.CmdFail, (int)Site.Json(status + later["cmdid"])["state"]);
        }

        [Fact]
        public void SetUserStatus_sends_the_command()
        {
            var owner = LoginTests.Customer();
            var device = Device(owner);
            // The status name maps to the command type stored for the returned cmdid.
            var answer = Site.Json("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/setUserStatus?status=OIL_RESUME&macid=" + device.macid + "&mds=" + Site.Login(owner.username, "pw1"));
            Assert.Equal(CommandTypeEnum.OIL_RESUME, Site.Rows<EquipmentCmd>().Single(c => c.Id == (Guid)answer["data"]["cmdid"]).CmdType);
            var reader = LoginTests.Customer(authority: "");
            Assert.Equal("PERMISSION_DENIED", (string)Site.Json("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/setUserStatus?status=DEFENSE&macid=" + device.macid + "&mds=" + Site.Login(reader.username, "pw1"))["msg"]);
            // With no mds the reply is code 401 instead of a permission message.
            Assert.Equal(401, (int)Site.Json("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/setUserStatus?status=DEFENSE&macid=" + device.macid)["code"]);
            Assert.Equal("PERMISSION_DENIED", (string)Site.Json("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/setUserStatus?status=DEFENSE&macid=" + device.macid + "&mds=" + Site.Login(LoginTests.Customer().username, "pw1"))["msg"]);
        }
    }
}
