/*
 * Provides a list box whose selected item can be renamed in place and whose double click can run a
 * command. Keys, double clicks or setting EditSelectedItem open an edit session that copies the
 * item template's PART_Label text into its PART_EditTextBox. Enter, Esc or loss of focus close the
 * session, writing the text back unless it was closed with Esc. Open and close triggers are bit
 * flags tested against OpenEditModeOptions and CloseEditModeOptions. The key, mouse and focus
 * paths also check AllowsEditing, and CustomPropertyHelper's IsEditing state brackets each
 * session.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Specialized;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    public enum DoubleClickAction
    {
        None,
        EditItem,
        ExecuteDoubleClickCommand
    }

    /// <summary>
    /// Bit flags: each handler tests its own bit with a mask. So DoubleClickOrSpaceBar (3) enables
    /// double click (1) and space (2) but not F2 (4).
    /// </summary>
    public enum OpenEditModeOptions
    {
        None = 0b_0000_0000,
        DoubleClick = 0b_0000_0001,
        SpaceBar = 0b_0000_0010,
        F2 = 0b_0000_0100,
        DoubleClickOrSpaceBar = 0b_0000_0011,
        All = 0b_0000_0111
    }

    /// <summary>
    /// Bit flags tested the same way, so EnterOrFocusLost (3) closes on Enter (1) or focus loss (2)
    /// but not on Esc (4).
    /// </summary>
    public enum CloseEditModeOptions
    {
        None = 0b0000_0000,
        Enter = 0b0000_0001,
        FocusLost = 0b0000_0010,
        Esc = 0b0000_0100,
        EnterOrFocusLost = 0b0000_0011,
        All = 0b0000_0111
    }

    public class AdvancedListBox : ListBox
    {

        /// <summary>
        /// Consulted on double click only when the DoubleClick open flag together with
        /// AllowsEditing has not already started editing.
        /// </summary>
        public static readonly DependencyProperty DoubleClickActionProperty =
            DependencyProperty.Register("DoubleClickAction", typeof(DoubleClickAction), typeof(AdvancedListBox), new UIPropertyMetadata(DoubleClickAction.None));

        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(AdvancedListBox));

        public static readonly DependencyProperty OpenEditModeOptionsProperty =
                    DependencyProperty.Register("OpenEditModeOptions", typeof(OpenEditModeOptions), typeof(AdvancedListBox), new UIPropertyMetadata(OpenEditModeOptions.None));

        public static readonly DependencyProperty CloseEditModeOptionsProperty =
            DependencyProperty.Register("CloseEditModeOptions", typeof(CloseEditModeOptions), typeof(AdvancedListBox), new UIPropertyMetadata(CloseEditModeOptions.None));

        public static readonly DependencyProperty AllowsEditingProperty =
            DependencyProperty.Register("AllowsEditing", typeof(bool), typeof(AdvancedListBox), new UIPropertyMetadata(false));

        /// <summary>
        /// One-shot trigger: setting it to true opens edit mode for the selected item.
        /// OnPropertyChanged sets it back to false at once, so the next true counts as a change
        /// again.
        /// </summary>
        public static readonly DependencyProperty EditSelectedItemProperty =
            DependencyProperty.Register("EditSelectedItem", typeof(bool), typeof(AdvancedListBox));

        #region Properties

        public DoubleClickAction DoubleClickAction
        {
            get { return (DoubleClickAction)GetValue(DoubleClickActionProperty); }
            set { SetValue(DoubleClickActionProperty, value); }
        }

        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }


        public OpenEditModeOptions OpenEditModeOptions
        {
            get { return (OpenEditModeOptions)GetValue(OpenEditModeOptionsProperty); }
            set { SetValue(OpenEditModeOptionsProperty, value); }
        }

        public CloseEditModeOptions CloseEditModeOptions
        {
            get { return (CloseEditModeOptions)GetValue(CloseEditModeOptionsProperty); }
            set { SetValue(CloseEditModeOptionsProperty, value); }
        }

        public bool AllowsEditing
        {
            get { return (bool)GetValue(AllowsEditingProperty); }
            set { SetValue(AllowsEditingProperty, value); }
        }

        public bool EditSelectedItem
        {
            get { return (bool)GetValue(EditSelectedItemProperty); }
            set { SetValue(EditSelectedItemProperty, value); }
        }

        #endregion

        #region Constructor

        static AdvancedListBox()
        {
            // Makes the control look up a style keyed to AdvancedListBox instead of ListBox's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvancedListBox), new FrameworkPropertyMetadata(typeof(AdvancedListBox)));
        }

        #endregion

        #region Methods

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // With space-bar editing on and focus outside the list, the selected item's container
            // gets focus. Later key presses then tunnel through this list's OnPreviewKeyDown. If
            // no container is generated for the item, nothing is focused.
            if ((OpenEditModeOptions & OpenEditModeOptions.SpaceBar) == OpenEditModeOptions.SpaceBar
                && !IsKeyboardFocusWithin)
            {
                Control itemContainer = ItemContainerGenerator.ContainerFromItem(SelectedItem) as Control;
                if (itemContainer != null)
                    itemContainer.Focus();
            }
            base.OnItemsChanged(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Focus leaving the whole list closes an open session and keeps the text, provided
            // FocusLost is among the close options.
            if ((bool)e.NewValue == false
                && AllowsEditing
                && (CloseEditModeOptions & CloseEditModeOptions.FocusLost) == CloseEditModeOptions.FocusLost
                && CustomPropertyHelper.IsEditing(this))
            {
                _StopEditingSelectedItem(true);
            }
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            switch (e.Key)
            {
                // Esc discards the typed text. Unlike Enter it does not test IsEditing, so it runs
                // and marks the key handled even when no session is open.
                case Key.Escape:
                    if (AllowsEditing
                        && (CloseEditModeOptions & CloseEditModeOptions.Esc) == CloseEditModeOptions.Esc)
                    {
                        _StopEditingSelectedItem(false);
                        e.Handled = true;
                    }
                    break;
                case Key.Enter:
                    if (AllowsEditing
                        && (CloseEditModeOptions & CloseEditModeOptions.Enter) == CloseEditModeOptions.Enter
                        && CustomPropertyHelper.IsEditing(this))
                    {
                        _StopEditingSelectedItem(true);
                        e.Handled = true;
                    }
                    break;
                // F2 and Space open a session only when none is open. Marking the key handled
                // keeps it from reaching the normal key handling.
                case Key.F2:
                    if (AllowsEditing
                        && (OpenEditModeOptions & OpenEditModeOptions.F2) == OpenEditModeOptions.F2
                        && !CustomPropertyHelper.IsEditing(this))
                    {
                        _SetupEditMode();
                        e.Handled = true;
                    }
                    break;
                case Key.Space:
                    if (AllowsEditing
                        && (OpenEditModeOptions & OpenEditModeOptions.SpaceBar) == OpenEditModeOptions.SpaceBar
                        && !CustomPropertyHelper.IsEditing(this))
                    {
                        _SetupEditMode();
                        e.Handled = true;
                    }
                    break;
            }

        }

        /// <summary>
        /// Parts of the container being edited. They are kept between opening and closing so the
        /// close step can unhook the text box and write back to the label.
        /// </summary>
        Label _label;
        AdvancedTextBox _editTextBox;

        void _SetupEditMode()
        {
            // Precondition: AllowsEditing is true. The key and double-click paths test it before
            // calling, while the EditSelectedItem trigger reaches this check directly.
            if (!AllowsEditing)
                throw new InvalidOperationException("Setting up edit mode is not allowed. Set AllowsEditing to true.");

            // Without a generated container for the selected item, no session starts.
            Control itemContainer = ItemContainerGenerator.ContainerFromItem(SelectedItem) as Control;
            if (itemContainer == null) return;

            _label = itemContainer.Template.FindName("PART_Label", itemContainer) as Label;
            // The previous text box is unhooked before being replaced, so a stale one cannot close
            // the new session when it loses focus.
            if (_editTextBox != null)
                _editTextBox.AdvancedTextBoxLostFocus -= _editTextBox_LostFocus;
            _editTextBox = itemContainer.Template.FindName("PART_EditTextBox", itemContainer) as AdvancedTextBox;
            if (_label == null || _editTextBox == null)
                return;

            _editTextBox.Text = _label.Content as string;
            _editTextBox.SelectAll();
            _editTextBox.AdvancedTextBoxLostFocus += _editTextBox_LostFocus;

            // The helper learns that editing started only after both parts are found, so IsEditing
            // is unchanged on every early return.
            CustomPropertyHelper.StartEditingSelectedItem(this);
        }

        /// <summary>
        /// Same close rule as OnIsKeyboardFocusWithinChanged, but triggered by the edit text box
        /// itself losing focus, which can happen while focus stays inside the list.
        /// </summary>
        void _editTextBox_LostFocus(object sender, EventArgs e)
        {
            if (AllowsEditing
                && CloseEditModeOptions.HasFlag(CloseEditModeOptions.FocusLost)
                    && CustomPropertyHelper.IsEditing(this))
            {
                _StopEditingSelectedItem(true);
                return;
            }
        }

        void _StopEditingSelectedItem(bool keepChanges)
        {
            // The helper's editing state is cleared first. If no text box was ever set up, that is
            // all this does.
            CustomPropertyHelper.StopEditingSelectedItem(this);

            if (_editTextBox != null)
            {
                _editTextBox.AdvancedTextBoxLostFocus -= _editTextBox_LostFocus;
                if (keepChanges)
                    _label.Content = _editTextBox.Text;
            }

        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);

            // An enabled DoubleClick open flag takes precedence: the event is handled and
            // DoubleClickAction is not consulted.
            if (AllowsEditing && (OpenEditModeOptions & OpenEditModeOptions.DoubleClick) == OpenEditModeOptions.DoubleClick)
            {
                _SetupEditMode();
                e.Handled = true;
                return;
            }

            switch (DoubleClickAction)
            {
                case DoubleClickAction.EditItem:
                    {
                        if (!AllowsEditing) return;
                        _SetupEditMode();
                        e.Handled = true;
                        break;
                    }
                case DoubleClickAction.ExecuteDoubleClickCommand:
                    {
                        // The command receives null as its parameter and runs only if
                        // CanExecute(null) allows. The event is left unhandled.
                        if (DoubleClickCommand != null
                            && DoubleClickCommand.CanExecute(null))
                            DoubleClickCommand.Execute(null);


                        break;
                    }
                default: break;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            try
            {
                // A left click on anything not inside a ListBoxItem, such as empty space below the
                // items, clears the selection. Exceptions from the tree walk are swallowed and
                // leave the selection unchanged.
                if (e.OriginalSource is Visual && !_IsItemRecursive(e.OriginalSource))
                    SelectedItem = null;
            }
            catch {}
        }

        /// <summary>
        /// Walks up the visual parents of the source. Whichever comes first decides: a ListBoxItem
        /// gives true, a ListBox gives false. The source itself is not tested, only its ancestors.
        /// </summary>
        bool _IsItemRecursive(object source)
        {
            var parent = VisualTreeHelper.GetParent(source as DependencyObject);
            if (parent is ListBoxItem) return true;
            if (parent is ListBox) return false;
            return _IsItemRecursive(parent);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == EditSelectedItemProperty && EditSelectedItem)
            {
                // UpdateLayout runs first so the selected item's container and template parts
                // exist when edit mode looks them up.
                this.UpdateLayout();
                _SetupEditMode();
                // Resetting re-enters OnPropertyChanged, but with the value false the trigger
                // branch is skipped.
                EditSelectedItem = false;
            }

            base.OnPropertyChanged(e);
        }

        #endregion

    }
}
