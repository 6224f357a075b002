/*
 * Defines the login session kept in the cache and the role check made on it. TokenManags stores
 * each session under "mds:" plus its token. Get returns null for an empty token and for an expired
 * or unknown one.
 */
using System;
using System.Linq;
using Raldatro.Framework.ToolKit.Cache;
using Raldatro.UserCenter;

namespace Raldatro.Authe
{
    /// <summary>
    /// 登录会话
    /// </summary>
    public class LogingSession
    {
        public Guid id { get; set; }
        public string mds { get; set; }
        public string LoginName { get; set; }
        public LoginTypeEnum LoginType { get; set; }
        public Role Role { get; set; }
        public string loginUrl { get; set; }
        public string language { get; set; }
    }

    public class Role
    {
        /// <summary>
        /// 账户的权限，逗号分隔
        /// </summary>
        public string authority { get; set; }

        public bool IsAuthority(OperationAuthorityType type)
        {
            // Splits on commas and needs an exact, case-sensitive match with no trimming, so
            // "A,CMD_INTIAITIVE" grants the right but "A, CMD_INTIAITIVE" does not. A null
            // authority grants nothing.
            return (authority ?? "").Split(',').Contains(type.ToString());
        }
    }

    public enum OperationAuthorityType
    {
        /// <summary>
        /// 主动下发命令
        /// </summary>
        CMD_INTIAITIVE
    }

    /// <summary>
    /// 会话令牌，保存 24 小时
    /// </summary>
    public static class TokenManags
    {
        private static readonly CacheObjExpirePool pool = new CacheObjExpirePool();

        public static void Add(LogingSession session)
        {
            // The expiry does not slide: reading the session never extends it, and adding the same
            // mds again replaces the entry.
            pool.Set("mds:" + session.mds, session, TimeSpan.FromHours(24));
        }

        public static LogingSession Get(string mds)
        {
            return string.IsNullOrEmpty(mds) ? null : pool.Get("mds:" + mds) as LogingSession;
        }

        public static void Remove(string mds)
        {
            pool.Remove("mds:" + mds);
        }
    }
}
