/*
 * Holds the description text for an invalid request parameter as a compile-time constant.
 */
namespace WSJobService.Model
{
    public static class WSJobRetCodeMessage
    {
        public const string InvalidRequestParameter = "Invalid request parameter.";
    }
}
