/*
 * GUID request and result models. The single and multi requests check that their GUIDs are
 * non-empty, and the result types extend WSResult with a GUID, a list of GUID results or a string
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WCWebService.Models.Base
{
    using System.Collections.Generic;
    using System.Linq;

    public class WSGuidRequest : IWSParameterCheck
    {
        /// <summary>
        /// GUID參數
        /// </summary>
        public WSGuid Guid { get; set; }

        public bool IsValidInputParameter()
        {
            bool bRet = !WSGuid.IsNullOrEmpty(Guid);

            return bRet;
        }
    }

    public class WSMultiGuidRequest : IWSParameterCheck
    {
        /// <summary>
        /// GUID參數數組
        /// </summary>
        public WSGuid[] GuidList { get; set; }

        public bool IsValidInputParameter()
        {
            // A null or empty array fails at once, so the loop below only runs on at least one
            // element.
            bool bRet = (null != GuidList) && GuidList.Any();

            if (false == bRet) return false;

            // Every GUID must be non-empty, and the first empty one ends the check with false; for
            // example, with [a, empty, b] the check stops at the second entry.
            foreach (var guid in GuidList)
            {
                bRet = !WSGuid.IsNullOrEmpty(guid);

                if (false == bRet) return false;
            }

            return bRet;
        }
    }

    public class WSGuidResult : WSResult
    {
        /// <summary>
        /// GUID結果
        /// </summary>
        public WSGuid Guid { get; set; }
    }

    public class WSMultiGuidResult : WSResult
    {
        /// <summary>
        /// GUID結果集
        /// </summary>
        public List<WSGuidResult> ResultSet { get; set; }


        public WSMultiGuidResult()
        {
            ResultSet = new List<WSGuidResult>();
        }
    }

    public class WSStringResult : WSResult
    {
        /// <summary>
        /// 字符串結果
        /// </summary>
        public string Value { get; set; }
    }
}
