// Stands in for the platform's CommonControl module: its MainControl, which 007 only creates.
using System.Windows.Controls;

namespace CommonControl
{
    public class MainControl : UserControl
    {
        public MainControl(bool flag1, bool flag2) { }
    }
}
