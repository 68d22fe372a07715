using System;
using System.Windows.Controls;

namespace WpfMediaEventOrganizer.Utilities
{
    public static class TreeViewHelper
    {
        /// <summary>
        /// Expands the tree view so all child nodes are shown
        /// </summary>
        /// <param name="treeView"></param>
        public static void ExpandAll(TreeView treeView)
        {
            ExpandSubContainers(treeView);
        }

        private static void ExpandSubContainers(ItemsControl parentContainer)
        {
            foreach(object item in parentContainer.Items)
            {
                // Only items whose container is already generated are expanded; the others are
                // skipped.
                var currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                // found a container, expand and look for child containers
                if (currentContainer != null && currentContainer.Items.Count > 0)
                {
                    // Expanding makes the item generate its child containers, which may happen
                    // later.
                    currentContainer.IsExpanded = true;

                    // if the container has not been generated,
                    // set up to expand the subitems when it has:
                    if (currentContainer.ItemContainerGenerator.Status
                        != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        // Once generation finishes, the walk continues one level down and the
                        // handler removes itself.
                        EventHandler expandWhenGenerated = null;
                        expandWhenGenerated = delegate
                        {
                            if (currentContainer.ItemContainerGenerator.Status
                                == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                            {
                                currentContainer.ItemContainerGenerator.StatusChanged -= expandWhenGenerated;
                                ExpandSubContainers(currentContainer);
                            }
                        };
                        currentContainer.ItemContainerGenerator.StatusChanged += expandWhenGenerated;
                    }
                    // otherwise expand the sub-containers:
                    else
                        ExpandSubContainers(currentContainer);
                }
            }
        }
    }
}
