/*
 * Shapes a page of contact summaries into an anonymous object with paging totals and, when data is
 * present, one row per contact. Each row's cell array holds the column values in a fixed
 * positional order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCDatabase.DataModels;

namespace WorldCardCloud.Helpers
{
    public class ContactListHelper
    {
        public static object RetrieveData(IList<WCContactSummary> data, WCContactSummaryPageInfo pInfo)
        {
            if (pInfo == null)
            {
                return new object();
            }

            int totalRecords = pInfo.Total;
            // Pages are rounded up: Total 45 with PerPage 20 gives 2.25, so 3 pages.
            int totalPages = (int)Math.Ceiling((float)totalRecords / (float)pInfo.PerPage);
            // A null list yields isPageEmpty and no rows property; an empty list still returns
            // rows, just with no entries.
            if (data == null)
            {
                //因為是new operator，所以每次都會new出一個新的物件
                return new
                {
                    isPageEmpty = true,
                    total_pages = totalPages,
                    current_page = pInfo.Page,
                    total = totalRecords
                };
            } else
            { 
                // Select is deferred, so rows are produced only when the result is enumerated, for
                // example when it is serialized. Cell values are positional, so inserting or
                // reordering entries shifts every later column. RelativePath has every leading
                // slash removed, so "/a/b" becomes "a/b".
                return new
                {
                    total_pages = totalPages,
                    current_page = pInfo.Page,
                    total = totalRecords,
                    rows = data.Select(c => new
                    {
                        id = c.Guid,
                        cell = new object[]                        
                        {
                            c.RowVersion,
                            c.HasImages,
                            c.Name,
                            c.Company,
                            c.Phone,
                            c.Email,
                            c.Department,
                            c.Job,
                            c.Address,
                            c.Fax,
                            c.CellPhone,
                            c.Url,
                            c.Creator,
                            c.ModifiedTimeUTC.ToString(),
                            c.CreatedTimeUTC.ToString(),
                            c.RelativePath.TrimStart("/".ToCharArray()), 
                            c.PermissionType
                        }
                    })
                };
            }
        }
    }
}
