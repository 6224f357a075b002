namespace Raldatro.UserCenter
{
    /// <summary>
    /// 登录类型：GpsUser 客户账户登录（会话 id 为 GpsUserSort 的 Id），Equipment 设备登录（会话 id 为 GpsUser 的 Id）
    /// </summary>
    public enum LoginTypeEnum
    {
        GpsUser,
        Equipment
    }
}
