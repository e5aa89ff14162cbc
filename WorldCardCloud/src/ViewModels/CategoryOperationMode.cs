namespace WorldCardCloud.ViewModels
{
    /// <summary>
    /// CategoryOperationViewModel.OpMode: CreateCategory 0, UpdateCategory 1, DeleteCategory 2.
    /// </summary>
    public enum CategoryOperationMode
    {
        CREATE = 0,
        UPDATE = 1,
        DELETE = 2
    }
}
