using log4net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using TorraRel.Utils;

namespace TorraRel
{
    /// <summary>
    /// A modal progress dialog: it starts the task it was given once shown, shows the task's
    /// messages and questions, and closes when the task ends.
    /// </summary>
    public partial class VProgressMessage : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Task _task;

        public VProgressMessage()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// The task is started when the dialog has been shown.
        /// </summary>
        public void SetupTask(Task task)
        {
            _task = task;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_task == null)
            {
                this.DialogResult = false;
                return;
            }
            _task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    log.Error("The task failed.", t.Exception);
                }
                this.Dispatcher.Invoke(() => this.DialogResult = !t.IsFaulted);
            });
            _task.Start();
        }

        /// <summary>
        /// Called from the task's thread.
        /// </summary>
        public void UpdateBusyContent(string message)
        {
            this.Dispatcher.Invoke(() => this.txtBusyContent.Text = message);
        }

        /// <summary>
        /// Asks a yes/no question from the task's thread; true for yes.
        /// </summary>
        public bool QueryUserWithMessageBox(string message, MessageBoxImage icon)
        {
            return this.Dispatcher.Invoke(() =>
                Xceed.Wpf.Toolkit.MessageBox.Show(this, message, "", MessageBoxButton.YesNo, icon) == MessageBoxResult.Yes);
        }

        public void ShowUserMessageBox(string message, MessageBoxImage icon)
        {
            this.Dispatcher.Invoke(() => AppUtils.ShowMessageBox(this, message, icon));
        }
    }
}
