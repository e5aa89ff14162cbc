/*
 * Serves the contact detail panel and its parts as partial views and JSON, each action answering
 * POST with an anti-forgery token under the class's CustomAuthorize filter. Index confirms the
 * contact exists, then loads its detail through GetContactDetail. The two dialog actions rebuild a
 * name or address field from posted JSON. Both event actions fetch events through
 * GetContactEventList: one reduces them to brief models, and the other adds download links and
 * file extensions before returning them as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCResources;
using WorldCardCloud.Custom;
using WorldCardCloud.Helpers;
using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Controllers
{
    [CustomAuthorize]
    public class ContactViewController : BaseController
    {
        [WCHandleError]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult Index(string cid, int srcPageVal)
        {
            // Any status other than RetCode.False stops the request with the card-not-found
            // message before any detail is loaded, so the partial view is not rendered for that
            // cid.
            if (GetContactExistStatus(cid) != RetCode.False)
            {
                //Additional Check - Although this is already checked in GC Java and MC .cshtml
                throw new Exception(WCResources.Resource.IDS_Error_CardNotFound_Msg);
            }

            var viewModel = GetContactDetail(cid, srcPageVal);
            // Set after loading, so the view receives the same srcPageVal that was passed to
            // GetContactDetail.
            viewModel.SrcPageValue = srcPageVal;

            return PartialView(viewModel);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public PartialViewResult ShowNameDialog(string data)
        {
            // Malformed JSON makes Json.NET throw here, while input such as the literal null
            // yields a null model, which the check below rejects.
            var viewModel = JsonConvert.DeserializeObject<ContactNameField>(data);

            if (viewModel == null)
            {
                throw new ArgumentException(Resource.IDS_Error_JSONParseFailed_Msg);
            }

            return PartialView(viewModel);
        }

        [ValidateAntiForgeryToken]
        [HttpPost]
        public PartialViewResult ShowAddressDialog(string data)
        {
            var viewModel = JsonConvert.DeserializeObject<ContactAddressField>(data);

            if (viewModel == null)
            {
                throw new ArgumentException(Resource.IDS_Error_JSONParseFailed_Msg);
            }

            return PartialView(viewModel);
        }
        
        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult GetContactEventBriefList(Guid contactGuid, int count)
        {
            List<ContactEventFieldViewModel> combinedEventViewModelList = new List<ContactEventFieldViewModel>();
            List<ContactEventFieldBriefViewModel> eventBriefList = new List<ContactEventFieldBriefViewModel>();

            // count is handed straight to the shared event lookup; the detailed list passes null
            // in its place.
            var recentUpdateEventViewModelList = GetContactEventList(contactGuid, count);

            combinedEventViewModelList.AddRange(recentUpdateEventViewModelList);
            foreach(var eventViewModel in combinedEventViewModelList)
            {
                // Each full event is turned into its brief form, keeping the order of the fetched
                // list.
                eventBriefList.Add(new ContactEventFieldBriefViewModel(eventViewModel));
            }

            return Json(new { code = true, result = eventBriefList });
        }
        
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult GetContactEventDetailedList(Guid contactGuid)
        {
            List<ContactEventFieldViewModel> eventList = new List<ContactEventFieldViewModel>();

            var recentUpdateEventViewModelList = GetContactEventList(contactGuid, null);

            eventList.AddRange(recentUpdateEventViewModelList);

            //Image
            eventList.ForEach(e =>
            {
                e.EventImages.ForEach(e1 =>
                {
                    // Each image gets a link to the Base controller's DownloadEventFile action
                    // carrying the event, the file and the type image; attachments below get the
                    // same link with the type attach.
                    e1.Url = Url.Action("DownloadEventFile", "Base", new
                    {
                        eventGuid = e1.EventGuid,
                        fileGuid = e1.Guid,
                        fileType = "image"
                    });
                });

                //Attachment
                e.EventAttachments.ForEach(e1 =>
                {
                    string fileExt = string.Empty;
                    // GetExtension keeps the dot and returns an empty string when the name has
                    // none, so Report.PDF gives .pdf after lowering while README stays empty.
                    fileExt = System.IO.Path.GetExtension(e1.Filename);
                    if(!string.IsNullOrEmpty(fileExt))
                    {
                        fileExt = fileExt.ToLower();
                    }

                    e1.FileExt = fileExt;
                    e1.Url = Url.Action("DownloadEventFile", "Base", new
                    {
                        eventGuid = e1.EventGuid,
                        fileGuid = e1.Guid,
                        fileType = "attach"
                    });
                });
            });

            return Json(new { code = true, result = eventList });
        }
    }
}
