/*
 * Loads one customer account by Id through the shared repository factory.
 */
using System;
using Raldatro.GpsModel;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.GpsBasicsBll.UserSort
{
    public class GpsUserSortBll
    {
        public GpsUserSort Load(Guid id)
        {
            return ServiceLocator.Instance.GetService<IRepositoryFactory>().CreateGpsUserSort().Load(id);
        }
    }
}
