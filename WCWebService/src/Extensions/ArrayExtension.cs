/*
 * Reports whether a sequence holds any value more than once, using the element type's default
 * equality through a HashSet and stopping at the first repeat. Null or empty input counts as
 * having no duplicates. For example, {1, 2, 1} returns true when it reaches the third element.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WCWebService.Extensions
{
    internal static class ArrayExtension
    {
        public static bool IsDuplicateValue<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                return false;
            }
            if (!source.Any())
            {
                return false;
            }
            HashSet<T> hashSet = new HashSet<T>();
            foreach (var each in source)
            {
                bool bContained = hashSet.Contains(each);
                if (bContained)
                {
                    return true;
                }
                else
                {
                    hashSet.Add(each);
                }
            }
            return false;
        }
    }
}
