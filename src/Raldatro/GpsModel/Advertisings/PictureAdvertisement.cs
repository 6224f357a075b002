/*
 * Records a picture advertisement with its file name, display slot and time added; LOGN_BEFORE is
 * the only slot.
 */
using System;

namespace Raldatro.GpsModel.Advertisings
{
    public class PictureAdvertisement
    {
        public Guid Id { get; set; }
        public string PicName { get; set; }
        public PictureType Type { get; set; }
        public DateTime AddTime { get; set; }
    }

    public enum PictureType
    {
        /// <summary>
        /// 登录前图片
        /// </summary>
        LOGN_BEFORE
    }
}
