/*
 * Exercises ajax.ashx actions for location, alarms, provider, hardware, GPS switching and
 * violations, plus the settings that work without a session. Data comes from three places: rows
 * seeded with Site.Seed, messages pushed by the Python gateway stub, and records posted to a
 * helper HTTP service. The Ajax helper folds every reply into a single token, so a test compares
 * data and failures the same way.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Raldatro.EquipmentCommand;
using Raldatro.GpsModel;
using Xunit;

namespace APPAPIServices.Tests
{
    public class LegacyTests
    {
        /// <summary>
        /// On success this returns the data token; otherwise it returns msg joined with code, so
        /// msg 设备不存在 with code 0 becomes the string 设备不存在0.
        /// </summary>
        private static JToken Ajax(string act, string mds, string macid, string more = "")
        {
            var answer = Site.Json("/APPAPIServices/utils/ajax.ashx?act=" + act + "&mds=" + mds + "&macid=" + macid + more);
            return (string)answer["success"] == "true" ? answer["data"] : answer["msg"] + "" + answer["code"];
        }

        private static void Gateway(string arguments)
        {
            // Runs the gateway stub with the given arguments and waits for it, so its effects are
            // in place before the next request; a nonzero exit fails the test.
            var gateway = Process.Start(new ProcessStartInfo("python3", Path.Combine(Site.Root, "stubs", "gateway.py") + " " + arguments) { UseShellExecute = false });
            gateway.WaitForExit();
            Assert.Equal(0, gateway.ExitCode);
        }

        [Fact]
        public void Location_and_alarms_come_from_the_gateway()
        {
            var owner = LoginTests.Customer();
            var device = LoginTests.Device(owner);
            var mds = Site.Login(owner.username, "pw1");
            // This SOS alarm is already read, so the expected count of 2 covers only the two
            // alarms sent through the gateway.
            Site.Seed(new UserAlarm { Id = Guid.NewGuid(), macid = device.macid, alarmType = "SOS", isRead = true });
            Gateway("report " + device.macid + " 22.5 114.25");
            Gateway("alarm " + device.macid + " SOS");
            Gateway("alarm " + device.macid + " SPEED");
            var location = Ajax("getCarLocation", mds, device.macid);
            Assert.Equal(new[] { 22.5, 114.25 }, new[] { (double)location["lat"], (double)location["lng"] });
            // gpsTime must be within a minute of now, meaning it comes from the report just sent.
            Assert.InRange((DateTime)location["gpsTime"], DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(2, (int)Ajax("getalarmcount", mds, device.macid));
        }

        [Fact]
        public void Provider_and_hardware_of_the_device()
        {
            // The provider at deepth 2 is the parent of a dealer at deepth 3 that owns the device.
            // The provider's session still reaches the device and is named as its service
            // provider.
            var provider = LoginTests.Customer(deepth: 2);
            var dealer = LoginTests.Customer(deepth: 3, grade: 1, parent: provider.Id);
            var device = LoginTests.Device(dealer);
            Site.Seed(new GpsEquipment { Id = Guid.NewGuid(), macid = device.macid, macname = "GT06", mactype = "car" });
            // ICCID comes from the server config row, while name and type come from the equipment
            // row.
            Site.Seed(new GpsUserServerConfig { Id = Guid.NewGuid(), macid = device.macid, ICCID = "8986" + device.macid });
            var mds = Site.Login(provider.username, "pw1");
            Assert.Equal(provider.deptname, (string)Ajax("serviceProviders", mds, device.macid)["deptname"]);
            var hardware = Ajax("getCarHardWare", mds, device.macid);
            Assert.Equal(new[] { "GT06", "car", "8986" + device.macid }, new[] { (string)hardware["macname"], (string)hardware["mactype"], (string)hardware["ICCID"] });
        }

        [Fact]
        public void GpsOnOff_and_violations()
        {
            var owner = LoginTests.Customer();
            var device = LoginTests.Device(owner);
            var mds = Site.Login(owner.username, "pw1");
            var cmdid = (Guid)Ajax("gpsOnOff", mds, device.macid, "&state=on")["cmdid"];
            // Polls until the gateway acknowledges; state=on is stored as a GPS_ON command.
            Assert.True(Site.WaitFor(() => Site.Rows<EquipmentCmd>().Single(c => c.Id == cmdid).IsOK));
            Assert.Equal(CommandTypeEnum.GPS_ON, Site.Rows<EquipmentCmd>().Single(c => c.Id == cmdid).CmdType);

            var record = "{\"plate\":\"" + device.platenumber + "\",\"place\":\"Main St\",\"fine\":200}";
            new HttpClient().PostAsync("http://127.0.0.1:8081/violation", new StringContent(record)).Wait();
            // The record posted to the helper comes back inside an array with no reformatting, so
            // the compact JSON must match exactly.
            Assert.Equal("[" + record + "]", Ajax("queryViolation", mds, device.macid).ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void Settings_and_refusals()
        {
            // These two settings answer with no session and no device.
            Assert.Equal("CNY", (string)Ajax("getCurCode", "", ""));
            Assert.Equal("http://127.0.0.1:8080/help.html", (string)Ajax("getHelp", "", ""));
            var device = LoginTests.Device(LoginTests.Customer());
            foreach (var act in new[] { "getCarLocation", "serviceProviders", "getCarHardWare", "getalarmcount", "gpsOnOff", "queryViolation" })
                Assert.Equal("未登录或登录已失效401", (string)Ajax(act, "none", device.macid, "&state=on"));
            // A valid session with an unknown macid answers code 0 with a not-found message.
            Assert.Equal("设备不存在0", (string)Ajax("getCarLocation", Site.Login(LoginTests.Customer().username, "pw1"), "unknown"));
        }
    }
}
