/*
 * Holds the persisted GPS entities: devices in use, customer accounts, stock equipment, queued
 * commands, service settings and alarms. GpsUser.SortID points to a GpsUserSort whose ParentId
 * chain the service-provider lookup climbs. macid joins a device to its equipment, settings,
 * alarms and commands.
 */
using System;
using Raldatro.EquipmentCommand;

namespace Raldatro.GpsModel
{
    /// <summary>
    /// 设备用户（一台在用的设备）
    /// </summary>
    public class GpsUser
    {
        public Guid Id { get; set; }
        public string macid { get; set; }
        public string fullName { get; set; }
        public string platenumber { get; set; }
        public string password { get; set; }
        /// <summary>
        /// Id of the owning GpsUserSort account.
        /// </summary>
        public Guid SortID { get; set; }
        public DateTime out_time { get; set; }
        public DateTime blockdate { get; set; }
        public int monthly { get; set; }
        /// <summary>
        /// RechargeCoin raises this by each bill's TotalFee.
        /// </summary>
        public int coin { get; set; }
        /// <summary>
        /// Comma-separated authority names, copied into the session Role at IMEI login.
        /// </summary>
        public string authority { get; set; }
        /// <summary>
        /// lat through gpsTime are what CarLocationHandler returns as the last position.
        /// </summary>
        public double lat { get; set; }
        public double lng { get; set; }
        public double speed { get; set; }
        public int course { get; set; }
        public DateTime gpsTime { get; set; }
    }

    /// <summary>
    /// 客户账户：deepth 1、2 为服务商，grade 8 为个人
    /// </summary>
    public class GpsUserSort
    {
        public Guid Id { get; set; }
        /// <summary>
        /// ServiceProviderHandler climbs these links until it reaches deepth 1 or 2.
        /// </summary>
        public Guid ParentId { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string deptname { get; set; }
        public int deepth { get; set; }
        public int grade { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string authority { get; set; }
    }

    /// <summary>
    /// 库存设备
    /// </summary>
    public class GpsEquipment
    {
        public Guid Id { get; set; }
        public string macid { get; set; }
        public string macname { get; set; }
        public string mactype { get; set; }
        /// <summary>
        /// Empty or null lets any command password pass in CommandSend.AotuCmdPassWord.
        /// </summary>
        public string cmdPwd { get; set; }
    }

    /// <summary>
    /// 下发给设备的命令，网关回复后 IsOK 为 true、Msg 为设备的回复
    /// </summary>
    public class EquipmentCmd
    {
        public Guid Id { get; set; }
        public string macid { get; set; }
        public CommandTypeEnum CmdType { get; set; }
        public string Param { get; set; }
        public DateTime SendTime { get; set; }
        /// <summary>
        /// CommandSend stores new commands with IsOK false and Msg empty.
        /// </summary>
        public bool IsOK { get; set; }
        public string Msg { get; set; }
    }

    public enum ResponseTypeEnum
    {
        OK,
        CmdFail
    }

    /// <summary>
    /// 设备的服务配置（SIM 卡 ICCID）
    /// </summary>
    public class GpsUserServerConfig
    {
        public Guid Id { get; set; }
        public string macid { get; set; }
        public string ICCID { get; set; }
    }

    /// <summary>
    /// 设备报警
    /// </summary>
    public class UserAlarm
    {
        public Guid Id { get; set; }
        public string macid { get; set; }
        public string alarmType { get; set; }
        public DateTime alarmTime { get; set; }
        /// <summary>
        /// AlarmCountHandler counts a device's alarms where this is false.
        /// </summary>
        public bool isRead { get; set; }
    }
}
