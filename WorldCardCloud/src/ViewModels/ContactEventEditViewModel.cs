/*
 * Carries one event's guid and token plus a list of edit actions, each typed by
 * ContactEventEditActionViewModel's constants.
 */
using System;
using System.Collections.Generic;

namespace WorldCardCloud.ViewModels
{
    public class ContactEventEditViewModel
    {
        public Guid EventGuid { get; set; }
        public Guid EventToken { get; set; }

        // Command for event editing
        public List<ContactEventEditActionViewModel> EventEditActions { get; set; }
    }
}
