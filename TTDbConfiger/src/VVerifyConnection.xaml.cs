/*
 * Modal dialog that runs only the connection test on a thread-pool thread. It ticks a check cell
 * as each reported step arrives and shows a localized message if the test fails. Like the update
 * dialog, it closes itself by setting DialogResult from the worker, so DoWork must be called
 * before ShowDialog.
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
    /// Interaction logic for VVerifyConnection.xaml
    /// </summary>
    public partial class VVerifyConnection : Window
    {
        public VVerifyConnection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Of the codes Testing reports, CreateTable is ignored. The Start code sent by DoWork
        /// matches no case either, so the first cell ticks on PrepareConnecting.
        /// </summary>
        private void UpdateProgress(ProgressCode code)
        {
            this.Dispatcher.Invoke(() =>
            {
                switch (code)
                {
                    case ProgressCode.PrepareConnecting:
                        {
                            chkStart.IsChecked = true;
                            break;
                        }
                    case ProgressCode.Inserting:
                        {
                            chkCreate.IsChecked = true;
                            break;
                        }
                    case ProgressCode.Clearing:
                        {
                            chkClear.IsChecked = true;
                            break;
                        }
                    case ProgressCode.EndTestConnection:
                        {
                            chkEnd.IsChecked = true;
                            break;
                        }
                }
            });
        }

        /// <summary>
        /// Only the two error codes Testing can return get specific texts; anything else falls to
        /// the undefined-error message. Invoke keeps the worker waiting until the message is
        /// closed.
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
                    default:
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_ErrMsg_Undefined_Error"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
            });
        }

        internal void DoWork(UserModel model)
        {
            Task.Run(() =>
            {
                // The one-second delay before the work and the two-second delay after it keep the
                // dialog up for at least three seconds, leaving the last tick visible before it
                // closes.
                Thread.Sleep(1000);
                UpdateProgress(ProgressCode.Start);
                var m = new ConfigModifier(model);
                var rc =m.Testing(UpdateProgress);
                var done = rc == RetCode.Success;
                if (!done)
                {
                    ErrorHandle(rc);
                }
                Thread.Sleep(2000);
                this.Dispatcher.Invoke(() => {
                    // The dialog closes with true on success and false otherwise. MainWindow
                    // ignores this result, since ErrorHandle has already shown any failure.
                    return this.DialogResult = done;
                 });
            });
        }
    }
}
