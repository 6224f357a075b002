/*
 * Fetches the HTML and script pages as text and checks what each renders for a given session.
 * Accounts of different deepth and grade, and devices logged in by IMEI, see different command and
 * instruction-group sections, so most tests compare one page across several logins. The
 * location-share test takes the session token printed in its page and reuses it on another page.
 * The last test checks that each session page gives the same 401 JSON when mds is not a live
 * session.
 */
using System;
using Raldatro.GpsModel;
using Raldatro.GpsModel.WeiXin;
using Xunit;

namespace APPAPIServices.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Each marker is a key in the page's data object and appears only when the account is
        /// offered that command.
        /// </summary>
        private const string Lines59And68 = "data['59']", Line39 = "data['39']";

        [Fact]
        public void Map_loader_answers_the_script()
        {
            var owner = LoginTests.Customer();
            var mds = Site.Login(owner.username, "pw1");
            var tracking = Site.Text("/APPAPIServices/PriraLor/mapServer/CheTTload.aspx?page=tracking&lang=en&mapType=baidu&mds=" + mds);
            // The loader inlines its settings as script variables and echoes back the session and
            // the client IP.
            Assert.Contains("var off_line_time = 600;var static_seconds = 180;", tracking);
            Assert.Contains("var mds = '" + mds + "';var CLIENT_IP='127.0.0.1';", tracking);
            Assert.Contains("var LANGUAGE='en';var LOGIN_URL='';var GEO_CODER_URL='http://127.0.0.1:8080/geocoder';", tracking);
            // Only the playback page gets the preload list, appended at the very end after a load
            // listener.
            Assert.DoesNotContain("AFTER_PRELOAD", tracking);
            var playback = Site.Text("/APPAPIServices/PriraLor/mapServer/CheTTload.aspx?page=playback&lang=en&mapType=baidu&mds=" + mds);
            Assert.Contains("window.addEventListener('load'", playback);
            Assert.EndsWith("var AFTER_PRELOAD=['/PriraLor/mapServer/js/playback.html.js',null];", playback);
        }

        [Fact]
        public void Command_pages_offer_lines_by_account()
        {
            // An account at deepth 2, grade 1 sees both markers and a device line made of name and
            // macid; the default customer below (deepth 3, grade 8) sees neither.
            var provider = LoginTests.Customer(deepth: 2, grade: 1);
            var device = LoginTests.Device(provider);
            var page = Site.Text("/CmdCfg/Cmds/CmdH5.aspx?macid=" + device.macid + "&cmd_id=68&mds=" + Site.Login(provider.username, "pw1"));
            Assert.Contains(provider.deptname, page);
            Assert.Contains(device.fullName + "  " + device.macid, page);
            Assert.Contains(Lines59And68, page);
            Assert.Contains(Line39, page);
            // cmd_id selects the form that opens on load.
            Assert.Contains("showForm(\"68\");</script>", page);

            var individual = LoginTests.Customer();
            page = Site.Text("/CmdCfg/Cmds/cmd.aspx?cmd_id=39&userid=" + device.Id + "&username=Car&mds=" + Site.Login(individual.username, "pw1"));
            Assert.Contains("data-userid=\"" + device.Id + "\"", page);
            Assert.Contains("showForm(\"39\");", page);
            Assert.DoesNotContain(Lines59And68, page);
            Assert.DoesNotContain(Line39, page);

            // A device session (IMEI login) shows the device's name and has no data[ entries at
            // all.
            page = Site.Text("/CmdCfg/Cmds/cmd.aspx?mds=" + Site.Login(device.macid, "654321", "IMEI"));
            Assert.Contains(device.fullName, page);
            Assert.DoesNotContain("data['", page);
        }

        [Fact]
        public void Instruction_groups_by_account()
        {
            // An account at deepth 1, grade 1 gets the management section in place of userGroup.
            var provider = LoginTests.Customer(deepth: 1, grade: 1);
            var page = Site.Text("/CmdCfg/Cmds/instructionGroup.aspx?cmd_id=59&mds=" + Site.Login(provider.username, "pw1"));
            Assert.Contains("id=\"management\"", page);
            Assert.Contains("showForm(\"59\");", page);
            Assert.DoesNotContain("id=\"userGroup\"", page);
            page = Site.Text("/CmdCfg/Cmds/instructionGroup.aspx?mds=" + Site.Login(LoginTests.Customer().username, "pw1"));
            Assert.DoesNotContain("id=\"management\"", page);
            Assert.Contains("id=\"userGroup\"", page);
            // A device under that provider logs in by IMEI and still sees only userGroup.
            page = Site.Text("/CmdCfg/Cmds/instructionGroup.aspx?mds=" + Site.Login(LoginTests.Device(provider).macid, "654321", "IMEI"));
            Assert.Contains("id=\"userGroup\"", page);
        }

        [Fact]
        public void Record_and_plate_pages_show_their_values()
        {
            var mds = Site.Login(LoginTests.Customer().username, "pw1");
            Assert.Contains("<p id=\"macid\">m1</p>", Site.Text("/CmdCfg/Cmds/issuedRecords.aspx?macid=m1&mds=" + mds));
            Assert.Contains("<p id=\"macid\">m2</p>", Site.Text("/CmdCfg/Cmds/sendProductCmdList.aspx?macid=m2&mds=" + mds));
            // The plate page echoes vehicle even with mds=x, so it needs no session, unlike the
            // two record pages above.
            Assert.Contains("<p id=\"vehicle\">A123</p>", Site.Text("/GpsServiceApi/APPAPIServices/OtherClients/numberPlateQueryCar.aspx?vehicle=A123&mds=x"));
        }

        [Fact]
        public void Location_share_logs_in_until_it_expires()
        {
            var owner = LoginTests.Customer();
            var device = LoginTests.Device(owner);
            // A share with Duration 2 that started an hour ago is still running, while the same
            // Duration from three hours ago has passed.
            var live = new WechatLocationShare { Id = Guid.NewGuid(), Macid = device.macid, AddTime = DateTime.UtcNow.AddHours(-1), Duration = 2 };
            var expired = new WechatLocationShare { Id = Guid.NewGuid(), Macid = device.macid, AddTime = DateTime.UtcNow.AddHours(-3), Duration = 2 };
            // The orphan's owner is never seeded, so its share has a device but no account behind
            // it.
            var orphan = LoginTests.Device(new GpsUserSort { Id = Guid.NewGuid() });
            var noAccount = new WechatLocationShare { Id = Guid.NewGuid(), Macid = orphan.macid, AddTime = DateTime.UtcNow, Duration = 2 };
            Site.Seed(live, expired, noAccount);
            var page = Site.Text("/PriraLor/CheTTgetPosition.aspx?id=" + live.Id);
            Assert.Contains("<p id=\"custname\">" + device.fullName + "</p>", page);
            Assert.Contains("<p id=\"macid\">" + device.macid + "</p>", page);
            Assert.Contains("custid = '" + owner.Id.ToString("n") + "'", page);
            // 11 is the length of "var mds = '", so this takes the 32-character token printed
            // after it.
            var mds = page.Substring(page.IndexOf("var mds = '") + 11, 32);
            // The printed token is a session for the device's owner, since cmd.aspx shows the
            // owner's deptname.
            Assert.Contains("<p id=\"loginName\">" + owner.deptname, Site.Text("/CmdCfg/Cmds/cmd.aspx?mds=" + mds));

            // An expired share renders with an empty macid.
            Assert.Contains("<p id=\"macid\"></p>", Site.Text("/PriraLor/CheTTgetPosition.aspx?id=" + expired.Id));
            // Without an account the page still shows the device name.
            Assert.Contains("<p id=\"custname\">" + orphan.fullName + "</p>", Site.Text("/PriraLor/CheTTgetPosition.aspx?id=" + noAccount.Id));
        }

        [Fact]
        public void Pages_need_a_live_session()
        {
            foreach (var page in new[] { "/CmdCfg/Cmds/CmdH5.aspx", "/CmdCfg/Cmds/cmd.aspx", "/CmdCfg/Cmds/instructionGroup.aspx", "/CmdCfg/Cmds/issuedRecords.aspx",
                "/CmdCfg/Cmds/sendProductCmdList.aspx", "/APPAPIServices/PriraLor/mapServer/CheTTload.aspx" })
            {
                // Each of the six pages gets the same query with page, macid and mds, and only the
                // bad mds decides the reply.
                Assert.Equal("{\"success\":\"false\",\"code\":401,\"msg\":\"未登录或登录已失效\",\"data\":null}", Site.Text(page + "?page=tracking&macid=m&mds=none"));
            }
        }
    }
}
