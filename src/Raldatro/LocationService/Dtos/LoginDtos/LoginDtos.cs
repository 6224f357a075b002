/*
 * Plain data carriers for a login request and its reply. They hold no logic, so each value passes
 * through exactly as it was set.
 */
using System;

namespace Raldatro.LocationService.Dtos.LoginDtos
{
    public class LogingParam
    {
        public string apply { get; set; }
        public bool ISMD5 { get; set; }
        public string LoginName { get; set; }
        public string LoginPassword { get; set; }
        /// <summary>
        /// ENTERPRISE 客户账户，IMEI 设备
        /// </summary>
        public string LoginType { get; set; }
        public string loginUrl { get; set; }
        public string login_ip { get; set; }
        public string pushid { get; set; }
        public double timeZone { get; set; }
        public string language { get; set; }
    }

    public class LoginResultDto
    {
        public bool success { get; set; }
        public string msg { get; set; }
        public string mds { get; set; }
        public Guid id { get; set; }
    }
}
