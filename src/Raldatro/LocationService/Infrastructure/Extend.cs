/*
 * Shared extension helpers for JSON output and for converting times to and from UTC. All JSON
 * produced here uses one settings object, so enums and dates come out in the same form everywhere.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldatro.LocationService.Infrastructure
{
    public static class Extend
    {
        /// <summary>
        /// JSON 设置（与数据文件相同）：ISO 时间按 UTC，枚举写名称
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            Converters = { new StringEnumConverter() }
        };

        public static string ToJson(this object obj)
        {
            // Uses the shared settings, so enum values are written as names and dates are written
            // as UTC.
            return JsonConvert.SerializeObject(obj, JsonSettings);
        }

        /// <summary>
        /// 1970-01-01 UTC 起的毫秒数
        /// </summary>
        public static long GetTime(this DateTime time)
        {
            // The subtraction ignores DateTime.Kind, so the caller must pass a UTC value to get a
            // true epoch offset. For example, 1970-01-02 00:00 UTC gives 86400000, and any
            // fraction of a millisecond is truncated by the cast.
            return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static DateTime GetDateTime(string time)
        {
            // A string with no offset is taken as UTC. A string with an offset is converted, so
            // 08:00+08:00 becomes 00:00 with Kind Utc. Text that cannot be parsed throws
            // FormatException.
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
