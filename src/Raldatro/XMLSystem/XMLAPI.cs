/*
 * Loads key/value settings from the XML file once and serves lookups from memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Raldatro.XMLSystem
{
    /// <summary>
    /// 系统配置 App_Data/XMLSystem.xml：&lt;configs&gt;&lt;add key="" value=""/&gt;&lt;/configs&gt;
    /// </summary>
    public static class XMLAPI
    {
        /// <summary>
        /// This stays null until the first lookup or an explicit call to init.
        /// </summary>
        private static Dictionary<string, string> configs;

        public static void init()
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "XMLSystem.xml"));
            var values = new Dictionary<string, string>();
            foreach (XmlElement add in doc.SelectNodes("/configs/add"))
            {
                // If a key is duplicated, the last entry wins.
                values[add.GetAttribute("key")] = add.GetAttribute("value");
            }
            configs = values;
        }

        /// <summary>
        /// 取配置值，没有该键时为 null
        /// </summary>
        public static string confings(string key)
        {
            // The file is loaded lazily on first use. A missing file makes that first lookup
            // throw.
            if (configs == null) init();
            string value;
            // A null key returns null instead of throwing.
            return key != null && configs.TryGetValue(key, out value) ? value : null;
        }
    }
}
