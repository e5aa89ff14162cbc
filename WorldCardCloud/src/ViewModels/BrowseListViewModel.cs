/*
 * Holds one string, ListAction, for the browse list.
 */
namespace WorldCardCloud.ViewModels
{
    public class BrowseListViewModel
    {
        public string ListAction { get; set; }
    }
}
