/*
 * Runs the app's main window, which has four buttons whose labels and tooltips are set from
 * localized strings as soon as the window is built. Import and New first ask for an .xlsx path and
 * save the chosen folder in WCAppSetting. Each then wraps its ExcelHelper call in an unstarted
 * Task and hands it to a modal VProgressMessage dialog. During an import, a callback turns each
 * ImportInfo status into progress text, a message box or a yes/no query. The callback also returns
 * a bool to ImportExcel for every report it receives.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using TorraRel.Models;
using TorraRel.Utils;
using ImportInfo = TorraRel.Models.ExcelHelper.ImportInfo;
using ImportStatus = TorraRel.Models.ExcelHelper.ImportStatus;
using WriteStatus = TorraRel.Models.ExcelHelper.WriteStatus;
using Log = log4net;
using System.IO;
using Ookii.Dialogs.Wpf;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TorraRel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructor

        public MainWindow()
        {
            InitializeComponent();
            // This call must come after InitializeComponent, because that is where WPF assigns the
            // named button fields; before it they are still null.
            SetupUIStrings();
        }

        #endregion
        
        /// <summary>
        /// Setup UI text
        /// </summary>
        private void SetupUIStrings() {
            this.Title = AppUtils.UIStr("IDS_Dlg_MainWindow_Title");
            this.btnConfig.Content = AppUtils.UIStr("IDS_Button_Configuration");
            this.btnConfig.ToolTip = AppUtils.UIStr("IDS_Button_Configuration_ToolTip");
            this.btnImport.Content = AppUtils.UIStr("IDS_Button_Import");
            this.btnImport.ToolTip = AppUtils.UIStr("IDS_Button_Import_ToolTip");
            this.btnNew.Content = AppUtils.UIStr("IDS_Button_NewSampleFile");
            this.btnNew.ToolTip = AppUtils.UIStr("IDS_Button_NewSampleFile_ToolTip");
            this.btnExit.Content = AppUtils.UIStr("IDS_Button_Exit");
            this.btnExit.ToolTip = AppUtils.UIStr("IDS_Button_Exit_ToolTip");
        }

        /// <summary>
        /// Handle config button clicked.
        /// </summary>
        private void OnBtnConfig_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this handler until the configuration dialog is closed.
            VVConfigure dialog = new VVConfigure();
            dialog.ShowDialog();
        }

        /// <summary>
        /// Handle import button clicked
        /// </summary>
        private void OnBtnImport_Click(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.InitialDirectory = WCAppSetting.Current.AppConf_ImportInitialDirectory;
            openFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";

            // ShowDialog returns a nullable bool, and a null result is treated the same as Cancel.
            bool try_open = openFileDialog.ShowDialog() ?? false;
            if (try_open)
            {
                string filePath = openFileDialog.FileName;
                WCAppSetting.Current.AppConf_ImportInitialDirectory = System.IO.Path.GetDirectoryName(filePath);
                WCAppSetting.Current.AppConf_ImportExcelFilePath = filePath;
                // The folder and file path are saved before the import starts, so they persist
                // even if the import later stops with an error.
                WCAppSetting.Current.SaveSetting();

                VProgressMessage VPMessage = new VProgressMessage();
                VPMessage.Title = AppUtils.UIStr("IDS_ImportMsg_Title");
                VPMessage.Owner = this;
                // The task is only created here, not started. It is passed to VPMessage.SetupTask,
                // and the dialog opened by ShowDialog takes it from there.
                Task t = new Task(() =>
                {
                    // This callback returns true to let ImportExcel go on in every case except
                    // two: the account-number warning, which returns the user's answer, and Error,
                    // which returns false.
                    Func<ImportInfo, bool> Cb = (ImportInfo info) => //Callback function for import processing
                    {
                        string message = string.Empty;

                        switch (info.Status)
                        {
                            case ImportStatus.CheckDBSetting:
                                VPMessage.UpdateBusyContent(AppUtils.UIStr("IDS_ImportMsg_CheckDBConnection"));
                                break;

                            case ImportStatus.CheckAccountNumber_Warning:
                                // The resource string takes three arguments: {0} is the maximum
                                // account count, {1} the current count and {2} the number of
                                // accounts in the file.
                                message = string.Format(AppUtils.UIStr("IDS_ImportMsg_AccountNumberWarning"),
                                                        info.Act_MaxCount,
                                                        info.Act_CurCount,
                                                        info.Import_AccountCount);
                                return VPMessage.QueryUserWithMessageBox(message, System.Windows.MessageBoxImage.Information);

                            case ImportStatus.ReadingExcel:
                                VPMessage.UpdateBusyContent(AppUtils.UIStr("IDS_ImportMsg_ReadingExcelFile"));
                                break;

                            case ImportStatus.Importing_Account:
                                // The Account, Success and Failed messages all pass the same five
                                // arguments in this order: done, failed, account name, account
                                // index, account count. The resource strings must use indices {0}
                                // to {4} to match. For example, done 3, failed 1, "sample_005", 5,
                                // 10 fills {2} with the name and {3}/{4} with "5" and "10".
                                message = string.Format(AppUtils.UIStr("IDS_ImportMsg_ImportAccount"),
                                                        info.Import_Done, info.Import_Failed,
                                                        info.Import_AccountName,
                                                        info.Import_AccountIndex,
                                                        info.Import_AccountCount);
                                VPMessage.UpdateBusyContent(message);
                                // The sleep blocks the thread that called the callback, so each
                                // message stays on screen long enough to read. It adds 0.8 s per
                                // report. If every account produced one Account report and one
                                // Success report, 100 accounts would spend 130 s in sleeps alone.
                                Thread.Sleep(800);
                                break;
                            
                            case ImportStatus.Importing_Success:
                                message = string.Format(AppUtils.UIStr("IDS_ImportMsg_Success"),
                                                        info.Import_Done,
                                                        info.Import_Failed,
                                                        info.Import_AccountName,
                                                        info.Import_AccountIndex,
                                                        info.Import_AccountCount);
                                VPMessage.UpdateBusyContent(message);
                                Thread.Sleep(500);
                                break;

                            case ImportStatus.Importing_Failed:
                                message = string.Format(AppUtils.UIStr("IDS_ImportMsg_Failed"),
                                                        info.Import_Done,
                                                        info.Import_Failed,
                                                        info.Import_AccountName,
                                                        info.Import_AccountIndex,
                                                        info.Import_AccountCount);
                                VPMessage.UpdateBusyContent(message);
                                Thread.Sleep(500);
                                break;
                            
                            case ImportStatus.Message:
                                // A plain message only shows an information box; the switch then
                                // falls through to return true, so the import carries on.
                                VPMessage.ShowUserMessageBox(info.Message, System.Windows.MessageBoxImage.Information);
                                break;

                            case ImportStatus.Error:
                                // An error shows an error box and returns false to ImportExcel.
                                VPMessage.ShowUserMessageBox(info.Message, System.Windows.MessageBoxImage.Error);
                                return false;

                            // Begin and any status not listed are ignored and answered with true.
                            case ImportStatus.Begin:
                            default:
                                break;
                        }

                        return true;
                    };

                    ExcelHelper.ImportExcel(filePath, Cb);
                });

                VPMessage.SetupTask(t);
                // ShowDialog blocks until the progress dialog closes.
                bool? ret = VPMessage.ShowDialog();
            }
        }

        /// <summary>
        /// UI control when setting busy
        /// </summary>
        private void SetBusyUI(bool busy) {
            // Enables or disables all four main buttons together: passing busy = true disables
            // every one of them, and false enables them again.
            var controls = new List<Control>()
            {
                this.btnConfig,
                this.btnImport,
                this.btnNew,
                this.btnExit
            };

            bool s = !busy;
            foreach (Control control in controls)
            {
                control.IsEnabled = s;
            }
        }

        /// <summary>
        /// Handle new button clicked
        /// </summary>
        private void OnBtnNew_Click(object sender, RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The dialog suggests "sample" as the file name, and the filter limits the choice to
            // .xlsx files.
            saveFileDialog.FileName = "sample";
            saveFileDialog.Filter = "Excel (*.xlsx)|*.xlsx";
            saveFileDialog.InitialDirectory = WCAppSetting.Current.AppConf_OutputSampleInitialDirectory;

            if (saveFileDialog.ShowDialog(this) ?? false)
            {
                string savePath = saveFileDialog.FileName;

                // Only the folder is saved for New, unlike Import, which also saves the full file
                // path.
                WCAppSetting.Current.AppConf_OutputSampleInitialDirectory = System.IO.Path.GetDirectoryName(savePath);
                WCAppSetting.Current.SaveSetting();

                VProgressMessage VPMessage = new VProgressMessage();
                VPMessage.Title = AppUtils.UIStr("IDS_Msg_Create_Sample_Title");
                VPMessage.Owner = this;

                // The task's steps run in order: a "creating" message, the write, then the success
                // message with a 0.5 s pause so it can be read. If WriteSampleFile throws, the
                // success message is never shown.
                Task t = new Task(() => {
                    VPMessage.UpdateBusyContent(AppUtils.UIStr("IDS_Msg_Creating_Sample_Excel"));

                    // Of the write statuses, only Saving changes the displayed text; every other
                    // status is ignored.
                    ExcelHelper.WriteSampleFile(savePath, (WriteStatus status) => {
                        switch (status)
                        {
                            case ExcelHelper.WriteStatus.Saving:
                                VPMessage.UpdateBusyContent(AppUtils.UIStr("IDS_Msg_Save_Sample"));
                                break;
                            default:
                                break;
                        }
                    });

                    VPMessage.UpdateBusyContent(AppUtils.UIStr("IDS_Create_Sample_Success"));
                    Thread.Sleep(500);
                });

                VPMessage.SetupTask(t);
                VPMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Handle exit button clicked
        /// </summary>
        private void OnBtnExit_Click(object sender, RoutedEventArgs e) {
            // Shuts down the whole application with exit code 0, closing any other open windows as
            // well.
            Application.Current.Shutdown(0);
        }
    }
}
