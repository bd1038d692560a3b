using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;

namespace Order
{
    /// <summary>
    /// 履約: 該部位的履約申請及狀態 (Common.exerciseDatas, 由 ToggleButtons 依 ACCOUNT_DATA_TYPE_EXERCISE_STATUS 填入)
    /// </summary>
    public class ExerciseWindow : Window
    {
        public ExerciseWindow(PositionData pdata)
        {
            Title = Func.GetResource("ExerciseWindow.k01", "Exercise").ToString() + " " + pdata.ProductName;
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Width = 700;
            Height = 300;
            // The filter keeps only rows matching this position on broker, account and symbol. A
            // row whose broker, account or symbol changes afterwards is not filtered again.
            ListCollectionView view = new ListCollectionView(Common.exerciseDatas);
            view.Filter = item => { ExerciseData d = (ExerciseData)item; return d.BrokerID == pdata.BrokerID && d.Account == pdata.Account && d.Symbol == pdata.Symbol; };
            Content = new DataGrid { ItemsSource = view, IsReadOnly = true };
        }
    }
}
