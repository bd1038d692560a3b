/*
 * A dialog for choosing the group-by columns of the parent report grid, kept as one window that is
 * hidden rather than closed. Each time it becomes visible, it rebuilds one checkbox per bound text
 * column, checked if the header is in parent.group_list. OK passes the checked binding paths and
 * headers, in column order, to parent.SetGroup and then hides the window.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;

namespace Order
{
    /// <summary>
    /// 回報群組設定: 勾選欄位後呼叫 parent.SetGroup
    /// </summary>
    public class SetGroupWindow : Window
    {
        /// <summary>
        /// Holds the last constructed instance. Because closing is cancelled, that window object
        /// stays alive to be shown again.
        /// </summary>
        public static SetGroupWindow self = null;
        public UserControl2 parent;
        StackPanel stackPanel_fields = new StackPanel { Margin = new Thickness(12) };

        public SetGroupWindow()
        {
            self = this;
            Title = Func.GetResource("SetGroupWindow.k01", "Group").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button btn_ok = new Button { Content = Func.GetResource("OrderManager.DialogWindow.k01").ToString(), IsDefault = true, MinWidth = 80, Margin = new Thickness(6) };
            btn_ok.Click += btn_ok_Click;
            Content = new StackPanel { Children = { stackPanel_fields, btn_ok } };
            // parent must be set before the window is first shown, because FillFields reads
            // parent's grid and group list.
            IsVisibleChanged += (s, e) => { if (IsVisible) FillFields(); };
        }

        private void FillFields()
        {
            stackPanel_fields.Children.Clear();
            foreach (DataGridTextColumn col in parent.myDataGrid.Columns.OfType<DataGridTextColumn>())
            {
                Binding b = col.Binding as Binding;
                // Tag keeps the binding path for SetGroup and Content keeps the header. Columns
                // without a Binding or a header are left out.
                if (b != null && col.Header != null)
                    stackPanel_fields.Children.Add(new CheckBox { Content = col.Header.ToString(), Tag = b.Path.Path, Margin = new Thickness(2), IsChecked = parent.group_list.Contains(col.Header.ToString()) });
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            List<CheckBox> list = stackPanel_fields.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).ToList();
            parent.SetGroup(list.Select(c => c.Tag.ToString()).ToList(), list.Select(c => c.Content.ToString()).ToList());
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window reusable. Showing it again
            // refills the checkboxes.
            e.Cancel = true;
            Hide();
        }
    }
}
