using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Sessions
{
    /// <summary>
    /// Holds the uploaded ID photo's file name across requests until the contact is saved.
    /// </summary>
    public class ImageEditSession : SessionStore
    {
        // key for "Image edit data" within a Session
        private const string SK_UPLOAD_IDPHOTOIMAGE_FILENAME = "SK_UPLOAD_IDPHOTOIMAGE_FILENAME";

        // === Properties ===
        // Image Edit Data stored in a session
        public string IdPhotoFileName
        {
            get
            {
                // Null when nothing has been uploaded in this session.
                return Get<string>(SK_UPLOAD_IDPHOTOIMAGE_FILENAME);
            }
            set
            {
                Set<string>(SK_UPLOAD_IDPHOTOIMAGE_FILENAME, value);
            }
        }

    }
}
