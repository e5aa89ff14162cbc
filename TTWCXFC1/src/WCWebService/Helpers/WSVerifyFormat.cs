/*
 * Holds the regex patterns for category names and passwords. A category name is 1 to 255
 * characters, none of them a listed symbol. Whitespace may appear only inside the name, never at
 * either end. A password is 6 to 32 characters from the listed class.
 */
namespace WCWebService.Helpers
{
    internal static class WSVerifyFormat
    {
        public const string CategoryName =
               @"(^[^\\\/:：*<>|?？""\s][^\\\/:：*<>|?？""]{0,253}[^\\\/:：*<>|?？""\s]$)|" +
               @"(^[^\\\/:：*<>|?？""\s]{1,255}$)";

        public const string Password = @"^[a-zA-Z0-9\\_\\-]{6,32}$";
    }
}
