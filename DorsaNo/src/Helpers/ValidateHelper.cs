/*
 * Checks a client timestamp against the server's UTC clock and decodes and validates a client
 * token.
 */
using System;
using System.Net.Http;
using DorsaNo.Models;

namespace DorsaNo.Helpers {
    internal static class ValidateHelper{

        public const double AllowedClientTime = 10; //10 minute tolerance

        internal static bool IsValidClientTime(WSDateTime clientDT) {
            if (clientDT == null) {
                return false;
            }

            DateTime clientTime = clientDT.ToDateTime();
            double diff = Math.Abs((clientTime - DateTime.UtcNow).TotalMinutes);
            // The difference is absolute and the comparison strict; e.g. 9.5 minutes either way
            // passes, but exactly 10 minutes fails.
            return (diff < AllowedClientTime);
        }

        internal static bool IsValidToken(WSToken token) {
            var dmToken = DMToken.DecodeFrom(token.Value);
            // A token that cannot be decoded is rejected before the validity check runs.
            if (dmToken == null) {
                return false;
            }

            return DMToken.IsValidToken(dmToken);
        }
    }
}
