using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Sessions
{
    /// <summary>
    /// Contact edit state kept in the session between requests under one fixed key.
    /// </summary>
    public class ContactEditSession : SessionStore
    {
        // key for "Contact edit data within a Session
        private const string SK_CONTACT_EDIT_DATA = "SK_CONTACT_EDIT_DATA";

        // === Properties ===
        // Contact Edit Data stored in a session
        public ContactViewModel ContactData
        {
            get
            {
                // Returns a new copy each time; edit it and assign it back to keep the changes.
                return Get<ContactViewModel>(SK_CONTACT_EDIT_DATA);
            }
            set
            {
                Set<ContactViewModel>(SK_CONTACT_EDIT_DATA, value);
            }
        }

    }
}
