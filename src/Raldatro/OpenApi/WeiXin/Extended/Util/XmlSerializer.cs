/*
 * Maps WeChat's flat XML to and from objects by reflection, matching child element names to public
 * property names.
 */
using System.Xml;

namespace Raldatro.OpenApi.WeiXin.Extended.Util
{
    /// <summary>
    /// 微信的 &lt;xml&gt;&lt;名称&gt;值&lt;/名称&gt;…&lt;/xml&gt; 格式
    /// </summary>
    public static class XmlSerializer
    {
        public static T Deserialize<T>(string xml) where T : new()
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var result = new T();
            // Only the direct children of the root are read, so nested elements are never mapped.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                var property = typeof(T).GetProperty(node.Name);
                // Elements with no matching property are skipped. The value is assigned as a
                // string, so a non-string property would throw.
                if (property != null) property.SetValue(result, node.InnerText, null);
            }
            return result;
        }

        public static XmlDocument Serialize(object obj)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("xml"));
            foreach (var property in obj.GetType().GetProperties())
            {
                var value = property.GetValue(obj, null);
                // Null properties are left out entirely, and other values are written as CDATA.
                if (value == null) continue;
                root.AppendChild(doc.CreateElement(property.Name)).AppendChild(doc.CreateCDataSection(value.ToString()));
            }
            return doc;
        }
    }
}
