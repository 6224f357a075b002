// 引用了、但不需要其中类型的命名空间
namespace Raldatro.Authe.Orgnization { }
namespace Raldatro.Framework.Http { }
namespace Raldatro.Framework.Infrastructure { }
namespace Raldatro.GpsBasicsBll.Payment { }
namespace Raldatro.GpsBasicsBll.UserAlarm { }
namespace Raldatro.GpsModel.Alarm.Request { }
namespace Raldatro.GpsModel.Alarm.Response { }
namespace Raldatro.GpsModel.AppResponse { }
namespace Raldatro.GpsModel.BdWeiXin { }
namespace Raldatro.GpsModel.ProductMall { }
namespace Raldatro.GpsModel.Responses { }
namespace Raldatro.GpsModel.UserCenter { }
namespace Raldatro.GpsModel.VerifyMessage { }
namespace Raldatro.LocationService.Dtos.BaseDtos { }
namespace Raldatro.OpenApi.WeiXin.Extended.Services { }
