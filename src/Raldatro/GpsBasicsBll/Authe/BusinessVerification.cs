using System.Linq;
using Raldatro.Authe;
using Raldatro.XMLSystem;

namespace Raldatro.GpsBasicsBll.Authe
{
    public enum VerificationEnum
    {
        Normal,
        /// <summary>体验账户</summary>
        Experience
    }

    public class BusinessVerification
    {
        /// <summary>
        /// 登录名在 EXPERIENCE_ACCOUNT（逗号分隔）里的是体验账户
        /// </summary>
        public VerificationEnum IsExperienceAccount(LogingSession session)
        {
            var accounts = (XMLAPI.confings("EXPERIENCE_ACCOUNT") ?? "").Split(',');
            return accounts.Contains(session.LoginName) ? VerificationEnum.Experience : VerificationEnum.Normal;
        }
    }
}
