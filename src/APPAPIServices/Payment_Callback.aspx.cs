/*
 * Handles a payment notification posted as XML. It parses the body and confirms the payment
 * through the service chosen by the notification's appid. For an unpaid device order it then
 * extends the matching GPS user's out_time and blockdate by the purchased package's months. All
 * repositories come from one IRepositoryFactory taken from ServiceLocator, and AddPaymentsBill
 * inserts a bill record and commits on its own before Page_Load commits. The NotifyResult is the
 * reply, and it stays a failure unless confirmation succeeds.
 */
using Raldatro.Framework.Infrastructure;
using Raldatro.Framework.Log;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.GpsBasicsBll.WeiXin;
using Raldatro.GpsModel;
using Raldatro.GpsModel.VerifyMessage;
using Raldatro.GpsModel.WeiXin;
using Raldatro.LocationService.Infrastructure;
using Raldatro.OpenApi.WeiXin.Extended.Data;
using Raldatro.OpenApi.WeiXin.Extended.Util;
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Text;
using System.Data;
using Raldatro.Framework.Http;
using Raldatro.GpsModel.States;
using Raldatro.GpsModel.Payments;
using Raldatro.GpsModel.ProductMall;
using Raldatro.GpsModel.UserCenter;
using Raldatro.OpenApi.WeiXin.Extended.Services;
using Raldatro.GpsBasicsBll.Payment;

namespace Raldatro.APPAPIServices
{
    public partial class Payment_Callback : System.Web.UI.Page
    {
        /// <summary>
        /// 回调函数，修改订单状态
        /// 充值余额，点位付款方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any exception is only logged, and in that case no reply is serialized to the
            // response.
            try
            {
                Stream s = Request.InputStream;
                StreamReader sr = new StreamReader(s, Encoding.UTF8);
                string postStr = sr.ReadToEnd();
                OrderQueryReturn orderQueryReturn = XmlSerializer.Deserialize<OrderQueryReturn>(postStr);
                //向微信查询订单，付款成功才延期
                NotifyResult notifyResult = new NotifyResult { return_code = "FALL", return_msg = "失败" };
                // Confirmation is attempted only when both return_code and result_code are
                // SUCCESS; otherwise the default failure reply is kept.
                if (orderQueryReturn.return_code == "SUCCESS" && orderQueryReturn.result_code == "SUCCESS")
                    notifyResult = new MessageServerMultiples().Get(orderQueryReturn.appid).GetPlaceAnOrder().GetUnifiedorderInfo(orderQueryReturn);
                var repStaticFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
                var repPlaceOrder = repStaticFactory.CreateDelayPlaceOrder();//PlaceOrder
                DelayPlaceOrder placeOrder = repPlaceOrder.Load(orderQueryReturn.out_trade_no);
                //判断类型；已付款的订单不再延期
                if (notifyResult.return_code == "SUCCESS" && placeOrder.StateType != StateType.paySuccess && placeOrder.CommodityType.ToString() == "MacId")
                {
                    // Reached only for a confirmed payment on a MacId order that is not yet
                    // paySuccess, so a repeated notification for the same out_trade_no extends
                    // nothing.
                    var repPaymentsPackage = repStaticFactory.CreatePaymentManage();
                    PaymentManage paymentsPackage = repPaymentsPackage.Load(Guid.Parse(placeOrder.ProductId));//支付套餐
                    var repGpsUser = repStaticFactory.CreateGpsUser();
                    // The device account is the one whose macid equals the order's Attach.
                    GpsUser gpsUser = repGpsUser.Query().Where(row => row.macid == placeOrder.Attach).FirstOrDefault();
                    foreach (PaymentManage.PayPackage package in paymentsPackage.Packages)
                    {
                        if (package.Id == Guid.Parse(placeOrder.PackageId))
                        {
                            // Past dates are reset to now so the months count from today. For
                            // example, out_time three months ago with Service 12 becomes now plus
                            // 12 months, while out_time two months ahead becomes that date plus 12
                            // months.
                            if (gpsUser.out_time < DateTime.UtcNow) { gpsUser.out_time = DateTime.UtcNow; }
                            if (gpsUser.blockdate < DateTime.UtcNow) { gpsUser.blockdate = DateTime.UtcNow; }
                            gpsUser.monthly = package.Service;
                            gpsUser.out_time = gpsUser.out_time.AddMonths(package.Service);
                            gpsUser.blockdate = gpsUser.blockdate.AddMonths(package.Service);
                            repGpsUser.Update(gpsUser);
                            placeOrder.StateType = StateType.paySuccess;
                            repPlaceOrder.Update(placeOrder);

                            AddPaymentsBill(placeOrder);
                        }
                    }
                    #region 还是不直接驱动更新的好
                    // If no package Id matched PackageId, the user is untouched, but the order
                    // object is still marked paySuccess before the commit.
                    placeOrder.StateType = StateType.paySuccess;
                    #endregion
                    repStaticFactory.GetUnitOfWork().Commit();
                }
                // The reply, success or failure, is written as XML to the output stream.
                XmlSerializer.Serialize(notifyResult).Save(Response.OutputStream);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("设备延期失败【{0}】", ex.Message), ex);
            }
        }

        /// <summary>
        /// Inserts a successful bill copied from the order and commits it. Attach gives the device
        /// id plus the ICCID when one is configured: Attach 123 with ICCID 89AB gives
        /// imei:123,ICCID:89AB.
        /// </summary>
        private void AddPaymentsBill(DelayPlaceOrder placeOrder)
        {
            var repStaticFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var repPaymentsBill = repStaticFactory.CreatePaymentsBill();//支付记录
            PaymentsBill paymentBill = new PaymentsBill();
            string attach = string.Format("imei:{0}", placeOrder.Attach);
            GpsUserServerConfig serverConfig = new GpsUserServerConfigBll().LoadOrDefaultNull(placeOrder.Attach);
            if (serverConfig != null && !string.IsNullOrEmpty(serverConfig.ICCID))
            {
                attach += string.Format(",ICCID:{0}", serverConfig.ICCID);
            }
            paymentBill.TradeState = TradeType.SUCCESS;
            paymentBill.CommodityType = placeOrder.CommodityType;
            paymentBill.TerminalType = placeOrder.TerminalType;
            paymentBill.Attach = attach;
            paymentBill.Body = "平台延期";
            paymentBill.TotalFee = placeOrder.TotalFee;
            paymentBill.UserId = placeOrder.UserId;
            paymentBill.AccounOfId = placeOrder.AccounOfId;
            paymentBill.ProductId = placeOrder.ProductId;
            paymentBill.AddTime = placeOrder.AddTime;
            paymentBill.EndTime = DateTime.UtcNow;
            repPaymentsBill.Insert(paymentBill);
            repStaticFactory.GetUnitOfWork().Commit();
        }
    }
}
