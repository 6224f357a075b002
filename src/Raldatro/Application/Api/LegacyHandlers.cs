/*
 * Serves older device queries and two configuration lookups. DeviceHandlerBase checks the session
 * from mds, finds the device by macid, and wraps what a subclass's Output(GpsUser) returns in a
 * success reply. Each subclass only shapes that data. CurCodeHandler and HelpHandler need no
 * session and return a configured value.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;
using Raldatro.XMLSystem;

namespace Raldatro.Application.Api
{
    /// <summary>
    /// 按 mds 与 macid 查设备的旧接口
    /// </summary>
    public abstract class DeviceHandlerBase : HandleResponseBase
    {
        public override object Output()
        {
            // The order matters: a missing session answers 401 before any device lookup, and an
            // unknown macid answers failure with code 0.
            if (Session == null) return NoSession();
            var device = new GpsUserBll().LoadByMacid(Param("macid"));
            if (device == null) return Factory.Fail("设备不存在").ToJson();
            // The message is empty, and a null result from a subclass still goes out as a success
            // with null data.
            return Factory.Success("", Output(device)).ToJson();
        }

        protected abstract object Output(GpsUser device);
    }

    /// <summary>
    /// 设备最后位置
    /// </summary>
    public class CarLocationHandler : DeviceHandlerBase
    {
        protected override object Output(GpsUser device)
        {
            return new { device.lat, device.lng, device.speed, device.course, device.gpsTime };
        }
    }

    /// <summary>
    /// 服务商：沿账户上级找到第一个 deepth 为 1 或 2 的账户
    /// </summary>
    public class ServiceProviderHandler : DeviceHandlerBase
    {
        protected override object Output(GpsUser device)
        {
            var sorts = ServiceLocator.Instance.GetService<IRepositoryFactory>().CreateGpsUserSort();
            // The loop climbs ParentId links from the device's account until it reaches deepth 1
            // or 2. For example, an account at deepth 4 leads to its parent at 3, then to one at
            // 2, where it stops and returns that account's deptname and phone. If the chain ends
            // in null, data is null.
            var sort = sorts.Load(device.SortID);
            while (sort != null && sort.deepth != 1 && sort.deepth != 2) sort = sorts.Load(sort.ParentId);
            return sort == null ? null : new { sort.deptname, sort.phone };
        }
    }

    /// <summary>
    /// 设备型号、类型与 SIM 卡 ICCID
    /// </summary>
    public class CarHardWareHandler : DeviceHandlerBase
    {
        protected override object Output(GpsUser device)
        {
            var equipment = new GpsEquipmentBll().LoadOrDefault(device.macid);
            var config = new GpsUserServerConfigBll().LoadOrDefaultNull(device.macid);
            // LoadOrDefault never returns null, so an unknown device gives null macname and
            // mactype. ICCID is null when no service configuration exists.
            return new { equipment.macname, equipment.mactype, ICCID = config == null ? null : config.ICCID };
        }
    }

    /// <summary>
    /// 未读报警数
    /// </summary>
    public class AlarmCountHandler : DeviceHandlerBase
    {
        protected override object Output(GpsUser device)
        {
            // Data is a plain integer: the alarms for this macid whose isRead is false.
            return ServiceLocator.Instance.GetService<IRepositoryFactory>().Create<UserAlarm>().Query().Count(o => o.macid == device.macid && !o.isRead);
        }
    }

    /// <summary>
    /// 违章查询（VIOLATION_URL?plate=）
    /// </summary>
    public class ViolationHandler : DeviceHandlerBase
    {
        protected override object Output(GpsUser device)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // A null plate is sent as an empty value. The body must be a JSON array, or
                // JArray.Parse throws and the exception leaves Output.
                return JArray.Parse(client.DownloadString(XMLAPI.confings("VIOLATION_URL") + "?plate=" + Uri.EscapeDataString(device.platenumber ?? "")));
            }
        }
    }

    /// <summary>
    /// 币种
    /// </summary>
    public class CurCodeHandler : HandleResponseBase
    {
        public override object Output()
        {
            return Factory.Success("", XMLAPI.confings("CUR_CODE")).ToJson();
        }
    }

    /// <summary>
    /// 帮助地址
    /// </summary>
    public class HelpHandler : HandleResponseBase
    {
        public override object Output()
        {
            return Factory.Success("", XMLAPI.confings("HELP_URL")).ToJson();
        }
    }
}
