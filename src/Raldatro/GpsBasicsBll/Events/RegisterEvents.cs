/*
 * Subscribes a log writer to each of the two expiry-change events. Each published change then
 * leaves one info line with the macid and the new time in the u format, shaped yyyy-MM-dd
 * HH:mm:ssZ.
 */
using Raldatro.Framework.Log;
using Raldatro.Framework.ToolKit.Event;
using Raldatro.GpsBasicsBll.Events.Datas.Users;

namespace Raldatro.GpsBasicsBll.Events
{
    /// <summary>
    /// 注册事件处理：记录设备新的到期时间
    /// </summary>
    public static class RegisterEvents
    {
        public static void Register()
        {
            EventBus.Instance.Subscribe<ModifyUserExpirationEvent>(e =>
                Logger.Info(string.Format("设备【{0}】平台服务到期时间改为 {1:u}", e.Macid, e.Time), null));
            EventBus.Instance.Subscribe<ModifyBlockExpirationEvent>(e =>
                Logger.Info(string.Format("设备【{0}】报警服务到期时间改为 {1:u}", e.Macid, e.Time), null));
        }
    }
}
