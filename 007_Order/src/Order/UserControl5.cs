using System.Windows.Controls;
using System.Windows.Data;

namespace Order
{
    /// <summary>
    /// 部位列表檢視 (UserControl4.RefreshUserControl5View 刷新)
    /// </summary>
    public class UserControl5 : UserControl
    {
        public static ListCollectionView view = null;
    }
}
