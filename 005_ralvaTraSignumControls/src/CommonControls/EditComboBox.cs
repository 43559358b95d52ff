/*
 * A WPF control that lets the user type a number into the editable text box of a templated combo
 * box and keeps two linked selections in step. ItemsSource holds ValueWithUnit entries, and
 * OnPropertyChanged copies them as clones into EditComboBoxItems whenever the source or the
 * DataContext changes. SelectedValue (an ItemsSource entry) and SelectedEditItem (the matching
 * clone) are mirrored onto each other, with a guard flag so that each mirror write does not echo
 * back. OnApplyTemplate has to run before keys are handled, because it finds the combo box and its
 * inner text box and hooks their events. Return parses, clamps and commits the typed number;
 * Escape reverts the text and drops focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Toolbox.Utils;

namespace ralvaTra.Signum.Controls.CommonControls
{
    public class EditComboBox : Control
    {
        /// <summary>
        /// Every property is registered without metadata, so each starts at its type's default
        /// (false, 0, null) and has no change callback. All reactions to changes run in the
        /// OnPropertyChanged override. Overriding the default style key makes WPF look up a theme
        /// style keyed to EditComboBox.
        /// </summary>
        static EditComboBox()
        { 
            _logger = LogManager.GetLogger(typeof(EditComboBox));


            ComboBoxStyleProperty = DependencyProperty.Register("ComboBoxStyle", typeof (Style), 
                typeof (EditComboBox));
            EditComboBoxItemsProperty = DependencyProperty.Register("EditComboBoxItems", typeof (ValueWithUnit[]), 
                typeof (EditComboBox));
            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable),
                typeof(EditComboBox));
            SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof (object),
                typeof (EditComboBox));
            SelectedEditItemProperty = DependencyProperty.Register("SelectedEditItem",
                typeof (ValueWithUnit), typeof (EditComboBox));
            AutoLimitsProperty = DependencyProperty.Register("AutoLimits",
                typeof(bool), typeof(EditComboBox));
            LowerLimitProperty = DependencyProperty.Register("LowerLimit",
                typeof(double), typeof(EditComboBox));
            UpperLimitProperty = DependencyProperty.Register("UpperLimit",
                typeof(double), typeof(EditComboBox));
            KeepFocusOnCommitProperty = DependencyProperty.Register("KeepFocusOnCommit", typeof(bool),
                typeof(EditComboBox));
            DefaultStyleKeyProperty.OverrideMetadata(typeof (EditComboBox), 
                new FrameworkPropertyMetadata(typeof (EditComboBox)));
        }

        /// <summary>
        /// Both flags would otherwise start as false from their registration, so every instance
        /// begins with item-based limits and keeps focus after a commit.
        /// </summary>
        public EditComboBox()
        {
            this.AutoLimits = true;
            this.KeepFocusOnCommit = true;
        }

        public Style ComboBoxStyle
        {
            get { return (Style) this.GetValue(ComboBoxStyleProperty); }
            set { this.SetValue(ComboBoxStyleProperty, value); }
        }

        public static readonly DependencyProperty ComboBoxStyleProperty;

        /// <summary>
        /// This is written only by OnPropertyChanged while _initEditItems is set. Any other
        /// assignment raises NotSupportedException there, and the catch in that method logs it.
        /// </summary>
        public ValueWithUnit[] EditComboBoxItems
        {
            get { return (ValueWithUnit[]) this.GetValue(EditComboBoxItemsProperty); }
            set { this.SetValue(EditComboBoxItemsProperty, value); }
        }

        public static readonly DependencyProperty EditComboBoxItemsProperty;

        /// <summary>
        /// When this changes, OnPropertyChanged looks up the ItemsSource entry with the same Value
        /// (or the first NaN entry) and stores it in SelectedValue.
        /// </summary>
        public ValueWithUnit SelectedEditItem
        {
            get { return (ValueWithUnit) this.GetValue(SelectedEditItemProperty); }
            set
            {
                this.SetValue(SelectedEditItemProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedEditItemProperty;


        /// <summary>
        /// Items are expected to be ValueWithUnit. OnPropertyChanged casts each one, and both the
        /// SelectedEditItem sync and the Return handler treat the whole source as a ValueWithUnit
        /// array.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable) this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty;

        /// <summary>
        /// The property is typed as object, but every read in this class treats it as a
        /// ValueWithUnit.
        /// </summary>
        public object SelectedValue
        {
            get { return  this.GetValue(SelectedValueProperty); }
            set { this.SetValue(SelectedValueProperty, value);}
        }

        public static readonly DependencyProperty SelectedValueProperty;

        /// <summary>
        /// Chooses the clamping rule on Return: true derives the limits from the items, false uses
        /// LowerLimit and UpperLimit scaled by the selected Multiplier.
        /// </summary>
        public bool AutoLimits
        {
            get { return (bool)this.GetValue(AutoLimitsProperty); }
            set { this.SetValue(AutoLimitsProperty, value);}
        }

        public static readonly DependencyProperty AutoLimitsProperty;

        /// <summary>
        /// Used only when AutoLimits is false. It is multiplied by the selected Multiplier before
        /// it is compared with the typed number, so it is given in the same units as the stored
        /// Value.
        /// </summary>
        public double LowerLimit
        {
            get { return (double)this.GetValue(LowerLimitProperty); }
            set { this.SetValue(LowerLimitProperty, value); }
        }

        public static readonly DependencyProperty LowerLimitProperty;

        public double UpperLimit
        {
            get { return (double)this.GetValue(UpperLimitProperty); }
            set { this.SetValue(UpperLimitProperty, value); }
        }

        public static readonly DependencyProperty UpperLimitProperty;

        /// <summary>
        /// When false, closing the drop-down, committing with Return or either selection sync moves
        /// focus to the main window through _LoseFocus.
        /// </summary>
        public bool KeepFocusOnCommit
        {
            get { return (bool)this.GetValue(KeepFocusOnCommitProperty); }
            set { this.SetValue(KeepFocusOnCommitProperty, value); }
        }

        public static readonly DependencyProperty KeepFocusOnCommitProperty;

        /// <summary>
        /// The text box is looked up inside the combo box's own template, not inside this control's
        /// template.
        /// </summary>
        private const string ElementTextBox = @"PART_TextBoxValue";
        private TextBox _textbox;

        private const string ElementComboBox = @"PART_ComboBox";
        private ComboBox _combobox;

        /// <summary>
        /// The template must contain a ComboBox named PART_ComboBox whose own template holds a
        /// TextBox named PART_TextBoxValue. Each lookup uses an as cast that is dereferenced
        /// straight away.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            _combobox = this.GetTemplateChild(ElementComboBox) as ComboBox;
            // Forces the combo box's template to be built now, so that FindName below can find the
            // text box.
            _combobox.ApplyTemplate();
            _combobox.DropDownClosed += this._ComboboxDropDownClosed;
            // This copies the alignment once; later changes are passed on in OnPropertyChanged.
            _combobox.HorizontalContentAlignment = this.HorizontalContentAlignment;

            _textbox = _combobox.Template.FindName(ElementTextBox, _combobox) as TextBox;
            _textbox.KeyDown += this._TextboxKeyDown;
            _textbox.GotKeyboardFocus += this._TextboxGotKeyboardFocus;
            _textbox.GotMouseCapture += this._TextboxGotMouseCapture;
            _textbox.LostKeyboardFocus += this._TextboxLostKeyboardFocus;
            _textbox.HorizontalContentAlignment = this.HorizontalContentAlignment;
        }
      
        private void _ComboboxDropDownClosed(object sender, EventArgs e)
        {
            if (!KeepFocusOnCommit)
            {
                _LoseFocus();
            } 
        }

        /// <summary>
        /// Pulls the text back from its binding source, so typing that was not committed with
        /// Return is discarded when focus leaves.
        /// </summary>
        private void _TextboxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _textbox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// Selecting everything and marking the event handled stops the click from placing a caret,
        /// so the next keystrokes replace the whole text.
        /// </summary>
        private void _TextboxGotMouseCapture(object sender, MouseEventArgs e)
        {
            _textbox.SelectAll();
            e.Handled = true;
        }

        private void _TextboxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _textbox.SelectAll();
        }

        /// <summary>
        /// Only Return and Escape are handled here; all other keys pass through to the text box.
        /// </summary>
        private void _TextboxKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                try
                {
                    // Only the first space-separated word is parsed, so text like "12.5 mm" gives
                    // 12.5. Double.TryParse uses the current culture.
                    var splitted = _textbox.GetValue(TextBox.TextProperty).ToString().Split(' ');
                    if (splitted.Length == 0)
                    {
                        _textbox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                        return;
                    }

                    double value;
                    // Text that is not a number is replaced by the bound text. Returning here
                    // skips setting Handled and skips the focus handling below.
                    if (!Double.TryParse(splitted.First(), out value))
                    {
                        _textbox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                        return;
                    }

                    if (this.AutoLimits)
                    {
                        // Requires ItemsSource to be a ValueWithUnit[] with at least one non-NaN
                        // item. Otherwise the cast or Max throws, the catch below logs it, and
                        // nothing is committed.
                        double upperLimitByValue =  (ItemsSource as ValueWithUnit[])
                            .Where(s => !double.IsNaN(s.Value))
                            .Max(m => m.DisplayedValue);

                        double lowerLimitByValue = (ItemsSource as ValueWithUnit[])
                            .Where(s => !double.IsNaN(s.Value))
                            .Min(m => m.DisplayedValue);

                        // Each limit is pushed away from zero by a factor of 10. Displayed items
                        // 2..50 give 0.2..500; items -50..-2 give -500..-0.2; mixed items -5..20
                        // give -50..200.
                        double defaultLimiter = 10;
                        if (lowerLimitByValue > 0)
                        {
                            upperLimitByValue = upperLimitByValue * defaultLimiter;
                            lowerLimitByValue = lowerLimitByValue / defaultLimiter;
                        }
                        else if (upperLimitByValue <= 0)
                        {
                            upperLimitByValue = upperLimitByValue / defaultLimiter;
                            lowerLimitByValue = lowerLimitByValue * defaultLimiter;
                        }
                        else
                        {
                            upperLimitByValue = upperLimitByValue * defaultLimiter;
                            lowerLimitByValue = lowerLimitByValue * defaultLimiter;
                        }
                        

                        value = Math.Min(upperLimitByValue, value); // top
                        value = Math.Max(lowerLimitByValue, value); // bot
                    }


                    if (!this.AutoLimits)
                    {
                        // If SelectedValue is null or is not a ValueWithUnit, the multiplier is 1.
                        // For example, UpperLimit 5 with multiplier 1000 clamps at 5000.
                        double currentMultiplier = (this.SelectedValue as ValueWithUnit)?.Multiplier ?? 1;

                        double upperLimitSelectedvalue = this.UpperLimit * currentMultiplier;
                        double lowerLimitSelectedvalue = this.LowerLimit * currentMultiplier;

                        value = Math.Min(upperLimitSelectedvalue, value); // top
                        value = Math.Max(lowerLimitSelectedvalue, value); // bot
                    }

                    // When the clamped number equals the current displayed value, only the text is
                    // refreshed. No new object is set, so no selection sync runs.
                    var selectedValue = (ValueWithUnit)this.GetValue(SelectedValueProperty);
                    if (selectedValue.DisplayedValue == value)
                    {
                        _textbox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                        _textbox.SelectAll();
                        return;
                    }

                    // The typed number is converted back into stored units, for example typed 250
                    // with multiplier 1000 becomes 0.25, and the unit text is left empty. The
                    // SelectedValue branch of OnPropertyChanged then looks for an edit item with
                    // equal Value and Decimals; if none matches, SelectedEditItem becomes null.
                    this.SetValue(SelectedValueProperty, new ValueWithUnit(value / selectedValue.Multiplier, ""));

                    _textbox.SelectAll();
                }
                catch (Exception exception)
                {
                    // Failed casts, an empty sequence in Min or Max, or a null SelectedValue all
                    // end here. The error is logged and the text reverted, and nothing is
                    // committed.
                    _logger.Error(exception);
                    _textbox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    
                }
     
                // This is reached after a commit, after an unchanged value or after a caught
                // error, but not after the early returns above.
                e.Handled = true;
                if (!KeepFocusOnCommit)
                {
                    _LoseFocus();
                }
            }

            if (e.Key == Key.Escape)
            {
                _textbox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                _textbox.SelectAll();

                // Escape disables the control, so it cannot keep keyboard focus. A short-lived
                // thread then queues re-enabling on the UI dispatcher at ApplicationIdle priority,
                // so the control comes back only after pending input and rendering are processed.
                this.IsEnabled = false;
                var enableAction = new Thread(() =>
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                this.IsEnabled = true;
                            }
                            catch (Exception exception)
                            {
                                _logger.Error(exception);
                            }
                        }),
                        System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);
                });
                enableAction.Start();
               
                e.Handled = true;
                // Escape always gives up focus, whatever KeepFocusOnCommit is set to.
                _LoseFocus();
            }


        }

        /// <summary>
        /// Moves keyboard focus to the application's main window. With no Application or no
        /// MainWindow, it does nothing.
        /// </summary>
        private void _LoseFocus()
        {
            Application app = Application.Current;
            if (app != null && app.MainWindow != null)
            {
                Application.Current.MainWindow.Focus();
            }
        }

        #region Event handling

        private static ILog _logger;

        /// <summary>
        /// _initEditItems marks writes of EditComboBoxItems made by this class. _settingsValues
        /// marks a mirror write between the two selections, so the change event it raises is
        /// ignored instead of starting the opposite sync.
        /// </summary>
        private bool _initEditItems;
        private bool _settingsValues;

        /// <summary>
        /// A single place reacts to property changes. The whole body runs inside a try block, so an
        /// exception is logged instead of reaching the code that set the property.
        /// </summary>
        protected override void OnPropertyChanged(
            DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnPropertyChanged(e);
                // Items are rebuilt when ItemsSource changes, or when the DataContext changes
                // while a source is set. With no DataContext nothing is copied, so a source set
                // early is copied only once a DataContext arrives.
                if (e.Property == EditComboBox.ItemsSourceProperty ||
                    (e.Property == FrameworkElement.DataContextProperty && ItemsSource != null))
                {
                    if (this.DataContext == null)
                    {
                        return;
                    }

                    if (ItemsSource == null)
                    {
                        this.EditComboBoxItems = null;
                        return;
                    }

                    // Cloning keeps edits to the combo box items away from the source entries. A
                    // non-ValueWithUnit item makes the cast throw, so the previous array stays in
                    // place.
                    var comboboxItems = new List<ValueWithUnit>();
                    foreach (object o in ItemsSource)
                    {
                        comboboxItems.Add(((ValueWithUnit)o).Clone() as ValueWithUnit);
                    }
                    _initEditItems = true;
                    this.SetValue(EditComboBoxItemsProperty, comboboxItems.ToArray());
                    _initEditItems = false;

                }

                else if (e.Property == Control.HorizontalContentAlignmentProperty)
                {
                    // Before the template is applied the parts are null; OnApplyTemplate copies
                    // the alignment at that point instead.
                    if (_combobox != null && _textbox != null)
                    {
                        _combobox.HorizontalContentAlignment = ((HorizontalAlignment)e.NewValue);
                        _textbox.HorizontalContentAlignment = ((HorizontalAlignment)e.NewValue);
                    }
                }
                else if (e.Property == EditComboBox.EditComboBoxItemsProperty)
                {
                    if (_initEditItems)
                        return;

                    throw new NotSupportedException("Use ItemsSource!");

                }
                else if (e.Property == EditComboBox.SelectedEditItemProperty)
                {
                    
                    // This skips the change made by the opposite sync below, which stops the two
                    // selections from bouncing back and forth.
                    if (_settingsValues) return;

                    if (ItemsSource != null && EditComboBoxItems != null && SelectedEditItem != null)
                    {

                        ValueWithUnit newSelectedValue;

                        // NaN never equals NaN with ==, so a NaN selection is matched by IsNaN,
                        // and the first NaN entry wins.
                        if (double.IsNaN(this.SelectedEditItem.Value))
                        {
                            newSelectedValue = ((ValueWithUnit[])ItemsSource).FirstOrDefault(f => double.IsNaN(f.Value));
                        }
                        else
                        {
                            // Items are matched by Value only. If no entry matches, SelectedValue
                            // is set to null.
                            newSelectedValue = ((ValueWithUnit[])ItemsSource).FirstOrDefault(f =>
                                f.Value == this.SelectedEditItem.Value);
                        }

                        _settingsValues = true;
                        this.SetValue(SelectedValueProperty, newSelectedValue);
                        _settingsValues = false;
                        if (!KeepFocusOnCommit)
                        {
                            _LoseFocus();
                        } 

                    }
                }
                else if (e.Property == EditComboBox.SelectedValueProperty)
                {
                    // This mirror matches on both Value and Decimals. A null SelectedValue, or one
                    // with no match, clears SelectedEditItem.
                    if (_settingsValues) return;

                    if (ItemsSource != null && EditComboBoxItems != null)
                    {
                        ValueWithUnit selected = null;
                        if (this.SelectedValue != null)
                        {

                            if (double.IsNaN((this.SelectedValue as ValueWithUnit).Value))
                            {
                                selected = EditComboBoxItems?.FirstOrDefault(f => double.IsNaN(f.Value));
                            }
                            else
                            {
                                selected = EditComboBoxItems?.FirstOrDefault(f =>
                                    f.Value == (this.SelectedValue as ValueWithUnit).Value &&
                                    f.Decimals == (this.SelectedValue as ValueWithUnit).Decimals);
                            }

                        }

                        _settingsValues = true;
                        this.SetValue(SelectedEditItemProperty, selected);
                        _settingsValues = false;
                        if (!KeepFocusOnCommit)
                        {
                            _LoseFocus();
                        } 
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }
        #endregion
    }
}
