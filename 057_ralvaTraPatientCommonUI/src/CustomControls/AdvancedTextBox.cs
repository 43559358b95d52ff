/*
 * Text box that AdvancedListBox expects as its PART_EditTextBox editor. By default it selects all
 * its text whenever it gains focus. It can push the Text binding to its source on Enter and takes
 * focus when it becomes visible. On each loss of focus it raises AdvancedTextBoxLostFocus, a plain
 * event, before base handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralvaTra.Patient.CommonUI.CustomControls
{
    public class AdvancedTextBox : TextBox
    {
        public static readonly DependencyProperty SelectAllOnGotFocusProperty = DependencyProperty.Register
            ("SelectAllOnGotFocus", typeof(bool), typeof(AdvancedTextBox), new UIPropertyMetadata(true));

        public static readonly DependencyProperty UpdateSourceOnEnterProperty = DependencyProperty.Register
            ("UpdateSourceOnEnter", typeof(bool), typeof(AdvancedTextBox));

        public bool SelectAllOnGotFocus
        {
            get { return (bool)GetValue(SelectAllOnGotFocusProperty); }
            set { SetValue(SelectAllOnGotFocusProperty, value); }
        }

        public bool UpdateSourceOnEnter
        {
            get { return (bool)GetValue(UpdateSourceOnEnterProperty); }
            set { SetValue(UpdateSourceOnEnterProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With UpdateSourceOnEnter on, Enter writes Text to its binding source and is marked
            // handled. Base key handling is skipped for that press.
            if (UpdateSourceOnEnter 
                && (e.Key == Key.Enter || e.Key == Key.Return))
            {
                GetBindingExpression(TextProperty).UpdateSource();
                e.Handled = true;
            }
            else
                base.OnPreviewKeyDown(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (SelectAllOnGotFocus) SelectAll();
            base.OnGotFocus(e);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            try
            {
                // Becoming visible grabs keyboard focus, which in turn triggers the select-all in
                // OnGotFocus. Any exception from this is swallowed.
                if (e.Property == VisibilityProperty && e.NewValue != e.OldValue && (Visibility)e.NewValue == Visibility.Visible)
                    Focus();
            }
            catch {}
        }

        /// <summary>
        /// Subscribers receive the routed args typed as EventArgs. AdvancedListBox hooks this event
        /// to close its edit session.
        /// </summary>
        public event EventHandler AdvancedTextBoxLostFocus;
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (AdvancedTextBoxLostFocus != null)
                AdvancedTextBoxLostFocus(this, e);
            base.OnLostFocus(e);
        }
    }
}
