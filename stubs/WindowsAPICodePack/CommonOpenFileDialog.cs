// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (not served by any registry here): only the
// members valrarex calls, handing on to the Windows Forms file and folder dialogs.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        private readonly List<string> fileNames = new List<string>();

        public bool IsFolderPicker { get; set; }
        public string Title { get; set; }
        /// <summary>Followed by the file picker; the folder picker of Windows Forms picks one folder.</summary>
        public bool Multiselect { get; set; }
        public IEnumerable<string> FileNames { get { return fileNames; } }

        public CommonFileDialogResult ShowDialog()
        {
            fileNames.Clear();
            if (IsFolderPicker)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = Title })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    fileNames.Add(dialog.SelectedPath);
                }
            }
            else
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Title = Title, Multiselect = Multiselect })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    fileNames.AddRange(dialog.FileNames);
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
