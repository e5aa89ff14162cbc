using System;

namespace WorldCardCloud.ViewModels
{
    // Images and files (Not include user icon, company logo)
    public class ContactEventFileViewModel
    {
        // Guid of this event image
        public Guid FileGuid { get; set; }
        // File Name
        public string Filename { get; set; }
        // Stored On Disk Path
        public string GeneratedPath { get; set; }

    }
}
