/*
 * Request and result models for fetching, adding, updating and deleting card images. Each
 * multi-request validates its array by calling the per-item IsValidInputParameter on the elements
 * in turn and stops at the first failure. WSMultiGetImageRequest also caps how many images of each
 * size one call may ask for. WSMultiImageResult starts with an empty ResultSet for callers to
 * fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WCWebService.Models.ContactImage
{
    using System.Collections.Generic;
    using System.Linq;

    using WCWebService.Models.Contact;
    using WCWebService.Models.Base;

    /// <summary>
    /// 获取图片参数
    /// </summary>
    public class WSGetImageRequest : IWSParameterCheck
    {
        /// <summary>
        /// GUID
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 所獲取圖片類型
        /// </summary>
        public WSImageSubType ImageSubType { get; set; }

        public bool IsValidInputParameter()
        {
            // Only the GUID is checked; ImageSubType is not.
            bool bRet = ((false == WSGuid.IsNullOrEmpty(Guid)));

            return bRet;
        }
    }

    /// <summary>
    /// 多个获取图片参数
    /// </summary>
    public class WSMultiGetImageRequest : IWSParameterCheck
    {
        /// <summary>
        /// 多个获取图片参数集
        /// </summary>
        public WSGetImageRequest[] RequestSet { get; set; }

        public bool IsValidInputParameter()
        {
            // An empty array leaves bRet false, the loop never runs, and the method returns false;
            // a null array returns false at once.
            bool bRet = (RequestSet != null) && RequestSet.Any();

            if (null == RequestSet) return false;

            // 定義在一次操作中每種尺寸的圖片的最大數量
            Dictionary<WSImageSubType, int> counterOfImageSubType = new Dictionary<WSImageSubType, int> { 
                    { WSImageSubType.Large, 10 }, 
                    { WSImageSubType.Thumbnail, 40 } };

            // Each request spends one unit of its size's allowance, and the call fails as soon as
            // one goes below zero. With the limits above, ten Large requests pass, but an eleventh
            // drives the Large count to -1. The counters are rebuilt on every call.
            foreach (var cmd in RequestSet)
            {
                bRet &= cmd.IsValidInputParameter();

                if (false == bRet) return false;

                counterOfImageSubType[cmd.ImageSubType] -= 1;
                if (counterOfImageSubType[cmd.ImageSubType] < 0) return false;
            }

            return bRet;
        }
    }

    /// <summary>
    /// 复数图片返回信封资讯，图片使用RawData串流返回。
    /// </summary>
    public class WSMultiImageResult : WSResult
    {
        /// <summary>
        /// 复数图片信封
        /// </summary>
        public List<WCWebService.Models.Contact.WSContactImageResult> ResultSet { get; set; }

        public WSMultiImageResult()
        {
            ResultSet = new List<WCWebService.Models.Contact.WSContactImageResult>();
        }
    }

    /// <summary>
    /// 添加多名图片
    /// </summary>
    public class WSMultiAddImageRequest : IWSParameterCheck
    {
        /// <summary>
        /// 多个图片数组
        /// </summary>
        public WCWebService.Models.Contact.WSContactImage[] Images { get; set; }

        public bool IsValidInputParameter()
        {
            // A null or empty Images array is invalid; otherwise every image must pass its own
            // check.
            bool bRet = (Images != null) && Images.Any();

            if (false == bRet) return false;

            foreach (var image in Images)
            {
                bRet = image.IsValidInputParameter();

                if (false == bRet) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// 游离图片信封更新
    /// </summary>
    public class WSUpdateImageRequest : IWSRowVersion, IWSParameterCheck
    {
        /// <summary>
        /// GUID
        /// </summary>
        public WSGuid Guid { get; set; }

        /// <summary>
        /// 本次版本号
        /// </summary>
        public string RowVersion { get; set; }

        /// <summary>
        /// 是否强制覆盖,true覆盖，false则须验证版本号正确后更新
        /// </summary>
        public bool IgnoreRowVersion { get; set; }

        /// <summary>
        /// 游离图片信封
        /// </summary>
        public WCWebService.Models.Contact.WSContactImage Image { get; set; }

        public bool IsValidInputParameter()
        {
            // Needs a non-empty GUID and a present Image that passes its own check.
            bool bRet = (!WSGuid.IsNullOrEmpty(Guid)) && (Image != null) && Image.IsValidInputParameter();

            // RowVersion is required only when the version check is not skipped; with
            // IgnoreRowVersion true, any RowVersion, even null, is accepted.
            if (false == IgnoreRowVersion)
            {
                bRet &= (false == string.IsNullOrWhiteSpace( RowVersion ));
            }

            return bRet;
        }
    }

    /// <summary>
    /// 多个更新图片参数
    /// </summary>
    public class WSMultiUpdateImageRequest : IWSParameterCheck
    {
        /// <summary>
        /// 多个更新图片参数集
        /// </summary>
        public WSUpdateImageRequest[] RequestSet { get; set; }

        public bool IsValidInputParameter()
        {
            // This follows the same pattern as the multi-get check: null or empty fails, and the
            // first invalid update returns false.
            bool bRet = (RequestSet != null) && RequestSet.Any();

            if (null == RequestSet) return false;

            foreach (var cmd in RequestSet)
            {
                bRet &= cmd.IsValidInputParameter();

                if (false == bRet) return false;
            }

            return bRet;
        }
    }

    /// <summary>
    /// Delete request for one image: the GUID is always required, and RowVersion only when
    /// IgnoreRowVersion is false.
    /// </summary>
    public class WSDelImageRequest : IWSRowVersion, IWSParameterCheck
    {
        public WSGuid Guid { get; set; }

        public string RowVersion { get; set; }

        public bool IgnoreRowVersion { get; set; }

        public bool IsValidInputParameter()
        {
            bool bRet = (!WSGuid.IsNullOrEmpty(Guid));

            if (false == IgnoreRowVersion)
            {
                bRet &= (false == string.IsNullOrWhiteSpace( RowVersion ));
            }

            return bRet;
        }
    }

    public class WSMultiDeleteImageRequest : IWSParameterCheck
    {
        public WSDelImageRequest[] RequestSet { get; set; }

        public bool IsValidInputParameter()
        {
            bool bRet = (RequestSet != null && RequestSet.Any());

            if (null == RequestSet) return false;

            // Each delete request must pass its own check; the first failure returns false.
            foreach (var cmd in RequestSet)
            {
                bRet = bRet && cmd.IsValidInputParameter();

                if (false == bRet) return false;
            }

            return true;
        }
    }
}
