/*
 * Describes payment data: orders awaiting payment, completed bills, device extension orders and
 * the packages on offer. A PaymentsBill's UserId names the device user whose coin RechargeCoin
 * raises by TotalFee.
 */
using System;
using System.Collections.Generic;
using Raldatro.GpsModel.States;

namespace Raldatro.GpsModel.Payments
{
    /// <summary>
    /// 待支付的订单，Id 为商户订单号 out_trade_no
    /// </summary>
    public class PaymentsInfo
    {
        /// <summary>
        /// A string order number, unlike PaymentsBill, whose Id is a Guid.
        /// </summary>
        public string Id { get; set; }
        /// <summary>产品 id，其配置为 月数:金额(分),月数:金额</summary>
        public string AppName { get; set; }
        public string Attach { get; set; }
        public string Body { get; set; }
        public int TotalFee { get; set; }
        /// <summary>
        /// NOTPAY is the enum's zero value, so a new order reads as unpaid until it is set to
        /// SUCCESS.
        /// </summary>
        public TradeType TradeState { get; set; }
        public CommodityType CommodityType { get; set; }
        public string TerminalType { get; set; }
        public Guid UserId { get; set; }
        public Guid AccounOfId { get; set; }
        public string ProductId { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// 支付记录
    /// </summary>
    public class PaymentsBill
    {
        public Guid Id { get; set; }
        public string Attach { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// RechargeCoin adds this unchanged to GpsUser.coin.
        /// </summary>
        public int TotalFee { get; set; }
        public TradeType TradeState { get; set; }
        public CommodityType CommodityType { get; set; }
        public string TerminalType { get; set; }
        public Guid UserId { get; set; }
        public Guid AccounOfId { get; set; }
        public string ProductId { get; set; }
        public DateTime AddTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// 设备延期订单，Id 为商户订单号，Attach 为设备物理编号
    /// </summary>
    public class DelayPlaceOrder
    {
        public string Id { get; set; }
        public CommodityType CommodityType { get; set; }
        public string ProductId { get; set; }
        public string PackageId { get; set; }
        /// <summary>
        /// Holds the macid of the device being extended.
        /// </summary>
        public string Attach { get; set; }
        public StateType StateType { get; set; }
        public int TotalFee { get; set; }
        public Guid UserId { get; set; }
        public Guid AccounOfId { get; set; }
        public DateTime AddTime { get; set; }
        public string TerminalType { get; set; }
    }

    /// <summary>
    /// 支付套餐
    /// </summary>
    public class PaymentManage
    {
        public Guid Id { get; set; }
        public List<PayPackage> Packages { get; set; }

        /// <summary>
        /// One package in a plan; Service counts its months.
        /// </summary>
        public class PayPackage
        {
            public Guid Id { get; set; }
            /// <summary>服务月数</summary>
            public int Service { get; set; }
        }
    }

    public enum TradeType
    {
        NOTPAY,
        SUCCESS
    }

    public enum CommodityType
    {
        /// <summary>
        /// MacId is the enum's zero value, so an unset CommodityType reads as MacId.
        /// </summary>
        MacId,
        Coin
    }
}
