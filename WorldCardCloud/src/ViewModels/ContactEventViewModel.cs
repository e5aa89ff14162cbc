using System;

namespace WorldCardCloud.ViewModels
{
    // ContactEvent feed back to frontend
    public class ContactEventViewModel
    {
        /// <summary>
        /// Event data with the contact it belongs to.
        /// </summary>
        public System.Guid Guid { get; set; }

        public Guid ContactGuid { get; set; }

        // Is this is the Contact's owner? If this is true, then this activity can be Edit.
        public bool IsEditMode { get; set; }

    }
}
