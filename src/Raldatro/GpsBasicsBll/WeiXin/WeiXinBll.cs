/*
 * Loads WeChat location shares by Id. MessageServerMultiples adds nothing to
 * MessageServerMultiple.
 */
using System;
using Raldatro.GpsModel.WeiXin;
using Raldatro.LocationService.Infrastructure;
using Raldatro.OpenApi.WeiXin.Extended;

namespace Raldatro.GpsBasicsBll.WeiXin
{
    public class MessageServerMultiples : MessageServerMultiple
    {
    }

    public class SetShareLocationBll
    {
        /// <summary>
        /// 取位置分享，没有时为 null
        /// </summary>
        public WechatLocationShare GetShareInfo(Guid id)
        {
            return ServiceLocator.Instance.GetService<IRepositoryFactory>().Create<WechatLocationShare>().Load(id);
        }
    }
}
