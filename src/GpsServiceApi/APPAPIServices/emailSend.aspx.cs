/*
 * Emails an account its username and password when the request matches a stored account, and
 * replies with a small JSON object. A mismatch writes a failure reply without sending anything. On
 * a match the message is built and sent over SMTP, and the reply reports either the destination or
 * the escaped error text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Text;
using System.Net;
using System.Linq;
using Raldatro.LocationService.Infrastructure;
namespace APPAPIServices
{
    public partial class emailSend : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string[] smtpList = new string[] { "smtp.qq.com", "smtp.126.com", "smtp.163.com", "smtp.139.com" };

            // Sending goes ahead only when one stored user matches uid, dest and pass together as
            // username, email and password.
            string DestMail = Request.Params["dest"];
            //只发给账户自己的邮箱，且用户名、密码与账户一致
            if (!ServiceLocator.Instance.GetService<IRepositoryFactory>().CreateGpsUserSort().Query().Any(o => o.username == Request.Params["uid"] && o.email == DestMail && o.password == Request.Params["pass"]))
            {
                Response.Write("{\"success\":\"false\",\"info\":\"用户名或邮箱错误\"}");
                return;
            }
            string subject = "找回密码成功";
            string body = "用户名:" + Request.Params["uid"] + "\n密码:" + Request.Params["pass"];
            SmtpClient Client = new SmtpClient();
            // SMTP_HOST from configuration wins. smtpList[1] is used only when that lookup returns
            // null.
            Client.Host = Raldatro.XMLSystem.XMLAPI.confings("SMTP_HOST") ?? smtpList[1];
            Client.UseDefaultCredentials = false;
            Client.Credentials = new NetworkCredential("noreply@mail.example", "SMTP_PASSWORD");
            Client.DeliveryMethod = SmtpDeliveryMethod.Network;
            MailMessage Message = new MailMessage("noreply@mail.example", DestMail);
            Message.Subject = subject;
            Message.Body = body + "\n\n\n[本邮件由系统自动发送，请勿回复！]";
            Message.BodyEncoding = Encoding.UTF8;
            Message.From = new System.Net.Mail.MailAddress("noreply@mail.example", "手机平台");
            Message.IsBodyHtml = true;
            try
            {
                Client.Send(Message);
                // Success echoes the destination address. A send failure returns the exception
                // message, escaped for a JavaScript string.
                Response.Write("{\"success\":\"true\",\"info\":\"" + DestMail + "\"}");
            }
            catch (Exception mailEx)
            {
                Response.Write("{\"success\":\"false\",\"info\":\"" + HttpUtility.JavaScriptStringEncode(mailEx.Message) + "\"}");
            }
        }

        private void infoHandle()
        {

        }
    }
}
