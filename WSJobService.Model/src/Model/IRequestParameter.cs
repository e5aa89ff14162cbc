/*
 * Contract for request objects to report whether their own required fields are filled.
 */
namespace WSJobService.Model
{
    public interface IRequestParameter
    {
        bool IsValidParameters();
    }
}
