/*
 * Extends string dictionaries with a lookup for advanced-search fields, whose keys carry the
 * "advSearch." prefix.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using log4net;
using Newtonsoft.Json;
using WCAddressUtility;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WorldCardCloud.Custom;
using System.Data.Entity;
using System.Web.UI;
using WCUtilSDK.Extensions;
using WorldCardCloud.ViewModels;
using WSJobClient;

namespace WorldCardCloud.Controllers.AdvanceSearchExtension
{
    internal static class SearchControllerExtensions
    {
        public static string Get(this Dictionary<string, string> src, string key)
        {
            string val = null;            
            // A missing key leaves val null, so Get("name") returns src["advSearch.name"] when
            // present and null otherwise, without throwing.
            src.TryGetValue("advSearch." + key, out val);
            return val;
        }
    }
}
