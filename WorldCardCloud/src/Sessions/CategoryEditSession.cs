using WorldCardCloud.ViewModels;
using System.Runtime.CompilerServices;

namespace WorldCardCloud.Sessions
{
    /// <summary>
    /// Category edit state carried between requests; each get returns a fresh deserialized copy.
    /// </summary>
    public class CategoryEditSession : SessionStore
    {
        // key for "Category Edit Data within a Session
        private const string SK_CATEGORY_EDIT_DATA = "SK_CATEGORY_EDIT_DATA";

        // === Properties ===
        // Category Edit Data stored in a session
        public CategoryOperationViewModel CategoryData
        {
            get
            {
                // Changes to the returned object are lost unless it is assigned back through the
                // setter.
                return Get<CategoryOperationViewModel>(SK_CATEGORY_EDIT_DATA);
            }
            set
            {
                Set<CategoryOperationViewModel>(SK_CATEGORY_EDIT_DATA, value);
            }
        }
    }
}
