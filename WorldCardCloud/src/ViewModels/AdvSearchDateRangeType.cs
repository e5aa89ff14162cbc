/*
 * Two date kinds for advanced search: modified time 0, creation time 1.
 */
using System.Web;
using WorldCardCloud.Custom;
using WorldCardCloud;
using WorldCardCloud.ViewModels;

namespace WorldCardCloud.ViewModels
{
    public enum AdvSearchDateRangeType
    {
        ModifiedTime = 0,
        CreateTime = 1
    }
}
