using System;
using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// The account's permission on a category and the path of its readable ancestors.
    /// </summary>
    public class WCCategoryPathInfo
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public WCCategoryPathType PathType { get; set; }
        public WCCPermissionType Permission { get; set; }
        public string RelativePath { get; set; }
    }
}
