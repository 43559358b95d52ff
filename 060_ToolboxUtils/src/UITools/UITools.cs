using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Toolbox.Utils.UITools
{
    /// <summary>
    /// Helpers for views: parent windows, visual-tree search, colours stored as numbers and
    /// sorted view sources.
    /// </summary>
    public static class UITools
    {
        /// <summary>
        /// WaitCursor as callers that name it UITools.WaitCursor write it.
        /// </summary>
        public class WaitCursor : global::Toolbox.Utils.UITools.WaitCursor
        {
            public WaitCursor() { }
            public WaitCursor(bool wait) : base(wait) { }
            public WaitCursor(string name, bool wait = true) : base(name, wait) { }
        }

        public static Window GetParentWindow(this DependencyObject element)
        {
            return Window.GetWindow(element);
        }

        /// <summary>
        /// First element below parent (depth first) of type T with the given Name; any T when
        /// childName is null. Null when there is none.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match && (childName == null || (child as FrameworkElement)?.Name == childName))
                    return match;
                var found = FindChild<T>(child, childName);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Colour stored as 0xAARRGGBB; the stored alpha is ignored, so the colour is opaque.
        /// </summary>
        public static Color LongToColor(long value)
        {
            return Color.FromRgb((byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        public static long ColorToLong(Color color)
        {
            return ((long)color.A << 24) | ((long)color.R << 16) | ((long)color.G << 8) | color.B;
        }

        /// <summary>
        /// View source over source sorted ascending by one property, with an optional filter and
        /// current-item handler.
        /// </summary>
        public static CollectionViewSource CreateSortedViewSource(string sortPropertyName, FilterEventHandler filter = null, object source = null, EventHandler currentChanged = null)
        {
            var viewSource = new CollectionViewSource { Source = source };
            viewSource.SortDescriptions.Add(new SortDescription(sortPropertyName, ListSortDirection.Ascending));
            if (filter != null)
                viewSource.Filter += filter;
            if (currentChanged != null && viewSource.View != null)
                viewSource.View.CurrentChanged += currentChanged;
            return viewSource;
        }

        /// <summary>
        /// Names for a message: each in double quotes, separated by ", ".
        /// </summary>
        public static string GetQuotedList(string[] items)
        {
            return string.Join(", ", items.Select(i => "\"" + i + "\""));
        }
    }
}
