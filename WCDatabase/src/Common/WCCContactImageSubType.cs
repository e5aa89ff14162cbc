using System;

namespace WCDatabase.Common
{
    public enum WCCContactImageSubType
    {
        /// <summary>
        /// Browse is marked obsolete, so new code should use only Thumbnail or Original.
        /// </summary>
        Thumbnail = 0, //Defalst size (Two inch)
        [Obsolete("這個中尺寸的圖，之後會拿掉。目前先從程式的邏輯替換掉。以後只留Original，和Thumbnail兩種尺寸的圖。")]
        Browse = 1, //Larger than default
        Original = 2, //Original image
    }
}
