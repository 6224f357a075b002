using System.Text.RegularExpressions;

namespace RaldatroKit.SQLUtlis
{
    /// <summary>
    /// 请求参数过滤
    /// </summary>
    public static class ValidateQueryUtlis
    {
        /// <summary>
        /// 去掉 '、; 与 --（; 先去，免得 -;- 又拼成 --），null 不变
        /// </summary>
        public static string ValidateQuery(this string value)
        {
            if (value == null) return null;
            // Example: "m-;-x" becomes "m--x" and then "mx". "---" becomes "-", since matches are
            // removed left to right without overlap.
            return value.Replace("'", "").Replace(";", "").Replace("--", "");
        }

        /// <summary>
        /// JSONP 回调名：只认函数名（字母、数字、_、$，可用 . 分隔），否则为 null
        /// </summary>
        public static string ValidateCallback(this string value)
        {
            // "jQuery1.cb" and "$x" pass; "a()" and "a b" give null.
            return value != null && Regex.IsMatch(value, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$") ? value : null;
        }
    }
}
