/*
 * Deletes a batch of contacts for the logged-in account inside one read-committed transaction with
 * a one-minute timeout. The request carries a JSON array of contacts, each with a guid and a row
 * version. Every contact is checked for existence and for the DELETE_CARD permission, then deleted
 * with a row-version check, and a per-contact result code is added to the reply. Both repositories
 * share one WCCDbContext and send their system-log events to HandlePostAction. An existence or
 * row-version failure ends the whole request with a JSON error before Complete is called, so the
 * transaction scope rolls back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using WorldCardCloud.Custom;
using WorldCardCloud.ViewModels;
using System.Reflection;
using WCDatabase.Repository;
using WCDatabase.Models;
using Newtonsoft.Json;
using WCDatabase.DataModels;
using log4net;
using System.Transactions;
using Contact = WCDatabase.Models.Contact;

namespace WorldCardCloud.Controllers
{
    [CustomAuthorize]
    public class ContactController : BaseController
    {
        private static readonly ILog log = LogManager.GetLogger(
                                    MethodBase.GetCurrentMethod().DeclaringType);

        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult DelContact(string delInfo)
        {
            Guid actGuid = GetCurrentLoginAccountGuid();
            var rslt = new List<ContactProcessRetInfoViewModel>();

            using (var uow = new WCCDbContext())
            {
                TransactionOptions trscOptions = new TransactionOptions();
                trscOptions.IsolationLevel = IsolationLevel.ReadCommitted;
                trscOptions.Timeout = new TimeSpan(0, 1, 0);

                using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, trscOptions))
                {
                    var permRepo = new PermissionRepository(uow);
                    permRepo.EventAddSystemLog += HandlePostAction;

                    // Each array element is read as a RequestContactInfo, and only its Guid and
                    // RowVersion are used below.
                    var cardList = JsonConvert.DeserializeObject<RequestContactInfo[]>(delInfo);
                    using (var contRepo = new ContactRepository(uow))
                    {
                        contRepo.EventAddSystemLog += HandlePostAction;

                        foreach (var delCardInfo in cardList)
                        {
                            // Any status other than RetCode.False from GetContactExistStatus stops
                            // the batch with the card-not-found message, before SaveChanges or
                            // Complete run.
                            if (GetContactExistStatus(delCardInfo.Guid.ToString()) != RetCode.False)
                                return Json(new { result = false, reason = WCResources.Resource.IDS_Error_CardNotFound_Msg });

                            Guid contGuid = delCardInfo.Guid;
                            WCCPermissionType perm = permRepo.GetAccountPermissionByContact(actGuid, contGuid);
                            // Missing permission does not stop the batch: with three cards where
                            // only the second lacks DELETE_CARD, the reply holds three entries and
                            // the middle one is ERR_NO_DEL_PERMISSION.
                            if (perm.HasFlag(WCCPermissionType.DELETE_CARD))
                            {
                                WCContact condContact = new WCContact(contGuid);
                                // The client's row version lets Delete detect a contact changed
                                // since it was read; ERR_NOT_SYNC_ROW_VERSION aborts the whole
                                // batch with the conflict message.
                                condContact.RowVersion = delCardInfo.RowVersion;

                                RetCode opRetCode = contRepo.Delete(condContact);
                                if (opRetCode == RetCode.ERR_NOT_SYNC_ROW_VERSION)
                                {
                                    return Json(new { result = false, reason = WCResources.Resource.IDS_Error_Conflict_Msg });
                                }
                                else
                                {
                                    condContact.ModifiedTimeUTC = DateTime.UtcNow;
                                }

                                rslt.Add(new ContactProcessRetInfoViewModel()
                                {
                                    guid = delCardInfo.Guid,
                                    retCode = opRetCode
                                });
                            }
                            else
                            {
                                rslt.Add(new ContactProcessRetInfoViewModel()
                                {
                                    guid = delCardInfo.Guid,
                                    retCode = RetCode.ERR_NO_DEL_PERMISSION
                                });
                            }
                        }

                        // Changes are saved once, after the loop, so all deletions of the batch
                        // are written together inside the scope.
                        contRepo.SaveChanges();
                    }

                    // permRepo is not in a using block, so it is disposed here, before the scope
                    // completes.
                    if (permRepo != null)
                    {
                        permRepo.Dispose();
                        permRepo = null;
                    }
                    // Complete is reached only when every contact passed the existence and
                    // row-version checks; otherwise disposing the scope rolls the work back.
                    transactionScope.Complete();
                } // end of transaction scope
            }

            return Json(rslt);
        }

        private class ContactInfo
        {
            public Guid guid { get; set; }
            public string RowVersion { get; set; }
        }
    }
}
