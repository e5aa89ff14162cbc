using System.Text.RegularExpressions;

namespace WCWebService.Helpers
{
    /// <summary>
    /// a static parameter checker/verifier.
    /// </summary>
    public static class WSRegularChecker
    {
        /*
         * Category format verification
         */
        private static readonly Regex _regCategory = new Regex(WSVerifyFormat.CategoryName, RegexOptions.Compiled);

        /// <summary>
        /// check category name, whose length must less than 255
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public static bool IsValidCategoryName(string categoryName)
        {
            // IsMatch throws ArgumentNullException if the name is null.
            return _regCategory.IsMatch(categoryName);
        }

        /*
         * User Password format verification
         */
        private static readonly Regex _regPassword = new Regex(WSVerifyFormat.Password, RegexOptions.Compiled);
        /// <summary>
        /// check user password. whose length must between 6~32, and can pass letters & 0-9.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool IsValidPassword(string password)
        {
            // IsMatch throws ArgumentNullException if the password is null. The allowed characters
            // are set by WSVerifyFormat.Password.
            return _regPassword.IsMatch(password);
        }
    }
}
