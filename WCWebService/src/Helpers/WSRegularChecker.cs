/*
 * Validates category names and passwords against precompiled regular expressions; a null argument
 * makes IsMatch throw.
 */
using System.Text.RegularExpressions;

namespace WCWebService.Helpers
{
    static class WSRegularChecker
    {
        /// <summary>
        /// A valid name has 1 to 255 characters and none of the listed symbols, including the
        /// full-width ones. Spaces are allowed only inside the name, so "a b" passes while " a"
        /// fails.
        /// </summary>
        private readonly static Regex _regCategory =
            new Regex(@"(^[^\\\/:：*<>|?？""\s][^\\\/:：*<>|?？""]{0,253}[^\\\/:：*<>|?？""\s]$)|(^[^\\\/:：*<>|?？""\s]{1,255}$)", RegexOptions.Compiled);

        private readonly static Regex _regPassword =
            new Regex(@"^[a-zA-Z0-9\\_\\-]{6,32}$", RegexOptions.Compiled);

        public static bool IsValidCategoryName(string categoryName)
        {
            return _regCategory.IsMatch(categoryName);
        }

        public static bool IsValidPassword(string password)
        {
            return _regPassword.IsMatch(password);
        }
    }
}
