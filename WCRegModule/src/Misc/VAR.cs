using System;
using System.Collections.Generic;
using System.Linq;
using WCRegModule.RegInfo;


namespace WCRegModule.Misc
{
    static class VAR
    {
        public static class VERSION
        {
            public const string TEST = "v1.0_TEST";
            public const string COM = "v1.0_COM";
            public const string WebAPI = "v1.5_API";

            static private readonly HashSet<string> _supported = new HashSet<string>
            {
#if DBTEST
                TEST,
#endif
                COM,
                WebAPI,
            };

            static public bool IsSupported(string version)
            {
                if (string.IsNullOrEmpty(version))
                {
                    return false;
                }

                return _supported.Contains(version);
            }
        }

        public static class CONSTANT
        {
            public const long NO_LIMIT = Int64.MaxValue;
        }
    }
}
