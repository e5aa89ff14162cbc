/*
 * Records the steps of an event edit session as database rows. Each ContactEventAction holds a
 * session id, an event guid, a step type, a UTC time and a JSON parameter. The parameter is one of
 * the EvActPara_* classes, and it must be deserialized to the class that matches ActionType. The
 * step that opens a session gets a fresh sequential session id and Guid.Empty as its event.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;
using Newtonsoft.Json;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// One step of an event edit session. The steps are kept apart from the events until the
    /// session is closed, when ContactRepository replays them in ActionTime order; the step's
    /// parameter (an EvActPara_* object) is kept as JSON.
    /// </summary>
    [Table("WCCContactEventAction")]
    public class ContactEventAction
    {
        [Key]
        public long Id { get; set; }

        /// <summary>
        /// Groups the steps of one session; the index serves lookups of a whole session.
        /// </summary>
        [Index]
        public Guid SessionID { get; set; }

        /// <summary>
        /// Guid.Empty for the session-opening step built by the two-argument constructor.
        /// </summary>
        [Index]
        public Guid EventGuid { get; set; }

        public ContactEventActionType ActionType { get; set; }

        public DateTime ActionTime { get; set; }

        public string JsonActionCotent { get; set; }

        public ContactEventAction()
        {
            // Entity Framework sets the properties after this constructor runs, so a loaded row
            // keeps its stored time.
            ActionTime = DateTime.UtcNow;
        }

        /// <summary>
        /// The action that opens a session: a new session id, no event.
        /// </summary>
        public ContactEventAction(ContactEventActionType actionType, EvActPara_CreateSession para)
            : this(actionType, SequentialGuid.NewGuid(), Guid.Empty, para)
        {
        }

        public ContactEventAction(ContactEventActionType actionType, Guid sessionGuid, Guid eventGuid, object para)
        {
            ActionType = actionType;
            SessionID = sessionGuid;
            EventGuid = eventGuid;
            ActionTime = DateTime.UtcNow;
            // A null parameter is stored as a null column rather than the JSON text "null".
            JsonActionCotent = para == null ? null : JsonConvert.SerializeObject(para);
        }
    }

    public class EvActPara_CreateSession
    {
        public Guid ContactGuid { get; set; }

        /// <summary>
        /// The parameterless constructors let Json.NET rebuild each parameter from
        /// JsonActionCotent.
        /// </summary>
        public EvActPara_CreateSession()
        {
        }

        public EvActPara_CreateSession(Guid contactGuid)
        {
            ContactGuid = contactGuid;
        }
    }

    public class EvActPara_AddImage
    {
        public Guid EventImageGuid { get; set; }
        public string UploadedFilePath { get; set; }
        public string OriginFilename { get; set; }
        /// <summary>
        /// Json.NET writes this byte array as a base64 string, so the thumbnail travels inside the
        /// step's JSON.
        /// </summary>
        public byte[] ThumbImageRawData { get; set; }

        public EvActPara_AddImage()
        {
        }

        public EvActPara_AddImage(Guid eventImageGuid, string uploadedFilePath, string originFilename)
        {
            EventImageGuid = eventImageGuid;
            UploadedFilePath = uploadedFilePath;
            OriginFilename = originFilename;
        }

        /// <summary>
        /// Makes the thumbnail of the uploaded file; a file that is not an image gives none.
        /// </summary>
        public void SaveThumbImageRawData()
        {
            // Only the decode failure is caught; a missing or unreadable path still throws out of
            // this method.
            try
            {
                using (var img = Image.FromFile(UploadedFilePath))
                {
                    // The longest side is scaled down to 320 pixels and never enlarged; for
                    // example, 1600x900 gives scale min(1, 320/1600) = 0.2, so 320x180.
                    ThumbImageRawData = ContactImage.MakeThumbnail(img);
                }
            }
            catch (OutOfMemoryException)
            {
                // GDI+ reports a file it cannot decode this way.
                ThumbImageRawData = null;
            }
        }
    }

    public class EvActPara_AddAttachment
    {
        public Guid EventAttachmentGuid { get; set; }
        public string UploadedFilePath { get; set; }
        public string OriginFilename { get; set; }

        public EvActPara_AddAttachment()
        {
        }

        public EvActPara_AddAttachment(Guid eventAttachmentGuid, string uploadedFilePath, string originFilename)
        {
            EventAttachmentGuid = eventAttachmentGuid;
            UploadedFilePath = uploadedFilePath;
            OriginFilename = originFilename;
        }
    }

    public class EvActPara_DeleteImage
    {
        public Guid EventImageGuid { get; set; }

        public EvActPara_DeleteImage()
        {
        }

        public EvActPara_DeleteImage(Guid eventImageGuid)
        {
            EventImageGuid = eventImageGuid;
        }
    }

    public class EvActPara_DeleteAttachment
    {
        public Guid EventAttachmentGuid { get; set; }

        public EvActPara_DeleteAttachment()
        {
        }

        public EvActPara_DeleteAttachment(Guid eventAttachmentGuid)
        {
            EventAttachmentGuid = eventAttachmentGuid;
        }
    }

    public class EvActPara_UpdateText
    {
        public string Text { get; set; }

        public EvActPara_UpdateText()
        {
        }

        public EvActPara_UpdateText(string text)
        {
            Text = text;
        }
    }
}
