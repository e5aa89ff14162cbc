/*
 * Modal progress dialog that runs the connection test and then the config rewrite on a thread-pool
 * thread. It ticks a check cell for each step reached and shows a localized message for a failure.
 * Worker code reaches the controls only through Dispatcher.Invoke. The dialog closes itself by
 * setting DialogResult once the work ends, so DoWork must run before ShowDialog.
 */
using System.Data.Entity;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Xceed.Wpf.Toolkit;

namespace TTDbConfiger
{
    /// <summary>
    /// Interaction logic for VUpdateConfig.xaml
    /// </summary>
    public partial class VUpdateConfig : Window
    {
        public VUpdateConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so the worker waits until the user dismisses the
        /// message before the dialog closes. Codes without their own case get the generic
        /// undefined-error text.
        /// </summary>
        private void ErrorHandle(RetCode rc)
        {
            if (rc == RetCode.Success)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                switch (rc)
                {
                    case RetCode.Error_InvalidParameters:
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_ErrMsg_Invalid_Configuration"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case RetCode.Error_InvalidConnectionString:
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_ErrMsg_Invalid_ConnectionString"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case RetCode.Error_FileNotFound:
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_ErrMsg_ConfigFile_Not_Found"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case RetCode.Error_FailedToBackupFile:
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_ErrMsg_Failed_BackupFile"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    default:
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_ErrMsg_Undefined_Error"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
            });
        }

        /// <summary>
        /// Only Start, EndTestConnection, BackupConfig, UpdateConfig and EndUpdateConfig tick a
        /// cell; the other codes ConfigModifier reports are ignored. Invoke blocks the worker until
        /// each tick is applied.
        /// </summary>
        private void UpdateProgress(ProgressCode code)
        {
            this.Dispatcher.Invoke(() =>
            {
                switch (code)
                {
                    case ProgressCode.Start:
                        {
                            chkBegin.IsChecked = true;
                            break;
                        }
                    case ProgressCode.EndTestConnection:
                        {
                            chkConnection.IsChecked = true;
                            break;
                        }
                    case ProgressCode.BackupConfig:
                        {
                            chkBackup.IsChecked = true;
                            break;
                        }
                    case ProgressCode.UpdateConfig:
                        {
                            chkUpdating.IsChecked = true;
                            break;
                        }
                    case ProgressCode.EndUpdateConfig:
                        {
                            chkEnd.IsChecked = true;
                            break;
                        }
                }
            });
        }

        internal void DoWork(UserModel model)
        {
            Task.Run(() =>
            {
                UpdateProgress(ProgressCode.Start);
                var m = new ConfigModifier(model);
                bool done = false;

                // Apply runs only after Testing succeeds, so the config is never rewritten with
                // credentials that failed the test.
                var rc = m.Testing(UpdateProgress);
                if (rc != RetCode.Success)
                {
                    ErrorHandle(rc);
                }
                else
                {
                    rc = m.Apply(UpdateProgress);
                    if (rc != RetCode.Success)
                    {
                        ErrorHandle(rc);
                    }
                    else
                    {
                        done = true;
                        // Leaves the final ticks visible briefly before the window closes.
                        Thread.Sleep(2000);
                    }
                }

                // Assigning DialogResult closes the dialog and becomes ShowDialog's return value;
                // done is false on any failure. The lambda returns the assigned value only so that
                // it fits Invoke's Func overload.
                this.Dispatcher.Invoke(() =>
                {
                    return this.DialogResult = done;
                });
            });

        }
    }
}
