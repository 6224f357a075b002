/*
 * Drives the running site over HTTP and checks four behaviours: unknown method names get an error
 * reply and a notice mail, version and voice requests redirect, login pictures list and download,
 * and the email page sends a password. The tests share one site and its Web.config. The redirect
 * test therefore edits the config inside try, restores it in finally and waits for the restart
 * each time. Names from Site.Unique keep rows and mails from clashing between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Raldatro.GpsModel.Advertisings;
using Xunit;

namespace APPAPIServices.Tests
{
    public class ApiTests
    {
        [Fact]
        public void Unknown_method_answers_and_mails_the_admin()
        {
            // A unique method name lets the mails below be matched to this test alone.
            var method = "m" + Site.Unique();
            // The part after "-;-" is appended to the name: method=m42-;-x is reported as m42x, so
            // this request and the ajax.ashx one both stand for m42x.
            Assert.Equal("不支持接口[" + method + "x]", (string)Site.Json("/APPAPIServices/GetDataService.aspx?method=" + method + "-;-x")["msg"]);
            Assert.Equal("不支持接口【" + method + "】", (string)Site.Json("/APPAPIServices/GpsServiceApi/APPAPIServices/DataService.aspx?method=" + method)["error"]);
            Assert.Equal("不支持接口【" + method + "】", (string)Site.Json("/APPAPIServices/utils/APPCommandService.aspx?method=" + method)["msg"]);
            Assert.Equal("不支持接口【" + method + "x】", (string)Site.Json("/APPAPIServices/utils/ajax.ashx?act=" + method + "x")["msg"]);
            // The trailing space in the subject keeps this match from also hitting the m42x mail
            // checked below.
            var mail = Site.Mail("Subject: " + method + " ");
            Assert.Contains("To: admin@mail.example", mail);
            Assert.Contains("APPAPI" + method + "接口不支持", mail);
            // The m42x requests produce their own mail, separate from the one for the bare name.
            Assert.NotNull(Site.Mail("Subject: " + method + "x "));
        }

        [Fact]
        public void Download_addresses_redirect()
        {
            var ios = Site.Send("/APPAPIServices/utils/ajax.ashx?act=getVersion&type=ios").Headers.Location;
            Assert.Equal("http://127.0.0.1:8080/app/downloadios.txt", ios.ToString());
            Assert.Equal("http://127.0.0.1:8080/app/download.txt", Site.Send("/APPAPIServices/utils/ajax.ashx?act=getVersion&type=android").Headers.Location.ToString());
            // The iOS redirect target is fetched to show that it serves the version text.
            Assert.Equal("2.1.0", Site.Text(ios.AbsolutePath).Trim());

            // DownVoice goes to FdfsUrl once Web.config sets it (the site restarts on the change)
            var config = Path.Combine(Site.Root, "src", "Web.config");
            // The original text is kept so finally can write it back even if an assertion fails.
            var original = File.ReadAllText(config);
            var voice = "/GpsServiceApi/APPAPIServices/GetDateServices.asmx/GetDate?method=DownVoice&FileName=";
            try
            {
                File.WriteAllText(config, original.Replace("key=\"FdfsUrl\" value=\"\"", "key=\"FdfsUrl\" value=\"http://127.0.0.1:8081/\""));
                // The edit restarts the site, so the test polls until DownVoice starts redirecting
                // before it checks the targets.
                Assert.True(Site.WaitFor(() => Site.Send(voice + "a@b.amr").StatusCode == HttpStatusCode.Found));
                Assert.Equal("http://127.0.0.1:8081/group1/win/a/b.amr", Site.Send(voice + "a@b.amr").Headers.Location.ToString());
                Assert.Equal("http://127.0.0.1:8081/group2/M00/b.amr", Site.Send(voice + "group2/M00/b.amr").Headers.Location.ToString());
                Assert.NotEqual(HttpStatusCode.Found, Site.Send(voice + "b.amr").StatusCode);
            }
            finally
            {
                File.WriteAllText(config, original);
                // Waits for the restored config to take effect and for the site to answer again,
                // so later tests see the empty FdfsUrl.
                Site.WaitFor(() => Site.Send(voice + "a@b.amr").StatusCode != HttpStatusCode.Found
                    && Site.Send("/APPAPIServices/GetDataService.aspx").StatusCode == HttpStatusCode.OK);
            }
        }

        [Fact]
        public void Login_pictures_list_the_two_newest_and_download()
        {
            var folder = Path.Combine(Site.AppData, "Files", "PictureAdvertisement");
            Directory.CreateDirectory(folder);
            // Three days past the newest stored AddTime keeps the seeded pictures ahead of any
            // rows left by earlier runs; with no rows, the current time is the base.
            var newest = Site.Rows<PictureAdvertisement>().Select(p => p.AddTime).DefaultIfEmpty(DateTime.UtcNow).Max().AddDays(3);
            var names = Enumerable.Range(0, 3).Select(i => Site.Unique() + (i == 0 ? ".png" : ".jpg")).ToArray();
            for (var i = 0; i < 3; i++)
            {
                File.WriteAllText(Path.Combine(folder, names[i]), "picture " + i);
                // AddTime falls by one day per index, so names[0] is newest and names[2] oldest;
                // only the first two are expected back.
                Site.Seed(new PictureAdvertisement { Id = Guid.NewGuid(), PicName = names[i], Type = PictureType.LOGN_BEFORE, AddTime = newest.AddDays(-i) });
            }
            var list = Site.Json("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/GetLoginbeforePics")["data"];
            Assert.Equal(new[] { names[0], names[1] }, list.Select(p => (string)p["PicName"]));
            Assert.Equal("http://127.0.0.1:8080/GpsServiceApi/APPAPIServices/GetDateServices.asmx/LoginbeforePicsDown?PicName=" + names[0], (string)list[0]["url"]);

            var picture = Site.Send("/GpsServiceApi/APPAPIServices/GetDateServices.asmx/LoginbeforePicsDown?PicName=" + names[0]);
            // names[0] is the .png file, and the reply is expected to carry image/png.
            Assert.Equal("image/png", picture.Content.Headers.ContentType.MediaType);
            Assert.Equal("picture 0", picture.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void EmailSend_mails_the_password()
        {
            var owner = LoginTests.Customer();
            var page = "/GpsServiceApi/APPAPIServices/emailSend.aspx?uid=" + owner.username + "&pass=pw1&dest=";
            // A destination other than the account's stored email is refused.
            Assert.Equal("false", (string)Site.Json(page + Site.Unique() + "@mail.example")["success"]);
            Assert.Equal("true", (string)Site.Json(page + owner.email)["success"]);
            Assert.Contains("密码:pw1", Site.Mail("To: " + owner.email));
        }
    }
}
