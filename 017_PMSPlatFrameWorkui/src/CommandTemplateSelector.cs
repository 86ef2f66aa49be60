/*
 * Chooses the item template for a toolbar entry. BarButtonInfo items that are also
 * GroupBarButtonInfo get SubItemTemplate, and other BarButtonInfo items get ItemTemplate. Anything
 * else returns null.
 */
using System.Windows;
using System.Windows.Controls;

namespace PMSPlatFrameWork.ui
{
    public class CommandTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SubItemTemplate { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is PMSActons.ViewModel.BarButtonInfo)
            {
                if (item is PMSActons.ViewModel.GroupBarButtonInfo)
                    return SubItemTemplate;
                return ItemTemplate;
            }
            return null;
        }
    }
}
