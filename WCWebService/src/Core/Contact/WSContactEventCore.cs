/*
 * Runs a session-based edit of a contact's events, mapping web-service requests onto
 * ContactRepository calls and repository return codes onto web-service result codes. A client
 * calls EditBegin to get a session token, sends that token with each EditAction step, and ends
 * with EditSave or EditCancel. The session Guid is the only state these calls share, and the
 * repository keeps it. The read methods fetch one event by Guid or a contact's events filtered by
 * modification time and deleted state, and GetFileLimitation reports a fixed attachment limit.
 * Each method that reaches the database opens and disposes its own WCCDbContext.
 */
using System;
using System.Data.Entity;
using System.Linq;
using WCDatabase.Common;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;

namespace WCWebService.Core.Contact {
    class WSContactEventCore {

        /// <summary>
        /// Opens an edit session for one contact. The Guid the repository hands back through
        /// sessionGuid is returned as RequestToken, and the client must send it with later
        /// EditAction, EditSave and EditCancel calls. A malformed ContactGuid returns before any
        /// database work.
        /// </summary>
        public void EditBegin(WSContactEventEditBeginRequest request, WSTokenResult result) {

            // Parse Guid.
            Guid contactGuid;
            if (!request.ContactGuid.VerifyGuid(result, out contactGuid)) return;

            // Start a new session.
            using (var DB = new WCCDbContext()) {
                var repo = new ContactRepository(DB);
                Guid sessionGuid = Guid.Empty;
                repo.EventAction_CreateSession(
                    contactGuid: contactGuid,
                    sessionGuid: out sessionGuid);
                result.RequestToken = new WSGuid(sessionGuid);
                result.Done();
            }
        }

        /// <summary>
        /// Applies one step of an open session to one event. The token names the session,
        /// ContactEventGuid names the event, and ActionType picks the repository call.
        /// </summary>
        public void EditAction(WSContactEventEditActionRequest request, WSContactEventEditActionResult result) {

            var actionType = request.ActionType;

            // Verify Session Token
            Guid sessionGuid;
            if (!request.RequestToken.VerifyGuid(result, out sessionGuid)) return;

            // Verify Guids.
            Guid eventGuid;
            if (!request.ContactEventGuid.VerifyGuid(result, out eventGuid)) return;
            
            var imageGuid = Guid.Empty;
            // Image and attachment Guids are parsed only for the actions that use them, so other
            // actions may leave those fields empty without failing. For those actions the
            // variables stay Guid.Empty and are never passed on.
            if (actionType == WSContactEventActionType.AddImage || actionType == WSContactEventActionType.DeleteImage) {
                if (!request.ContactEventImageGuid.VerifyGuid(result, out imageGuid)) return;
            }

            var attachmentGuid = Guid.Empty;
            if (actionType == WSContactEventActionType.AddAttachment || actionType == WSContactEventActionType.DeleteAttachment) {
                if (!request.ContactEventAttachmentGuid.VerifyGuid(result, out attachmentGuid)) return;
            }

            using (var DB = new WCCDbContext()) {

                // retCode starts as OK, so an action type that matches no case calls no repository
                // method and ends in result.Done().
                RetCode retCode = RetCode.OK;
                Guid modifiedGuid = Guid.Empty;
                
                var repo = new ContactRepository(DB);
                // Add, Delete, Complete and Cancel pass only the session and event. The image and
                // attachment cases also pass the Guid parsed above and the uploaded file name, and
                // UpdateEvent passes the new text.
                switch (actionType) {
                    case WSContactEventActionType.Add:
                        retCode = repo.EventAction_CreateEvent(sessionGuid, eventGuid, out modifiedGuid);
                        break;
                    case WSContactEventActionType.AddImage:
                        retCode = repo.EventAction_AddImage(
                            sessionGuid, 
                            eventGuid,
                            imageGuid,
                            request.UploadedEventImageFilename,
                            out modifiedGuid);
                        break;
                    case WSContactEventActionType.AddAttachment:
                        retCode = repo.EventAction_AddAttachment(
                            sessionGuid, 
                            eventGuid, 
                            attachmentGuid, 
                            request.UploadedEventAttachmentFilename, 
                            out modifiedGuid);
                        break;
                    case WSContactEventActionType.Delete:
                        retCode = repo.EventAction_DeleteEvent(sessionGuid, eventGuid);
                        break;
                    case WSContactEventActionType.DeleteImage:
                        retCode = repo.EventAction_DeleteImage(
                            sessionGuid,
                            eventGuid,
                            imageGuid);
                        break;
                    case WSContactEventActionType.DeleteAttachment:
                        retCode = repo.EventAction_DeleteAttachment(
                            sessionGuid,
                            eventGuid,
                            attachmentGuid);
                        break;
                    case WSContactEventActionType.UpdateEvent:
                        retCode = repo.EventAction_UpdateText(
                            sessionGuid, 
                            eventGuid, 
                            request.UpdateEventText);
                        break;
                    case WSContactEventActionType.Complete:
                        retCode = repo.EventAction_CompleteOneEventEdit(
                            sessionGuid,
                            eventGuid);
                        break;
                    case WSContactEventActionType.Cancel:
                        retCode = repo.EventAction_CancelEventEdit(
                            sessionGuid,
                            eventGuid);
                        break;
                    default:
                        // Unknown case.
                        break;
                }

                // ITEM_NOT_EXIST and FULL get their own messages and codes. Any other non-OK code
                // is reported as FAILED with the enum names in the text, in the form "Action:
                // Delete, Error: <code name>".
                if (retCode == RetCode.ITEM_NOT_EXIST) {
                    result.Failed(WSRetCode.FAILED, "The contact event or attachment does not exist.");
                }
                else if (retCode == RetCode.FULL) {
                    result.Failed(WSRetCode.NUMBER_FULL, "The number reaches limitation.");
                }
                else if (retCode != RetCode.OK) {
                    // Failure,
                    // Unknown case.
                    result.Failed(WSRetCode.FAILED, "Action: " + actionType + ", Error: " + retCode);
                    return;
                }
                else {
                    result.Done();
                }
            }
        }

        /// <summary>
        /// Closes the session named by the request Guid through EventAction_CloseSession.
        /// NONE_MODIFY is reported through Done with the NO_EVENT_MODIFIED code rather than through
        /// Failed, so callers must read the code as well as the success state.
        /// </summary>
        public void EditSave(WSGuidRequest request, WSResult result) {

            // Parse Guid.
            Guid sessionGuid;
            if (!request.Guid.VerifyGuid(result, out sessionGuid)) return;

            using (var DB = new WCCDbContext()) {
                var repo = new ContactRepository(DB);
                // Work
                var retCode = repo.EventAction_CloseSession(sessionGuid);
                if (retCode == RetCode.NONE_MODIFY) {
                    result.Done(WSRetCode.NO_EVENT_MODIFIED, "There is no event action");
                    return;
                }
                else if (retCode != RetCode.OK) {
                    // The root error.
                    result.Failed(WSRetCode.FAILED, "Error: " + retCode);
                }
                else {
                    // Success.
                    result.Done();
                }
            }
        }

        /// <summary>
        /// Ends the session through EventAction_CancelSession. Any non-OK code becomes FAILED with
        /// its name in the message.
        /// </summary>
        public void EditCancel(WSGuidRequest request, WSResult result) {

            // Parse Guid.
            Guid sessionGuid;
            if (!request.Guid.VerifyGuid(result, out sessionGuid)) return;

            using (var DB = new WCCDbContext()) {
                var repo = new ContactRepository(DB);
                // Work
                var retCode = repo.EventAction_CancelSession(sessionGuid);
                if (retCode != RetCode.OK) {
                    // The root error.
                    result.Failed(WSRetCode.FAILED, "Error: " + retCode);
                }
                else {
                    // Success.
                    result.Done();
                }
            }
        }

        public void GetByGuid(WSGuidRequest request, WSContactEventResult result) {
            
            // Parse Guid.
            Guid contactEventGuid;
            if (!request.Guid.VerifyGuid(result, out contactEventGuid)) return;

            using (var DB = new WCCDbContext()) {
                var repo = new ContactRepository(DB);
                // The event is loaded with its attachment list so ToWSContactEvent can convert it
                // in one piece. A null lookup becomes FAILED.
                var includeAttachmentList = true;
                var contactEvent = repo.GetEvent(contactEventGuid, includeAttachmentList);
                if (contactEvent == null) {
                    result.Failed(WSRetCode.FAILED, "Contact event does not exist.");
                    return;
                }
                else {
                    var mContactEvent = contactEvent.ToWSContactEvent();
                    result.Event = mContactEvent;
                    result.Done();
                }
            }
        }

        /// <summary>
        /// Lists a contact's events. IncludeDeleted is passed through unchanged, and
        /// EventModifiedTimeUTC, when given, is converted and passed as a time filter. When it is
        /// null, modifiedTime stays null and no time is passed.
        /// </summary>
        public void GetByContact(WSGetEventsByContactRequest request, WSMultiContactEventResult result) {

            // Parse Guid.
            Guid contactGuid;
            if (!request.ContactGuid.VerifyGuid(result, out contactGuid)) return;

            // Parse date time.
            using (var DB = new WCCDbContext()) {
                var repo = new ContactRepository(DB);
                DateTime? modifiedTime = null;
                if (request.EventModifiedTimeUTC != null) {
                    modifiedTime = request.EventModifiedTimeUTC.ToDateTime();
                }

                // Get events by contact guid & modified time.
                var contactEvents = repo.GetEvents(contactGuid, request.IncludeDeleted, modifiedTime).ToList();
                // ToList above runs the query while the context is still open, and each entity is
                // then converted and appended to ResultSet. A contact with no matching events
                // still ends in Done with an empty set.
                foreach (var contactEvent in contactEvents) {
                    var mContactEvent = contactEvent.ToWSContactEvent();
                    result.ResultSet.Add(mContactEvent);
                }
                result.Done();
            }
        }

        /// <summary>
        /// Reads the static ContactRepository.EventAttachmentMaxLimit without opening a database
        /// context.
        /// </summary>
        public void GetFileLimitation(WSContactEventFileLimitResult result) {
            result.MaxNum = ContactRepository.EventAttachmentMaxLimit;
            result.Done();
        }

    }
}
