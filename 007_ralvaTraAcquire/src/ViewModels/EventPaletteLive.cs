using ralvaTra.Patient.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ralvaTra.Acquire.ViewModels
{
    public class EventPaletteLive : ListBox
    {
        public EventPaletteLive()
        {
            // Multiple selection lets several palette events stay selected at once without
            // modifier keys.
            this.SelectionMode = SelectionMode.Multiple;
        }

        /// <summary>
        /// Returns the data item whose container holds the point, or null if the point misses every
        /// item.
        /// </summary>
        public object GetObjectFromPoint(Point point)
        {
            // drill down to the visual element under the point
            UIElement element = this.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object item = DependencyProperty.UnsetValue;
                // Walks up from the hit element until a container maps to an item, stopping at the
                // list itself or the root.
                while (item == DependencyProperty.UnsetValue)
                {
                    item = this.ItemContainerGenerator.ItemFromContainer(element);
                    // no item found...
                    if (item == DependencyProperty.UnsetValue)
                    {
                        // check with parent item
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }
                    // top of visual tree, exits the loop with no item value
                    if (element == null)
                        return null;
                    // top of list, exits the loop with no item value
                    if (element == this)
                        return null;
                }
                // item is here
                if (item != DependencyProperty.UnsetValue)
                    return item;
            }
            return null;
        }
    }
}
