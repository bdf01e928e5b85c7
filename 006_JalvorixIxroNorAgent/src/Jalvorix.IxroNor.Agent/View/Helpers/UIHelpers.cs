/*
 * Static WPF helpers that walk element trees. A one-step parent lookup feeds a recursive ancestor
 * search by type, and a point hit-test also uses that search. A separate recursive walk down the
 * visual tree pushes bound values back to their sources.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Jalvorix.IxroNor.Agent.View.Helpers
{
    public static class UIHelpers
    {
        /// <summary>
        /// Searches only above child, never child itself, and returns null once GetParentObject
        /// reaches the root; each level climbed adds one recursive call.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if (parentObject == null) return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level
                return TryFindParent<T>(parentObject);
            }
        }

        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;

            //handle content elements separately
            ContentElement contentElement = child as ContentElement;
            // A ContentElement isn't a Visual, so VisualTreeHelper.GetParent can't take it; its
            // content parent is tried first, then FrameworkContentElement.Parent, otherwise null.
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Calls UpdateSource for each listed property that has a binding, first on obj and then
        /// recursively on every visual descendant; properties with no binding are skipped.
        /// </summary>
        public static void UpdateBindingSources(DependencyObject obj, params DependencyProperty[] properties)
        {
            foreach (DependencyProperty dp in properties)
            {
                BindingExpression expression = BindingOperations.GetBindingExpression(obj, dp);
                if (expression != null) expression.UpdateSource();
            }

            int count = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < count; i++)
            {
                UpdateBindingSources(VisualTreeHelper.GetChild(obj, i), properties);
            }
        }

        /// <summary>
        /// Extension method: returns the hit element itself if it is already a T, otherwise its
        /// nearest T ancestor, or null when the point hits nothing.
        /// </summary>
        public static T TryFindFromPoint<T>(this UIElement reference, Point point) where T : DependencyObject
        {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null) return null;
            if (element is T) return (T)element;
            else return TryFindParent<T>(element);
        }
    }
}
