/*
 * Detail panel that shows a DataTable as one NAME：VALUE line per row, replacing the previous lines
 * on each setPopData call.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TechOrder2
{
    /// <summary>
    /// 委託/成交明細 (BaseItem.M_MSG): 顯示 CreatePopTable 的 NAME/VALUE
    /// </summary>
    public class MsgControl : UserControl
    {
        StackPanel panel = new StackPanel();

        public MsgControl()
        {
            Content = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Padding = new Thickness(4), Child = panel };
        }

        public void setPopData(DataTable table)
        {
            panel.Children.Clear();
            // A null table leaves the panel empty.
            if (table == null) return;
            foreach (DataRow row in table.Rows)
            {
                // Rows without a NAME are skipped, and a missing VALUE prints as empty text.
                if (row["NAME"] != DBNull.Value)
                    panel.Children.Add(new TextBlock { Text = row["NAME"] + "：" + row["VALUE"] });
            }
        }
    }
}
