/*
 * Supplies the customer and device builders used by the other test classes and checks the login
 * entry points. Customer and Device each seed one row with unique names through Site.Seed and
 * return it, so callers can log in at once with the fixed passwords pw1 and 654321. The tests log
 * in through six addresses, by IMEI, with MD5 passwords and with JSONP callbacks, and confirm that
 * loginOut ends the session.
 */
using System;
using System.Collections.Generic;
using Raldatro.GpsModel;
using Xunit;

namespace APPAPIServices.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// deepth and grade set the account's level and parent links it under another account. The
        /// default authority lets the account send commands, while an empty string makes
        /// CommandTests expect PERMISSION_DENIED.
        /// </summary>
        public static GpsUserSort Customer(string authority = "CMD_INTIAITIVE", int deepth = 3, int grade = 8, Guid parent = default(Guid))
        {
            var sort = new GpsUserSort { Id = Guid.NewGuid(), ParentId = parent, username = "c" + Site.Unique(), password = "pw1", deptname = "Dept " + Site.Unique(), deepth = deepth, grade = grade, email = Site.Unique() + "@mail.example", authority = authority };
            Site.Seed(sort);
            return sort;
        }

        public static GpsUser Device(GpsUserSort owner, string authority = "CMD_INTIAITIVE", int months = 1)
        {
            // out_time and blockdate lie months from now; a negative months value seeds an
            // already-expired device.
            var user = new GpsUser { Id = Guid.NewGuid(), macid = Site.Unique(), fullName = "Car " + Site.Unique(), platenumber = "P" + Site.Unique(), password = "654321", SortID = owner.Id, authority = authority, out_time = DateTime.UtcNow.AddMonths(months), blockdate = DateTime.UtcNow.AddMonths(months) };
            Site.Seed(user);
            return user;
        }

        [Fact]
        public void Every_entry_point_logs_in()
        {
            var owner = Customer();
            var device = Device(owner);
            // The same form, including a callback containing a space, is posted to each address,
            // and every one must log in the same way.
            var form = new Dictionary<string, string> { { "LoginName", owner.username }, { "LoginPassword", "pw1" }, { "LoginType", "ENTERPRISE" }, { "callback", "a b" } };
            var addresses = new[]
            {
                "/APPAPIServices/GetDataService.aspx?method=loginSystem",
                "/APPAPIServices/GpsServiceApi/APPAPIServices/DataService.aspx?method=loginSystem",
                "/APPAPIServices/utils/APPCommandService.aspx?method=loginSystem",
                "/APPAPIServices/utils/ajax.ashx?act=loginSystem",
                "/GpsServiceApi/APPAPIServices/GetDateServices.asmx/loginSystem",
                "/GpsServiceApi/APPAPIServices/GetDateServices.asmx/GetDate?method=loginSystem",
            };
            foreach (var address in addresses)
            {
                var answer = Site.Json(address, form);
                Assert.Equal("true", (string)answer["success"]);
                Assert.Equal(owner.Id.ToString(), (string)answer["data"]["id"]);
                // The session token (mds) is 32 characters long.
                Assert.Equal(32, ((string)answer["data"]["mds"]).Length);
            }
            // LoginType=IMEI logs in by macid with the device password and returns the device's id
            // instead of the owner's.
            var imei = Site.Json("/APPAPIServices/GetDataService.aspx?method=loginSystem&LoginType=IMEI&LoginName=" + device.macid + "&LoginPassword=654321");
            Assert.Equal(device.Id.ToString(), (string)imei["data"]["id"]);
        }

        [Fact]
        public void Password_rules_and_callback()
        {
            var owner = Customer();
            var login = "/APPAPIServices/GetDataService.aspx?method=loginSystem&LoginType=ENTERPRISE&LoginName=" + owner.username;
            Assert.Equal("false", (string)Site.Json(login + "&LoginPassword=pw2")["success"]);
            // An account name is not accepted as an IMEI login.
            Assert.Equal("false", (string)Site.Json(login.Replace("ENTERPRISE", "IMEI") + "&LoginPassword=pw1")["success"]);
            // ISMD5: the MD5 of the stored password, in either case; the plain password then fails
            Assert.Equal("true", (string)Site.Json(login + "&ISMD5=true&LoginPassword=" + Md5("pw1").ToUpper())["success"]);
            Assert.Equal("false", (string)Site.Json(login + "&ISMD5=true&LoginPassword=pw1")["success"]);
            // With callback=cb the JSON is wrapped as cb(...), so the raw text is read instead of
            // parsed.
            var wrapped = Site.Text(login + "&LoginPassword=pw1&callback=cb");
            Assert.StartsWith("cb({", wrapped);
            Assert.EndsWith("})", wrapped);
        }

        [Fact]
        public void LoginOut_ends_the_session()
        {
            var owner = Customer();
            var mds = Site.Login(owner.username, "pw1");
            Assert.Equal("true", (string)Site.Json("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/loginOut?mds=" + mds)["success"]);
            // Any session-checked call works as a probe; after logout the old mds answers 401.
            var answer = Site.Json("/APPAPIServices/GpsServiceApi/APPAPIServices/Command.aspx?method=getCmdStatus&CmdNo=" + Guid.NewGuid() + "&mds=" + mds);
            Assert.Equal(401, (int)answer["code"]);
        }

        /// <summary>
        /// Produces lowercase hex of the UTF-8 MD5: 16 bytes become 32 characters once
        /// BitConverter's dashes are removed.
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
        }
    }
}
