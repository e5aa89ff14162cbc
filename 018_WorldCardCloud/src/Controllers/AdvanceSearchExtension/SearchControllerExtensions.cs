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
using WorldCardCloud.Models;
using System.Data.Entity;
using System.Web.UI;
using WCUtilSDK.Extensions;
using WorldCardCloud.ViewModels;
using ASorting = WorldCardCloud.ViewModels.AttenderSorting;
using WorldCardCloud.Configuration;
using WCDatabase.Resources;
using WCWebServiceV11;
using WSJobClient;
using WSJobServiceModels;

namespace WorldCardCloud.Controllers.AdvanceSearchExtension
{
    internal static class SearchControllerExtensions
    {
        public static string Get(this Dictionary<string, string> src, string key)
        {
            string val = null;            
            src.TryGetValue("advSearch." + key, out val);
            return val;
        }
    }
}
