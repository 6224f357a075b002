/*
 * Processes WeChat Pay notifications by parsing the XML body into an OrderQueryReturn and settling
 * paid orders. An order's attach value of alarmNotify adds coins through RechargeCoin, and any
 * other value names a device whose platform and alarm service are extended. A ten-minute cache key
 * per transaction_id, taken by SetHandleKey, lets only one request work on a transaction; others
 * are acknowledged with SUCCESS. The key is removed when the order query fails or an exception is
 * thrown, so a resend can be processed. Each settled order moves from PaymentsInfo to PaymentsBill
 * in one commit.
 */
using Raldatro.Framework.Log;
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using Raldatro.Framework.ToolKit.Event;
using Raldatro.Framework.ToolKit.Cache;
using Raldatro.OpenApi.WeiXin.Extended.Util;
using Raldatro.OpenApi.WeiXin.Extended.Data;
using Raldatro.OpenApi.WeiXin.Extended;
using Raldatro.GpsBasicsBll.WeiXin;
using Raldatro.GpsBasicsBll.UserInfo;
using Raldatro.LocationService.Infrastructure;
using Raldatro.GpsModel.Payments;
using Raldatro.Framework.Data;
using Raldatro.GpsModel.States;
using Raldatro.Framework.Http.Web;
using Raldatro.GpsBasicsBll.Recharge;
using Raldatro.XMLSystem;

namespace Raldatro.APPAPIServices
{
    public partial class notity_url : System.Web.UI.Page
    {
        /// <summary>
        /// 附加业务 > alarmNotify:提醒报警短信
        /// </summary>
        private string alarmNotifyTips = "alarmNotify";
        /// <summary>
        /// 附加业务 > servicefee：年费
        /// </summary>
        private string serviceFeeTips = "serviceFee";
        //处理交易订单
        private static Object Lock_Obj = new Object();
        /// <summary>
        /// True means this call now holds the key and false means another request already set it.
        /// The unlocked Get handles the usual repeat cheaply. The locked recheck under the static
        /// Lock_Obj keeps two threads of this process from both claiming it. A cache exception also
        /// returns true, so work proceeds without deduplication.
        /// </summary>
        private bool SetHandleKey(string key)
        {
            try
            {
                CacheObjExpirePool objECache = new CacheObjExpirePool();
                object objCache = objECache.Get(key);
                if (objCache != null) return false;
                lock (Lock_Obj)
                {
                    objCache = objECache.Get(key);
                    if (objCache != null) return false;
                    // After ten minutes the entry expires and the same transaction_id can be
                    // processed again.
                    objECache.Set(key, true, new TimeSpan(0, 10, 0));
                }
                return true;
            }
            catch
            {
                return true;
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            string handleKey = null;//本次持有的处理键，没处理完时放开，好让微信重试
            try
            {
                var inputStream = Request.InputStream;
                var sr = new System.IO.StreamReader(inputStream, Encoding.UTF8);
                var returnOrder = sr.ReadToEnd();
                var orderResult = XmlSerializer.Deserialize<OrderQueryReturn>(returnOrder);
                var notifyResult = new NotifyResult();
                // Every parsed notification is logged as JSON at error level before any check.
                Logger.ErrorFormat("微信支付回调订单结果：{0}", orderResult.ToJson());
                if (orderResult.return_code == "SUCCESS" && orderResult.result_code == "SUCCESS")
                {
                    //查看是否处理过该订单
                    if (!SetHandleKey(string.Format("D.P:{0}", orderResult.transaction_id)))
                    {
                        // The repeat is acknowledged as success and no records are touched.
                        notifyResult.return_code = "SUCCESS";
                        notifyResult.return_msg = "成功";
                        XmlSerializer.Serialize(notifyResult).Save(Response.OutputStream);
                        Logger.DebugFormat("微信订单重复回调【{0}】，商户【{1}】", orderResult.transaction_id,orderResult.out_trade_no);
                        return;
                    }
                    handleKey = string.Format("D.P:{0}", orderResult.transaction_id);
                    var wxService = new MessageServerMultiples().Get(orderResult.appid);
                    // The order is checked again through the service for this appid, and a
                    // non-SUCCESS result is sent back after the key is released.
                    notifyResult = wxService.GetPlaceAnOrder().GetUnifiedorderInfo(orderResult);
                    if (notifyResult.return_code != "SUCCESS")
                    {
                        //微信查询订单未付款
                        new CacheObjExpirePool().Remove(handleKey);
                        XmlSerializer.Serialize(notifyResult).Save(Response.OutputStream);
                        return;
                    }
                    var reFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
                    var paymentsInfoRepository = reFactory.CreatePaymentsInfo();
                    var paymentsBillRepository = reFactory.CreatePaymentsBill();
                    var notify = paymentsInfoRepository.Load(orderResult.out_trade_no);
                    if (notify == null)
                    {
                        // A missing pending record answers FALL while keeping the key, so resends
                        // within ten minutes count as duplicates.
                        notifyResult.return_code = "FALL";
                        notifyResult.return_msg = "失败";
                        XmlSerializer.Serialize(notifyResult).Save(Response.OutputStream);
                        Logger.DebugFormat("未获取到订单记录【{0}】，商户【{1}】", orderResult.transaction_id, orderResult.out_trade_no);
                        return;
                    }
                    notify.TradeState = TradeType.SUCCESS;
                    notify.EndTime = DateTime.UtcNow;
                    var notifyBill = new PaymentsBill();
                    var mapper = new DataMapper();
                    // DataMapper seeds the bill from the pending record; four fields are
                    // reassigned after the branch below.
                    mapper.Copy(notify, notifyBill);
                    var attach = "";
                    // Any Attach other than alarmNotify is used as the device macid and gives
                    // attach text such as imei:X, or imei:X,ICCID:Y when an ICCID is configured.
                    // The coin branch leaves the attach text empty.
                    if(notifyBill.Attach != alarmNotifyTips)
                    {
                        attach = string.Format("imei:{0}", notifyBill.Attach);
                        var serverConfig = new GpsUserServerConfigBll().LoadOrDefaultNull(notifyBill.Attach);
                        if (serverConfig != null && !string.IsNullOrEmpty(serverConfig.ICCID))
                        {
                            attach += string.Format(",ICCID:{0}", serverConfig.ICCID);
                        }


                        // The config entry named by AppName lists months:fee pairs separated by
                        // commas. With 6:60,12:100 and TotalFee 60 the result is 6. No match or no
                        // entry keeps 12, and a pair that breaks Split or int.Parse resets it to
                        // 12.
                        int monthValue = 12;
                        var productId = notify.AppName;
                        var productConfig = XMLAPI.confings(productId);
                        if(productConfig == null)
                        {
                            monthValue = 12;
                        }
                        else
                        {
                            try
                            {
                                var configCollect = productConfig.Split(',');
                                foreach (var item in configCollect)
                                {
                                    var configValue = item.Split(':');
                                    if (int.Parse(configValue[1]) == notify.TotalFee) monthValue = int.Parse(configValue[0]);
                                }
                            }
                            catch(Exception ex)
                            {
                                monthValue = 12;
                            }
                        }
                        // The service extension is committed inside SetServiceTime before the bill
                        // is written.
                        SetServiceTime(notify.Attach, monthValue);
                    }else
                    {
                        new RechargeCoin().AddCoin(notifyBill);
                    }
                    notifyBill.TradeState = notify.TradeState;
                    notifyBill.CommodityType = notify.CommodityType;
                    notifyBill.TerminalType = notify.TerminalType;
                    // The copied Attach is replaced by the imei text, or by an empty string for
                    // coin orders.
                    notifyBill.Attach = attach;
                    paymentsBillRepository.Insert(notifyBill);
                    paymentsInfoRepository.Delete(notify);
                    Logger.DebugFormat("微信支付回调成功插入消费记录：{0}", notifyBill.ToJson());
                    // Inserting the bill and deleting the pending record share this single commit.
                    reFactory.GetUnitOfWork().Commit();
                }
                else
                {
                    notifyResult.return_code = "FALL";
                    notifyResult.return_msg = "失败";
                }
                XmlSerializer.Serialize(notifyResult).Save(Response.OutputStream);
            }
            catch (Exception dex)
            {
                // Releasing the key lets a resend retry; this path writes no XML reply.
                if (handleKey != null) new CacheObjExpirePool().Remove(handleKey);
                Logger.Error(string.Format("延期回调【{0}】", dex.Message), dex);
            }
        }
        /// <summary>
        /// 设置平台服务时间
        /// </summary>
        /// <param name="macid"></param>
        /// <param name="month"></param>
        private void SetServiceTime(string macid,int month)
        {
            Logger.DebugFormat("延期平台服务时间:{0},延期（{1}）个月", macid, month);
            // Opens its own repository factory and commits the user before the events are
            // published.
            var reFactory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var gpsUserRepository = reFactory.CreateGpsUser();
            var userBll = new Raldatro.GpsBasicsBll.UserInfo.GpsUserBll();
            var gpsUser = userBll.LoadByMacid(macid);
            //延长到期时间与报警时间，已过期的从现在算起
            if (gpsUser.out_time < DateTime.UtcNow) { gpsUser.out_time = DateTime.UtcNow; }
            if (gpsUser.blockdate < DateTime.UtcNow) { gpsUser.blockdate = DateTime.UtcNow; }
            // Adding starts from now when a date has passed: with month 6, an out_time one month
            // past ends six months from now, and one two months ahead ends eight months ahead.
            // blockdate follows the same rule on its own.
            gpsUser.out_time = gpsUser.out_time.AddMonths(month);
            gpsUser.blockdate = gpsUser.blockdate.AddMonths(month);
            gpsUserRepository.Update(gpsUser);
            reFactory.GetUnitOfWork().Commit();
            // Two events are published, carrying the new out_time and the new blockdate, each with
            // Id, macid and SortID.
            EventNotice(new GpsBasicsBll.Events.Datas.Users.ModifyUserExpirationEvent()
            {
                Id=gpsUser.Id,
                Macid = gpsUser.macid,
                SortId = gpsUser.SortID,
                Time = gpsUser.out_time //到期时间
            });
            EventNotice(new GpsBasicsBll.Events.Datas.Users.ModifyBlockExpirationEvent()
            {
                Id = gpsUser.Id,
                Macid = gpsUser.macid,
                SortId = gpsUser.SortID,
                Time = gpsUser.blockdate //报警服务到期时间
            });
        }

        private void EventNotice(GpsBasicsBll.Events.Datas.Users.ModifyUserExpirationEvent eventData)
        {
            // Each overload just publishes its event type on the shared EventBus instance.
            EventBus.Instance.Publish(eventData);
        }
        private void EventNotice(GpsBasicsBll.Events.Datas.Users.ModifyBlockExpirationEvent eventData)
        {
            EventBus.Instance.Publish(eventData);
        }
    }
}
