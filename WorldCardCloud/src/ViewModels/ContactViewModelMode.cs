/*
 * Two contact view modes, with New as 0 and Edit as 1.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum ContactViewModelMode
    {
        New = 0,
        Edit = 1
    }
}
