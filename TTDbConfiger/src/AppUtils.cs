/*
 * Supplies localized UI strings from a strings.json file next to the executable, loaded once on
 * first use. Also has helpers that show toolkit message boxes owned by the main window, with an
 * empty caption.
 */
using Sollano.PPMLangJson;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace TTDbConfiger
{
    public static class AppUtils
    {
        /// <summary>
        /// Lazy's default thread-safe mode runs the loader once. If loading fails, the thrown
        /// exception is cached and rethrown on every later access.
        /// </summary>
        private static Lazy<PPMLangJson> _lazy = new Lazy<PPMLangJson>(() =>
        {
            var json = new PPMLangJson();
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var filePath = System.IO.Path.Combine(baseDir, "strings.json");
            var isSucceed = json.InitLanguageFile(filePath);
            if (!isSucceed)
            {
                throw new AccessViolationException("Failed to access language file.");
            }
            return json;
        });

        public static PPMLangJson SharedInstance
        {
            get
            {
                return _lazy.Value;
            }
        }

        /// <summary>
        /// Never returns an empty string. A null or empty ID, or a lookup that yields empty text or
        /// the ID itself, throws ArgumentException, so a missing entry fails loudly instead of
        /// showing the raw ID.
        /// </summary>
        public static string UIStr(string strID)
        {
            if (string.IsNullOrEmpty(strID))
            {
                throw new ArgumentException("Invalid stringID.");
            }

            var str = SharedInstance.GetStringByID(strID);
            if (string.IsNullOrEmpty(str) || string.Compare(str, strID) == 0)
            {
                throw new ArgumentException("Invalid stringID.");
            }
            else
            {
                return str;
            }
        }

        public static MessageBoxResult ShowMessageBox(string message, MessageBoxImage icon = MessageBoxImage.Asterisk)
        {
            var owner = System.Windows.Application.Current.MainWindow;
            return Xceed.Wpf.Toolkit.MessageBox.Show(owner, message, "", MessageBoxButton.OK, icon);
        }

        public static MessageBoxResult ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.Asterisk)
        {
            var owner = System.Windows.Application.Current.MainWindow;
            return Xceed.Wpf.Toolkit.MessageBox.Show(owner, message, "", button, icon);
        }
    }
}
