using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Toolbox.Utils;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.ViewModels;
using System.Windows.Input;
using System.Windows;
using ralvaTra.Signum.Controls.TraceControls.Panels;
using Toolbox.Utils.Interfaces;
using Toolbox.Utils.UITools;
using ralvaTra.Localization;

namespace ralvaTra.Signum.Controls {
    /// <summary>
    /// Hosts exams as tabs in a TabControl, pops them out into separate windows and routes keys and
    /// wheel events to the selected exam.
    /// </summary>
    public class ExamContainerServiceImpl : IExamContainerService {
        public event EventHandler<ContainerItemSelectionChangedEventArgs> ContainerItemSelectionChanged;

        #region Data members

        /// <summary>
        /// The main host control
        /// </summary>
        private UserControl _host;
        /// <summary>
        /// The Tabcontrol containing all exams
        /// </summary>
        private TabControl _topTab;
        /// <summary>
        /// The resource dictionary from the host
        /// </summary>
        private ResourceDictionary _resources;
        /// <summary>
        /// Sub-tabs that are actually not exam tabs
        /// </summary>
        private TabItem[] _notExamTabs;
        /// <summary>
        /// The window where the tab is going to be popped-out.
        /// </summary>
        private PoppedOutExamWindow _poppingOutWindow;
        /// <summary>
        /// The starting dragging points for floating tab
        /// </summary>
        private Point _startDragPoint;
        /// <summary>
        /// Indicates if dragging has started
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Minimum dragging distance before tab pops out
        /// </summary>
        protected const double _dragMinDistance = 1.0;
        /// <summary>
        /// Indicates if the mouse is way out of tab control range
        /// </summary>
        private bool _isInRange;
        /// <summary>
        /// Keeps track of childs windows in case popout
        /// </summary>
        private List<Window> _childWindows;

        #endregion //Data members

        #region Properties

        /// <summary>
        /// Get the number of tabs (exams are opened in a tab)
        /// </summary>
        public int ExamTabsCount {
            get {
                // Assumes every non-exam tab is still in the control; removing one would
                // undercount.
                return _topTab.Items.Count - _notExamTabs.Length;
            }
        }

        #endregion //Properties

        public ExamContainerServiceImpl(UserControl host, TabControl topTabControl, TabItem[] notExamTabs, ResourceDictionary resources) {
            if (topTabControl == null)
                throw new ArgumentNullException("topTabControl");

            _topTab = topTabControl;
            _topTab.SelectionChanged += _SelectionChanged;
            _resources = resources;
            // A null list is treated as empty so Contains checks never throw.
            _notExamTabs = notExamTabs != null ? notExamTabs : new TabItem[0];
            _host = host;

            _isInRange = false;
            _isDragging = false;
            // (-1, -1) marks that no drag has started.
            _startDragPoint = new Point(-1, -1);

            _childWindows = new List<Window>();
        }

        private void _SelectionChanged(object sender, SelectionChangedEventArgs e) {
            foreach(Window child in _childWindows) {
                // Popped-out child windows are tagged with the tab that was selected when they
                // opened and are shown only while that tab is selected.
                if (child.Tag == _topTab.SelectedValue)
                    child.Visibility = Visibility.Visible;
                else
                    child.Visibility = Visibility.Hidden;
            }
        }

        public Window PopoutChild(UserControl childContent, double width, double height) {
            using (new WaitCursor(true)) {
                Window child = new Window();

                if (childContent is VideoPanel) {
                    child.MinHeight = 220;    //
                    child.MinWidth = 330;     // To ensure GBar Menu items display.
                }

                // Owned and Topmost so the child stays above the main window and is minimized with
                // it.
                child.Owner = Application.Current.MainWindow;
                child.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                child.Content = childContent;
                child.ShowInTaskbar = false;
                child.Topmost = true;
                child.Tag = _topTab.SelectedValue;
                child.Width = width;
                child.Height = height;
                // ToString of the content is used as the key for saved window settings, so all
                // panels of the same type share one saved position.
                child.Uid = childContent.ToString();

                // Restore last setting
                WpfWindow.Restore(child, childContent.ToString());
                // Checked after Restore; a video panel with no saved settings gets a fixed default
                // size.
                bool isVideoPanelWithoutSettings = childContent is VideoPanel && !WpfWindow.IsSettingsFileExists(childContent.ToString());
                _AdjustWindowSize(child, width, height, isVideoPanelWithoutSettings);

                child.Show();

                // Handlers are attached after Show so the initial placement is not saved as a
                // move.
                _childWindows.Add(child);
                child.LocationChanged += _ChildWindowLocationChanged;
                child.SizeChanged += _ChildWindowLocationChanged;
                child.Closed += _ChildWindowClosed;

                return child;
            }
        }

        /// <summary>
        /// We save the last window position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ChildWindowLocationChanged(object sender, EventArgs e) {
            using (new WaitCursor(true)) {
                WpfWindow.Backup(sender as Window, (sender as Window).Content.ToString());
            }
        }

        /// <summary>
        /// We save the last window position and remove the location changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ChildWindowClosed(object sender, EventArgs e) {
            using (new WaitCursor(true)) {
                WpfWindow.Backup(sender as Window, (sender as Window).Content.ToString());

                // The window is removed from the list so tab changes stop toggling a closed
                // window.
                _childWindows.Remove(sender as Window);
                (sender as Window).LocationChanged -= _ChildWindowLocationChanged;
                (sender as Window).SizeChanged -= _ChildWindowLocationChanged;
            }
        }

        /// <summary>
        /// Open a new tab with an exam (reader)
        /// </summary>
        /// <param name="dataContext">DataContext for the embedded (reader) UserControl</param>
        /// <param name="headerDataContext">Header TabItem dataContext</param>
        public void OpenExam(object dataContext, object headerDataContext, ExamContainerService.CloseExamDelegate closeMethod) {
            TabItem item = new TabItem();
            item.Style = _resources["ExamTabItemStyle"] as Style;

            // Set header 
            FrameworkElement fe = new FrameworkElement();
            fe.DataContext = headerDataContext;
            item.Header = fe;
            item.HeaderTemplate = _resources["ExamTabHeaderTemplate"] as DataTemplate;

            // Create The close command
            Command closeExamCommand = _CreateCloseExamCommand(closeMethod, item);
            // Create the popout command.
            Command popoutExamCommand = _CreatePopoutCommand(item, closeMethod);
            // PendingChanges is read through the lambda; the cast assumes the data context is a
            // ReaderStateManager.
            item.Tag = new TabItemCommands(closeExamCommand, popoutExamCommand, () => { return (dataContext as ReaderStateManager).PendingChanges; });

            // The tab is added before its content is set, and selected last so the selection
            // handlers see a complete tab.
            _topTab.Items.Add(item);
            // Dissociate dataContext from the tabitem to have a proper garbage collection when closing exam
            item.DataContext = null;

            // Embed review interface...
            ReviewingView view = new ReviewingView();
            view.DataContext = dataContext;

            ContentControl content = new ContentControl();
            content.Style = _resources["TabItemContentStyle"] as Style;
            content.Content = view;

            item.Content = content;

            item.IsSelected = true;
        }

        private Command _CreateCloseExamCommand(ExamContainerService.CloseExamDelegate closeMethod, TabItem examTabItem) {
            return new Toolbox.Utils.Command(
                () => {
                    return true; // Can always be executed. It can then decide at the closeMethod level what to do.
                },
                (state) => {
                    // A null state (as from CloseExam) means closing may be cancelled; the tab is
                    // removed only when closeMethod returns true.
                    if (closeMethod(state == null ? true : (bool)state)) {
                        (examTabItem.Tag as TabItemCommands).Clear();
                        // Commands are cleared so the tab no longer references the closures
                        // holding this tab.
                        examTabItem.Tag = null;

                        // If everything has been closed properly, then we close this exam tab
                        int previousItemIndex = _topTab.Items.IndexOf(examTabItem);
                        bool isExamTabSelected = examTabItem.IsSelected;

                        _topTab.Items.Remove(examTabItem);
                        ((examTabItem.Content as ContentControl).Content as UserControl).DataContext = null;

                        // Garbage collecter will do the rest...
                        (examTabItem.Content as ContentControl).Content = null;

                        if (isExamTabSelected) {
                            // If no exam are opened at the end, then switch back to old tab
                            if (this.ExamTabsCount == 0 && _host is TabbedReaderView) {
                                (_host as TabbedReaderView).ChangeExamsVisibility(false);
                                // When the last exam closes, the host hides the exam area instead
                                // of selecting another tab.
                                return;
                            }

                            // Select the previous tab, or none otherwise
                            if (previousItemIndex > 0) {
                                // Selects the tab to the left of the closed one, e.g. closing
                                // index 3 selects index 2; closing index 0 leaves nothing
                                // selected.
                                _topTab.SelectedValue = _topTab.Items[previousItemIndex - 1];
                            } else {
                                _topTab.SelectedValue = null;
                            }
                        }
                    }
                });
        }

        private Command _CreatePopoutCommand(TabItem examTabItem, ExamContainerService.CloseExamDelegate closeExam) {
            return new Toolbox.Utils.Command(
                () => {
                    return true; // Can always be executed. It can then decide at the closeMethod level what to do.
                },
                () => {
                    var exam = examTabItem;

                    var window = new PoppedOutExamWindow(closeExam);
                    // Set while the pop-out runs so _GetSelectedItemId reports this exam even
                    // after its tab is removed.
                    _poppingOutWindow = window;
                    window.Title = exam.Header as String;

                    // Extract the user control with the dataContext and move it to the poppedout window
                    ContentControl contentControl = exam.Content as ContentControl;
                    ReviewingView userControl = contentControl.Content as ReviewingView;

                    object dataContext = userControl.DataContext;
                    // Make sure can extract the SignumView InstanceId 
                    if (dataContext is SignumStateManager) {
                        // The instance id in Tag is cast to Guid on activation, so a data context
                        // that is not a SignumStateManager leaves Tag null and that cast would
                        // fail.
                        window.Tag = (dataContext as SignumStateManager).InstanceId;
                    }
                    window.DataContext = dataContext;

                    // Save the size otherwise it resets when we reparent the control... :S
                    window.Height = userControl.Height;
                    window.Width = userControl.Width;

                    // The view must be detached from both the tab and its ContentControl before it
                    // can be the window's content, since an element has one logical parent.
                    exam.Content = null;
                    contentControl.Content = null;

                    window.Content = userControl;

                    window.Activated += _PoppedOutWindowActivated;

                    window.Show(); // Show it before closing the _topTab item to avoid having the Closed event triggered because it has no more child window.

                    // The tab is removed only after the window is shown, as the comment above
                    // explains.
                    _topTab.Items.Remove(examTabItem);

                    _poppingOutWindow = null;
                });
        }

        private void _PoppedOutWindowActivated(object sender, EventArgs e) {
            if (ContainerItemSelectionChanged != null) {
                ContainerItemSelectionChanged.Invoke(this, new ContainerItemSelectionChangedEventArgs((Guid)(sender as PoppedOutExamWindow).Tag));
            }
        }

        /// <summary>
        /// Close all opened exams. canCancel indicates if the user can cancel the closing operation.
        /// </summary>
        /// <param name="canCancel"></param>
        /// <returns></returns>
        public bool CloseAllExams(bool canCancel = true) {
            // Confirmation is asked only for two or more exams; one exam closes without the
            // prompt.
            if (canCancel && ExamTabsCount > 1) {
                // Ask user confirmation if they want to close multiple exams
                IMessageBoxService msgbox = ServiceContainer.Current.GetService<IMessageBoxService>();
                if (msgbox.ShowYesNoQuestion(Strings.CloseExamString,
                    string.Format(Strings.MultipleExamsClosingQuestion, ExamTabsCount), null) == Toolbox.Utils.Interfaces.MessageBoxResult.No)
                    return false;
            }

            return CloseAllExamsProceed(canCancel);
        }

        public bool CloseAllExamsProceed(bool canCancel) {
            bool allClosed = true;
            List<TabItem> allExamTabs = _GetAllExamTabs();

            // If any exam has unsaved changes nothing is closed and false is returned.
            if (allExamTabs.Count(t => (t.Tag as TabItemCommands).PendingChanges) > 0)
                return false;

            // Iterates a snapshot, because each close removes a tab from _topTab.Items.
            for (int i = 0; i < allExamTabs.Count; i++) {
                TabItem examTabItem = allExamTabs[i];
                int oldItemCount = _topTab.Items.Count;
                (examTabItem.Tag as TabItemCommands).CloseExamCommand.Execute(canCancel);
                // An exam counts as closed only if the tab count dropped.
                if (_topTab.Items.Count == oldItemCount)
                    allClosed = false; // If the number of items didn't change, that means it wasn't closed...
            }

            return allClosed;
        }

        private List<TabItem> _GetAllExamTabs() {
            List<TabItem> examTabs = new List<TabItem>();

            foreach (TabItem item in _topTab.Items) {
                if (_notExamTabs.Contains(item))
                    continue;

                examTabs.Add(item);
            }

            return examTabs;
        }

        private Guid _GetSelectedItemId() {
            // During pop-out the tab may already be removed, so the popping window's id is used.
            if (_poppingOutWindow != null) {    // Give priority to exam currently popping out
                return (Guid)_poppingOutWindow.Tag;
            }

            TabItem currentItem = _topTab.SelectedItem as TabItem;
            if (_notExamTabs.Contains(currentItem) || currentItem == null)
                return Guid.Empty;

            if (currentItem.Content is ContentControl && (currentItem.Content as ContentControl).Content
                is UserControl && ((currentItem.Content as ContentControl).Content as UserControl).DataContext is SignumStateManager) {
                return (((currentItem.Content as ContentControl).Content as UserControl).DataContext as SignumStateManager).InstanceId;
            } else {
                return Guid.Empty;
            }
        }

        public bool OnKeyDown(Key key) {
            if (_topTab.Visibility != System.Windows.Visibility.Visible) {
                return false;   // Tab visiblity is not Collaspe
            }

            TabItem currentItem = _topTab.SelectedItem as TabItem;
            // Only the selected exam's trace view receives keys; an invisible tab control passes
            // the key on by returning false.
            if (currentItem == null || currentItem.Content == null || _notExamTabs.Contains(currentItem)) {
                return false;
            }

            ReviewingView currentItemReviewingView = (currentItem.Content as ContentControl)?.Content as ReviewingView;
            ReaderStateManager currentExam = currentItemReviewingView?.DataContext as ReaderStateManager;
            if (currentItemReviewingView == null || !currentItemReviewingView.IsTraceViewActive || currentExam == null) {
                return false;   // The trace is not active in this selected item
            }

            try {
                // Trace view is active...
                if (currentExam.CurrentView == SignumView.Trace) {
                    // Insert annotation event if any alphanumeric key is pressed
                    char keyChar;
                    // Alphanumeric keys without Ctrl insert an annotation with that character;
                    // Ctrl combinations fall through to shortcuts and the display.
                    if (key.IsAlphanumericKey(out keyChar) && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) {
                        currentItemReviewingView.EventLayer.InsertAnnotationEvent(keyChar.ToString());
                        return true;
                    }

                    // Event shortchut key?
                    if (key.IsEventShortcutKey()) {
                        EventType eType = currentItemReviewingView.EventPalette.GetEventAtIndex(key.GetEventShortcutKeyIndex());
                        if (eType != null) {
                            // During playback a shortcut inserts the event at once, except
                            // duration events, which only get selected; when stopped it just
                            // selects the event type.
                            if (currentExam.PlayerManager.IsPlaying) {
                                if (eType.IsDuration) {
                                    currentItemReviewingView.EventPalette.SetSelectedEvent(eType);
                                } else if (eType.Annotation) {
                                    currentItemReviewingView.EventLayer.InsertAnnotationEvent("");
                                } else {
                                    currentItemReviewingView.EventLayer.InsertEvent(eType);
                                }
                            } else {
                                currentItemReviewingView.EventPalette.SetSelectedEvent(eType);
                            }
                            return true;
                        }
                    }

                    // The layers didn't consume the key stroke, send it to the display...
                    return currentExam.ReviewDisplay.OnKeyDown(key, Key.None, true);
                }
                // Returns false for views other than Trace so the key is left to others;
                // exceptions are stored on the exam and the key is not consumed.
                return false;
            } catch (Exception ex) {
                currentExam.Error = ex;
            }
            return false;
        }

        public void OnMouseMove(MouseEventArgs e) {
            e.Handled = false;
        }

        public void OnDrop(DragEventArgs e) {
            e.Handled = false;
        }

        public Guid SelectedInstanceId {
            get {
                return _GetSelectedItemId();
            }
        }

        public void CloseExam(Guid instanceId) {
            // Finds the tab whose view data context has the given instance id; popped-out exams
            // have no tab and are ignored.
            var tabItem = _topTab.Items.Cast<TabItem>().FirstOrDefault(item =>
                item.Content is ContentControl && (item.Content as ContentControl).Content is UserControl && ((item.Content as ContentControl).Content as UserControl).DataContext is SignumStateManager &&
                (((item.Content as ContentControl).Content as UserControl).DataContext as SignumStateManager).InstanceId == instanceId);

            if (tabItem == null)
                return;

            var closeCommand = (tabItem.Tag as TabItemCommands).CloseExamCommand;
            // Executed with null, which closeMethod receives as true, i.e. the close may be
            // cancelled.
            if (closeCommand.CanExecute(null))
                closeCommand.Execute(null);
        }

        public void OnMouseWheel(MouseWheelEventArgs e) {
            TabItem currentItem = _topTab.SelectedItem as TabItem;
            if (currentItem == null || currentItem.Content == null || _notExamTabs.Contains(currentItem)) {
                return;
            }

            ReviewingView currentItemReviewingView = (currentItem.Content as ContentControl).Content as ReviewingView;
            if (currentItemReviewingView == null || !currentItemReviewingView.IsTraceViewActive) {
                return;
            }

            // Got the exam, check if it is a trace view...
            if ((currentItemReviewingView.DataContext as ReaderStateManager).CurrentView == SignumView.Trace) {
                (currentItemReviewingView.DataContext as ReaderStateManager).ReviewDisplay.OnMouseWheel(e);
            }
        }

        public int GetNumberOfOpenExams() {
            return _GetAllExamTabs().Count;
        }

        public bool GetAnyOpenExamHasPendingChanges() {
            return _GetAllExamTabs().Count(t => (t.Tag as TabItemCommands).PendingChanges) > 0;
        }

        /// <summary>
        /// A window restored as minimized is brought back at the requested size; a video panel
        /// without saved settings gets 490 x 335.
        /// </summary>
        private void _AdjustWindowSize(Window childWindow, double width, double height, bool isVideoPanelWithoutSettings) {
            // Restore the window if minimized
            if (childWindow.WindowState == WindowState.Minimized) {
                childWindow.WindowState = WindowState.Normal;
                childWindow.Width = width;
                childWindow.Height = height;
            }

            if (isVideoPanelWithoutSettings) {
                childWindow.WindowState = WindowState.Normal;
                childWindow.Height = 335;
                childWindow.Width = 490;
            }
        }

    }

    /// <summary>
    /// Stored in each exam tab's Tag and read by TagToCommandConverter to bind the tab header's
    /// buttons.
    /// </summary>
    public class TabItemCommands {
        public enum TabItemCommand {
            CloseExam,
            Popout
        }

        public Command CloseExamCommand { get; private set; }
        public Command PopoutExamCommand { get; private set; }
        private Func<Boolean> _getPendingChanges;
        public Boolean PendingChanges {
            get {
                // Without a callback the tab never reports pending changes.
                if (_getPendingChanges == null)
                    return false;

                return _getPendingChanges();
            }
        }

        /// <summary>
        /// After Clear the converter yields null commands, so bound buttons lose their action.
        /// </summary>
        public void Clear() {
            CloseExamCommand = null;
            PopoutExamCommand = null;
        }

        public TabItemCommands(Command closeExamCommand, Command popoutExamCommand, Func<Boolean> checkPendingChanges = null) {
            this.CloseExamCommand = closeExamCommand;
            this.PopoutExamCommand = popoutExamCommand;
            _getPendingChanges = checkPendingChanges;
        }
    }
}
