/*
 * Enforces a single running instance through a named mutex, installs a default style that gives
 * every toolkit message box localized button captions, and turns any unhandled UI-thread exception
 * into a logged error, a message and exit code 1. OnStartup does these in order, with the mutex
 * check first, so a second instance leaves before anything else is set up.
 */
using System;
using System.Reflection;
using System.Threading;
using log4net;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Threading;

namespace TTDbConfiger
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Held in a field for the whole run so the owned mutex object is not collected and
        /// released, which would let a second instance start.
        /// </summary>
        private Mutex _mutex;

        private void SetDefaultStyle()
        {
            // Registered with its type as the key, which makes it the implicit style for every
            // Xceed MessageBox. Each UIStr call throws if its ID is missing from the language
            // file.
            Style style_msgbox = new Style(typeof(Xceed.Wpf.Toolkit.MessageBox));
            style_msgbox.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.OkButtonContentProperty, AppUtils.UIStr("IDS_OK")));
            style_msgbox.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.CancelButtonContentProperty, AppUtils.UIStr("IDS_Cancel")));
            style_msgbox.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.YesButtonContentProperty, AppUtils.UIStr("IDS_Yes")));
            style_msgbox.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.NoButtonContentProperty, AppUtils.UIStr("IDS_No")));

            this.Resources.Add(typeof(Xceed.Wpf.Toolkit.MessageBox), style_msgbox);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool isCreatedNew = false;
            _mutex = new Mutex(true, "{TTDbConfigure.App}", out isCreatedNew);
            if (!isCreatedNew)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(AppUtils.UIStr("IDS_Msg_NoMultipleApplication"), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown(1);
                return;
            }

            SetDefaultStyle();

            base.OnStartup(e);

            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                log.Error("Unhandled exception. ", e.Exception);
            }

            Xceed.Wpf.Toolkit.MessageBox.Show(AppUtils.UIStr("IDS_Msg_UnhandleException"), "", MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown(1);
            e.Handled = true;
        }

    }
}
