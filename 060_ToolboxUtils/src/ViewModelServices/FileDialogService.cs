/*
 * Wraps the Win32 open and save dialogs and the Windows Forms folder browser behind
 * IFileDialogService. Each call builds a new dialog, shows it modally and maps the outcome. The
 * shorter overloads pass a null initial directory to the fuller ones. The open overloads return
 * null on cancel, while the save and folder calls hand back the dialog's path either way and
 * report the user's choice through an out flag.
 */
using System;
using Microsoft.Win32;
using Toolbox.Utils.Interfaces;

namespace Toolbox.Utils.ViewModelServices
{
    /// <summary>
    /// IFileDialogService over the standard open, save and folder dialogs. A cancelled open dialog
    /// gives null; a cancelled save dialog gives save = false.
    /// </summary>
    public class FileDialogService : IFileDialogService
    {
        public string[] ShowOpenFileDialog(string filter, string defaultExt, bool multiselect, string selectedFilename)
        {
            return ShowOpenFileDialog(filter, defaultExt, multiselect, selectedFilename, null);
        }

        public string[] ShowOpenFileDialog(string filter, string defaultExt, bool multiselect, string selectedFilename, string initialDir)
        {
            var dialog = new OpenFileDialog { Filter = filter, DefaultExt = defaultExt, Multiselect = multiselect, FileName = selectedFilename, InitialDirectory = initialDir };
            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel; FileNames holds every chosen file, a single entry when multiselect is off.
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        /// <summary>
        /// The chosen file with the 1-based index of the filter it was chosen under.
        /// </summary>
        public Tuple<string, int> ShowOpenFileDialog(string filter, string defaultExt, string selectedFileName, string initialDir)
        {
            var dialog = new OpenFileDialog { Filter = filter, DefaultExt = defaultExt, FileName = selectedFileName, InitialDirectory = initialDir };
            // With filter "Text|*.txt|All|*.*" and the second pair picked, the result is (path,
            // 2).
            return dialog.ShowDialog() == true ? Tuple.Create(dialog.FileName, dialog.FilterIndex) : null;
        }

        public string ShowSaveFileDialog(string filter, string defaultExt, string selectedFilename, out bool save)
        {
            return ShowSaveFileDialog(filter, defaultExt, selectedFilename, null, out save);
        }

        public string ShowSaveFileDialog(string filter, string defaultExt, string selectedFilename, string initialDir, out bool save)
        {
            var dialog = new SaveFileDialog { Filter = filter, DefaultExt = defaultExt, FileName = selectedFilename, InitialDirectory = initialDir };
            // Callers must check save before using the returned name, because the name comes back
            // whether or not the user confirmed.
            save = dialog.ShowDialog() == true;
            return dialog.FileName;
        }

        public string ShowBrowseFolderDialog(string description, out bool folderSelected)
        {
            // The folder dialog is disposable, hence the using. Only OK counts as a selection, and
            // SelectedPath is returned even when folderSelected is false.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description })
            {
                folderSelected = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                return dialog.SelectedPath;
            }
        }
    }
}
