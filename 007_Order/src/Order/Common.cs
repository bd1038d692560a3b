/*
 * Holds shared state in public static collections and maps. DispatcherHelper remembers the
 * dispatcher of the thread that first calls Initialize and later runs actions on it. ExportCsv
 * walks a DataGrid's visible text columns in display order, reads each cell by reflection on the
 * column's binding path and writes a CSV file the user picks. The two order methods fill a
 * trade-API order object, map order-type codes to price fields, send it, log each field and show a
 * dialog on a negative result. Column order is saved and restored as a comma list, and
 * getColorType grades a value against a reference and limits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I4Framework;
using TCoreAPI;
using TCoreService;

namespace Order
{
    /// <summary>
    /// All members are static, so every window in the process shares one copy; the plain Dictionary
    /// and ObservableCollection members do no locking of their own.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// ObservableCollection raises CollectionChanged on each add or remove, so bound grids
        /// refresh; by default WPF rejects changes to a bound collection made from another thread,
        /// so updates belong on the UI thread, e.g. through DispatcherHelper.CheckBeginInvokeOnUI.
        /// </summary>
        public static ObservableCollection<ReportData> reportDatas = new ObservableCollection<ReportData>();
        public static ObservableCollection<ReportData> groupReportDatas = new ObservableCollection<ReportData>();
        public static ObservableCollection<PositionData> positionDatas = new ObservableCollection<PositionData>();
        //for palcesell
        public static ObservableCollection<PositionData> positionDatas2 = new ObservableCollection<PositionData>();
        public static ObservableCollection<ExerciseData> exerciseDatas = new ObservableCollection<ExerciseData>();
        public static ObservableCollection<MarginData> marginData = new ObservableCollection<MarginData>();
        public static ObservableCollection<ClosedPositionData> closedPositionDatas = new ObservableCollection<ClosedPositionData>();
        public static ObservableCollection<ClosedPositionData> closedPositionSummary = new ObservableCollection<ClosedPositionData>();
        public static string BaseCurrencyString="BaseCurrency";

        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();

        //key:GroupAccountID, value:List of real AccountID
        public static Dictionary<string, List<string>> dict_groupID_showAcc = new Dictionary<string, List<string>>();

        /// <summary>
        /// Mutable statics read by other code; defaults are 4 for each Greek-named value and 2 for
        /// IV, and any assignment changes them for every reader.
        /// </summary>
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;

        /// <summary>
        /// ConcurrentDictionary handles adds and reads from several threads without outside locks,
        /// unlike the plain Dictionary maps from reportMap on, which must be written from one
        /// thread at a time.
        /// </summary>
        public static ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        //for group id & account name
        public static ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountGroupMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();
        public static ConcurrentDictionary<string, List<string>> accountGroupDetail = new ConcurrentDictionary<string, List<string>>();
        public static Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> reportMap = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
        public static Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> groupReportMap = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();
        public static Dictionary<string, TCTradeWrapperAPILib.ADIMargin> marginMap = new Dictionary<string, TCTradeWrapperAPILib.ADIMargin>();
        public static Dictionary<string, decimal> m_dict_AccPL = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> m_dict_AccPLFuture = new Dictionary<string, decimal>();

        public static Dictionary<string, ReportData> dict_reportData = new Dictionary<string, ReportData>();
        public static Dictionary<string, ReportData> dict_groupReportData = new Dictionary<string, ReportData>();
        public static Dictionary<string, MarginData> dict_marginData = new Dictionary<string, MarginData>();

        public static Dictionary<string, decimal> m_dict_AccMVO = new Dictionary<string, decimal>();
        public static List<string> list_filter_position_symbol = new List<string>();

        public static double ColsedPositionHeight = 90;

        public enum ProductType { ALL = 0, STOCK = 1, FUTURE = 2, ALL_IN_LISTSYMBOL = 3, FUTURE_STOCK_IN_LISTSYMBOL = 4 }
        /// <summary>
        /// Values 1 to 6 line up with the case labels in NewOrderStock and NewOrderFutureOption,
        /// which take the order type as a plain int; 5 and 6 are rewritten there to stop types with
        /// Synthetic set.
        /// </summary>
        public enum OrderType { MARKET = 1, LIMIT = 2, STOP = 3, STOP_LIMIT = 4, TRAILING_MARKET = 5, TRAILING_LIMIT = 6 }
        //改單 ReplaceExecType
        public enum OrderStatus { PRICEONLY = 0, QTYONLY = 1, BOTH = 2 }

        /// <summary>
        /// Wraps one captured dispatcher so code on any thread can hand work to the thread that
        /// created the UI.
        /// </summary>
        public static class DispatcherHelper
        {
            /// <summary>
            /// Null until Initialize runs, so CheckBeginInvokeOnUI needs Initialize first; the App
            /// constructor makes that call.
            /// </summary>
            public static System.Windows.Threading.Dispatcher UIDispatcher { get; private set; }

            /// <summary>
            /// On the UI thread the action runs at once and finishes before return; from any other
            /// thread it is queued with BeginInvoke and this returns without waiting, so callers
            /// cannot count on its effects right after the call.
            /// </summary>
            public static void CheckBeginInvokeOnUI(Action action)
            {
                if (UIDispatcher.CheckAccess())
                {
                    action.Invoke();
                    return;
                }
                UIDispatcher.BeginInvoke(action);
            }

            public static void Initialize()
            {
                // Only the first call takes effect; later calls, even from another thread, keep
                // the first dispatcher.
                if (UIDispatcher != null) return;

                // CurrentDispatcher returns, creating it if needed, the dispatcher of the calling
                // thread, which is why the first call must come from the UI thread.
                UIDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            }
        }

        #region

        /// <summary>
        /// type picks how each item is read: 0 casts to MarginData, 1 to ReportData, 2 reads any
        /// object; any other value writes headers and commas but leaves every cell empty. Errors
        /// before the save dialog are logged and end the export with no file.
        /// </summary>
        public static void ExportCsv(DataGrid dataGrid,string name,int type)
        {
            try
            {

                // Header line, grown one column at a time alongside the rows.
                string cvsData = "";
                // One string per grid item, each extended by a cell per exported column, so rows
                // and header stay in step.
                List<string> allRow = new List<string>();

                for (int i = 0; i < dataGrid.Items.Count; i++)
                {
                    string newRow = "";
                    allRow.Add(newRow);
                }

                // i runs over display positions, and for each the inner loop looks for the visible
                // DataGridTextColumn at that position, so output follows the order the user sees,
                // not the Columns order. Hidden and non-text columns are never written.
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    foreach (DataGridColumn column in dataGrid.Columns)
                    {
                        DataGridTextColumn colHeader = column as DataGridTextColumn;
                        if (colHeader == null)
                            continue;

                        if (colHeader.Visibility == Visibility.Visible && colHeader.DisplayIndex == i)
                        {
                            // Position 0 gets no leading comma; every later matched position is
                            // prefixed with one, in the header and in each row.
                            if (i > 0)
                            {
                                //Add "," delimiter,which output columns will be separated by comma
                                cvsData += ",";
                            }

                            //Output header
                            cvsData += colHeader.Header;

                            int colIndex = dataGrid.Columns.IndexOf(colHeader);

                            //Output data
                            for (int j = 0; j < dataGrid.Items.Count; j++)
                            {
                                // Resumes the row text built from earlier columns.
                                string output = allRow[j];
                                if (i > 0)
                                {
                                    output += ",";
                                }
                                if (type == 0)
                                {
                                    MarginData _marginData = dataGrid.Items[j] as MarginData;
                                    Binding b = colHeader.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        string propertyPath = b.Path.Path;
                                        // The binding path is used as a plain property name, so a
                                        // nested path or a name with no matching property makes
                                        // GetProperty return null and this line throws; an item
                                        // that is not a MarginData gives a null cast and throws
                                        // too. Both end in the outer catch.
                                        var val = _marginData.GetType().GetProperty(propertyPath).GetValue(_marginData, null);
                                        if (val != null)
                                        {
                                            // Commas inside a value are stripped rather than
                                            // quoted, e.g. "1,234.50" becomes "1234.50", so the
                                            // cell does not split.
                                            output += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            // A null value adds nothing after the separator,
                                            // leaving an empty cell so later columns stay aligned.
                                            output = output ?? "";
                                        }
                                    }
                                    else
                                    {
                                        output = output ?? "";
                                    }
                                }
                                else if (type == 1)
                                {
                                    ReportData _reportData = dataGrid.Items[j] as ReportData;
                                    Binding b = colHeader.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        string propertyPath = b.Path.Path;
                                        var val = _reportData.GetType().GetProperty(propertyPath).GetValue(_reportData, null);
                                        if (val != null)
                                        {
                                            output += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            output = output ?? "";
                                        }
                                    }
                                    else
                                    {
                                        output = output ?? "";
                                    }
                                }
                                else if (type == 2)
                                {
                                    // Kept as object so any item class whose properties match the
                                    // binding paths can be exported.
                                    object _positionData = dataGrid.Items[j];
                                    Binding b = colHeader.Binding as Binding;
                                    if (b != null && b.Path != null)
                                    {
                                        string propertyPath = b.Path.Path;
                                        var val = _positionData.GetType().GetProperty(propertyPath).GetValue(_positionData, null);
                                        if (val != null)
                                        {
                                            output += val.ToString().Replace(",", "");
                                        }
                                        else
                                        {
                                            output = output ?? "";
                                        }
                                    }
                                    else
                                    {
                                        output = output ?? "";
                                    }
                                }

                                allRow[j] = output;
                            }

                            // Each display position holds at most one column, so the search stops
                            // at the first match.
                            break;
                        }
                    }
                }

                //Output to file
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Filter = "CSV File|*.csv";
                // Personal resolves to the user's documents folder.
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Title comes from the resource key, with "Export CSV" as the default text.
                sfd.Title = Func.GetResource("TradeReport.k62", "Export CSV").ToString();
                sfd.FileName = name + ".csv";
                // Cancelling returns without writing; the built text is discarded.
                if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                {
                    string filePath = "";
                    if (sfd.FileName != "")
                    {
                        filePath = sfd.FileName;
                    }
                    else
                    {
                        return;
                    }
                    try
                    {
                        // FileMode.Create replaces any existing file, and Encoding.UTF8 makes
                        // StreamWriter write a byte order mark before the header.
                        StreamWriter outFile = new StreamWriter(new FileStream(filePath, System.IO.FileMode.Create, FileAccess.ReadWrite), System.Text.Encoding.UTF8);
                        outFile.WriteLine(cvsData);


                        // One line per grid item in the grid's current item order, so a sort
                        // applied in the grid carries into the file.
                        for (int i = 0; i < allRow.Count; i++)
                        {
                            outFile.WriteLine(allRow[i]);
                        }

                        // Close flushes the buffered text to disk.
                        outFile.Close();
                    }
                    catch (Exception ex)
                    {
                        // Write failures, e.g. a file held open by another program, are shown to
                        // the user instead of being logged like the errors above.
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Price and StopPrice arrive as text and are converted per symbol by Util.ConvertToTrade
        /// only when the order type uses them; Side, OrderType and TimeInForce are raw trade-API
        /// codes.
        /// </summary>
        public static void NewOrderStock(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce)
        {
            try
            {
                // An empty account or broker sends nothing and reports nothing; a null value is
                // not equal to "" and goes on.
                if (Account == "" || BrokerID == "")
                    return;

                TCTradeWrapperAPILib.NOPStock nop = new TCTradeWrapperAPILib.NOPStock();

                nop.Symbol = Symbol;
                nop.BrokerID = BrokerID;
                nop.Account = Account;
                nop.OrderQty = Qty;
                // UserKey1 carries Member.MemberID and UserKey3 the fixed tag "OrderTicket".
                nop.UserKey1 = Member.MemberID;
                nop.UserKey3 = "OrderTicket";
                nop.TimeInForce = TimeInForce;
                nop.OrderType = OrderType;
                // Codes 1 to 4 go out as given, with Synthetic 0 for the two stop types; 5 and 6
                // are sent as Stop or StopLimit with Synthetic 1; 20 to 24 only zero the price.
                // For example OrderType 6 with StopPrice "10.5" and Price "10.6" leaves as
                // NOrderType_StopLimit, Synthetic 1, both prices converted. Any other code leaves
                // Price, StopPrice and Synthetic at the object's defaults.
                switch (OrderType)
                {
                    case 1:
                        nop.Price = 0.ToString();
                        break;
                    case 2:
                        nop.Price = Util.ConvertToTrade(Symbol, Price).ToString();
                        break;
                    case 3:
                        nop.Synthetic = 0;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = 0.ToString();
                        break;
                    case 4:
                        nop.Synthetic = 0;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = Util.ConvertToTrade(Symbol, Price).ToString();
                        break;
                    case 5:
                        nop.OrderType = (int)NewOrderOrderType.NOrderType_Stop;
                        nop.Synthetic = 1;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = 0.ToString();
                        break;
                    case 6:
                        nop.OrderType = (int)NewOrderOrderType.NOrderType_StopLimit;
                        nop.Synthetic = 1;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = Util.ConvertToTrade(Symbol, Price).ToString();
                        break;
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        nop.Price = 0.ToString();
                        break;
                }

                string jsonMSG = "";
                nop.Side = Side;
                // A side other than Buy or Sell leaves the text blank, giving e.g. " Qty=10".
                if (Side == (int)NewOrderSide.NOS_Buy)
                { jsonMSG = "Buy"; }
                else if (Side == (int)NewOrderSide.NOS_Sell)
                { jsonMSG = "Sell"; }
                jsonMSG = jsonMSG + " Qty=" + Qty;

                // UserKey2 holds compact JSON such as {"MSG":"Buy Qty=100"}; Formatting.None drops
                // the whitespace.
                JObject jo = new JObject();
                jo["MSG"] = jsonMSG;
                nop.UserKey2 = jo.ToString(Formatting.None);


                // With no trade API object the order is dropped without a log line or dialog.
                if (ToggleButtons.TradeAPI != null)
                {
                    int ret = ToggleButtons.TradeAPI.NewOrder2((byte)ADIProductType.PRODUCT_STOCK, nop);
                    // Every field is converted with ToString, so a null string field throws here
                    // and the outer catch logs that exception instead of this line.
                    Func.SystemLogger(Define.LogStatus.Message, Application.Current, "[New Order] ret=" + ret
                        + " ●[Symbol]" + nop.Symbol.ToString()
                        + " ●[BrokerID]" + nop.BrokerID.ToString()
                        + " ●[Account]" + nop.Account.ToString()
                        + " ●[OrderQty]" + nop.OrderQty.ToString()
                        + " ●[UserKey1]" + nop.UserKey1.ToString()
                        + " ●[UserKey2]" + nop.UserKey2.ToString()
                        + " ●[UserKey3]" + nop.UserKey3.ToString()
                        + " ●[Side]" + nop.Side.ToString()
                        + " ●[OrderType]" + nop.OrderType.ToString()
                        + " ●[TimeInForce]" + nop.TimeInForce.ToString()
                        + " ●[Price]" + nop.Price.ToString()
                        + " ●[StopPrice]" + nop.StopPrice.ToString()
                        + " ●[ExtCommands]" + nop.ExtCommands.ToString()
                        + " ●[Synthetic]" + nop.Synthetic.ToString()
                        );

                    // A negative return is an error code; Util.GetNewOrderErrorMsg turns it into
                    // the text shown.
                    if (ret < 0)
                    {
                        // The quote API gives a readable symbol name for the dialog, while the log
                        // keeps the raw symbol.
                        String symbol = ((TCQuoteWrapperAPILib.ITCQuoteAPIEx)ConnectChecker.QuoteAPI).GetSymbolName(nop.Symbol);
                        String errMsg = Util.GetNewOrderErrorMsg(ret);

                        Func.SystemLogger(Define.LogStatus.Message, Application.Current, "[New Order] error message = " + errMsg + " symbol = " + nop.Symbol);
                        // ShowDialog is modal and blocks until closed, and WPF windows need the UI
                        // thread, so this path must run there.
                        DialogWindow dgw = new DialogWindow((int)DialogWindow._DialogWindowType.OrderError, true, "", "");
                        dgw.Owner = Prop.MainWindow;
                        dgw.text1.Text = errMsg + Environment.NewLine + "(" + symbol + ")";
                        dgw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Same flow as NewOrderStock, with PositionEffect, SlicedType and DiscloseQty copied onto
        /// the order unchanged and the product sent as PRODUCT_FUTOPT.
        /// </summary>
        public static void NewOrderFutureOption(string BrokerID, string Account, string Symbol, int Side, int Qty, string Price, string StopPrice, int OrderType, int TimeInForce,int PositionEffect,int SlicedType,int DiscloseQty)
        {
            try
            {
                if (Account == "" || BrokerID == "")
                    return;

                TCTradeWrapperAPILib.NOPFutOpt nop = new TCTradeWrapperAPILib.NOPFutOpt();

                nop.Symbol = Symbol;
                nop.BrokerID = BrokerID;
                nop.Account = Account;
                nop.OrderQty = Qty;
                nop.UserKey1 = Member.MemberID;
                nop.UserKey3 = "OrderTicket";
                nop.TimeInForce = TimeInForce;
                nop.PositionEffect = PositionEffect;
                nop.OrderType = OrderType;
                nop.SlicedType = SlicedType;
                nop.DiscloseQty = DiscloseQty;
                // Same code mapping as in NewOrderStock; a change to one switch has to be made in
                // both to keep stock and futures orders alike.
                switch (OrderType)
                {
                    case 1:
                        nop.Price = 0.ToString();
                        break;
                    case 2:
                        nop.Price = Util.ConvertToTrade(Symbol, Price).ToString();
                        break;
                    case 3:
                        nop.Synthetic = 0;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = 0.ToString();
                        break;
                    case 4:
                        nop.Synthetic = 0;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = Util.ConvertToTrade(Symbol, Price).ToString();
                        break;
                    case 5:
                        nop.OrderType = (int)NewOrderOrderType.NOrderType_Stop;
                        nop.Synthetic = 1;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = 0.ToString();
                        break;
                    case 6:
                        nop.OrderType = (int)NewOrderOrderType.NOrderType_StopLimit;
                        nop.Synthetic = 1;
                        nop.StopPrice = Util.ConvertToTrade(Symbol, StopPrice).ToString();
                        nop.Price = Util.ConvertToTrade(Symbol, Price).ToString();
                        break;
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        nop.Price = 0.ToString();
                        break;
                }

                string jsonMSG = "";
                nop.Side = Side;
                if (Side == (int)NewOrderSide.NOS_Buy)
                { jsonMSG = "Buy"; }
                else if (Side == (int)NewOrderSide.NOS_Sell)
                { jsonMSG = "Sell"; }
                jsonMSG = jsonMSG + " Qty=" + Qty;

                JObject jo = new JObject();
                jo["MSG"] = jsonMSG;
                nop.UserKey2 = jo.ToString(Formatting.None);

                // As for stock orders, a null TradeAPI drops the order without any log line.
                if (ToggleButtons.TradeAPI != null)
                {

                    int ret = ToggleButtons.TradeAPI.NewOrder2((byte)ADIProductType.PRODUCT_FUTOPT, nop);
                    // TouchPrice, TouchField, TouchCondition, GroupType and GroupID are never set
                    // in this method, so the log shows the object's defaults for them.
                    Func.SystemLogger(Define.LogStatus.Message, Application.Current, "[New Order] ret=" + ret
                        + " ●[Symbol]" + nop.Symbol.ToString()
                        + " ●[BrokerID]" + nop.BrokerID.ToString()
                        + " ●[Account]" + nop.Account.ToString()
                        + " ●[OrderQty]" + nop.OrderQty.ToString()
                        + " ●[UserKey1]" + nop.UserKey1.ToString()
                        + " ●[UserKey2]" + nop.UserKey2.ToString()
                        + " ●[UserKey3]" + nop.UserKey3.ToString()
                        + " ●[Side]" + nop.Side.ToString()
                        + " ●[OrderType]" + nop.OrderType.ToString()
                        + " ●[PositionEffect]" + nop.PositionEffect.ToString()
                        + " ●[TimeInForce]" + nop.TimeInForce.ToString()
                        + " ●[Price]" + nop.Price.ToString()
                        + " ●[StopPrice]" + nop.StopPrice.ToString()
                        + " ●[TouchPrice]" + nop.TouchPrice.ToString()
                        + " ●[TouchField]" + nop.TouchField.ToString()
                        + " ●[TouchCondition]" + nop.TouchCondition.ToString()
                        + " ●[GroupType]" + nop.GroupType.ToString()
                        + " ●[GroupID]" + nop.GroupID.ToString()
                        + " ●[ExtCommands]" + nop.ExtCommands.ToString()
                        + " ●[Synthetic]" + nop.Synthetic.ToString()
                        + " ●[SlicedType]" + nop.SlicedType.ToString()
                        + " ●[DiscloseQty]" + nop.DiscloseQty.ToString()
                        );

                    // Same error path as NewOrderStock: message from the return code, symbol name
                    // from the quote API, modal dialog over the main window.
                    if (ret < 0)
                    {
                        String symbol = ((TCQuoteWrapperAPILib.ITCQuoteAPIEx)ConnectChecker.QuoteAPI).GetSymbolName(nop.Symbol);
                        String errMsg = Util.GetNewOrderErrorMsg(ret);

                        Func.SystemLogger(Define.LogStatus.Message, Application.Current, "[New Order] error message = " + errMsg + " symbol = " + nop.Symbol);
                        DialogWindow dgw = new DialogWindow((int)DialogWindow._DialogWindowType.OrderError, true, "", "");
                        dgw.Owner = Prop.MainWindow;
                        dgw.text1.Text = errMsg + Environment.NewLine + "(" + symbol + ")";
                        dgw.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion
        #region DataGrid Columns
        /// <summary>
        /// Reads the comma list saved under param by SaveDataGridColumnInfo; entry i becomes the
        /// DisplayIndex of Columns[i]. For "2,0,1" the first column moves to position 2, the second
        /// to 0 and the third to 1.
        /// </summary>
        public static void RestoreDataGridColumnInfo(DataGrid dg, string param, object obj)
        {
            try
            {
                // A missing property defaults to "", which splits into one empty entry and changes
                // nothing.
                string[] displayIdxArr = Func.GetAppCommonProperty(param, "").ToString().Split(new char[] { ',' });

                for (int i = 0; i < displayIdxArr.Length; i++)
                {
                    // Empty entries are skipped and entries past the column count are ignored, so
                    // a list saved for a grid with more columns still applies to the leading ones.
                    if (displayIdxArr[i] != "" && i < dg.Columns.Count)
                    {
                        // A non-number or an index outside the column range throws here; the catch
                        // logs it and the remaining entries are not applied.
                        dg.Columns[i].DisplayIndex = int.Parse(displayIdxArr[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, obj, ex.Message);
                Func.SystemLogger(Define.LogStatus.Exception, obj, ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores each column's DisplayIndex in Columns order, the same order
        /// RestoreDataGridColumnInfo reads, e.g. "2,0,1", then sends SAVE_CONFIG naming param.
        /// </summary>
        public static void SaveDataGridColumnInfo(DataGrid dg, string param, object obj)
        {
            try
            {
                List<int> displayIdxList = new List<int>();

                foreach (DataGridColumn dgc in dg.Columns)
                {
                    displayIdxList.Add(dgc.DisplayIndex);
                }

                Func.SetAppCommonProperty(param, string.Join(",", displayIdxList.ToArray()));
                Func.SendMessage(obj, Define.MessageType.SAVE_CONFIG, null, param);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, obj, ex.Message);
                Func.SystemLogger(Define.LogStatus.Exception, obj, ex.StackTrace);
            }
        }
        #endregion

        #region
        /// <summary>
        /// Returns a color code: 0 neutral, 1 above reference, 2 below, and for type 1 also 3 at or
        /// above upper and 4 at or below lower. Type 2 and any other type value always give 0.
        /// </summary>
        public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            // long.MinValue marks a missing value and gives 0 before any other test.
            if (value == long.MinValue)
                return 0;

            // When either limit is 0 or missing, type 1 falls back to the plain reference
            // comparison of type 0.
            if (upper == 0 || lower == 0 || upper == long.MinValue || lower == long.MinValue)
                type = 0;

            if (type == 0)
            {
                // A value of 0 counts as neutral even when it differs from the reference.
                if (value == 0)
                {
                    return 0;
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else if (value < reference)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
            else if (type == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                else if (value == reference)
                {
                    return 0;
                }
                else if (value >= upper)
                {
                    return 3;
                }
                else if (value <= lower)
                {
                    return 4;
                }
                else if (value > reference)
                {
                    return 1;
                }
                else if (value < reference)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
            else if (type == 2)
            {
                return 0;
            }
            else
            {
                return 0;
            }
        }
        #endregion
    }
}
