/*
 * Account endpoints for the app API, each a HandleResponseBase whose Output reads request values
 * through Param and returns a JSON success or failure envelope built by Factory. Register and
 * activate create rows through the per-request repository factory from ServiceLocator and persist
 * them with one Commit on its unit of work. Reset password edits a loaded row in place and commits
 * the same way. The version, URL and voice handlers only read configuration or the file store,
 * while activate and reset check Session first and return NoSession when it is null.
 */
using System;
using System.Linq;
using System.Net.Mail;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Authe;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;
using Raldatro.UserCenter;
using Raldatro.XMLSystem;

namespace Raldatro.Application.Api
{
    /// <summary>
    /// 用户注册：新建个人客户账户，设备归到它下面
    /// </summary>
    public class RegisterHandler : HandleResponseBase
    {
        public override object Output()
        {
            var names = new[] { "LoginName", "LoginPassword", "macid", "email", "phone" };
            // Returns the first name in array order whose value is null or empty, so with both
            // email and phone absent the failure names email.
            var missing = names.FirstOrDefault(name => string.IsNullOrEmpty(Param(name)));
            if (missing != null) return Factory.Fail("缺少参数" + missing).ToJson();
            var factory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var sorts = factory.CreateGpsUserSort();
            // The name must be unique across every GpsUserSort row, compared exactly and
            // case-sensitively. It is checked before the device lookup, so Register_refuses gets
            // the name failure even for a device that already has a customer.
            if (sorts.Query().Any(o => o.username == Param("LoginName"))) return Factory.Fail("用户名已存在").ToJson();
            var device = new GpsUserBll().LoadByMacid(Param("macid"));
            if (device == null) return Factory.Fail("设备不存在").ToJson();
            var parent = sorts.Load(device.SortID);
            // Grade 8 is the grade this handler gives customer accounts, so a device whose current
            // account is already grade 8 is refused. A device with no parent account passes.
            if (parent != null && parent.grade == 8) return Factory.Fail("设备已有客户").ToJson();
            var account = new GpsUserSort
            {
                ParentId = device.SortID,
                username = Param("LoginName"),
                password = Param("LoginPassword"),
                deptname = Param("LoginName"),
                deepth = (parent == null ? 0 : parent.deepth) + 1,
                grade = 8,
                phone = Param("phone"),
                email = Param("email"),
                authority = OperationAuthorityType.CMD_INTIAITIVE.ToString()
            };
            // Insert assigns a new Guid while Id is still Guid.Empty, which gives account.Id a
            // value for the re-parenting below and for the response.
            sorts.Insert(account);
            // The test Register_gives_the_device_a_new_account confirms that after the commit, the
            // stored GpsUser row's SortID equals the new account Id.
            device.SortID = account.Id;
            // Nothing reaches the data files before this Commit, so every early failure above
            // leaves the store unchanged.
            factory.GetUnitOfWork().Commit();
            return Factory.Success("注册成功", new { id = account.Id }).ToJson();
        }
    }

    /// <summary>
    /// 激活库存设备：设备归到会话账户，服务一年
    /// </summary>
    public class ActivateHandler : HandleResponseBase
    {
        public override object Output()
        {
            var session = Session;
            if (session == null) return NoSession();
            var macid = Param("macid");
            var factory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            // The macid must exist in the GpsEquipment stock table and, on the next check, have no
            // GpsUser row yet. A second activation of the same macid therefore fails as already
            // activated.
            if (!factory.Create<GpsEquipment>().Query().Any(o => o.macid == macid)) return Factory.Fail("设备不存在").ToJson();
            if (new GpsUserBll().LoadByMacid(macid) != null) return Factory.Fail("设备已激活").ToJson();
            var users = factory.CreateGpsUser();
            // Both expiries start at the same instant, twelve calendar months from UTC now.
            // AddMonths clamps the day, so activating on 29 February expires on 28 February of the
            // next year.
            var expire = DateTime.UtcNow.AddMonths(12);
            var user = new GpsUser
            {
                macid = macid,
                fullName = Param("fullName"),
                platenumber = Param("platenumber"),
                password = Param("LoginPassword"),
                SortID = session.LoginType == LoginTypeEnum.GpsUser ? session.id : users.Load(session.id).SortID,
                out_time = expire,
                blockdate = expire,
                monthly = 12
            };
            users.Insert(user);
            factory.GetUnitOfWork().Commit();
            return Factory.Success("激活成功", new { id = user.Id }).ToJson();
        }
    }

    /// <summary>
    /// 修改会话账户的密码
    /// </summary>
    public class ResetPasswordHandler : HandleResponseBase
    {
        public override object Output()
        {
            var session = Session;
            if (session == null) return NoSession();
            var factory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            // The session id names a GpsUserSort row for account logins and a GpsUser row for
            // device logins, so the password is read from different tables. The old password must
            // equal the stored value exactly.
            if (session.LoginType == LoginTypeEnum.GpsUser)
            {
                var account = factory.CreateGpsUserSort().Load(session.id);
                if (account.password != Param("LoginPassword")) return Factory.Fail("原密码错误").ToJson();
                account.password = Param("NewPassword");
            }
            else
            {
                var account = factory.CreateGpsUser().Load(session.id);
                if (account.password != Param("LoginPassword")) return Factory.Fail("原密码错误").ToJson();
                account.password = Param("NewPassword");
            }
            // No Update call is needed: the loaded row object was changed in place. Save detects
            // the change by comparing the row's JSON with the snapshot taken when the table was
            // read.
            factory.GetUnitOfWork().Commit();
            return Factory.Success("修改成功").ToJson();
        }
    }

    /// <summary>
    /// 找回密码：发到账户的邮箱
    /// </summary>
    public class RetrievePasswordHandler : HandleResponseBase
    {
        public override object Output()
        {
            // The user name and the email must both match the same account exactly, so the right
            // name with another email finds nothing.
            var account = ServiceLocator.Instance.GetService<IRepositoryFactory>().CreateGpsUserSort().Query()
                .FirstOrDefault(o => o.username == Param("LoginName") && o.email == Param("email"));
            // An account with an empty stored email is treated like no match, so no mail is
            // attempted without a recipient.
            if (account == null || string.IsNullOrEmpty(account.email)) return Factory.Fail("用户名或邮箱错误").ToJson();
            // Neither a host nor a sender is set here, so both come from the mail settings in
            // application configuration. A send failure throws out of Output.
            using (var client = new SmtpClient())
            {
                var mail = new MailMessage();
                mail.To.Add(account.email);
                mail.Subject = "找回密码";
                // The body holds the user name and the stored password on two lines.
                // Passwords_reset_and_retrieved checks this exact text in the captured mail.
                mail.Body = "用户名:" + account.username + "\n密码:" + account.password;
                client.Send(mail);
            }
            return Factory.Success("密码已发送到邮箱").ToJson();
        }
    }

    /// <summary>
    /// APP 版本与下载地址
    /// </summary>
    public class VersionHandler : HandleResponseBase
    {
        /// <summary>
        /// Shared with LastVersionHandler, which compares the client's version string against this
        /// configured value.
        /// </summary>
        protected string Version
        {
            get { return XMLAPI.confings("APP_VERSION"); }
        }

        protected string Url
        {
            // Appends a relative file name to the configured base. Only the exact lowercase type
            // ios selects the iOS file; any other value, or none, gets the Android one.
            get { return XMLAPI.confings("appDownloadUrl") + (Param("type") == "ios" ? "app/downloadios.txt" : "app/download.txt"); }
        }

        public override object Output()
        {
            return Factory.Success("", new { version = Version, url = Url }).ToJson();
        }
    }

    /// <summary>
    /// APP 版本与下载地址，及 version 是否最新
    /// </summary>
    public class LastVersionHandler : VersionHandler
    {
        public override object Output()
        {
            // isLast is an exact string comparison, not a version ordering. A client version of
            // 2.1.0 against a configured 2.1.0 is true, while 2.0.0 or a missing version is false.
            return Factory.Success("", new { version = Version, url = Url, isLast = Param("version") == Version }).ToJson();
        }
    }

    /// <summary>
    /// 服务地址
    /// </summary>
    public class AppUrlHandler : HandleResponseBase
    {
        public override object Output()
        {
            // The data field is the raw configured string rather than an object.
            return Factory.Success("", XMLAPI.confings("APP_URL")).ToJson();
        }
    }

    /// <summary>
    /// 下载语音文件
    /// </summary>
    public class DownVoiceHandler : HandleResponseBase
    {
        public override object Output()
        {
            var name = Param("FileName");
            // Returns a file result instead of JSON, read by FileStore from App_Data/Files/Voice.
            // The content type is always audio/amr, whatever the file holds.
            return new OutpuFile { FileName = name, FileData = new FileStore("Voice").Get(name), ContentType = "audio/amr" };
        }
    }
}
