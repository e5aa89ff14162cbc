/*
 * Main form that edits the database settings and the target web.config path, then launches either
 * the connection test or the config update dialog. Before each launch, UpdateModel copies the
 * form's fields into the UserModel and both settings objects are saved. The chosen file's folder
 * is remembered in ApplicationEnvironments for the next browse.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;

namespace TTDbConfiger
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        private UserModel _model;
        private ApplicationEnvironments _env;

        public MainWindow()
        {
            // Settings are loaded before InitializeComponent and copied into the controls after
            // it, since the named controls exist only once the XAML is loaded.
            _model = UserModel.Load();
            _env = ApplicationEnvironments.Load();
            InitializeComponent();
            this.lblConfig.Content = _model.WebConfigFilePath;
            this.txtDBServer.Text = _model.DBServer;
            this.txtAccount.Text = _model.Account;
            this.txtPassword.Password = _model.Password;
            this.txtPrefix.Text = _model.DatabasePrefix;
        }

        private void OnBtnApply_Click(object sender, RoutedEventArgs e)
        {
            UpdateModel();
            // Both settings are saved before the path check, so entered values survive even when
            // the update is refused.
            UserModel.Save(_model);
            ApplicationEnvironments.Save(_env);

            if (string.IsNullOrWhiteSpace(_model.WebConfigFilePath)) {
                Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_Msg_Choose_Config_File"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            VUpdateConfig w = new VUpdateConfig();
            // DoWork starts the background job before ShowDialog. The job's UI updates wait on the
            // dispatcher and run once the modal loop is pumping, and its DialogResult assignment
            // closes the window. True means the test and the update both succeeded.
            w.DoWork(_model);
            if (w.ShowDialog() == true)
            {
                var res = Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_Msg_Done_And_Ask_Exit"), AppUtils.UIStr("IDS_Success"), MessageBoxButton.YesNo);
                if (res == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown(0);
                }
            }
        }

        private void OnBtnTest_Click(object sender, RoutedEventArgs e)
        {
            UpdateModel();
            UserModel.Save(_model);
            ApplicationEnvironments.Save(_env);
            VVerifyConnection w = new VVerifyConnection();
            w.DoWork(_model);
            w.ShowDialog();
        }

        private void OnBtnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown(0);
        }

        private void OnBtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Config file (*.config)|*.config";
            dlg.InitialDirectory = _env.InitialDirectory;

            if (dlg.ShowDialog() == true)
            {
                var path = dlg.FileName;
                // Case-insensitive substring test: C:\site\Web.Config passes, while
                // C:\site\app.config is rejected and leaves the stored path unchanged.
                if (!path.ToLowerInvariant().Contains("web.config"))
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(this, AppUtils.UIStr("IDS_Msg_Choose_Config_File"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                _model.WebConfigFilePath = path;
                var dir = System.IO.Path.GetDirectoryName(path);
                // Stored only in memory here; it is persisted on the next Apply or Test click.
                _env.InitialDirectory = dir;
                this.lblConfig.Content = path;
            }
        }

        private void UpdateModel()
        {
            _model.DBServer = this.txtDBServer.Text;
            _model.Account = this.txtAccount.Text;
            _model.Password = this.txtPassword.Password;
            _model.DatabasePrefix = this.txtPrefix.Text;
        }

    }
}
