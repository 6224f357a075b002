/*
 * Looks up devices, stock equipment and service settings by macid through the shared repository
 * factory, each taking the first match.
 */
using System.Linq;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.GpsBasicsBll.UserInfo
{
    public class GpsUserBll
    {
        /// <summary>
        /// 按物理编号取设备用户，没有时为 null
        /// </summary>
        public GpsUser LoadByMacid(string macid)
        {
            return ServiceLocator.Instance.GetService<IRepositoryFactory>().CreateGpsUser().Query().FirstOrDefault(o => o.macid == macid);
        }
    }

    public class GpsEquipmentBll
    {
        /// <summary>
        /// 按物理编号取库存设备，没有时为新的 GpsEquipment
        /// </summary>
        public GpsEquipment LoadOrDefault(string macid)
        {
            // The fallback object carries only macid and is not stored here. Callers can read its
            // fields without a null check and get nulls.
            return ServiceLocator.Instance.GetService<IRepositoryFactory>().Create<GpsEquipment>().Query().FirstOrDefault(o => o.macid == macid)
                ?? new GpsEquipment { macid = macid };
        }
    }

    public class GpsUserServerConfigBll
    {
        /// <summary>
        /// 按物理编号取服务配置，没有时为 null
        /// </summary>
        public GpsUserServerConfig LoadOrDefaultNull(string macid)
        {
            // Unlike LoadOrDefault, this returns null, so callers such as CarHardWareHandler test
            // for it.
            return ServiceLocator.Instance.GetService<IRepositoryFactory>().Create<GpsUserServerConfig>().Query().FirstOrDefault(o => o.macid == macid);
        }
    }
}
