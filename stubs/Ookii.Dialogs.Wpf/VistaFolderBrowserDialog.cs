// Stand-in for VistaFolderBrowserDialog of Ookii.Dialogs.Wpf (not served by NuGet): shows the framework's folder browser.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>Lets the user pick a folder, starting at SelectedPath.</summary>
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        /// <summary>True when the user chose a folder, which is then in SelectedPath; false when cancelled.</summary>
        public bool? ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = SelectedPath ?? string.Empty;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
