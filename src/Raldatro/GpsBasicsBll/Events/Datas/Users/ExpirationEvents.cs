/*
 * Two event payloads of identical shape, one for the platform-service expiry and one for the
 * alarm-service expiry. Each names the device by Id and macid, gives its account SortId and
 * carries the new expiry Time.
 */
using System;

namespace Raldatro.GpsBasicsBll.Events.Datas.Users
{
    /// <summary>
    /// 平台服务到期时间已改
    /// </summary>
    public class ModifyUserExpirationEvent
    {
        public Guid Id { get; set; }
        public string Macid { get; set; }
        public Guid SortId { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// 报警服务到期时间已改
    /// </summary>
    public class ModifyBlockExpirationEvent
    {
        public Guid Id { get; set; }
        public string Macid { get; set; }
        public Guid SortId { get; set; }
        public DateTime Time { get; set; }
    }
}
