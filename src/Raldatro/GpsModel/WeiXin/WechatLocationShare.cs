/*
 * Holds one location share record: the device identifier it is tied to, when it was added and how
 * long it lasts.
 */
using System;

namespace Raldatro.GpsModel.WeiXin
{
    /// <summary>
    /// 微信位置分享，Duration 小时内有效
    /// </summary>
    public class WechatLocationShare
    {
        public Guid Id { get; set; }
        public string Macid { get; set; }
        public DateTime AddTime { get; set; }
        public int Duration { get; set; }
    }
}
