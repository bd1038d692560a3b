/*
 * Style selectors for grouped grid rows. The first always returns GroupItemStyle1. The second
 * returns GroupItemStyle2 only for a group whose name is stored in IsExpandConverter.dict as
 * false, so unknown groups get the expanded style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Order.Converter;

namespace Order
{
    /// <summary>
    /// 群組樣式: 取用控制項資源 GroupItemStyle1
    /// </summary>
    public class GroupItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            return ((FrameworkElement)container).TryFindResource("GroupItemStyle1") as Style;
        }
    }

    /// <summary>
    /// 群組樣式: 依 IsExpandConverter.dict 記住的展開狀態選 GroupItemStyle1(展開) 或 GroupItemStyle2(收合)
    /// </summary>
    public class GroupItemStyleSelector2 : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            CollectionViewGroup group = item as CollectionViewGroup;
            bool expand;
            // The group name is compared as a string, so it must match the dictionary key exactly.
            // TryFindResource gives null if the style is not found.
            if (group != null && group.Name != null && IsExpandConverter.dict.TryGetValue(group.Name.ToString(), out expand) && !expand)
                return ((FrameworkElement)container).TryFindResource("GroupItemStyle2") as Style;
            return ((FrameworkElement)container).TryFindResource("GroupItemStyle1") as Style;
        }
    }
}
