/*
 * Photo save states; NoSave aliases NoChange, so both equal 0.
 */
using System.Web;

namespace WorldCardCloud.ViewModels
{
    public enum IdPhotoSaveState
    {
        NoChange = 0,
        NoSave = NoChange,
        Add = 1,
        Remove = 2,
        Modify = 3
    }
}
