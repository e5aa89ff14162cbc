/*
 * Marks a result object as failed from an exception, logging the exception and choosing the return
 * code by its type.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Reflection;
using log4net;
using WCWebService.Models;

namespace WCWebService.Models.Base
{
    public static class WSResultExtension
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Failed<T>(this T src, Exception ex)
            where T : WSResult
        {
            src.Success = false;
            src.Desc = ex.ToString();
            log.Error("WebApi runtime exception. ", ex);
            src.RetCode = WSRetCode.GENERIC_RUNTIME_EXCEPTION;
            // The generic code is set first and then replaced for concurrency failures, derived
            // types included, which report a row-version mismatch instead.
            if (ex is DbUpdateConcurrencyException)
            {
                src.RetCode = WSRetCode.CONTACT_UPLOAD_FAILED_ON_ROW_VERSION_NOT_EQUAL;
            }
        }
    }
}
