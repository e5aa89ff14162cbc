/*
 * Serves contact data for a web service: a filtered, time-ordered listing of contacts or contact
 * images, and lookups of full contacts, vCard-shaped contacts or image data by a list of GUID
 * strings. Each public entry point first checks the request token and client clock and stops with
 * a failure code on the outer result if either check fails. Each one then opens its own
 * WCCDbContext, builds one per-item result for every row or GUID, and hands each entity to
 * WSContactConverter to fill the wire object. The outer result is marked OK after the loop, even
 * when some items carry their own failure.
 */
using System;
using System.Linq;
using DorsaNo.Models;
using WCDatabase.Models;
using WCDatabase.Repository;
using DorsaNo.Helpers;
using System.Data.SqlTypes;
using WCDatabase.DataModels;
using LinqKit;
using LinqKit.Core;

namespace DorsaNo.Core
{
    /// <summary>
    /// Holds no fields; each call creates and disposes its own database context, so calls share no
    /// state.
    /// </summary>
    class WSDataApiCore
    {
        /// <summary>
        /// Listing entry point: it validates the request, then sends contact listings to one helper
        /// and every other WSInfoType value to the image listing.
        /// </summary>
        public void GetInfoList(WSInfoListRequest request, WSInfoListResult result)
        {
            // The token is checked before the clock, so a request failing both reports
            // InvalidToken.
            bool isValidToken = ValidateHelper.IsValidToken(request.Token);
            if (!isValidToken)
            {
                result.Fail(WSRetCode.InvalidToken, "Invalid access token.");
                return;
            }

            bool isValidClientTime = ValidateHelper.IsValidClientTime(request.ClientTimeUTC);
            if (!isValidClientTime)
            {
                result.Fail(WSRetCode.InvalidClientTime, "Invalid client datetime. It exceeds the server limit of 10 minutes.");
                return;
            }

            // Any Type other than ContactInfoCollection, including values added later, falls
            // through to the image listing.
            if (request.Type == WSInfoType.ContactInfoCollection)
            {
                GetContactInfoList(request, result);
            }
            else
            {
                GetContactImageInfoList(request, result);
            }
        }

        /// <summary>
        /// request must be valid parameter.
        /// </summary>
        private void GetContactInfoList(WSInfoListRequest request, WSInfoListResult result)
        {
            // These checks repeat the ones in GetInfoList, so a failure here also returns before a
            // database context is opened.
            bool isValidToken = ValidateHelper.IsValidToken(request.Token);
            if (!isValidToken)
            {
                result.Fail(WSRetCode.InvalidToken, "Invalid access token.");
                return;
            }

            bool isValidClientTime = ValidateHelper.IsValidClientTime(request.ClientTimeUTC);
            if (!isValidClientTime)
            {
                result.Fail(WSRetCode.InvalidClientTime, "Invalid client datetime. It exceeds the server limit of 10 minutes.");
                return;
            }

            //Contact
            using (WCCDbContext contactContext = new WCCDbContext())
            {
                // A missing start time becomes the smallest value SQL Server's datetime type can
                // hold, so the time filter then matches every row.
                DateTime fromTime = request.FromModifiedTimeUTC == null ? SqlDateTime.MinValue.Value : request.FromModifiedTimeUTC.ToDateTime();

                var repoCnt = new ContactRepository(contactContext);

                // The predicate starts as always-true and is narrowed with And, so the deleted-row
                // filter is added only when the request asks for it.
                var pred = PredicateBuilder.True<Contact>();
                pred = pred.And(c => c.ModifiedTimeUTC >= fromTime);
                if (request.SkipDeletedRecords)
                {
                    pred = pred.And(c => c.IsDelete == false);
                }
                
                // AsExpandable lets LINQ to Entities translate the composed predicate. Ascending
                // order plus Take returns the oldest changes first. For example, Count 50 with 120
                // matching rows returns the 50 earliest ModifiedTimeUTC values.
                var cntList = contactContext.ContactSet.AsExpandable().Where(pred).OrderBy(cnt => cnt.ModifiedTimeUTC).Take(request.Count).ToList();
                foreach (var contact in cntList)
                {
                    var r = new WSInfoResult();
                    // The item result is added before conversion, so a contact that fails to
                    // convert still has an entry, carrying the error.
                    result.ResultSet.Add(r);

                    try
                    {
                        var wsCnt = new WSContactInfo();
                        // The context is passed so the converter can read related data while this
                        // context is still open.
                        WSContactConverter.FillToWSContactInfo(contact, wsCnt, contactContext);

                        r.Contact = wsCnt;
                        r.OK("Success.");
                    }
                    catch (Exception e)
                    {
                        // The exception is recorded on this item only, and the loop goes on with
                        // the next contact.
                        r.Fail(e);
                    }
                }

                // Counts every entry, failed ones included, so it equals the number of rows the
                // query returned.
                result.ResultSetCount = result.ResultSet.Count();

                // Marked OK even if some items failed, so callers must check each entry's own
                // status.
                result.OK("Success.");
            }
        }

        /// <summary>
        /// request must be valid parameter.
        /// </summary>
        private void GetContactImageInfoList(WSInfoListRequest request, WSInfoListResult result)
        {
            // Same fallback as the contact listing: with no start time, every image passes the
            // time filter.
            DateTime fromDT = SqlDateTime.MinValue.Value;
            if (request.FromModifiedTimeUTC != null)
            {
                fromDT = request.FromModifiedTimeUTC.ToDateTime();
            }

            //Image
            using (WCCDbContext imgContext = new WCCDbContext())
            {
                var pred = PredicateBuilder.True<ContactImage>();
                pred = pred.And(img => img.ModifiedTimeUTC >= fromDT);
                if (request.SkipDeletedRecords)
                {
                    pred = pred.And(img => img.IsDelete == false);
                }
                // Same ordering and Count limit as the contact query, applied to ContactImageSet.
                var imgList = imgContext.ContactImageSet.AsExpandable().Where(pred).OrderBy(img => img.ModifiedTimeUTC).Take(request.Count).ToList();
                foreach (var img in imgList)
                {
                    var wsImg = new WSContactImageInfo();
                    // This conversion has no try/catch in this method, so an exception leaves the
                    // loop and the method before the count and the OK are set.
                    WSContactConverter.FillWSContactImageInfo(img, wsImg);

                    var r = new WSInfoResult();
                    r.Image = wsImg;

                    // The entry is added only after conversion succeeds, so every entry in this
                    // listing is marked OK.
                    result.ResultSet.Add(r);

                    r.OK("Success.");
                }

                result.ResultSetCount = result.ResultSet.Count();
                
                result.OK("Success.");
            }
        }

        /// <summary>
        /// request must be valid parameter.
        /// </summary>
        public void GetContact(WSContactRequest request, WSContactListResult result)
        {
            // Returns one WSContactResult per GUID, in the same order as request.GuidList,
            // including entries for GUIDs that fail.
            bool isValidToken = ValidateHelper.IsValidToken(request.Token);
            if (!isValidToken)
            {
                result.Fail(WSRetCode.InvalidToken, "Invalid access token.");
                return;
            }

            bool isValidClientTime = ValidateHelper.IsValidClientTime(request.ClientTimeUTC);
            if (!isValidClientTime)
            {
                result.Fail(WSRetCode.InvalidClientTime, "Invalid client datetime. It exceeds the server limit of 10 minutes.");
                return;
            }

            using (WCCDbContext context = new WCCDbContext())
            {
                var repoCnt = new ContactRepository(context);

                foreach (var guid in request.GuidList)
                {
                    var r = new WSContactResult();
                    result.ResultSet.Add(r);

                    try
                    {
                        // A malformed GUID string throws here and is reported through the catch
                        // below on this item alone.
                        var guidValue = guid.ToGuid();

                        var contact = repoCnt.GetByGuid(guidValue);
                        // An unknown GUID gives NoResult for this item and moves on to the next
                        // GUID without throwing.
                        if (contact == null)
                        {
                            r.Fail(WSRetCode.NoResult, "Failed to get the contact by contact guid.");
                            continue;
                        }

                        var wsCnt = new WSContact();
                        // The basic info fields are filled first, then the full contact fields,
                        // both into the same WSContact object.
                        WSContactConverter.FillToWSContactInfo(contact, wsCnt, context);
                        WSContactConverter.FillToWSContact(contact, wsCnt, context);

                        r.Contact = wsCnt;
                        r.OK("Success.");
                    }
                    catch (Exception e)
                    {
                        r.Fail(e);
                    }
                }
            }

            // Set after the context is disposed, and regardless of how many items failed.
            result.OK("Success.");
        }

        /// <summary>
        /// request must be valid parameter.
        /// </summary>
        public void GetContactVCard(WSContactRequest request, WSContactVCardListResult result)
        {
            // Same validation, per-GUID loop and per-item error handling as GetContact, but each
            // contact is filled into a WSContactVCard.
            bool isValidToken = ValidateHelper.IsValidToken(request.Token);
            if (!isValidToken)
            {
                result.Fail(WSRetCode.InvalidToken, "Invalid access token.");
                return;
            }

            bool isValidClientTime = ValidateHelper.IsValidClientTime(request.ClientTimeUTC);
            if (!isValidClientTime)
            {
                result.Fail(WSRetCode.InvalidClientTime, "Invalid client datetime. It exceeds the server limit of 10 minutes.");
                return;
            }

            using (WCCDbContext context = new WCCDbContext())
            {
                var repoCnt = new ContactRepository(context);

                foreach (var guid in request.GuidList)
                {
                    var r = new WSContactVCardResult();
                    result.ResultSet.Add(r);

                    try
                    {
                        var guidValue = guid.ToGuid();
                        var contact = repoCnt.GetByGuid(guidValue);
                        if (contact == null)
                        {
                            r.Fail(WSRetCode.NoResult, "Failed to get the contact by contact guid.");
                            continue;
                        }

                        var vCardContact = new WSContactVCard();
                        WSContactConverter.FillToWSContactInfo(contact, vCardContact, context);
                        // The vCard fields are added on top of the info fields filled on the
                        // previous line.
                        WSContactConverter.FillToWSContactInVCard(contact, vCardContact, context);

                        r.vCard = vCardContact;
                        r.OK("Success.");
                    }
                    catch (Exception e)
                    {
                        r.Fail(e);
                    }
                }
            }

            result.OK("Success.");
        }

        /// <summary>
        /// request must be valid parameter.
        /// </summary>
        public void GetContactImage(WSContactImageRequest request, WSContactImageListResult result)
        {
            // Looks up images directly by image GUID, not by contact GUID, using the same per-item
            // pattern as GetContact.
            bool isValidToken = ValidateHelper.IsValidToken(request.Token);
            if (!isValidToken)
            {
                result.Fail(WSRetCode.InvalidToken, "Invalid access token.");
                return;
            }

            bool isValidClientTime = ValidateHelper.IsValidClientTime(request.ClientTimeUTC);
            if (!isValidClientTime)
            {
                result.Fail(WSRetCode.InvalidClientTime, "Invalid client datetime. It exceeds the server limit of 10 minutes.");
                return;
            }

            using (WCCDbContext context = new WCCDbContext())
            {
                var repoCnt = new ContactRepository(context);

                foreach (var guid in request.GuidList)
                {
                    var r = new WSContactImageResult();
                    result.ResultSet.Add(r);

                    try
                    {
                        var guidValue = guid.ToGuid();

                        var img = repoCnt.GetContactImageByGuid(guidValue);
                        if (img == null)
                        {
                            r.Fail(WSRetCode.NoResult, "Failed to get image by image guid.");
                            continue;
                        }

                        var wsImg = new WSContactImage();
                        // Metadata is filled first, then the image data, which is produced for the
                        // size the request asks for.
                        WSContactConverter.FillWSContactImageInfo(img, wsImg);

                        //contact image data
                        WSContactConverter.FillWSContactImage(img, wsImg, request.Size);

                        r.ContactImage = wsImg;
                        r.OK("Success.");
                    }
                    catch (Exception e)
                    {
                        r.Fail(e);
                    }
                }
            }

            // Marked OK even when every GUID failed; per-item codes such as NoResult show what
            // happened to each one.
            result.OK("Success.");
        }

    }
}
