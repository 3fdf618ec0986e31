// Stand-in for Microsoft.WindowsAPICodePack.Dialogs, which no registry serves: only the members
// that DomainStatistics calls, handing the work on to System.Windows.Forms.SaveFileDialog.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        /// <summary>
        /// Kept as given for Windows Forms, so it needs a pattern like *.csv; the library also
        /// accepts bare extensions.
        /// </summary>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; }

        public string ExtensionList { get; }
    }

    public class CommonSaveFileDialog : IDisposable
    {
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        public bool EnsurePathExists { get; set; }

        public bool EnsureValidNames { get; set; }

        public string Title { get; set; }

        public bool RestoreDirectory { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            // No default extension is set, so the name is taken as the user typed it.
            using (var dialog = new SaveFileDialog
            {
                Filter = string.Join("|", Filters.Select(filter => filter.DisplayName + "|" + filter.ExtensionList)),
                CheckPathExists = EnsurePathExists,
                ValidateNames = EnsureValidNames,
                Title = Title,
                RestoreDirectory = RestoreDirectory,
                AddExtension = false
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }

                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
