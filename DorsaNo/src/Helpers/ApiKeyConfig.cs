/*
 * Reads a list of accepted keys from the WCAccessApiKeys app setting and checks whether a given
 * key is in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace DorsaNo.Helpers {
    internal static class ApiKeyConfig {
        private const string API_KEY = "WCAccessApiKeys";

        public static string ApiKey {
            get {
                return ConfigurationManager.AppSettings[API_KEY];
            }
        }

        public static HashSet<string> GetApiKeys() {
            var keys = new HashSet<string>();
            var apiKeyString = ApiKey;

            // no key is set
            if (String.IsNullOrEmpty(apiKeyString)) {
                return keys;
            }

            // api keys string is separated by " ,;"                  
            var divisors = " ,;".ToCharArray();
            // Adjacent separators leave empty entries; e.g. "a, b" yields "a", "", "b". The loop
            // drops blanks, and the set collapses duplicates.
            var parts = apiKeyString.Split(divisors);
            foreach (var apiKey in parts) {
                // api key is not null or empty, white space
                if (!String.IsNullOrWhiteSpace(apiKey)) {
                    keys.Add(apiKey);
                }
            }
            return keys;
        }

        /// <summary>
        /// The setting is reread and parsed on every call. The match is case-sensitive, and an
        /// empty or missing setting rejects every key.
        /// </summary>
        public static bool IsValidApiKey(string apiKey) {
            var keys = GetApiKeys();
            return keys.Contains(apiKey);
        }
    }
}
