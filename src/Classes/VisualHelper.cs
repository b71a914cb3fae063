/*
 * Finds the first visual descendant of a given type by depth-first search of the WPF visual tree.
 */
using System.Windows.Media;

namespace Rendario.Infra.LogViewer.Classes
{
    public static class VisualHelper
    {
        /// <summary>
        /// https://stackoverflow.com/questions/19330350/difference-between-a-gridviewcolumnheader-and-header-controller/
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="referenceVisual"></param>
        /// <returns></returns>
        public static T GetVisualChild<T>(Visual referenceVisual) where T : Visual
        {
            // Each child is tested itself, then its subtree is searched before the next sibling,
            // and the first match ends the loop; if nothing matches, child ends as a non-T or null
            // value and the cast returns null.
            Visual child = null;
            for (int columnIndex = 0; columnIndex < VisualTreeHelper.GetChildrenCount(referenceVisual); columnIndex++)
            {
                child = VisualTreeHelper.GetChild(referenceVisual, columnIndex) as Visual;
                if (child != null && child is T)
                    break;
                else if (child != null)
                {
                    child = GetVisualChild<T>(child);
                    if (child != null && child is T)
                        break;
                }
            }
            return child as T;
        }

    }
}
