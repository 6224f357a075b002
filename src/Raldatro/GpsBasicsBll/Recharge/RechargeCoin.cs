/*
 * Credits a paid bill to the coin balance of the device user who paid.
 */
using Raldatro.GpsModel.Payments;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.GpsBasicsBll.Recharge
{
    public class RechargeCoin
    {
        /// <summary>
        /// 把支付金额加到付款设备用户（UserId）的 coin
        /// </summary>
        public void AddCoin(PaymentsBill bill)
        {
            var factory = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var user = factory.CreateGpsUser().Load(bill.UserId);
            // bill.UserId is a GpsUser Id. For example, coin 500 and TotalFee 300 give 800, and
            // then the unit of work commits.
            user.coin += bill.TotalFee;
            factory.GetUnitOfWork().Commit();
        }
    }
}
