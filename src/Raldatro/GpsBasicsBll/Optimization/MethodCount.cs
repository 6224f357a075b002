/*
 * Counts failures per method name for the life of the process and mails each one to the address
 * configured as ADMIN_EMAIL.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Mail;
using Raldatro.Framework.Log;
using Raldatro.XMLSystem;

namespace Raldatro.GpsBasicsBll.Optimization
{
    /// <summary>
    /// 接口异常计数，并邮件通知管理员 ADMIN_EMAIL
    /// </summary>
    public class MethodCount
    {
        private static readonly ConcurrentDictionary<string, int> counts = new ConcurrentDictionary<string, int>();

        public void SendMessageEmail(string method, string message)
        {
            // The counts live in a static dictionary shared by all instances. The first call for a
            // method gives 1, and a null method counts under the empty name. The count rises even
            // if the mail then fails.
            var count = counts.AddOrUpdate(method ?? "", 1, (key, value) => value + 1);
            try
            {
                using (var client = new SmtpClient())
                {
                    var mail = new MailMessage();
                    mail.To.Add(XMLAPI.confings("ADMIN_EMAIL"));
                    // The subject is the method name and the running count, so the third call for
                    // a method reads "name 第3次".
                    mail.Subject = string.Format("{0} 第{1}次", method, count);
                    mail.Body = message;
                    client.Send(mail);
                }
            }
            catch (Exception ex)
            {
                // Send failures are logged and not rethrown to the caller.
                Logger.Error(string.Format("管理员邮件发送失败【{0}】", method), ex);
            }
        }
    }
}
