using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace WorldCardCloud.Helpers
{
    public class EnumHelper
    {
        /// <summary>
        /// Maps each name to its value; Json.NET writes values as numbers, e.g. {"A":0,"B":1}.
        /// </summary>
        public static string EnumToJson(Type t)
        {
            var values = Enum.GetValues(t);

            var ret = new Dictionary<string, object>();
            foreach (var v in values)
            {
                var strName = Enum.GetName(t, v);
                ret.Add(strName, v);
            }

            return JsonConvert.SerializeObject(ret);
        }

    }
}
