/*
 * Pairs a contact guid with a RetCode result value.
 */
using System;
using WCDatabase.Repository;

namespace WorldCardCloud.ViewModels
{
    public class ContactProcessRetInfoViewModel
    {
        public Guid guid { get; set; }
        public RetCode retCode { get; set; }
    }
}
