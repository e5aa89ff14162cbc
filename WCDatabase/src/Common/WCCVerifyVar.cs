namespace WCDatabase.Common
{
    public static class WCCVerifyVar
    {
        /// <summary>
        /// These are verbatim strings, so each doubled backslash reaches the regex engine as two
        /// characters. Lengths: 1 to 100 here, 0 to 199 in the NoLength variant.
        /// </summary>
        public const string ValidAccount = @"^[a-zA-Z0-9_\-\.]{1,100}$";
        /// <summary>
        /// worldcard do not have length limit
        /// </summary>
        public const string ValidAccountNoLength = @"^[a-zA-Z0-9_\-\.]{0,199}$";


        // Chinese, Japanese and any Language should be considered, so don't change this regex anymore please.
        // 20131209
        public const string ValidGroupName = @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,253}[^\\\/:：*<>|?？""\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,255}$)";
        /// <summary>
        /// worldcard do not have length limit
        /// </summary>
        public const string ValidGroupNameNoLength = @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,500}[^\\\/:：*<>|?？\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,500}$)";


        // Chinese, Japanese and any Language should be considered, so don't change this regex anymore please.
        // 20131209
        public const string ValidCategoryName = @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,253}[^\\\/:：*<>|?？""\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,255}$)";
        /// <summary>
        /// worldcard do not have length limit
        /// </summary>
        public const string ValidCategoryNameNoLength = @"(^[^\\\/:：*<>|?？""\s]+[^\\\/:：*<>|?？""]{0,500}[^\\\/:：*<>|?？""\s]+$)|(^[^\\\/:：*<>|?？""\s]{1,500}$)";

        /// <summary>
        /// 6 to 32 characters, or 0 to 100 in the NoLength variant, which therefore accepts an
        /// empty password.
        /// </summary>
        public const string ValidPassword = @"^[a-zA-Z0-9\\_\\-]{6,32}$";
        /// <summary>
        /// worldcard do not have length limit
        /// </summary>
        public const string ValidPasswordNoLength = @"^[a-zA-Z0-9\\_\\-]{0,100}$";

        /// <summary>
        /// This pattern has no ^ or $ anchors, so it matches an address anywhere inside a longer
        /// string.
        /// </summary>
        public const string ValidEmail = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
    }
}
