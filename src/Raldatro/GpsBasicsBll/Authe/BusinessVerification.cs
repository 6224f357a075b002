/*
 * Business checks on a login session. One tests whether its login name is a configured trial
 * account. The other tests whether a device lies outside the session's account tree, by walking
 * parent links through the repository.
 */
using System.Linq;
using Raldatro.Authe;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.LocationService.Infrastructure;
using Raldatro.UserCenter;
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
            // A missing setting yields one empty entry. Names match exactly with no trimming, so a
            // list written as "a, b" does not contain b.
            var accounts = (XMLAPI.confings("EXPERIENCE_ACCOUNT") ?? "").Split(',');
            return accounts.Contains(session.LoginName) ? VerificationEnum.Experience : VerificationEnum.Normal;
        }

        /// <summary>
        /// 设备属于别的账户：设备登录时不是它自己，账户登录时设备的账户及其上级里没有会话账户（没有这台设备时为 false）
        /// </summary>
        public bool IsOtherAccountDevice(LogingSession session, string macid)
        {
            var device = new GpsUserBll().LoadByMacid(macid);
            if (device == null) return false;
            if (session.LoginType == LoginTypeEnum.Equipment) return device.Id != session.id;
            var sorts = ServiceLocator.Instance.GetService<IRepositoryFactory>().CreateGpsUserSort();
            // Climbs from the device's account through ParentId until Load returns null. A device
            // under C, under B, under A is within reach of sessions A, B or C.
            for (var sort = sorts.Load(device.SortID); sort != null; sort = sorts.Load(sort.ParentId))
            {
                if (sort.Id == session.id) return false;
            }
            return true;
        }
    }
}
