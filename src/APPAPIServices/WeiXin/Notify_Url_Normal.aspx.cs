/*
 * Handles a WeChat Pay notification whose payment then requests a card package. When the XML body
 * parses with SUCCESS codes, the order is queried again through the service for its appid. A
 * pending PaymentsInfo record that exists, matches total_fee and is not yet SUCCESS is turned into
 * a PaymentsBill, removed and committed. Its ProductId then drives a JSON POST that adds the
 * package. The reply is the query result, or FALL when the notification codes fail.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;

using System.IO;
using System.Text;

using Raldatro.OpenApi.WeiXin.Extended;
using Raldatro.OpenApi.WeiXin.Extended.Util;
using Raldatro.OpenApi.WeiXin.Extended.Data;
using Raldatro.LocationService.Infrastructure;
using Raldatro.GpsModel.Payments;
using Raldatro.Framework.Data;
using Raldatro.Framework.Http.Web;
using Raldatro.GpsBasicsBll.WeiXin;
using Raldatro.Framework.Log;
using Raldatro.Authe;
namespace Raldatro.APPAPIServices
{
    public partial class Notify_Url_Normal : System.Web.UI.Page
    {
        #region 回调
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                var inputStream = Request.InputStream;
                var sr = new StreamReader(inputStream, Encoding.UTF8);
                var returnOrder = sr.ReadToEnd();
                var orderResult = XmlSerializer.Deserialize<OrderQueryReturn>(returnOrder);
                var notifyResult = new NotifyResult();
                if (orderResult.return_code == "SUCCESS" && orderResult.result_code == "SUCCESS")
                {
                    var wxService = new MessageServerMultiples().Get(orderResult.appid);
                    notifyResult = wxService.GetPlaceAnOrder().GetUnifiedorderInfo(orderResult);
                    if (notifyResult.return_code == "SUCCESS")
                    {
                        var reFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
                        var paymentsInfoRepository = reFactory.CreatePaymentsInfo();
                        var paymentsBillRepository = reFactory.CreatePaymentsBill();
                        var notify = paymentsInfoRepository.Load(orderResult.out_trade_no);
                        // All three checks must hold; otherwise nothing is written, yet the
                        // SUCCESS query result is still sent. The record is deleted on success, so
                        // a repeat finds null here and changes nothing. A non-numeric total_fee
                        // makes int.Parse throw into the catch, which sends no reply.
                        if (notify != null && notify.TotalFee == int.Parse(orderResult.total_fee) && notify.TradeState != TradeType.SUCCESS)
                        {
                            //修改充值记录为成功
                            notify.TradeState = TradeType.SUCCESS;
                            notify.EndTime = DateTime.UtcNow;
                            var notifyBill = new PaymentsBill();
                            var mapper = new DataMapper();
                            mapper.Copy(notify, notifyBill);
                            notifyBill.TradeState = notify.TradeState;
                            notifyBill.CommodityType = notify.CommodityType;
                            notifyBill.TerminalType = notify.TerminalType;
                            paymentsBillRepository.Insert(notifyBill);
                            paymentsInfoRepository.Delete(notify);
                            // The payment is committed before the package call, so a failing or
                            // slow POST does not undo it.
                            reFactory.GetUnitOfWork().Commit();


                            //OpenApi=>追加设备通道套餐
                            using (var visitor = new Visitor())
                            {
                                //传过来的ProductId格式：title,packageId;通过字符串判断
                                var number = notify.ProductId.Split(',');
                                // ProductId is read as title,packageId: with a,b the POST body is
                                // {exeId:"b", skey:"a"}; any other number of parts only logs an
                                // error.
                                if(number.Length == 2)
                                {
                                    // A timeout of 3000 is used, and the target comes from the
                                    // CARD_PACKAGE_URL config entry, with a built-in fallback when
                                    // that is null.
                                    visitor.Timeout = 3000;
                                    visitor.ContentType = "application/json";
                                    visitor.PostContent(Raldatro.XMLSystem.XMLAPI.confings("CARD_PACKAGE_URL") ?? "http://cardpackage.example/api/CardPackage/", new
                                    {
                                        exeId = number[1],
                                        skey = number[0]
                                    }.ToJson(), Encoding.Default);


                                    Raldatro.Framework.Log.Logger.DebugFormat("支付成功回调(添加卡套餐，并解锁卡，成功({0}),ProductId：{1})", visitor.GetText(), string.Join(",", number));
                                }
                                else
                                {
                                    Raldatro.Framework.Log.Logger.ErrorFormat("支付成功回调(添加卡套餐，并解锁卡，信息不全失败，ProductId：{0})", string.Join(",", number));
                                }
                            }

                        }
                    }
                }
                else
                {
                    notifyResult.return_code = "FALL";
                    notifyResult.return_msg = "失败";
                }
                // Written on every path that gets here, including the unchanged query result when
                // the payment checks fail; an exception skips it.
                XmlSerializer.Serialize(notifyResult)
                .Save(Response.OutputStream);
            }
            catch (Exception dex)
            {
                Logger.Error(dex.Message, dex);
            }
        }
        #endregion

    }
}
