/*
 * Receives a payment result notification as XML from the WeiXin API and answers it in XML. When
 * both return_code and result_code are SUCCESS, the platform object for the notified appid builds
 * the reply. If that reply is also SUCCESS, the pending payment record for out_trade_no becomes a
 * stored bill and coins are credited. A notification without both codes at SUCCESS gets a failure
 * reply, and an exception is only logged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using Raldatro.Framework.Log;
using Raldatro.OpenApi.WeiXin.Extended;
using Raldatro.OpenApi.WeiXin.Extended.Data;
using Raldatro.OpenApi.WeiXin.Extended.Util;
using Raldatro.LocationService.Infrastructure;
using Raldatro.GpsBasicsBll.WeiXin;
using Raldatro.Framework.Data;
using Raldatro.GpsModel.Payments;
using Raldatro.Framework.Infrastructure;
using Raldatro.GpsBasicsBll.Recharge;

namespace Raldatro.APPAPIServices
{
    public partial class CLBNotify_Url : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //获取微信传递过来的结果
            try
            {
                Logger.DebugFormat("测试日志");

                Stream stream = Request.InputStream;

                // The body is decoded as UTF-8 before being deserialized into OrderQueryReturn.
                System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8);

                var xml = reader.ReadToEnd();

                var result = XmlSerializer.Deserialize<OrderQueryReturn>(xml);

                NotifyResult notif = new NotifyResult();

                if (result.return_code == "SUCCESS" && result.result_code == "SUCCESS")
                {
                    //多公众平台WeiXin相关API,appid在data节点上
                    MessageServerMultiple serverManage = new MessageServerMultiples();
                    // The appid in the notification selects which of several configured platform
                    // accounts handles it.
                    MessageServers msServer = serverManage.Get(result.appid);
                    notif = msServer.GetPlaceAnOrder().GetUnifiedorderInfo(result);
                    //成功了
                    if (notif.return_code == "SUCCESS")
                    {
                        var service = ServiceLocator.Instance.GetService<IRepositoryFactory>();

                        var paymentsBillRepository = service.CreatePaymentsBill();
                        var paymentsInfoRepository = service.CreatePaymentsInfo();

                        var paymentsInfo = paymentsInfoRepository.Load(result.out_trade_no);

                        // Booking runs only when a pending record exists, its TotalFee equals
                        // total_fee parsed as an integer, and it is not already SUCCESS. A
                        // repeated notification for a record already marked SUCCESS changes
                        // nothing.
                        if (paymentsInfo != null)
                        {
                            //验证当前金额 
                            if (paymentsInfo.TotalFee == int.Parse(result.total_fee)
                                && paymentsInfo.TradeState != TradeType.SUCCESS)
                            {
                                paymentsInfo.TradeState = TradeType.SUCCESS;

                                paymentsInfo.EndTime = DateTime.UtcNow;

                                var paymentsBillInfo = new PaymentsBill();

                                var mapper = new DataMapper(false);

                                // The mapper copies the fields first. TradeState, CommodityType
                                // and TerminalType are then set explicitly, so the bill carries
                                // them whatever the mapper copies.
                                mapper.Copy<PaymentsBill>(paymentsInfo, paymentsBillInfo);

                                paymentsBillInfo.TradeState = paymentsInfo.TradeState;
                                paymentsBillInfo.CommodityType = paymentsInfo.CommodityType;
                                paymentsBillInfo.TerminalType = paymentsInfo.TerminalType;

                                paymentsBillRepository.Insert(paymentsBillInfo);

                                // Insert and Delete are followed by one Commit on the factory's
                                // unit of work.
                                paymentsInfoRepository.Delete(paymentsInfo);

                                service.GetUnitOfWork().Commit();

                                //添加功能。
                                var rechargeCoin = new RechargeCoin();
                                // Coins are credited only after the commit. If AddCoin throws, the
                                // catch below logs it and no XML reply is written.
                                rechargeCoin.AddCoin(paymentsBillInfo);

                            }

                        }
                    }
                }
                else
                {
                    // Sets the reply for notifications that did not report SUCCESS on both codes.
                    notif.return_code = "FALL";
                    notif.return_msg = "失败";
                }
                // The reply is written on every path that reaches this line, including a SUCCESS
                // notification whose payment record was missing or did not match.
                XmlSerializer.Serialize(notif).Save(Response.OutputStream);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
    }
}
