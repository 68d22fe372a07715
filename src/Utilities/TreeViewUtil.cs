/*
 * Extension helpers for finding elements in WPF trees. FindVisualChild searches the visual tree
 * depth-first and returns the first descendant of the requested type. GetItemFromObject finds the
 * container generated for a data item anywhere among a TreeView's nested containers, then walks up
 * to the TreeViewItem. Only items whose containers have already been generated can be found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfMediaEventOrganizer.Utilities
{
    public static class TreeViewUtil
    {
        /// <summary>
        /// Each child is checked, then all of that child's descendants, before moving on to the
        /// next sibling. The object passed in is never tested itself, and null is returned when
        /// nothing matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(this DependencyObject obj) 
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childObj = FindVisualChild<childItem>(child);
                    if (childObj != null)
                        return childObj;
                }
            }
            return null;
        }

        /// <summary>
        /// When no container is found, dObj is null and VisualTreeHelper.GetParent throws. The
        /// catch turns that into a null result.
        /// </summary>
        public static TreeViewItem GetItemFromObject(this TreeView treeView, object obj)
        {
            try
            {
                DependencyObject dObj = GetContainerFromObject(treeView, obj);
                TreeViewItem item = dObj as TreeViewItem;
                // Climbs the visual parents until it reaches an element that is a TreeViewItem.
                while (item == null)
                {
                    dObj = VisualTreeHelper.GetParent(dObj);
                    item = dObj as TreeViewItem;
                }
                return item;
            }
            catch { }
            return null;
        }

        public static DependencyObject GetContainerFromObject(ItemsControl item, object obj)
        {
            // A direct child container is tried first. After that the search goes into each child
            // container in order, and the first match found is returned.
            DependencyObject dObj = item.ItemContainerGenerator.ContainerFromItem(obj);
            if (dObj == null)
            {
                if (item.Items.Count > 0)
                {
                    foreach (var i in item.Items)
                    {
                        ItemsControl dObj2 = item.ItemContainerGenerator.ContainerFromItem(i) as ItemsControl;
                        // A sibling without a generated container is passed over.
                        if (dObj2 != null)
                            dObj = GetContainerFromObject(dObj2, obj);
                        if (dObj != null)
                            break;
                    }
                }
            }
            return dObj;
        }


    }



}
