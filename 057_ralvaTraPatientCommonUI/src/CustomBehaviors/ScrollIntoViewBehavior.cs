/*
 * Keeps the selected item of a list-like Selector in view. Once attached, each selection change
 * that leaves an item selected queues a scroll on the control's dispatcher. The queued work
 * refreshes layout, checks the selection again, then calls the ScrollIntoView of ListView, ListBox
 * or DataGrid. Other Selector types get no scrolling. Detaching removes the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace ralvaTra.Patient.CommonUI.CustomBehaviors
{
    public class ScrollIntoViewBehavior : Behavior<Selector>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SelectionChanged += _AssociatedObjectSelectionChanged;
        }

        void _AssociatedObjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as Selector;

            if (listBox != null && listBox.SelectedItem != null)
            {
                // The scroll is posted instead of run inline so it happens after the selection
                // change has finished. UpdateLayout then brings item containers up to date before
                // scrolling.
                listBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Any exception from layout or scrolling is swallowed, so a failed scroll
                    // leaves the view where it was.
                    try
                    {
                        listBox.UpdateLayout();
                        // Checked again because the selection may have been cleared between
                        // posting and running.
                        if (listBox.SelectedItem != null)
                        {
                            if (listBox is ListView)
                                (listBox as ListView).ScrollIntoView(listBox.SelectedItem);
                            else if (listBox is ListBox)
                                (listBox as ListBox).ScrollIntoView(listBox.SelectedItem);
                            else if (listBox is DataGrid)
                                (listBox as DataGrid).ScrollIntoView(listBox.SelectedItem);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= _AssociatedObjectSelectionChanged;
        }
    }
}
