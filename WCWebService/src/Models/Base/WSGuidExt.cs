/*
 * Converts a WSGuid to a Guid. On any exception it marks the given result as failed with the
 * invalid-GUID code and returns false, leaving the output as Guid.Empty.
 */
using System;

namespace WCWebService.Models.Base
{
    static class WSGuidExt
    {
        public static bool VerifyGuid<T>(this WSGuid guid, T result, out Guid destGuid)
            where T : WSResult
        {
            destGuid = Guid.Empty;
            try
            {
                destGuid = guid.ToGuid();
                return true;
            }
            catch
            {
                result.Failed(WSRetCode.GENERIC_INVALID_GUID_STRING, "The guid format is invalid.");
                return false;
            }
        }
    }
}
