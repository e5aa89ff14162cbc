using System;
using WCDatabase.DataModels;
using System.ComponentModel.DataAnnotations;
using WCResources;

namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// Up to three field conditions plus optional category and date range filters for contact
    /// search.
    /// </summary>
    public class AdvancedSearchViewModel
    {
        public int PermissionId { get; set; }

        //Search filter relate property
        //Display the first field type
        public WCContactQueryFieldType FieldType1 { get; set; }
        // Input the field type
        public string FieldValue1 { get; set; }

        //Display the second field type
        public WCContactQueryFieldType FieldType2 { get; set; }
        // Input the field type
        public string FieldValue2 { get; set; }

        //Display the third field type
        public WCContactQueryFieldType FieldType3 { get; set; }
        public string FieldValue3 { get; set; }

        /// <summary>
        /// When true the three conditions are combined with OR, otherwise with AND.
        /// </summary>
        public Boolean IsOr { get; set; }

        //With category
        [Display(Name = "IDS_Search_AdvancedSearch_Category", ResourceType = typeof(Resource))]
        public Boolean WithCategory { get; set; }
        //Search category value
        public string Category { get; set; }
        
        //With date range
        [Display(Name = "IDS_Search_AdvancedSearch_Date", ResourceType = typeof(Resource))]
        public Boolean WithDateRange { get; set; }
        //Is the Data is createtime. true represente created time, else modified time.
        public Boolean IsCreateTime { get; set; }
        //Search date value
        public String BeginDate { get; set; }
        /// <summary>
        /// Dates are kept as strings and only apply when WithDateRange is set.
        /// </summary>
        public String EndDate { get; set; }

        /// <summary>
        /// Defaults give the first row all fields, then name, then company.
        /// </summary>
        public AdvancedSearchViewModel()
        {
            //initial the field with default value
            FieldType1 = WCContactQueryFieldType.AllFields;
            FieldType2 = WCContactQueryFieldType.Name;
            FieldType3 = WCContactQueryFieldType.Company;
            IsOr = false;
        }
    }
}
