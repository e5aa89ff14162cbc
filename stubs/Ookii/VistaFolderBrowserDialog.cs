// Stand-in for Ookii.Dialogs.Wpf.VistaFolderBrowserDialog (not served): the folder dialog of
// Windows Forms, starting in SelectedPath and giving back the chosen folder there.
using System.Windows;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public bool? ShowDialog(Window owner)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = SelectedPath })
            {
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dlg.SelectedPath;
                return true;
            }
        }
    }
}
