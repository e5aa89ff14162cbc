/*
 * Settings dialog for the database connection string, the admin account and password, and the log
 * output directory. The constructor fills the fields from WCAppSetting.Current. Browse reads the
 * "WCCDbContext" connection string from a chosen .config file. Test and Apply both call
 * DoVerifyConnectionString, which checks the values on a worker thread and writes them back to the
 * settings only when they pass. Apply closes the dialog with DialogResult true only after a
 * successful check, and Cancel closes it with false. The log directory is different: choosing a
 * folder applies and stores it at once, so Cancel does not undo it.
 */
using log4net;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using TorraRel.Utils;

namespace TorraRel
{
    /// <summary>
    /// VVConfigure.xaml 的互動邏輯
    /// </summary>
    public partial class VVConfigure : Window
    {
        /**
         * C#: class members
         * https://msdn.microsoft.com/zh-tw/library/ms229614(v=vs.110).aspx#Field
         */

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /**
         * class properties
         */

        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(Boolean), typeof(VVConfigure));

        /// <summary>
        /// CLR wrapper over IsBusyProperty, so that code and any XAML binding read and write the
        /// same dependency property value.
        /// </summary>
        public Boolean IsBusy
        {
            get { return (Boolean)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public VVConfigure()
        {
            this.InitializeComponent();

            this.txtConnStr.Text = Models.WCAppSetting.Current.DBConf_ConnectionString;
            this.txtLogDir.Text = Models.WCAppSetting.Current.AppConf_LogOutputDirectory;
            this.txtAccount.Text = Models.WCAppSetting.Current.DBConf_AccountName;
            this.txtPassword.Password = Models.WCAppSetting.Current.DBConf_AccountPassword;

            // Captions are set after InitializeComponent, because the named controls exist only
            // once the XAML has been loaded.
            this.SetupUIStrings();
        }

        /**
         * private / protected methods
         */

        private void SetupUIStrings()
        {
            /**
             * title
             */
            this.Title = AppUtils.UIStr("IDS_Dlg_Configure_Title");

            /**
             * Bottons
             */

            this.btnTest.Content = AppUtils.UIStr("IDS_Button_TestConnection");
            this.btnTest.ToolTip = AppUtils.UIStr("IDS_Button_TestConnection_ToolTip");
            this.btnApply.Content = AppUtils.UIStr("IDS_Button_Apply");
            this.btnApply.ToolTip = AppUtils.UIStr("IDS_Button_Apply_ToolTip");
            this.btnCancel.Content = AppUtils.UIStr("IDS_Button_Cancel");
            this.btnCancel.ToolTip = AppUtils.UIStr("IDS_Button_Cancel_ToolTip");

            this.grpConnStrHeader.Content = AppUtils.UIStr("IDS_Label_ConnectionString");

            this.lblWebConfig.Content = AppUtils.UIStr("IDS_Label_Choose_WebConfig");
            this.btnBrowse.Content = AppUtils.UIStr("IDS_Button_Choose_WebConfig");
            this.btnBrowse.ToolTip = AppUtils.UIStr("IDS_Button_Choose_WebConfig_ToolTip");

            this.lblConnStr.Content = AppUtils.UIStr("IDS_Label_ConnectionString");
            this.lblConnStr.ToolTip = AppUtils.UIStr("IDS_Label_ConnectionString_ToolTip");
            this.txtConnStr.ToolTip = AppUtils.UIStr("IDS_Label_ConnectionString_ToolTip");

            this.grpLogHeader.Content = AppUtils.UIStr("IDS_Label_Log_Output_Directory");
            this.txtLogDir.ToolTip = AppUtils.UIStr("IDS_Button_Choose_Log_Dir_ToolTip");
            this.btnLogDir.Content = AppUtils.UIStr("IDS_Button_Choose_Log_Dir");
            this.btnLogDir.ToolTip = AppUtils.UIStr("IDS_Button_Choose_Log_Dir_ToolTip");
            
            this.grpActInfoHeader.Content = AppUtils.UIStr("IDS_Label_AdminAccountGroup");

            
            this.lblAccount.Content = AppUtils.UIStr("IDS_Label_Account");
            this.lblAccount.ToolTip = AppUtils.UIStr("IDS_Label_Account_ToolTip");
            this.txtAccount.ToolTip = AppUtils.UIStr("IDS_Label_Account_ToolTip");

            
            this.lblPassword.Content = AppUtils.UIStr("IDS_Label_Password");
            this.lblPassword.ToolTip = AppUtils.UIStr("IDS_Label_Password_ToolTip");
            this.txtPassword.ToolTip = AppUtils.UIStr("IDS_Label_Password_ToolTip");
        }

        private void OnBtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Opens in the folder where a config file was last chosen, because that folder is
            // stored in the settings below.
            openFileDialog.InitialDirectory = Models.WCAppSetting.Current.AppConf_WebConfigDirectory;
            openFileDialog.Filter = "Web config (.config)|*.config";

            Nullable<bool> result = openFileDialog.ShowDialog();
            
            if (result == true)
            {
                string filename = openFileDialog.FileName;
                string dir = System.IO.Path.GetDirectoryName(filename);
                Models.WCAppSetting.Current.AppConf_WebConfigDirectory = dir;

                string connStr = AppUtils.GetConnectionString(filename, "WCCDbContext");
                // A null or empty result means the file had no usable WCCDbContext entry. The text
                // box and the stored connection string are then left unchanged.
                if (String.IsNullOrEmpty(connStr))
                {
                    AppUtils.ShowMessageBox(this, AppUtils.UIStr("IDS_Msg_FailedToGetConnectionString"), MessageBoxImage.Error);
                }
                else
                {
                    this.txtConnStr.Text = connStr;
                    Models.WCAppSetting.Current.DBConf_ConnectionString = connStr;
                }

                Models.WCAppSetting.Current.SaveSetting();
            }
        }

        /// <summary>
        /// Returns true only for RetCode.Success. test decides whether a success message is shown:
        /// Test passes true, and Apply passes false because the dialog closes right after. Error
        /// codes show a message and return false. Any other code throws.
        /// </summary>
        private async Task<bool> DoVerifyConnectionString(bool test = true)
        {
            Boolean ret = false;
            this.IsBusy = true;
            // The control values are read here on the UI thread, because the Task.Run lambda below
            // cannot touch WPF controls.
            string connStr = this.txtConnStr.Text;
            string account = this.txtAccount.Text;
            string password = this.txtPassword.Password;

            // All three fields are required. For example, a password of only spaces is rejected
            // here and never reaches the database check.
            if (String.IsNullOrWhiteSpace(connStr) || String.IsNullOrWhiteSpace(account) || String.IsNullOrWhiteSpace(password))
            {
                AppUtils.ShowMessageBox(this, AppUtils.UIStr("IDS_Msg_NoEmptyString"), MessageBoxImage.Error);
                this.IsBusy = false;
                return ret;
            }

            // The check runs on a thread-pool thread so the window stays responsive. The await
            // resumes on the UI thread, so the message boxes and IsBusy updates that follow run on
            // the UI thread.
            AppUtils.RetCode code = await Task.Run(() =>
            {
                return AppUtils.VerifyConnectionString(connStr, account, password);
            });

            switch (code)
            {
                case AppUtils.RetCode.Success:
                    {
                        ret = true;
                        // The settings are written and saved only after a successful check, so
                        // rejected values never replace the stored ones.
                        Models.WCAppSetting.Current.DBConf_AccountName = account;
                        Models.WCAppSetting.Current.DBConf_AccountPassword = password;
                        Models.WCAppSetting.Current.DBConf_ConnectionString = connStr;
                        Models.WCAppSetting.Current.SaveSetting();

                        if (test)
                        {
                            AppUtils.ShowMessageBox(this, AppUtils.UIStr("IDS_Msg_ValidConnectionString"), MessageBoxImage.Information);
                        }
                    }
                    break;
                case AppUtils.RetCode.Error_InvalidConnectionString:
                    {
                        AppUtils.ShowMessageBox(this, AppUtils.UIStr("IDS_Msg_InvalidConnectionString"), MessageBoxImage.Error);
                    }
                    break;
                case AppUtils.RetCode.Error_InvalidAccountPassword:
                    {
                        AppUtils.ShowMessageBox(this, AppUtils.UIStr("IDS_Msg_InvalidAccountPassword"), MessageBoxImage.Error);
                    }
                    break;
                default:
                    // An unexpected RetCode escapes through the awaiting async void click handler.
                    // It therefore reaches the application's dispatcher unhandled-exception
                    // handler.
                    throw new ArgumentOutOfRangeException("RetCode is out of range. " + code);
            }

            this.IsBusy = false;
            return ret;
        }

        private async void OnBtnTest_Click(object sender, RoutedEventArgs e)
        {
            await this.DoVerifyConnectionString();
            this.IsBusy = false;
        }

        private async void OnBtnApply_Click(object sender, RoutedEventArgs e)
        {
            Boolean result = await this.DoVerifyConnectionString(false);
            this.IsBusy = false;

            if (result)
            {
                // Setting DialogResult closes a window shown with ShowDialog. On failure the
                // dialog stays open so the user can correct the values.
                this.DialogResult = true;
            }
        }

        private void OnBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnBtnLogDir_Click(object sender, RoutedEventArgs e)
        {
            string dir = String.Empty;
            // The folder picker starts at the current log directory. dir is used only when the
            // picker returns true.
            Boolean result = AppUtils.GetFolderDialog(this, Models.WCAppSetting.Current.AppConf_LogOutputDirectory, out dir);
            if (result)
            {
                // The new directory is applied and stored immediately, independent of Apply or
                // Cancel.
                Models.WCAppSetting.Current.UpdateLogOutputDirectory(dir);
                this.txtLogDir.Text = dir;
            }
        }
    }
}
