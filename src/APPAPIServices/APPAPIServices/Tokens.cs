/*
 * Turns a token string into a populated session object. Token fetches the stored LogingSession for
 * that key and copies its values onto this instance, and each new instance also reads two
 * configuration entries.
 */
using Raldatro.GpsModel;
using Raldatro.Authe;
using Raldatro.Framework.Data;
using Raldatro.XMLSystem;
namespace APPAPIServices
{
    /// <summary>
    /// Tokens Verification
    /// </summary>
    public class Tokens:LogingSession
    {
        public bool Token(string mdsDes)
        {
            #region 匹配验证成功返回session对象信息
            LogingSession logingSession =TokenManags.Get(mdsDes);
            DataMapper mapper = new DataMapper(false);
            mapper.Copy<Tokens>(logingSession, this); 
            // The result is true on every path, so it says nothing about the lookup.
            return true; 
            #endregion
        }
        public string CONFIG_VERSION = XMLAPI.confings("CONFIG_VERSION");

        public string GEO_CODER_URL = XMLAPI.confings("GEO_CODER_URL");

        public string confings(string info)
        {
            return XMLAPI.confings(info);
        }

    }
}
