/*
 * Pairs a custom field's guid with its display name.
 */
using System;
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public class CustomFieldNameViewModel
    {
        public Guid CustomGuid { get; set; }
        public string FieldName { get; set; }
    }
}
