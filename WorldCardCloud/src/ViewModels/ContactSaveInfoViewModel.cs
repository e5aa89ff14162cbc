/*
 * Pairs a contact guid with the guid of a public category.
 */
using System;

namespace WorldCardCloud.ViewModels
{
    public class ContactSaveInfoViewModel
    {
        public Guid Guid { get; set; }
        public Guid PublicCategoryGuid { get; set; }
    }
}
