namespace Raldatro.EquipmentCommand
{
    public enum CmmmandSendResultType
    {
        SUCCESS,
        SEND_FAIL,
        PERMISSION_DENIED
    }

    /// <summary>
    /// 命令类型，编号即命令页菜单里的 id
    /// </summary>
    public enum CommandTypeEnum
    {
        EMPTY = 0,
        /// <summary>设防</summary>
        DEFENSE = 1,
        /// <summary>撤防</summary>
        UNDEFENSE = 2,
        /// <summary>断油电</summary>
        OIL_CUT = 3,
        /// <summary>恢复油电</summary>
        OIL_RESUME = 4,
        /// <summary>GPS 开</summary>
        GPS_ON = 5,
        /// <summary>GPS 关</summary>
        GPS_OFF = 6,
        /// <summary>透传</summary>
        PASSTHROUGH = 39,
        /// <summary>服务状态</summary>
        SERVICE_STATE = 59,
        /// <summary>干扰器密码</summary>
        JAMMER_PWD = 68
    }
}
