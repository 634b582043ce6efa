/*
 * Depth-first search of the WPF visual tree for the first descendant of a given type, returning
 * null when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace FendeVio.UI.Common.Utils
{
    public class VisualTreeUtils
    {
        public static ChildType FindVisualChild<ChildType>(DependencyObject obj) where ChildType : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // Each child is tested before its subtree is searched, and a match deep under an
                // earlier child wins over a later sibling.
                if (child != null && child is ChildType)
                {
                    return (ChildType)child;
                }
                else
                {
                    ChildType childOfChild = FindVisualChild<ChildType>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }
    }
}
