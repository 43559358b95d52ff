using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ralvaTra.Patient.CommonUI
{
    /// <summary>
    /// Visual helper provides funcitions for meniplulating visual items.
    /// </summary>
    public static class VisualHelper
    {
        /// <summary>
        /// Finds a parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="element">A direct or indirect child of the
        /// queried item.</param>
        /// <returns>The first parent item that matches the submitted
        /// type parameter. If not matching item can be found, a null
        /// reference is being returned.</returns>
        public static T FindVisualParent<T> (this UIElement element) where T : UIElement
        {
            // The search starts at the element itself, so an element that is already of type T is
            // returned.
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                // The walk stops with null at the root or at any parent that is not a UIElement.
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        /// <summary>
        /// Get specific parent child control.
        /// </summary>
        /// <typeparam name="T">Parent type.</typeparam>
        /// <param name="parent">Child control parent.</param>
        /// <returns></returns>
        public static T GetVisualChild<T> (this Visual parent) where T : Visual
        {
            T child = default(T);
            // The search is depth-first in child order. The first matching descendant found is
            // returned, and default(T), which is null, is returned when there is none.
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // Only non-matching children are descended into, so a match hides any matches
                    // nested below it.
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Get all specific child controls.
        /// </summary>
        /// <typeparam name="T">Child types.</typeparam>
        /// <param name="parent">Child controls parent.</param>
        /// <param name="maxNumberToReturn">Maximum amount of controls that should be returned.</param>
        /// <returns></returns>
        public static List<T> GetAllVisualChildren<T>(this Visual parent, int maxNumberToReturn = 0) where T : Visual
        {
            // A maxNumberToReturn of zero or less means no limit.
            List<T> children = new List<T>();
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // Each subtree is given only what remains of the limit after what has already
                    // been collected.
                    // Descendants of a matching child are never searched.
                    children.AddRange(GetAllVisualChildren<T>(v, maxNumberToReturn > 0 ? maxNumberToReturn - children.Count : 0));
                }
                if (child != null)
                {
                    children.Add(child);
                }
                // The limit is checked after a direct match is added and after each subtree.
                if ((maxNumberToReturn > 0) && (children.Count >= maxNumberToReturn))
                {
                    break;
                }
            }
            return children;
        }
    }
}
