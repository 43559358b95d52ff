/*
 * Shows the accessible logical drives as a folder tree that fills in as it is expanded, and lists
 * the .edf files in the selected folder. Double-clicking a listed file, or picking one in the
 * open-file dialog, passes its full path to the standalone launch service for review. Each tree
 * node keeps its full path in Tag and starts with a single placeholder child so that its expander
 * appears. The first expansion replaces the placeholder with the accessible subfolders and starts
 * a FileSystemWatcher on that folder. Watcher events are handed to the UI thread and rebuild a
 * node's children when the changed path has a node, and the path-keyed _activeItems map carries
 * expanded and selected state across rebuilds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using System.Windows.Input;
using ralvaTra.Patient.Data;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Controls
{
    public partial class BrowseComputer : UserControl
    {
        /// <summary>
        /// Maps each full path to the tree node currently shown for it, for drive roots and
        /// subfolders alike. Rebuilding a folder swaps in the new nodes for its subfolders, which
        /// is how their state survives a refresh.
        /// </summary>
        private Dictionary<String, TreeViewItem> _activeItems;
        /// <summary>
        /// Holds one watcher per folder path. The key check stops a second watcher from being
        /// created when a rebuilt node, which gets a fresh placeholder, is expanded again.
        /// </summary>
        private Dictionary<String, FileSystemWatcher> _watchers;

        public BrowseComputer()
        {
            InitializeComponent();

            _activeItems = new Dictionary<string, TreeViewItem>();
            _watchers = new Dictionary<string, FileSystemWatcher>();

            PART_FolderStructure.SelectedItemChanged += _SelectedItemChanged;
            //Add roots for all drives
            _RefreshHardDisks();
        }

        private void _RefreshHardDisks()
        {
            foreach (string driveLetter in Environment.GetLogicalDrives())
            {
                //check if driveis accessibvle
                try { string[] folders = Directory.GetDirectories(driveLetter); }
                catch { continue; }

                // Drives whose directory listing throws skip the rest of the loop, so only
                // readable drives get a root node.
                TreeViewItem item = new TreeViewItem();
                item.Header = driveLetter;
                item.Tag = driveLetter;
                // Add throws on a duplicate key, so this method relies on running only once, from
                // the constructor.
                _activeItems.Add(driveLetter, item);

                // Add "loading" item so that the expander appears
                item.Items.Add(_LoadingItem);
                item.Expanded += _Expanded;

                PART_FolderStructure.Items.Add(item);
            }
        }

        /// <summary>
        /// Lists the files in the new node's Tag path and keeps those whose lowercased extension is
        /// ".edf". For example, "EXAM1.EDF" is shown with header "EXAM1.EDF" and carries its full
        /// path. Listing errors are swallowed, which leaves the list empty.
        /// </summary>
        private void _SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            // The list is cleared before anything else, so a null selection or a failed listing
            // leaves no stale entries.
            PART_ExamFiles.Items.Clear();
            var item = e.NewValue as TreeViewItem;
            if (item == null)
                return;
            var path = item.Tag.ToString();
            try
            {
                foreach (var filename in Directory.GetFiles(path))
                {
                    if (Path.GetExtension(filename).ToLower() == ".edf")
                    {
                        var fname = Path.GetFileName(filename);
                        PART_ExamFiles.Items.Add(new ExamListViewItem(fname, filename));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Expanded bubbles, so expanding a child also reaches the handlers of its ancestors. Work
        /// is done only while the node's sole child is the placeholder. Header is typed object, so
        /// != compares references, and it matches because every placeholder header comes from the
        /// same interned string literal.
        /// </summary>
        private void _Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                if (!(e.OriginalSource is TreeViewItem))
                    return;
                TreeViewItem item = sender as TreeViewItem;
                if (item.Items.Count != 1 || (item.Items[0] as TreeViewItem).Header != _LoadingItem.Header)
                    return;
                // fill with files and subdirs
                string path = _GetFullPath(item);
                // add files system watcher
                if (!_watchers.ContainsKey(path))
                {
                    // The watcher only sees direct entries of this folder. Its events arrive off
                    // the UI thread, which is why _FileSystemChanged goes through the Dispatcher.
                    var watcher = new FileSystemWatcher(path);
                    watcher.EnableRaisingEvents = true;
                    watcher.Changed += _FileSystemChanged;
                    watcher.IncludeSubdirectories = false;
                    _watchers.Add(path, watcher);
                }

                _RefreshSubItems(item, path);
            }
        }

        /// <summary>
        /// Refresh a file system item under by clearing its subitems and loading them again
        /// </summary>
        /// <param name="item">the file system item</param>
        /// <param name="path">the source object full file path</param>
        private void _RefreshSubItems(TreeViewItem item, string path)
        {
            try
            {
                //Directories
                string[] directories = Directory.GetDirectories(path);
                // Clearing happens only after the listing has succeeded. If GetDirectories throws,
                // the old children or the placeholder stay in place and the error goes to
                // IErrorHandler.
                item.Items.Clear();
                foreach (var subDir in directories)
                {
                    // Each subfolder is probed by listing its folders and files; if either call
                    // throws, that subfolder is left out of the tree.
                    try
                    {
                        Directory.GetDirectories(subDir);
                        Directory.GetFiles(subDir);
                    }
                    catch
                    {
                        continue;
                    }

                    TreeViewItem subItem = new TreeViewItem();
                    subItem.Tag = subDir;

                    // Retrieve the previous sub-item of the same path in order to retrieve its expanded/col;apsed state.
                    bool isExpanded = false;
                    bool isSelected = false;
                    if (_activeItems.ContainsKey(subDir))
                    {
                        isExpanded = _activeItems[subDir].IsExpanded;
                        isSelected = _activeItems[subDir].IsSelected;
                        // The old entry is removed before the new node is added because
                        // Dictionary.Add throws when the key already exists.
                        _activeItems.Remove(subDir);
                    }

                    _activeItems.Add(subDir, subItem);

                    // The header is the last path segment, so "C:\Data\Exams" becomes "Exams".
                    string[] splitPath = subDir.Split(Path.DirectorySeparatorChar);
                    subItem.Header = splitPath.Last();
                    // Add "loading" item so that the expander appears
                    subItem.Items.Add(_LoadingItem);
                    subItem.Expanded += _Expanded;
                    item.Items.Add(subItem);

                    // State is applied after the node is in the tree. Setting IsExpanded to true
                    // raises Expanded, so _Expanded fills this node at once and restores its own
                    // children in turn.
                    subItem.IsExpanded = isExpanded;
                    subItem.IsSelected = isSelected;

                }
            }
            catch (Exception ex)
            {
                ServiceContainer.Current.GetService<IErrorHandler>().Error = ex;
            }
        }

        /// <summary>
        /// e.FullPath is the entry that changed inside a watched folder, so a refresh runs only
        /// when that entry is itself a folder node in _activeItems. Invoke blocks the watcher
        /// thread until the UI thread runs the lambda at ApplicationIdle priority.
        /// </summary>
        private void _FileSystemChanged(object sender, FileSystemEventArgs e)
        {
            // if we have expanded folder refresh folder items
            this.Dispatcher.Invoke(() =>
            {
                if (_activeItems.ContainsKey(e.FullPath))
                {
                    var folderItem = _activeItems[e.FullPath];
                    _RefreshSubItems(folderItem, e.FullPath);
                }
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Create a new item with title "Loading..."
        /// </summary>
        private TreeViewItem _LoadingItem
        {
            // Builds a new item on every read, so each node gets its own placeholder child; only
            // the header string is shared, and the check in _Expanded relies on that.
            get { return new TreeViewItem { Header = "Loading ..." }; }
        }

        /// <summary>
        /// Retrieve the a certain tree item's full path
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string _GetFullPath(TreeViewItem item)
        {
            // Roots hold the drive string, for example "C:\", and subfolders hold the full path
            // returned by Directory.GetDirectories.
            return item.Tag.ToString();
        }

        /// <summary>
        /// Opens the selected exam. InvalidFileException shows the corrupt-file message, and any
        /// other failure is passed to the error handler.
        /// </summary>
        private void _MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(sender is ListBox))
                return;

            try
            {
                ExamListViewItem item = (PART_ExamFiles.SelectedItem as ExamListViewItem);
                if (item == null) return;
                using (new WaitCursor())
                {
                    ServiceContainer.Current.GetService<IStandaloneLaunchService>().LaunchReview(item.Path);
                }
            }
            catch (InvalidFileException)
            {
                ServiceContainer.Current.GetService<IMessageBoxService>().ShowErrorMessage(Strings.FileCorruptHeader, Strings.FileCorruptError, null);
            }
            catch (Exception ex)
            {
                ServiceContainer.Current.GetService<IErrorHandler>().Error = ex;
            }
        }

        private void _BrowseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string[] files = ServiceContainer.Current.GetService<IFileDialogService>().ShowOpenFileDialog(
                "European Data Format (.edf)|*.edf", "*.edf", false, "");
            // An empty result also returns here, and so does a path that no longer exists.
            if (files.Count() != 1 || !File.Exists(files[0]))
                return;  // we can only process read only one file!

            using (new WaitCursor())
            {
                // Then start the exploration of the file...
                ServiceContainer.Current.GetService<IStandaloneLaunchService>().LaunchReview(files[0]);
            }
        }
    }


    /// <summary>
    /// One row of the exam file list: Header is the bare file name shown to the user, and Path is
    /// the full path passed to LaunchReview.
    /// </summary>
    public class ExamListViewItem
    {
        public string Header { get; private set; }
        public string Path { get; private set; }
        public ExamListViewItem(string header, string path)
        {
            Path = path;
            Header = header;
        }
    }
}
