/*
 * These are carriers for WeChat pay XML. Property names must match element names exactly, because
 * XmlSerializer.Deserialize sets properties by element name. Every property is a string because
 * that method assigns InnerText directly.
 */
namespace Raldatro.OpenApi.WeiXin.Extended.Data
{
    /// <summary>
    /// 微信支付通知、订单查询结果
    /// </summary>
    public class OrderQueryReturn
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
        public string result_code { get; set; }
        public string appid { get; set; }
        public string mch_id { get; set; }
        public string transaction_id { get; set; }
        public string out_trade_no { get; set; }
        public string total_fee { get; set; }
        /// <summary>
        /// PlaceAnOrder treats only the exact value SUCCESS as paid.
        /// </summary>
        public string trade_state { get; set; }
    }

    /// <summary>
    /// 回复微信的通知结果
    /// </summary>
    public class NotifyResult
    {
        public string return_code { get; set; }
        public string return_msg { get; set; }
    }
}
