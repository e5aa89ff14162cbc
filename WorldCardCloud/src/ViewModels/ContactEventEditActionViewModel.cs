using System;

namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// One event edit action; ActionType holds one of the constants below.
    /// </summary>
    public class ContactEventEditActionViewModel
    {
        // Modify the frontend text
        public const string UPDATE_TEXT = "UPDATE_TEXT";
        // Add image - the image guid is in scriptValue
        public const string ADD_IMAGE = "ADD_IMAGE";
        // Add attach
        public const string ADD_ATTACH = "ADD_ATTACH";
        // Delete image 
        public const string DELETE_IMAGE = "DELETE_IMAGE";
        // Delete attach
        public const string DELETE_ATTACH = "DELETE_ATTACH";

        public string ActionType { get; set; }
        public string ActionValue { get; set; }
        /// <summary>
        /// Identifies the image or attachment for add and delete actions.
        /// </summary>
        public Guid FileGuid { get; set; }
    }
}
