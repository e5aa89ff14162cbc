/*
 * Sets up logging, enforces a single running instance and installs a last-resort error handler for
 * the WPF application. The static constructor runs before any instance code, so the log directory
 * property is set and log.config is loaded before anything writes a log entry. OnStartup takes a
 * named mutex and shuts down with exit code 1 if another process already holds it. Otherwise it
 * installs localized MessageBox button captions and registers a handler that logs any unhandled
 * UI-thread exception, shows an error and exits.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using Xceed.Wpf.Toolkit;
using TorraRel.Utils;

namespace TorraRel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Held in a field so the mutex created at startup stays referenced, and therefore owned,
        /// while this instance runs.
        /// </summary>
        private System.Threading.Mutex _mutex = null;

        static App()
        {
            // Set before XmlConfigurator.Configure so that log.config can refer to the LogDir
            // property when it builds its appenders.
            log4net.GlobalContext.Properties["LogDir"] = Models.WCAppSetting.Current.AppConf_LogOutputDirectory;

            string directory = AppDomain.CurrentDomain.BaseDirectory;
            string configPath = System.IO.Path.Combine(directory, "log.config");
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(configPath);
            log4net.Config.XmlConfigurator.Configure(fileInfo);
        }

        private void SetDefaultStyle()
        {
            System.Windows.Style style = new Style(typeof(Xceed.Wpf.Toolkit.MessageBox));
            style.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.OkButtonContentProperty, AppUtils.UIStr("IDS_OK")));
            style.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.CancelButtonContentProperty, AppUtils.UIStr("IDS_Cancel")));
            style.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.YesButtonContentProperty, AppUtils.UIStr("IDS_Yes")));
            style.Setters.Add(new Setter(Xceed.Wpf.Toolkit.MessageBox.NoButtonContentProperty, AppUtils.UIStr("IDS_No")));
            // Keying the style by type makes it the implicit style, so every Xceed MessageBox
            // shown later gets these localized button captions.
            Application.Current.Resources.Add(typeof(Xceed.Wpf.Toolkit.MessageBox), style);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Boolean ret;
            // ret is false when the named mutex already exists, which means another instance is
            // running.
            _mutex = new Mutex(true, "{sollano_accounts_importer}", out ret);
            if (!ret)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(AppUtils.UIStr("IDS_Msg_NoMultipleApplication"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown(1);
                return;
            }

            this.SetDefaultStyle();

            base.OnStartup(e);
            // The handler is registered only after the single-instance check has passed.
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                log.Error("Unhandled Exception. ", e.Exception);
            }

            Xceed.Wpf.Toolkit.MessageBox.Show(AppUtils.UIStr("IDS_Msg_UnhandleException"), "", MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown(1);
            // Marking the exception handled keeps WPF from rethrowing it while the application
            // shuts down.
            e.Handled = true;
        }
    }
}
