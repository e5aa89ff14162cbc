/*
 * Holds the data for one account row and provides two ways to create one: a numbered sample row
 * and an empty row. A new Account starts with empty strings and ForceUpdate set to true.
 */
namespace TorraRel.Models
{
    /// <summary>
    /// Represent account data
    /// </summary>
    internal class Account
    {
        #region Properties

        public string Name { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string MyRootCategoryPath { get; set; }
        public string Groups { get; set; }
        public bool ForceUpdate { get; set; }

        #endregion

        #region Constructor

        public Account() {
            // The chained assignment sets all five strings to string.Empty, so none of them is
            // null on a new object.
            this.Name = this.Password = this.Email = this.MyRootCategoryPath = this.Groups = string.Empty;
            this.ForceUpdate = true;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Create sample row to be used in excel file.
        /// </summary>
        public static Account CreateSample(int i) {
            Account ret = new Account();
            // The "000" format pads the number to at least three digits. For example, 7 gives
            // "007", so the name becomes "sample_007" and the path "/users/sample_007"; 1234 stays
            // "1234".
            string tag = i.ToString("000");
            ret.Name = "sample_" + tag;
            ret.Password = "123456";
            ret.Email = "noreply@example.com";
            ret.MyRootCategoryPath = "/users/sample_" + tag;
            // Both groups are held in a single string, separated by a semicolon.
            ret.Groups = "Group1;Group2";
            ret.ForceUpdate = true;
            return ret;
        }

        /// <summary>
        /// Create empty account.
        /// </summary>
        public static Account CreateEmpty() {
            // The result is the same as calling new Account(): empty strings and ForceUpdate set
            // to true.
            Account ret = new Account();
            return ret;
        }

        #endregion
    }
}
