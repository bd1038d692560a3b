/*
 * Order confirmation dialog owned by the main window. SubTitle sets both the subtitle text and the
 * window title. Rows are appended with AddData, RecalculateLayout refits the window, and OK sets
 * DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace KeyTrader.Trade
{
    public partial class OrderConfirmWindow : Window
    {
        public OrderConfirmWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        public string SubTitle { get { return TextSubTitle.Text; } set { TextSubTitle.Text = value; Title = value; } }

        // 樣式代碼: Header 標題, Data 一般, Buy 買(紅), Sell 賣(綠)
        public void AddData(string title, string value, string titleStyle, string titleTextStyle, string valueStyle, string valueTextStyle)
        {
            // The new row index is the current row count: the first call uses row 0, with the
            // title in column 0 and the value in column 1.
            int row = GridData.RowDefinitions.Count;
            GridData.RowDefinitions.Add(new RowDefinition());
            AddCell(title, titleStyle, row, 0);
            AddCell(value, valueStyle, row, 1);
        }

        private void AddCell(string text, string style, int row, int col)
        {
            TextBlock tb = new TextBlock { Text = text, Margin = new Thickness(4, 2, 4, 2) };
            // Any other style, including Data, keeps the default text look.
            if (style == "Header") tb.FontWeight = FontWeights.Bold;
            else if (style == "Buy") tb.Foreground = Brushes.Red;
            else if (style == "Sell") tb.Foreground = Brushes.Green;
            Grid.SetRow(tb, row);
            Grid.SetColumn(tb, col);
            GridData.Children.Add(tb);
        }

        public void RecalculateLayout()
        {
            // Reassigning SizeToContent makes the window fit the rows added so far.
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
