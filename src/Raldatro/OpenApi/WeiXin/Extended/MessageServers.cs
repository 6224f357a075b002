/*
 * Resolves WeChat pay merchant credentials from configuration by appid and uses them to query an
 * order's payment state. A signed, key-sorted XML request is posted to the configured URL, and the
 * XML reply is reduced to a SUCCESS or FAIL result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Raldatro.Framework.Http.Web;
using Raldatro.OpenApi.WeiXin.Extended.Data;
using Raldatro.OpenApi.WeiXin.Extended.Util;
using Raldatro.XMLSystem;

namespace Raldatro.OpenApi.WeiXin.Extended
{
    /// <summary>
    /// 多公众号：按 appid 取商户（配置 WX_MCH_&lt;appid&gt; = mch_id,key）
    /// </summary>
    public class MessageServerMultiple
    {
        /// <summary>
        /// Returns null when no WX_MCH_ entry exists for the appid. The value must contain a comma,
        /// otherwise parts[1] throws.
        /// </summary>
        public MessageServers Get(string appid)
        {
            var merchant = XMLAPI.confings("WX_MCH_" + appid);
            if (merchant == null) return null;
            var parts = merchant.Split(',');
            return new MessageServers(appid, parts[0], parts[1]);
        }
    }

    public class MessageServers
    {
        /// <summary>
        /// Created once in the constructor, so every caller of GetPlaceAnOrder shares the same
        /// instance.
        /// </summary>
        private readonly PlaceAnOrder placeAnOrder;

        public MessageServers(string appid, string mchId, string key)
        {
            placeAnOrder = new PlaceAnOrder(appid, mchId, key);
        }

        public PlaceAnOrder GetPlaceAnOrder()
        {
            return placeAnOrder;
        }
    }

    /// <summary>
    /// 微信支付订单
    /// </summary>
    public class PlaceAnOrder
    {
        private readonly string appid, mchId, key;

        public PlaceAnOrder(string appid, string mchId, string key)
        {
            this.appid = appid;
            this.mchId = mchId;
            this.key = key;
        }

        /// <summary>
        /// 向微信查询订单（WX_PAY_URL）：已支付时为 SUCCESS，否则 FAIL 与订单状态
        /// </summary>
        public NotifyResult GetUnifiedorderInfo(OrderQueryReturn order)
        {
            // The ordinal comparer yields keys in ASCII order (appid, mch_id, nonce_str,
            // out_trade_no), which is the order the signature string needs.
            var query = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", appid },
                { "mch_id", mchId },
                { "out_trade_no", order.out_trade_no },
                { "nonce_str", Guid.NewGuid().ToString("N") }
            };
            // Produces, for example, appid=A&mch_id=M&nonce_str=N&out_trade_no=O&key=K.
            var signText = string.Join("&", query.Select(p => p.Key + "=" + p.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
            {
                // The sign is added only after hashing, so it is not part of its own input. It is
                // uppercase hex MD5.
                query["sign"] = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(signText)).Select(b => b.ToString("X2")));
            }
            // Elements follow the same sorted order, and sign sorts last.
            var xml = "<xml>" + string.Concat(query.Select(p => "<" + p.Key + ">" + p.Value + "</" + p.Key + ">")) + "</xml>";
            using (var visitor = new Visitor())
            {
                visitor.ContentType = "text/xml";
                visitor.PostContent(XMLAPI.confings("WX_PAY_URL"), xml, Encoding.UTF8);
                var answer = XmlSerializer.Deserialize<OrderQueryReturn>(visitor.GetText());
                // Any other state, including a reply with no trade_state, gives FAIL, with that
                // state as the message.
                return answer.trade_state == "SUCCESS"
                    ? new NotifyResult { return_code = "SUCCESS", return_msg = "OK" }
                    : new NotifyResult { return_code = "FAIL", return_msg = answer.trade_state };
            }
        }
    }
}
