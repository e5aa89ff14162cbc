/*
 * Fills a WSContactInfo summary from a database contact. It copies the base entry fields and SHA1,
 * the first linked category, and the name, company and contact details from ContactMetadata. It
 * then appends image info for each image and routes each indexing entry by its type into the
 * first-name, last-name or company index string.
 */
using System;
using System.Linq;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;

namespace WCWebService.Models.Contact
{
    internal static class WSContactInfoExt
    {
        public static void FillWith(this WSContactInfo dest, WCDatabase.Models.Contact src)
        {
            WSEntryInfoExt.UpdateToWSBaseEntry(src, dest);
            dest.SHA1 = src.GetSHA1();
            
            // we will return the first category link
            var firstCategoryID = (from obj in src.CategorySet select obj.CategoryGuid).FirstOrDefault();
            // When the contact has no category link, FirstOrDefault gives the default value, and
            // that value is wrapped as the CategoryGuid.
            dest.CategoryGuid = new WSGuid(firstCategoryID);

            var cd = src.ContactMetadata;
            dest.FirstName = cd.FirstName;
            dest.MiddleName = cd.MiddleName;
            dest.LastName = cd.LastName;
            dest.Company = cd.Company;
            dest.Job = cd.Job;
            dest.Department = cd.Department;
            dest.Fax = cd.Fax;
            dest.Phone = cd.Phone;
            dest.CellPhone = cd.CellPhone;
            dest.Url = cd.Url;
            dest.Email = cd.Email;
            // A contact with no recorded Creator is reported with the owner name "admin".
            dest.OwnerName = cd.Creator ?? "admin";

            var imageInfos = src.ImageSet.ToList();
            foreach (var info in imageInfos)
            {
                var imageInfo = info.ToWSContactImageInfo();
                // Entries are added to ImageInfoSet, not replacing it, so anything already in
                // dest.ImageInfoSet is kept.
                dest.ImageInfoSet.Add(imageInfo);
            }

            var indexes = src.ContactIndexingSet.ToList();
            foreach (var index in indexes)
            {
                // If two indexing entries have the same type, the later one overwrites the earlier
                // one.
                switch(index.IndexType)
                {
                    case WCDatabase.Models.ContactIndexingType.FirstNameKey:
                        dest.FirstNameIndex = index.GetIndexString();
                        break;
                    case WCDatabase.Models.ContactIndexingType.LastNameKey:
                        dest.LastNameIndex = index.GetIndexString();
                        break;
                    case WCDatabase.Models.ContactIndexingType.CompanyNameKey:
                        dest.CompanyIndex = index.GetIndexString();
                        break;
                    default:
                        // Any other index type stops the fill with an exception, leaving the
                        // fields set so far on dest.
                        throw new ArgumentOutOfRangeException("Invalid index type.");
                }

            }
        }
    }
}
