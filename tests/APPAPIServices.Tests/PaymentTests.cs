/*
 * Posts payment notifications to each callback page and checks the device, coin, order and bill
 * rows they change. Orders are seeded as rows and marked paid on a helper service, and a notify
 * for an order not marked there changes nothing. Notify builds the XML notification and returns
 * the page's reply text. Reload re-reads the device, so each assertion sees the stored state.
 * Repeated notifies check that an order is applied once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Raldatro.GpsModel;
using Raldatro.GpsModel.Payments;
using Raldatro.GpsModel.States;
using Xunit;

namespace APPAPIServices.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Adds a server config whose ICCID is "ICCID" plus the macid; bills record it, as in
        /// imei:m1,ICCID:ICCIDm1.
        /// </summary>
        private static GpsUser Device(int months = 1)
        {
            var device = LoginTests.Device(LoginTests.Customer(), months: months);
            Site.Seed(new GpsUserServerConfig { Id = Guid.NewGuid(), macid = device.macid, ICCID = "ICCID" + device.macid });
            return device;
        }

        /// <summary>
        /// Attach defaults to the macid. paid false leaves the order unmarked at the helper, so its
        /// notify is refused.
        /// </summary>
        private static PaymentsInfo Order(GpsUser device, int fee, string attach = null, string productId = "gpsapp", bool paid = true)
        {
            var order = new PaymentsInfo { Id = "O" + Site.Unique(), AppName = "gpsapp", Attach = attach ?? device.macid, TotalFee = fee, UserId = device.Id, ProductId = productId, AddTime = DateTime.UtcNow };
            Site.Seed(order);
            if (paid) Paid(order.Id);
            return order;
        }

        private static void Paid(string order)
        {
            // Marks out_trade_no as paid on the helper service, which the notify pages then depend
            // on.
            new HttpClient().PostAsync("http://127.0.0.1:8081/paid?out_trade_no=" + order, null).Wait();
        }

        private static string Notify(string page, string order, int fee, string transaction = null, string returnCode = "SUCCESS")
        {
            // Only return_code, transaction_id, out_trade_no and total_fee vary. A fresh
            // transaction id is used unless one is passed, so passing the same id repeats a
            // notification.
            var xml = "<xml><return_code>" + returnCode + "</return_code><result_code>SUCCESS</result_code><appid>wx0000000000000001</appid>"
                + "<transaction_id>" + (transaction ?? Site.Unique()) + "</transaction_id><out_trade_no>" + order + "</out_trade_no><total_fee>" + fee + "</total_fee></xml>";
            return Site.Send(page, null, new StringContent(xml)).Content.ReadAsStringAsync().Result;
        }

        private static GpsUser Reload(GpsUser device)
        {
            return Site.Rows<GpsUser>().Single(u => u.Id == device.Id);
        }

        [Fact]
        public void Payment_callback_extends_the_device()
        {
            var device = Device();
            var package = new PaymentManage.PayPackage { Id = Guid.NewGuid(), Service = 3 };
            var manage = new PaymentManage { Id = Guid.NewGuid(), Packages = new List<PaymentManage.PayPackage> { new PaymentManage.PayPackage { Id = Guid.NewGuid(), Service = 1 }, package } };
            var order = new DelayPlaceOrder { Id = "D" + Site.Unique(), CommodityType = CommodityType.MacId, ProductId = manage.Id.ToString(), PackageId = package.Id.ToString(), Attach = device.macid, TotalFee = 900, UserId = device.Id };
            Site.Seed(manage);
            Site.Seed(order);
            // Before Paid, the notify has no effect on out_time.
            Notify("/APPAPIServices/Payment_Callback.aspx", order.Id, 900);
            Assert.Equal(device.out_time, Reload(device).out_time);
            Paid(order.Id);
            Notify("/APPAPIServices/Payment_Callback.aspx", order.Id, 900);
            // The third notify for the same order still answers SUCCESS, yet out_time below has
            // moved only once.
            Assert.Contains("SUCCESS", Notify("/APPAPIServices/Payment_Callback.aspx", order.Id, 900));

            var extended = Reload(device);
            // The chosen package has Service 3, so out_time grows by exactly three months: not
            // one, as the other package would give, and not six from two applied notifies.
            Assert.Equal(device.out_time.AddMonths(3), extended.out_time);
            Assert.Equal(3, extended.monthly);
            Assert.Equal(StateType.paySuccess, Site.Rows<DelayPlaceOrder>().Single(o => o.Id == order.Id).StateType);
            // Exactly one bill is written, and its Attach joins the imei and the ICCID.
            Assert.Single(Site.Rows<PaymentsBill>(), b => b.Attach == "imei:" + device.macid + ",ICCID:ICCID" + device.macid && b.TotalFee == 900);
        }

        [Fact]
        public void WeiXin_notify_extends_by_the_months_the_fee_buys_once()
        {
            var device = Device();
            var order = Order(device, 5000);
            var transaction = Site.Unique();
            // A fee of 5000 buys six months: out_time and blockdate each move by six, the order
            // row is removed and one bill is written.
            Assert.Contains("<return_msg><![CDATA[OK]]>", Notify("/APPAPIServices/WeiXin/Notify_Url.aspx", order.Id, 5000, transaction));
            Assert.Equal(device.out_time.AddMonths(6), Reload(device).out_time);
            Assert.Equal(device.blockdate.AddMonths(6), Reload(device).blockdate);
            Assert.DoesNotContain(Site.Rows<PaymentsInfo>(), o => o.Id == order.Id);
            Assert.Single(Site.Rows<PaymentsBill>(), b => b.Attach == "imei:" + device.macid + ",ICCID:ICCID" + device.macid);
            // The renewal also writes a log line naming the device.
            Assert.Contains("设备【" + device.macid + "】报警服务到期时间", File.ReadAllText(Path.Combine(Site.Root, ".run", "site.log")));

            // Repeating the transaction on the other notify address answers SUCCESS but does not
            // extend again.
            Assert.Contains("SUCCESS", Notify("/APPAPIServices/WeiXin/notity_url.aspx", order.Id, 5000, transaction));
            Assert.Equal(device.out_time.AddMonths(6), Reload(device).out_time);
        }

        [Fact]
        public void WeiXin_notify_rules()
        {
            // Device(-12) expired a year ago.
            var device = Device(-12);
            var unpriced = Order(device, 1234, paid: false);
            var transaction = Site.Unique();
            // An unpaid order answers NOTPAY and leaves out_time unchanged.
            Assert.Contains("<return_msg><![CDATA[NOTPAY]]>", Notify("/APPAPIServices/WeiXin/notity_url.aspx", unpriced.Id, 1234, transaction));
            Assert.Equal(device.out_time, Reload(device).out_time);
            Paid(unpriced.Id);
            Notify("/APPAPIServices/WeiXin/notity_url.aspx", unpriced.Id, 1234, transaction);
            var renewed = Reload(device).out_time;
            // Renewal of an expired device counts from now, not from the old out_time, so it lands
            // within a minute of now plus 12 months.
            Assert.InRange(renewed, DateTime.UtcNow.AddMonths(12).AddMinutes(-1), DateTime.UtcNow.AddMonths(12));

            // Attach alarmNotify turns the fee into coins: a fee of 300 gives coin 300 and leaves
            // out_time unchanged.
            var coins = Order(device, 300, attach: "alarmNotify");
            Notify("/APPAPIServices/WeiXin/notity_url.aspx", coins.Id, 300);
            Assert.Equal(300, Reload(device).coin);
            Assert.Equal(renewed, Reload(device).out_time);

            var unknown = "unknown" + Site.Unique();
            Paid(unknown);
            // An order id with no stored row answers FALL, even when marked paid.
            Assert.Contains("FALL", Notify("/APPAPIServices/WeiXin/Notify_Url.aspx", unknown, 300));
            var failed = Order(device, 5000);
            // return_code FAIL answers FALL and leaves the order row in place.
            Assert.Contains("FALL", Notify("/APPAPIServices/WeiXin/Notify_Url.aspx", failed.Id, 5000, returnCode: "FAIL"));
            Assert.Contains(Site.Rows<PaymentsInfo>(), o => o.Id == failed.Id);
        }

        [Fact]
        public void Normal_notify_posts_the_card_package_when_the_fee_matches()
        {
            var device = Device();
            var card = "card" + Site.Unique();
            var order = Order(device, 700, productId: card + ",pkg1");
            var unpaid = Order(device, 700, productId: card + ",pkg2", paid: false);
            // A total_fee of 701 against a 700 order, and an unpaid order, both leave their rows
            // in place.
            Notify("/APPAPIServices/WeiXin/Notify_Url_Normal.aspx", order.Id, 701);
            Notify("/APPAPIServices/WeiXin/Notify_Url_Normal.aspx", unpaid.Id, 700);
            Assert.Equal(2, Site.Rows<PaymentsInfo>().Count(o => o.Id == order.Id || o.Id == unpaid.Id));

            Notify("/APPAPIServices/WeiXin/Notify_Url_Normal.aspx", order.Id, 700);
            Assert.DoesNotContain(Site.Rows<PaymentsInfo>(), o => o.Id == order.Id);
            Assert.Contains(Site.Rows<PaymentsBill>(), b => b.ProductId == card + ",pkg1" && b.TradeState == TradeType.SUCCESS);
            // ProductId card,pkg1 is split at the comma: the card goes to the helper as skey and
            // pkg1 as exeId, and the helper returns the stored pair.
            Assert.Equal("[{\"exeId\": \"pkg1\", \"skey\": \"" + card + "\"}]", new HttpClient().GetStringAsync("http://127.0.0.1:8081/api/CardPackage/?skey=" + card).Result);
        }

        [Fact]
        public void CLB_notify_adds_the_fee_to_the_coins()
        {
            var device = Device();
            var order = Order(device, 250);
            // A fee mismatch (251 against 250) and an unpaid order both leave coin at 0.
            Notify("/GpsServiceApi/APPAPIServices/CLBNotify_Url.aspx", order.Id, 251);
            Notify("/GpsServiceApi/APPAPIServices/CLBNotify_Url.aspx", Order(device, 250, paid: false).Id, 250);
            Assert.Equal(0, Reload(device).coin);
            Notify("/GpsServiceApi/APPAPIServices/CLBNotify_Url.aspx", order.Id, 250);
            // The matching notify adds the fee itself to coin.
            Assert.Equal(250, Reload(device).coin);
            Assert.Contains(Site.Rows<PaymentsBill>(), b => b.UserId == device.Id && b.TotalFee == 250);
        }
    }
}
