namespace RaldatroKit.SQLUtlis
{
    /// <summary>
    /// 请求参数过滤
    /// </summary>
    public static class ValidateQueryUtlis
    {
        /// <summary>
        /// 去掉 '、-- 与 ;，null 不变
        /// </summary>
        public static string ValidateQuery(this string value)
        {
            if (value == null) return null;
            return value.Replace("'", "").Replace("--", "").Replace(";", "");
        }
    }
}
