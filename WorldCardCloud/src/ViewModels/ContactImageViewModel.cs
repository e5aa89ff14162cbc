using System.Collections.Generic;

namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// Contact images with the flag for whether they may be edited.
    /// </summary>
    public class ContactImageViewModel
    {
        // Is this is the Contact's owner?
        public bool IsEditMode { get; set; }
        public List<ContactImageField> ImageInfos { get; set; }
    }
}
