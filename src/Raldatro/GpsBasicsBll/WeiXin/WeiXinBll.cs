using Raldatro.OpenApi.WeiXin.Extended;

namespace Raldatro.GpsBasicsBll.WeiXin
{
    public class MessageServerMultiples : MessageServerMultiple
    {
    }
}
