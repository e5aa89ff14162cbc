/*
 * Serializes an enum type as a JSON object that maps each member name to its value, for example
 * {"A":1} by default.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;

namespace WorldCardCloud.Helpers
{
    public class EnumHelper
    {
        public static string EnumToJson(Type t)
        {
            var ret = new Dictionary<string, object>();
            foreach (var strName in Enum.GetNames(t))
            {
                ret.Add(strName, Enum.Parse(t, strName));
            }

            return JsonConvert.SerializeObject(ret);
        }

    }
}
