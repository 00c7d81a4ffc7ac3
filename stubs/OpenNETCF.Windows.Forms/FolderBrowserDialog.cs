// Stand-in for the phone's folder dialog (OpenNETCF.Windows.Forms.FolderBrowserDialog): it hands
// on to the desktop System.Windows.Forms.FolderBrowserDialog, which does the work here.
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
    public class FolderBrowserDialog
    {
        private readonly System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

        public bool ShowNewFolderButton
        {
            get { return dialog.ShowNewFolderButton; }
            set { dialog.ShowNewFolderButton = value; }
        }

        public string SelectedPath
        {
            get { return dialog.SelectedPath; }
            set { dialog.SelectedPath = value; }
        }

        public DialogResult ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }
}
