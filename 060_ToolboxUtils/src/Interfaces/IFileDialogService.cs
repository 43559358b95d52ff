/*
 * Abstracts open, save and folder-browse dialogs behind one interface.
 */
using System;

namespace Toolbox.Utils.Interfaces
{
    public interface IFileDialogService
    {
        string[] ShowOpenFileDialog(string filter, string defaultExt, bool multiselect, string selectedFilename = null);
        /// <summary>
        /// This open overload returns a pair of a path and an int instead of an array.
        /// </summary>
        Tuple<string, int> ShowOpenFileDialog(string filter, string defaultExt, string selectedFileName, string initialDir);
        /// <summary>
        /// The save overloads return the chosen name and report through save whether a file was
        /// accepted.
        /// </summary>
        string ShowSaveFileDialog(string filter, string defaultExt, string selectedFilename, out bool save);
        string[] ShowOpenFileDialog(string filter, string defaultExt, bool multiselect, string selectedFilename, string initialDir);
        string ShowSaveFileDialog(string filter, string defaultExt, string selectedFilename, string initialDir, out bool save);
        /// <summary>
        /// The folder dialog reports through folderSelected whether a folder was chosen.
        /// </summary>
        string ShowBrowseFolderDialog(string description, out bool folderSelected);
    }
}
