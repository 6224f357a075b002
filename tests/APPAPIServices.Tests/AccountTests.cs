/*
 * End-to-end tests for the account and app-setting endpoints. They post forms to the running site
 * through Site and check both the JSON reply and the stored rows. Fixtures come from
 * LoginTests.Customer and LoginTests.Device, with names kept distinct by Site.Unique. State is
 * read back through Site.Rows, Site.Login and Site.Mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Raldatro.GpsModel;
using Xunit;

namespace APPAPIServices.Tests
{
    public class AccountTests
    {
        private const string Service = "/GpsServiceApi/APPAPIServices/GetDateServices.asmx/";

        private static string Call(string method, params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            // Arguments alternate name then value; a later duplicate name overwrites an earlier
            // one.
            for (var i = 0; i < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            var answer = Site.Json(Service + method, form);
            // Collapses a reply to ok, or to its message followed by its code: 0 for the handler
            // failures here and 401 for a missing session.
            return (string)answer["success"] == "true" ? "ok" : (string)answer["msg"] + answer["code"];
        }

        [Fact]
        public void Register_gives_the_device_a_new_account()
        {
            // With the parent at depth 2 and grade 1, the new account must come out at depth 3 and
            // grade 8, under that parent, and own the device.
            var parent = LoginTests.Customer(deepth: 2, grade: 1);
            var device = LoginTests.Device(parent);
            var name = "r" + Site.Unique();
            Assert.Equal("ok", Call("userRegisters", "LoginName", name, "LoginPassword", "p1", "macid", device.macid, "email", "e@mail.example", "phone", "1"));
            var account = Site.Rows<GpsUserSort>().Single(o => o.username == name);
            Assert.Equal(new object[] { parent.Id, 3, 8, account.Id }, new object[] { account.ParentId, account.deepth, account.grade, Site.Rows<GpsUser>().Single(u => u.Id == device.Id).SortID });
            // A successful login with the new name shows the stored password works.
            Assert.NotNull(Site.Login(name, "p1"));
        }

        [Fact]
        public void Register_refuses()
        {
            var device = LoginTests.Device(LoginTests.Customer());
            var taken = LoginTests.Customer().username;
            // The taken name fails before the device check, although this device already has a
            // customer.
            Assert.Equal("用户名已存在0", Call("RegisterNew", "LoginName", taken, "LoginPassword", "p1", "macid", device.macid, "email", "e", "phone", "1"));
            // Only phone is missing, so the reply names it.
            Assert.Equal("缺少参数phone0", Call("RegisterNewLx", "LoginName", "r" + Site.Unique(), "LoginPassword", "p1", "macid", device.macid, "email", "e"));
            // With a fresh name, registration reaches the device check, and the device's grade-8
            // customer refuses it.
            Assert.Equal("设备已有客户0", Call("RegisterNew", "LoginName", "r" + Site.Unique(), "LoginPassword", "p1", "macid", device.macid, "email", "e", "phone", "1"));
            Assert.Equal("设备不存在0", Call("azxuserRegisters", "LoginName", "r" + Site.Unique(), "LoginPassword", "p1", "macid", "unknown", "email", "e", "phone", "1"));
        }

        [Fact]
        public void Activate_a_stocked_device()
        {
            var owner = LoginTests.Customer();
            var mds = Site.Login(owner.username, "pw1");
            var macid = Site.Unique();
            Site.Seed(new GpsEquipment { Id = Guid.NewGuid(), macid = macid });
            Assert.Equal("ok", Call("macActivatings", "mds", mds, "macid", macid, "fullName", "New car", "platenumber", "N1", "LoginPassword", "p"));
            var user = Site.Rows<GpsUser>().Single(u => u.macid == macid);
            Assert.Equal(owner.Id, user.SortID);
            Assert.Equal(12, user.monthly);
            // out_time must fall within the five minutes before now plus twelve months, which
            // covers the time between the call and this check.
            Assert.InRange(user.out_time, DateTime.UtcNow.AddMonths(12).AddMinutes(-5), DateTime.UtcNow.AddMonths(12));

            // A second activation of the same macid fails as already activated.
            Assert.Equal("设备已激活0", Call("macActivatingsItracker", "mds", mds, "macid", macid));
            Assert.Equal("设备不存在0", Call("macActivatingsBridatia", "mds", mds, "macid", "unknown"));
            // Without mds the session check fails first, with code 401.
            Assert.Equal("未登录或登录已失效401", Call("macActivatings", "macid", macid));
        }

        [Fact]
        public void Passwords_reset_and_retrieved()
        {
            var owner = LoginTests.Customer();
            var mds = Site.Login(owner.username, "pw1");
            // A wrong old password fails and changes nothing. The right one switches the password
            // to pw2, which the following login proves.
            Assert.Equal("原密码错误0", Call("ResetPassword", "mds", mds, "LoginPassword", "pw9", "NewPassword", "pw2"));
            Assert.Equal("ok", Call("ResetPassword", "mds", mds, "LoginPassword", "pw1", "NewPassword", "pw2"));
            Assert.NotNull(Site.Login(owner.username, "pw2"));

            Assert.Equal("用户名或邮箱错误0", Call("retrievePassword", "LoginName", owner.username, "email", "other@mail.example"));
            Assert.Equal("ok", Call("retrievePassword", "LoginName", owner.username, "email", owner.email));
            // Site.Mail finds the captured message by its To header, and the body must hold the
            // current password pw2.
            Assert.Contains("用户名:" + owner.username + "\n密码:pw2", Site.Mail("To: " + owner.email));
        }

        [Fact]
        public void App_settings_and_voice_files()
        {
            // The configured download base plus the iOS path. The next checks show isLast is true
            // only for the configured version.
            Assert.Equal("http://127.0.0.1:8080/app/downloadios.txt", (string)Site.Json(Service + "getVersion?type=ios")["data"]["url"]);
            var latest = Site.Json(Service + "getIsLastAppVersion?type=android&version=2.1.0")["data"];
            Assert.Equal(new[] { "2.1.0", "http://127.0.0.1:8080/app/download.txt", "True" }, new[] { (string)latest["version"], (string)latest["url"], (string)latest["isLast"] });
            Assert.False((bool)Site.Json(Service + "getIsLastAppVersion?version=2.0.0")["data"]["isLast"]);
            Assert.Equal("http://127.0.0.1:8080/APPAPIServices/GetDataService.aspx", (string)Site.Json(Service + "getAppUrl")["data"]);

            var name = Site.Unique() + ".amr";
            // Seeds a voice file in App_Data/Files/Voice, the folder DownVoice reads. The call
            // must return its content type and text unchanged.
            Directory.CreateDirectory(Path.Combine(Site.AppData, "Files", "Voice"));
            File.WriteAllText(Path.Combine(Site.AppData, "Files", "Voice", name), "#!AMR voice");
            var voice = Site.Send(Service + "GetDate?method=DownVoice&FileName=" + name);
            Assert.Equal("audio/amr", voice.Content.Headers.ContentType.MediaType);
            Assert.Equal("#!AMR voice", voice.Content.ReadAsStringAsync().Result);
        }
    }
}
