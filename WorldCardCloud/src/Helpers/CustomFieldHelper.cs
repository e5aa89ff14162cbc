/*
 * Loads every custom field definition from the database and returns its GUID and name as view
 * models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCDatabase.DataModels;
using WCDatabase.Models;
using WCDatabase.Repository;
using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Helpers
{
    public class CustomFieldHelper
    {
        public static IEnumerable<CustomFieldNameViewModel> GetCustomFieldNameList()
        {
            List<CustomFieldNameViewModel> customFieldNames = null;
            using (var ctx = new WCCDbContext())
            using (var customFieldRepo = new CustomFieldRepository(ctx))
            {
                var customFieldNameEntities = customFieldRepo.GetAllCustomFields();
                // ToList runs the query inside the using block, before the context and repository
                // are disposed at the block's end.
                customFieldNames = customFieldNameEntities.Select(c =>
                new CustomFieldNameViewModel()
                {
                    CustomGuid = c.Guid,
                    FieldName = c.FieldName

                }).ToList();
            }

            return customFieldNames;
        }
    }
}
