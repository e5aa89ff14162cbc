/*
 * Identifies a contact by guid together with a RowVersion string.
 */
using System;
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public class RequestContactInfo
    {
        public Guid Guid { get; set; }
        public string RowVersion { get; set; }
    }
}
