/*
 * Connects a WPF account panel to the trade and quote APIs and keeps static, shared caches of
 * accounts, margin rows, position rows and order reports in step with the APIs' callbacks.
 * Account-list callbacks rebuild the account maps and the combo box, then prune rows that belong
 * to accounts no longer listed. Margin, position and real-time position callbacks create or update
 * rows keyed by broker and account, and execution-report callbacks fill the report list. Quote
 * ticks for subscribed symbols refresh the matching position rows' prices, market value and profit
 * and loss, which CalculatePL then rolls up into that account's margin row. Changing the selected
 * account resubscribes quotes and broadcasts the choice by framework message, and the static
 * PlaceFutureOptionOrder sends a confirmed order for that account.
 */
using I4Framework;
using KeyTrader.Defines;
using MarginData = Order.MarginData;
using ReportData = Order.ReportData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace KeyTrader.Trade
{
    /// <summary>
    /// AccountManager.xaml 的互動邏輯
    /// </summary>
    public partial class AccountManager : UserControl
    {
        /// <summary>
        /// Marker for an integer field the API left unset; the position handlers compare today and
        /// yesterday long and short quantities against it and count a marked side as zero.
        /// </summary>
        public static int INT_NO_VALUE = int.MinValue;

        // 帳戶資料類型
        private const int ACCOUNT_DATA_TYPE_ACCOUNT = 1;
        /// <summary>
        /// Data-type codes passed to QueryAccountData and received as dataType in
        /// TradeAPI_OnAccountUpdate, whose switch branches on exactly these account, margin,
        /// position and real-time position values.
        /// </summary>
        private const int ACCOUNT_DATA_TYPE_MARGIN = 5;
        private const int ACCOUNT_DATA_TYPE_POSITION = 6;
        private const int ACCOUNT_DATA_TYPE_REALTIME_POSITION = 7;

        // 回報資料類型
        private const int REPORT_DATA_TYPE_EXECUTION = 0;
        /// <summary>
        /// Report-type codes for GetReportData: the execution code fetches one report by ID into an
        /// RPTExecutionReport, and the order code fetches the list of report IDs into an
        /// RPTReports.
        /// </summary>
        private const int REPORT_DATA_TYPE_ORDER = 3;

        // 交易 API
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;

        // 行情 API
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;

        // 預設幣別
        public static readonly string BaseCurrency = "Base";          // 以基幣計損益
       
        // 登入帳號標識
        public static string strSelectedAccount = "";

        // 選取的幣別
        public static string strSelectedCurrency = BaseCurrency;

        // 選取的帳號
        public static TCTradeWrapperAPILib.ADIAccount selectedAccount;

        // 登入帳號資訊表 
        public static ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> accountMap = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();

        // 回報資訊表
        public static Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> reportMap = new Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>();

        // 保證金資訊表
        public static Dictionary<string, MarginData> dict_marginData = new Dictionary<string, MarginData>();

        // 部位資訊表
        public static Dictionary<string, PositionData> dict_positionData = new Dictionary<string, PositionData>();

        // 帳號名稱表
        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();


        // 帳號資訊列表
        public static ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();

        // 回報資訊列表
        public static ObservableCollection<ReportData> reportDataList = new ObservableCollection<ReportData>();

        // 部位資訊列表
        public static ObservableCollection<PositionData> positionDataList = new ObservableCollection<PositionData>();
        // 複式部位資訊列表
        public static ObservableCollection<PositionData> mutilpositionDataList = new ObservableCollection<PositionData>();

        // 保證金資訊列表
        public static ObservableCollection<MarginData> marginDataList = new ObservableCollection<MarginData>();

        // 持倉查詢介面
        public static PosSearch pSearch = new PosSearch();


        // 已訂閱商品
        private List<string> m_subSymbolList = new List<string>();

        // 帳戶損益
        public static Dictionary<string, decimal> m_dict_AccPL = new Dictionary<string, decimal>();

        /// <summary>
        /// Every cache and list below is static, so all instances of this control and any other
        /// class share one copy; only the subscribed-symbol list belongs to the instance.
        /// </summary>
        public AccountManager()
        {
            InitializeComponent();

            // 綁定登入帳號清單
            comboAccount.ItemsSource = accountDataList;

            // Registers this control for the "KeyTrader_QueryMarginData" group, which
            // OnFrameworkMessageEx turns into a margin query for one account or for all of them.
            Func.RegisterMessage(this, "KeyTrader_QueryMarginData");
        }

        /// <summary>
        /// Each connection runs on its own new thread so the UI stays responsive. When TradeAPI is
        /// null, doTradeConnect also creates QuoteAPI and connects it; if the separate quote thread
        /// runs before QuoteAPI exists, doQuoteConnect returns without doing anything.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 交易主機連線
            if (AccountManager.TradeAPI == null)
                new System.Threading.Thread(() => doTradeConnect()).Start();

            // 行情主機連線
            if (AccountManager.QuoteAPI == null)
                new System.Threading.Thread(() => doQuoteConnect()).Start();

        }

        // 清除快取
        private void clearCache()
        {
            // Empties every account, margin, position and report cache and drops the selected
            // account, leaving the control with nothing selected. Any exception is logged and not
            // rethrown, so a partial clear is possible.
            try
            {
                accountMap.Clear();
                dict_accountName.Clear();
                accountDataList.Clear();
                // 選取的帳號=null
                selectedAccount = null;


                //溝通視窗及Tab                         
                marginDataList.Clear();
                dict_marginData.Clear();
                positionDataList.Clear();
                mutilpositionDataList.Clear();
                dict_positionData.Clear();

                reportDataList.Clear();
                reportMap.Clear();
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);

            }
        }

        /// <summary>
        /// 訂閱
        /// </summary>
        /// <param name="symbol"></param>
        private void DoSubSymbol(string symbol)
        {
            // An empty symbol, or no quote connection object yet, leaves the subscription
            // untouched.
            if (symbol == "" || QuoteAPI == null)
                return;

            // Keeps only symbols whose text after the first dot has a dot as its second character.
            // For "TC.F.X.Y" the remainder is "F.X.Y", whose second character is '.', so the
            // symbol is subscribed; a symbol such as "ABCD" has no dot, keeps its whole text, and
            // is skipped.
            string after = symbol.Substring(symbol.IndexOf(".") + 1);
            if (after[1] != '.')
                return;

            // Subscription goes through the TCoreAPI helper with the constant 1 on the shared
            // QuoteAPI; m_subSymbolList is maintained by the callers, not here.
            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
        }

        /// <summary>
        /// 退訂
        /// </summary>
        /// <param name="symbol"></param>
        private void DoUnSubSymbol(string symbol)
        {
            // Same guard and symbol-shape filter as DoSubSymbol, so a symbol that was never
            // subscribed is also never unsubscribed here.
            if (symbol == "" || QuoteAPI == null)
                return;

            string after = symbol.Substring(symbol.IndexOf(".") + 1);
            if (after[1] != '.')
                return;

            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
        }

        // 交易主機連線, 並建立行情連線物件
        private void doTradeConnect()
        {
            try
            {
                // Creates the trade API object and hooks its four callbacks before anything else.
                // Account, execution-report, report-reset and instrument updates all flow into
                // this control's handlers from this point on.
                TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                TradeAPI.OnInstrumentInfoUpdate += TradeAPI_OnInstrumentInfoUpdate;

                // The quote object is created here only when none exists. Its command-message and
                // quote-data handlers are attached before connecting, so no early message is
                // missed.
                if (QuoteAPI == null)
                {
                    QuoteAPI = new TCQuoteWrapperAPILib.TCQuoteAPIEx();
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                    doQuoteConnect();
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        // 行情主機連線
        private void doQuoteConnect()
        {
            try
            {
                // Connecting requires an existing QuoteAPI; doTradeConnect is the only place in
                // this control that creates one.
                if (QuoteAPI == null)
                    return;
                
                TCoreAPI.Quote.Connect(QuoteAPI, 0);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }


        /**
			 * KeyTrader_QueryMarginData
			 */
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            // Only the margin-query group is handled; other groups that reach this callback are
            // ignored.
            if (Group.ToString() == "KeyTrader_QueryMarginData")
            {
                // A null payload becomes an empty string, which GetMarginData reads as "query
                // every account".
                string strAccount = (MsgData == null) ? "" : MsgData.ToString();
                GetMarginData(strAccount);
                return;
            }
        }

        /// <summary>
        /// 查詢保證金資訊
        /// </summary>
        private void GetMarginData(string strAccount = "")
        {
            try
            {
                // Walks accountMap keys (Account + BrokerID). With strAccount "" every account is
                // queried, otherwise only the key equal to strAccount. Each query is a request;
                // the margin case of TradeAPI_OnAccountUpdate is the code here that reads margin
                // rows back.
                foreach (string key in accountMap.Keys)
                {
                    if (strAccount == "" || strAccount == key)
                    {
                        TCTradeWrapperAPILib.ADIAccount adiAccount = accountMap[key];
                        TradeAPI.QueryAccountData(ACCOUNT_DATA_TYPE_MARGIN, adiAccount.BrokerID, adiAccount.Account);
                    }
                }
            }
            catch (System.Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }


        /// <summary>
        /// Applies the combo box selection: unsubscribes every quote, stores the new selected
        /// account, resubscribes the symbols of that account's positions, and broadcasts the
        /// account to other pages. If the selection cannot be matched, selectedAccount is set to
        /// null and null is broadcast instead.
        /// </summary>
        private void AccountChanged()
        {
            try
            {
                //選取的帳號
                string key = comboAccount.SelectedValue.ToString();
                AccountData aData = (AccountData)comboAccount.SelectedItem;
                // accountMap keys are Account followed by BrokerID with no separator, so the
                // lookup succeeds only when the combo's SelectedValue text plus the item's
                // BrokerID gives that same string, e.g. "A1" + "B2" = "A1B2".
                key += aData.BrokerID.ToString();
                if (key != null && accountMap.ContainsKey(key))
                {
                    TCTradeWrapperAPILib.ADIAccount adiAccount = accountMap[key];
                    if (adiAccount != null)
                    {
                        // 退訂閱報價
                        List<string> removeList = m_subSymbolList.ToList();
                        foreach (string symbol in removeList)
                        {
                            DoUnSubSymbol(symbol);
                        }
                        m_subSymbolList.Clear();

                        //(newkey)account+brokerID
                        selectedAccount = adiAccount;
                        // From here the selected account is also tracked as "BrokerID-Account"
                        // (e.g. "B2-A1"), the same form as the AccMask the position callbacks
                        // receive and as the prefix of dict_positionData keys.
                        strSelectedAccount = adiAccount.BrokerID + "-" + adiAccount.Account;

                        // 訂閱報價
                        foreach (PositionData d in dict_positionData.Values)
                        {
                            // Each position of the newly selected account is subscribed once; the
                            // Contains check stops duplicate subscriptions when an account holds
                            // several rows on one symbol.
                            if (d.BrokerID + "-" + d.Account == strSelectedAccount && !m_subSymbolList.Contains(d.Symbol))
                            {
                                m_subSymbolList.Add(d.Symbol);
                                DoSubSymbol(d.Symbol);
                            }
                        }
                        
                        // Both pages receive the plain Account value here, not the broker-prefixed
                        // form.
                        Func.SendMessage(null, I4Framework.Define.MessageType.Message, adiAccount.Account, "KeyTrader_ChangeAccount");
                        Func.SendMessage(null, I4Framework.Define.MessageType.Message, adiAccount.Account, "KeyTrader_MutilPosition_ChangeAccount");
                    }
                    else
                    {
                        Func.SendMessage(null, I4Framework.Define.MessageType.Message, null, "KeyTrader_ChangeAccount");
                        Func.SendMessage(null, I4Framework.Define.MessageType.Message, null, "KeyTrader_MutilPosition_ChangeAccount");

                    }
                }
                else
                {
                    // 選取的帳號=null
                    selectedAccount = null;
                    
                    // Without a matching map entry the control forgets the selected account, so
                    // PlaceFutureOptionOrder will refuse to send until another account is chosen.
                    Func.SendMessage(null, I4Framework.Define.MessageType.Message, null, "KeyTrader_ChangeAccount");
                    Func.SendMessage(null, I4Framework.Define.MessageType.Message, null, "KeyTrader_MutilPosition_ChangeAccount");

                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        // 帳號選擇異動時
        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // All combo selection changes, including those set by code in the account-update
            // handler, go through AccountChanged.
            AccountChanged();

        }

        /// <summary>
        /// 商品資訊異動時
        /// </summary>
        private void TradeAPI_OnInstrumentInfoUpdate()
        {
            Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnInstrumentInfoUpdate]");
            // Costs are recalculated on a new background thread so the instrument-update callback
            // returns at once; exceptions are logged inside that thread.
            new System.Threading.Thread(() =>
            {
                try
                {
                    foreach (PositionData pData in positionDataList)
                    {
                        pData.CalcCost();
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            }).Start();
        }
        private void CalcPL()
        {
        }

        /// <summary>
        /// 帳戶資訊異動時
        /// </summary>
        private void DoAccountUpdate()
        {
            // Removes margin, position, multi-leg position and report rows whose account no longer
            // appears in accountMap, then reloads all reports. The work is queued on the
            // Dispatcher with BeginInvoke, so it runs after this method returns and after whatever
            // the UI thread is already doing.
            ThreadStart ts1 = (ThreadStart)(() =>
            {
                try
                {
                    foreach (MarginData my in marginDataList.ToArray())
                    {
                        // Membership is tested with the accountMap key form Account + BrokerID,
                        // while the matching dict_marginData entry uses "BrokerID-Account"; both
                        // keys are removed together so the list and the map stay in step.
                        if (!accountMap.ContainsKey(my.Account + my.BrokerID))
                        {
                            marginDataList.Remove(my);

                            string tmpkey = my.BrokerID + "-" + my.Account;
                            dict_marginData.Remove(tmpkey);
                        }
                    }

                    foreach (PositionData data in positionDataList.ToArray())
                    {
                        if (!accountMap.ContainsKey(data.Account + data.BrokerID))
                        {
                            positionDataList.Remove(data);

                            // Position keys are "BrokerID-Account" followed by the symbol, e.g.
                            // "B2-A1" + "TC.F.X.Y".
                            string tmpkey = data.BrokerID + "-" + data.Account + data.Symbol;
                            dict_positionData.Remove(tmpkey);

                            // The multi-leg list holds spread rows added by AddPositionData; a row
                            // for the same broker, account and symbol is looked up before removing
                            // from it.
                            PositionData mitem = mutilpositionDataList.FirstOrDefault(x => (x.BrokerID == data.BrokerID && x.Account == data.Account && x.Symbol == data.Symbol));
                            if (mitem != null)
                                mutilpositionDataList.Remove(data);
                        }
                    }

                    // ToArray gives a snapshot so rows can be removed from the bound collection
                    // while looping.
                    foreach (ReportData re in reportDataList.ToArray())
                    {
                        if (!accountMap.ContainsKey(re.Account + re.BrokerID))
                        {
                            reportDataList.Remove(re);
                            reportMap.Remove(re.ReportID);
                        }
                    }

                    // After pruning, the report list is rebuilt from the API rather than patched.
                    TradeAPI_OnReportReset();
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            });

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, ts1);
        }

        /// <summary>
        /// 帳戶資訊異動時
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="AccMask"></param>
        /// <param name="itemCount"></param>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                // Every account callback is logged with its type, mask and count before branching.
                Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] DataType=" + dataType + " AccMask=" + AccMask + " ItemCount=" + itemCount);

                switch (dataType)
                {
                    case ACCOUNT_DATA_TYPE_ACCOUNT:  //帳號資訊
                        Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount + " AccMask=" + AccMask);

                        //取得目前選擇的帳號之帳號
                        string selectname = "";
                        // Before the maps are rebuilt, the current selection is resolved on the UI
                        // thread with a synchronous Invoke at Send priority, so selectname holds
                        // Account + BrokerID of the old choice when the code below runs.
                        if (comboAccount.Items.Count > 0)
                        {
                            Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                            {
                                string key = comboAccount.SelectedValue.ToString();
                                AccountData aData = (AccountData)comboAccount.SelectedItem;
                                key += aData.BrokerID.ToString();
                                if (key != null)
                                {
                                    if (accountMap.ContainsKey(key))
                                    {
                                        TCTradeWrapperAPILib.ADIAccount adiAccount = accountMap[key];
                                        if (adiAccount != null)
                                        {
                                            selectname = adiAccount.Account + adiAccount.BrokerID;
                                        }
                                    }
                                }
                            }));
                        }

                        // 加入帳號資訊
                        try
                        {
                            // 清除快取
                            accountMap.Clear();
                            // Both account maps are emptied and refilled from scratch, so an
                            // account missing from this callback disappears from them.
                            dict_accountName.Clear();

                            // 逐 筆讀取帳號資料
                            Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] itemCount=" + itemCount);
                            // Rows are fetched by index 0..itemCount-1; a status other than 1
                            // skips that row, and a count of zero or less leaves the maps empty.
                            for (int i = 0; i < itemCount; i++)
                            {
                                // 初始化帳號物件
                                TCTradeWrapperAPILib.ADIAccount adiAccount = new TCTradeWrapperAPILib.ADIAccount();
                                int nStatus = TradeAPI.GetAccountData(dataType, i, "", adiAccount);
                                if (nStatus == 1)
                                {
                                    // A later row with the same Account + BrokerID overwrites an
                                    // earlier one, so each pair appears once.
                                    accountMap[adiAccount.Account + adiAccount.BrokerID] = adiAccount;
                                    dict_accountName[adiAccount.Account + adiAccount.BrokerID] = adiAccount.AccountName;
                                    Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] account = " + adiAccount.Account);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                        }

                        // The bound account list is rebuilt synchronously on the UI thread at
                        // ContextIdle priority, so the code after this call sees the new list.
                        Dispatcher.Invoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                accountDataList.Clear();
                                foreach (var item in accountMap.Keys)
                                {
                                    TCTradeWrapperAPILib.ADIAccount account = accountMap[item];
                                    // Only accounts whose Status is 2 reach the combo box; others
                                    // stay in accountMap but cannot be selected.
                                    if (account.Status == 2)          //已開啟線上單交易
                                    {
                                        AccountData aData = new AccountData(account.Account, account.AccountName, account.BrokerID, account.AccountType);
                                        accountDataList.Add(aData);
                                       
                                    }
                                }

                                //選擇之前的
                                if (selectname != "" && selectedAccount != null)
                                {
                                 
                                    // When an earlier selection existed and its account is still
                                    // present, the combo is pointed back at the first row with the
                                    // same Account, without calling AccountChanged directly.
                                    if (accountMap.ContainsKey(selectname))
                                    {
                                        AccountData account = accountDataList.First(p => p.Account == selectedAccount.Account);
                                        if (account != null)
                                            comboAccount.SelectedIndex = accountDataList.IndexOf(account);

                                    }
                                }
                                else
                                {
                                    // With no previous selection the first row is selected and
                                    // AccountChanged runs explicitly to subscribe quotes and
                                    // broadcast the account.
                                    comboAccount.SelectedIndex = 0;
                                    AccountChanged();
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }));

                        // 更新帳戶資料
                        DoAccountUpdate();

                        // 發送選取的帳號至個個功能頁
                        Func.SendMessage(null, I4Framework.Define.MessageType.Message, strSelectedAccount, "KeyTrader_ChangeAccount");
                        Func.SendMessage(null, I4Framework.Define.MessageType.Message, strSelectedAccount, "KeyTrader_MutilPosition_ChangeAccount");
                        break;

                    // Fills or updates one MarginData per broker and account. Raw amounts are
                    // scaled to display strings, open-trade equity is recomputed from cached
                    // positions, and a refresh message carrying AccMask is sent at the end.
                    case ACCOUNT_DATA_TYPE_MARGIN:
                        {
                            Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_MARGIN itemCount=" + itemCount + " AccMask=" + AccMask);
                            string strAccount = string.Empty;
                            string strBrokerID = string.Empty;
                            try
                            {
                                // When more than one row is returned, only rows whose
                                // CurrencyToClient equals the literal text "BaseCurrency" are
                                // used; a single row is used whatever its currency.
                                for (int i = 0; i < itemCount; i++)
                                {
                                    TCTradeWrapperAPILib.ADIMargin adiMargin = new TCTradeWrapperAPILib.ADIMargin();
                                    int nStatus = TradeAPI.GetAccountData(dataType, i, AccMask, adiMargin);
                                    if (nStatus != 1)
                                    {
                                        continue;
                                    }
                                    // 多幣別時只取基幣合計
                                    if (itemCount > 1 && adiMargin.CurrencyToClient != "BaseCurrency")
                                        continue;

                                    string strLoginID = adiMargin.LoginID;
                                    strAccount = adiMargin.Account;
                                    strBrokerID = adiMargin.BrokerID;

                                    MarginData tmpData = null;

                                    // Margin rows are keyed "BrokerID-Account". An existing row is
                                    // updated in place so bindings see the changes, and a new row
                                    // is registered in the map at once and added to the bound list
                                    // through a synchronous Dispatcher call.
                                    string tmpkey = strBrokerID + "-" + strAccount;
                                    if (dict_marginData.ContainsKey(tmpkey))
                                    {
                                        tmpData = dict_marginData[tmpkey];
                                    }
                                    else
                                    {
                                        tmpData = new MarginData("", strLoginID, strBrokerID, strAccount, "", "", "", "", "", "", "", "", "",
                                                    "", "", "", "", "", "", "", "", "", "");
                                        dict_marginData[tmpkey] = tmpData;
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)(() => { try { marginDataList.Add(tmpData); } catch (Exception e) { Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace); } }));
                                    }

                                    // The raw values are longs; long.MinValue marks a value as
                                    // absent and is shown as an empty string below.
                                    long BeginningBalance = adiMargin.BeginningBalance;
                                    long PreCredit = adiMargin.PreCredit;
                                    long PreMortgage = adiMargin.PreMortgage;
                                    long Mortgage = adiMargin.Mortgage;
                                    long Deposit = adiMargin.Deposit;
                                    long Withdraw = adiMargin.Withdraw;
                                    long EndingBalance = adiMargin.EndingBalance;
                                    decimal GrossPL = (decimal)adiMargin.GrossPL;
                                    long GrossOptionPL = 0;
                                    long.TryParse(adiMargin.GetItemData("GrossOptionPL"), out GrossOptionPL);
                                    decimal OpenTradeEquity = (decimal)adiMargin.OpenTradeEquity;
                                    long Commission = adiMargin.Commissions;
                                    long CurrMargin = adiMargin.CurrMargin;
                                    long FrozenMargin = adiMargin.FrozenMargin;
                                    long FrozenCommission = adiMargin.FrozenCommission;
                                    long FrozenCash = adiMargin.FrozenCash;
                                    long Credit = adiMargin.Credit;
                                    long ExcessEquity = adiMargin.ExcessEquity;
                                    long ReserveBalance = adiMargin.ReserveBalance;
                                    long WithdrawQuota = adiMargin.WithdrawQuota;
                                    long PreMargin = adiMargin.PreMargin;
                                    long OptionPremium = adiMargin.OptionPremium;
                                    long CashIn = adiMargin.CashIn;
                                    long DeliveryMargin = adiMargin.DeliveryMargin;

                                    tmpData.BrokerID = adiMargin.BrokerID;
                                    // Each amount is divided by 1,000,000 and formatted with "N".
                                    // For example, 123,456,789 becomes 123.456789 and displays as
                                    // "123.46" under a culture with two decimals and comma
                                    // grouping.
                                    tmpData.BeginningBalance = (BeginningBalance == long.MinValue) ? "" : ((decimal)BeginningBalance / 1000000).ToString("N");
                                    tmpData.PreCredit = (PreCredit == long.MinValue) ? "" : ((decimal)PreCredit / 1000000).ToString("N");
                                    tmpData.PreMortgage = (PreMortgage == long.MinValue) ? "" : ((decimal)PreMortgage / 1000000).ToString("N");
                                    tmpData.Mortgage = (Mortgage == long.MinValue) ? "" : ((decimal)Mortgage / 1000000).ToString("N");
                                    tmpData.Deposit = (Deposit == long.MinValue) ? "" : ((decimal)Deposit / 1000000).ToString("N");
                                    tmpData.Withdraw = (Withdraw == long.MinValue) ? "" : ((decimal)Withdraw / 1000000).ToString("N");
                                    tmpData.EndingBalance = (EndingBalance == long.MinValue) ? "" : ((decimal)EndingBalance / 1000000).ToString("N");
                                    tmpData.GrossPL = (GrossPL == (decimal)long.MinValue) ? "" : (GrossPL / 1000000).ToString("N");
                                    tmpData.GrossOptionPL = (GrossOptionPL == long.MinValue) ? "" : ((decimal)GrossOptionPL / 1000000).ToString("N");
                                    tmpData.OpenTradeEquity = (OpenTradeEquity == (decimal)long.MinValue) ? "" : (OpenTradeEquity / 1000000).ToString("N");
                                    tmpData.Commission = (Commission == long.MinValue) ? "" : ((decimal)Commission / 1000000).ToString("N");
                                    tmpData.CurrMargin = (CurrMargin == long.MinValue) ? "" : ((decimal)CurrMargin / 1000000).ToString("N");
                                    tmpData.FrozenMargin = (FrozenMargin == long.MinValue) ? "" : ((decimal)FrozenMargin / 1000000).ToString("N");
                                    tmpData.FrozenCommission = (FrozenCommission == long.MinValue) ? "" : ((decimal)FrozenCommission / 1000000).ToString("N");
                                    tmpData.FrozenCash = (FrozenCash == long.MinValue) ? "" : ((decimal)FrozenCash / 1000000).ToString("N");
                                    tmpData.Credit = (Credit == long.MinValue) ? "" : ((decimal)Credit / 1000000).ToString("N");
                                    tmpData.ExcessEquity = (ExcessEquity == long.MinValue) ? "" : ((decimal)ExcessEquity / 1000000).ToString("N");
                                    tmpData.ReserveBalance = (ReserveBalance == long.MinValue) ? "" : ((decimal)ReserveBalance / 1000000).ToString("N");
                                    tmpData.WithdrawQuota = (WithdrawQuota == long.MinValue) ? "" : ((decimal)WithdrawQuota / 1000000).ToString("N");
                                    tmpData.PreMargin = (PreMargin == long.MinValue) ? "" : ((decimal)PreMargin / 1000000).ToString("N");
                                    tmpData.DeliveryMargin = (DeliveryMargin == long.MinValue) ? "" : ((decimal)DeliveryMargin / 1000000).ToString("N");
                                    tmpData.CurrencyToClient = adiMargin.CurrencyToClient;
                                    tmpData.CurrencyToSystem = adiMargin.CurrencyToSystem;
                                    tmpData.OptionPremium = (OptionPremium == long.MinValue) ? "" : ((decimal)OptionPremium / 1000000).ToString("N");
                                    // Risk comes from the "MarginLevel" item as text: an empty
                                    // text or one equal to long.MinValue gives "0.00%", otherwise
                                    // a percent sign is appended, e.g. "12.5" becomes "12.5%".
                                    tmpData.Risk = adiMargin.GetItemData("MarginLevel");
                                    if (tmpData.Risk.Length < 1 || decimal.Parse(tmpData.Risk) == (decimal)long.MinValue)
                                        tmpData.Risk = "0.00%";
                                    else
                                        tmpData.Risk = tmpData.Risk + "%";
                                    tmpData.CashIn = (CashIn == long.MinValue) ? "" : ((decimal)CashIn / 1000000).ToString("N");

                                    // The API's OpenTradeEquity was already stored above; from
                                    // here it is replaced by the sum over this account's cached
                                    // positions.
                                    OpenTradeEquity = 0;
                                    decimal fOpenTradeEquity = 0;
                                    decimal oOpenTradeEquity = 0;

                                    // For each of the account's positions, PL is converted to the
                                    // system currency when an exchange rate above zero is found
                                    // (otherwise used as is) and added to the total. "TC.F."
                                    // symbols also add to the futures total, and "TC.O." symbols
                                    // add their market value to the options total.
                                    foreach (PositionData p in dict_positionData.Values)
                                    {
                                        if (p.BrokerID == tmpData.BrokerID && p.Account == tmpData.Account)
                                        {
                                            decimal exchange_rate = 0;
                                            decimal.TryParse(TCoreAPI.Util.GetCurrencyExchangeRate(p.Currency + "/" + tmpData.CurrencyToSystem), out exchange_rate);
                                            decimal tmp_PL = 0;
                                            if (p.PL != null && p.PL.Length > 0 && decimal.TryParse(p.PL, out tmp_PL))
                                            {
                                                if (exchange_rate > 0)
                                                    tmp_PL *= exchange_rate;
                                                OpenTradeEquity += tmp_PL; // PL(未平倉損益)
                                                if (p.Symbol.IndexOf("TC.F.") == 0)
                                                    fOpenTradeEquity += tmp_PL; // 期貨未平倉損益
                                            }
                                            tmp_PL = 0;
                                            if (p.Symbol.IndexOf("TC.O.") == 0 && p.MarketValue != null && p.MarketValue.Length > 0 && decimal.TryParse(p.MarketValue, out tmp_PL))
                                            {
                                                if (exchange_rate > 0)
                                                    tmp_PL *= exchange_rate;
                                                oOpenTradeEquity += tmp_PL;  // 選擇權市值
                                            }
                                        }
                                    }

                                    // Both totals are formatted with "N", so they overwrite the
                                    // scaled API value with the position-based figure.
                                    tmpData.OpenTradeEquity = OpenTradeEquity.ToString("N");
                                    tmpData.OpenTradeEquityFuture = fOpenTradeEquity.ToString("N");

                                    decimal f_GrossPL = 0;
                                    decimal.TryParse(tmpData.GrossPL, out f_GrossPL);

                                    // decimal.TryParse accepts the thousands separators that "N"
                                    // adds, so a GrossPL of "1,000.00" plus a futures open PL of
                                    // 250 gives "1,250.00"; an empty GrossPL parses as zero.
                                    tmpData.FutureTodayPL = (f_GrossPL + fOpenTradeEquity).ToString("N");

                                    decimal tdata = 0;
                                    decimal.TryParse(tmpData.Dynamic, out tdata);

                                    // MarketValue is the row's Dynamic amount plus the options
                                    // market value, e.g. 100,000 + 2,500 = 102,500.
                                    decimal new_dyn = tdata + oOpenTradeEquity;
                                    tmpData.MarketValue = new_dyn.ToString("N");

                                    // RefRisk is CurrMargin as a percentage of that market value,
                                    // e.g. 5,000 / 100,000 × 100 = "5.00%"; an empty CurrMargin
                                    // gives "0.00%".
                                    double ex_data = string.IsNullOrWhiteSpace(tmpData.CurrMargin) ? 0 : Convert.ToDouble(tmpData.CurrMargin) / Convert.ToDouble(new_dyn) * 100;

                                    tmpData.RefRisk = ex_data.ToString("F2") + "%";

                                    tmpData.CalExcessEquity();
                                 
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Message, this,
                                        "[Update Margin Data] ●[BeginningBalance]" + tmpData.BeginningBalance +
                                        " ●[PreCredit]" + (tmpData.PreCredit) +
                                        " ●[PreMortgage]" + tmpData.PreMortgage +
                                        " ●[Mortgage]" + tmpData.Mortgage +
                                        " ●[Deposit]" + tmpData.Deposit +
                                        " ●[Withdraw]" + tmpData.Withdraw +
                                        " ●[EndingBalance]" + tmpData.EndingBalance +
                                        " ●[GrossPL]" + tmpData.GrossPL +
                                        " ●[GrossOptionPL]" + tmpData.GrossOptionPL +
                                        " ●[OpenTradeEquity]" + tmpData.OpenTradeEquity +
                                        " ●[Commission]" + tmpData.Commission +
                                        " ●[CurrMargin]" + tmpData.CurrMargin +
                                        " ●[FrozenMargin]" + tmpData.FrozenMargin +
                                        " ●[FrozenCommission]" + tmpData.FrozenCommission +
                                        " ●[FrozenCash]" + tmpData.FrozenCash +
                                        " ●[Credit]" + tmpData.Credit +
                                        " ●[ExcessEquity]" + tmpData.ExcessEquity +
                                        " ●[ReserveBalance]" + tmpData.ReserveBalance +
                                        " ●[WithdrawQuota]" + tmpData.WithdrawQuota +
                                        " ●[PreMargin]" + tmpData.PreMargin +
                                         " ●[CurrencyToClient]" + adiMargin.CurrencyToClient +
                                        " ●[CurrencyToSystem]" + adiMargin.CurrencyToSystem +
                                        " ●[OptionPremium]" + adiMargin.OptionPremium +
                                         " ●[MarginLevel]" + tmpData.Risk);
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                            }

                            // Sent after the loop, so listeners refresh once per callback, with
                            // AccMask telling them which account changed.
                            Func.SendMessage(this, Define.MessageType.Message, AccMask, "KeyTrader_Margin_RefreshData");
                        }
                        break;

                    case ACCOUNT_DATA_TYPE_POSITION:
                        {
                            Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_POSITION itemCount=" + itemCount + " AccMask=" + AccMask);
                            // A position callback without an account mask is ignored.
                            if (AccMask == "")
                                break;
                            // The count -100 shows the search panel when no position rows exist
                            // yet and reads no data; any other count hides the panel and proceeds.
                            if (itemCount == -100)
                            {
                                if (positionDataList.Count == 0)
                                    pSearch.Show = Visibility.Visible;
                                break;
                            }
                            pSearch.Show = Visibility.Collapsed;
                            // Position rows are read and merged asynchronously on the UI thread at
                            // ContextIdle priority, so the bound collections change on their
                            // owning thread.
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                List<string> list_symbol = new List<string>();
                                try
                                {
                                    // Each valid row's symbol is collected in list_symbol; after
                                    // the loop, rows of this account whose symbols are missing
                                    // from it are treated as closed and removed.
                                    for (int i = 0; i < itemCount; i++)
                                    {
                                        if (AccMask == "")
                                            break;

                                        TCTradeWrapperAPILib.ADIPosition position = new TCTradeWrapperAPILib.ADIPosition();
                                        int nStatus = TradeAPI.GetAccountData(dataType, i, AccMask, position);

                                        if (nStatus != 1)
                                            continue;
                                        if (position.Symbol == "")
                                            continue;

                                        Func.SystemLogger(Define.LogStatus.Message, this, string.Format("Account={0},Security={1},Side={2},Quantity={3},AvgPrice={4},Symbol={5}", position.Account, position.Security, position.Side, position.Quantity, position.AvgPrice, position.Symbol));
                                        string symbol = position.Symbol;

                                        // 記錄資訊
                                        list_symbol.Add(symbol);

                                        long Commission = 0;
                                        // Commission and SettlementPrice come from item text; text
                                        // that does not parse as a long leaves them at 0.
                                        long.TryParse(position.GetItemData("Commission"), out Commission);

                                        long SettlementPrice = 0;
                                        long.TryParse(position.GetItemData("SettlementPrice"), out SettlementPrice);

                                        string AccountMessage = position.Account;
                                        string SymbolMessage = TCoreAPI.Util.GetProductShowName(position.Symbol);
                                        string SideMessage = position.Side.ToString();

                                        int QtyMessage = position.Quantity;
                                        // Net today and yesterday quantities are long minus short
                                        // with unset sides counted as zero, e.g. TodayLong 5 and
                                        // TodayShort unset give 5, and YdLong 2 with YdShort 3
                                        // gives -1.
                                        int TQtyMessage = (position.TodayLongQty == AccountManager.INT_NO_VALUE ? 0 : position.TodayLongQty) - (position.TodayShortQty == AccountManager.INT_NO_VALUE ? 0 : position.TodayShortQty);
                                        int YQtyMessage = (position.YdLongQty == AccountManager.INT_NO_VALUE ? 0 : position.YdLongQty) - ((position.YdShortQty == AccountManager.INT_NO_VALUE) ? 0 : position.YdShortQty);
                                        int SumBuyQtyMessage = position.SumLongQty;
                                        int SumSellQtyMessage = position.SumShortQty;
                                        int CurrentMessage = 0;

                                        position.AvgPrice = position.AvgPrice;
                                        long AvgPriceMessage = position.AvgPrice;

                                        // Prices stay raw longs in the API and are converted for
                                        // display per symbol; long.MinValue gives an empty column.
                                        string BuyAvgPriceMessage = (position.LongAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.LongAvgPrice);
                                        string SellAvgPriceMessage = (position.ShortAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.ShortAvgPrice);
                                        // Absent unrealized PL is passed on as long.MinValue
                                        // converted to double, so the row can still tell that it
                                        // is missing.
                                        double PLMessage = (position.UnrealizedPL == long.MinValue) ? (double)long.MinValue : position.UnrealizedPL / 10000000000;
                                        string BrokerIDMessage = position.BrokerID;
                                        string SymbolMessageMessage = position.Symbol;
                                        string SymbolAMessage = position.SymbolA;
                                        string SymbolBMessage = position.SymbolB;
                                        string CurrencyToSystemMessage = position.CurrencyToSystem;
                                        string AccountNameMessage = position.AccountName;
                                        string UsedMarginMessage = position.UsedMargin != long.MinValue ? (position.UsedMargin / 10000000000L).ToString("N") : "";

                                        string CostMessage = Commission == long.MinValue ? "" : ((decimal)Commission / 10000000000L).ToString("N");
                                        string StrikePriceMessage = position.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.StrikePrice);
                                        string CallPutMessage = position.CallPut;
                                        string SettlementPriceMessage = position.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.SettlementPrice);
                                        string PrevSettlementPriceMessage = position.PrevSettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.PrevSettlementPrice);
                                        PositionData pdata = new PositionData(AccountMessage, SymbolMessage, SideMessage, QtyMessage, TQtyMessage,
                                            YQtyMessage, SumBuyQtyMessage, SumSellQtyMessage, CurrentMessage, AvgPriceMessage, BuyAvgPriceMessage, SellAvgPriceMessage,
                                            PLMessage, BrokerIDMessage, SymbolMessageMessage, SymbolAMessage, SymbolBMessage,
                                            CurrencyToSystemMessage, AccountNameMessage, UsedMarginMessage, CostMessage,
                                            StrikePriceMessage, CallPutMessage, SettlementPriceMessage, PrevSettlementPriceMessage,
                                            "", "", "", 0, true);
                                        // Currency comes from instrument info, not the position,
                                        // and is what the margin roll-ups use for exchange-rate
                                        // lookups.
                                        pdata.Currency = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).Currency;
                                        pdata.dataobj = pdata;
                                        string Spreadtype = position.GetItemData("SpreadType");
                                        // The false flag selects the full-update path in
                                        // AddPositionData, which refreshes cost, fee, side and PL
                                        // on an existing row rather than quantities.
                                        AddPositionData(pdata, false, Spreadtype);
                                        //訂閱
                                        if (AccMask == strSelectedAccount && !m_subSymbolList.Contains(pdata.Symbol))
                                        {
                                            m_subSymbolList.Add(pdata.Symbol);
                                            DoSubSymbol(pdata.Symbol);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                                }

                                // 移除帳號部位資料
                                List<PositionData> removeList = new List<PositionData>();
                                // Runs after all rows are merged: rows of this account not seen in
                                // this callback are unsubscribed, along with their option
                                // underlying when no current row uses that underlying.
                                foreach (PositionData p in positionDataList.ToArray())
                                {
                                    if (p.BrokerID + "-" + p.Account == AccMask && !list_symbol.Contains(p.Symbol))
                                    {
                                        removeList.Add(p);

                                        m_subSymbolList.Remove(p.Symbol);
                                        DoUnSubSymbol(p.Symbol);
                                        // Future is the underlying symbol that the quote handler
                                        // stored for an option row.
                                        if (p.Future != null && p.Future != "" && !list_symbol.Contains(p.Future))
                                        {
                                            DoUnSubSymbol(p.Future);
                                        }
                                    }
                                }
                                try
                                {
                                    // Each stale row leaves the map, the bound list and, if
                                    // present, the multi-leg list, so all three stay consistent.
                                    for (int i = 0; i < removeList.Count; i++)
                                    {
                                        dict_positionData.Remove(removeList[i].BrokerID + "-" + removeList[i].Account + removeList[i].Symbol);
                                        positionDataList.Remove(removeList[i]);
                                        PositionData mitem = mutilpositionDataList.FirstOrDefault(x => (x.BrokerID == removeList[i].BrokerID && x.Account == removeList[i].Account && x.Symbol == removeList[i].Symbol));
                                        if (mitem != null)
                                            mutilpositionDataList.Remove(removeList[i]);
                                    }
                                    removeList.Clear();
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                                // The count -200 still merges and prunes rows, then shows a
                                // resource message to the user.
                                if (itemCount == -200)
                                {
                                    MessageBoxEx.Show("", Func.GetResource("KeyTrader.PositionReport.k46").ToString(), MessageBoxButton.OK);
                                }
                                // Other pages are told this account's positions changed, and then
                                // every row of the account has its PL recalculated.
                                Func.SendMessage(this, Define.MessageType.Message, AccMask, "KeyTrader_Position_RefreshData");
                                ReCalcPL(AccMask);
                            }));
                        }
                        break;
                    // Real-time position updates carry current quantities. Rows that are fully
                    // closed are removed, rows that remain are merged through the real-time path
                    // of AddPositionData, and rows of this account not seen in this callback are
                    // removed afterwards.
                    case ACCOUNT_DATA_TYPE_REALTIME_POSITION:
                        {
                            Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_REALTIME_POSITION itemCount=" + itemCount + " AccMask=" + AccMask);
                            List<string> list_symbol = new List<string>();
                            try
                            {
                                // Unlike the full position branch, this loop runs directly in the
                                // callback; only changes to bound collections are sent to the
                                // Dispatcher.
                                for (int i = 0; i < itemCount; i++)
                                {
                                    if (AccMask == "")
                                        break;

                                    TCTradeWrapperAPILib.ADIPosition position = new TCTradeWrapperAPILib.ADIPosition();
                                    int nStatus = TradeAPI.GetAccountData(dataType, i, AccMask, position);

                                    if (nStatus != 1)
                                        continue;
                                    if (position.Symbol == "")
                                        continue;

                                    // Uses the same symbol-shape filter as DoSubSymbol, so symbols
                                    // whose remainder after the first dot lacks a second-character
                                    // dot are ignored here.
                                    string after = position.Symbol.Substring(position.Symbol.IndexOf(".") + 1);
                                    if (after[1] != '.')
                                        continue;

                                    string Spreadtype = position.GetItemData("SpreadType");
                                    Func.SystemLogger(Define.LogStatus.Message, this, string.Format("Account={0},Security={1},Month={2},Side={3},Quantity={4},SumBuyQty={5},SumSellQty={6},AvgPrice={7},Symbol={8},StrikePrice={9},Spreadtype={10}", position.Account, position.Security, position.Month, position.Side, position.Quantity, position.SumLongQty, position.SumShortQty, position.AvgPrice, position.Symbol, position.StrikePrice, Spreadtype));
                                    string symbol = position.Symbol;
                                    // A position with no net quantity and no cumulative buys or
                                    // sells counts as closed, for example after an intraday round
                                    // trip. Its row is removed synchronously on the UI thread and
                                    // the symbol is not added to list_symbol.
                                    if (position.Quantity <= 0 && position.SumLongQty <= 0 && position.SumShortQty <= 0)
                                    {
                                        // 當沖 & 平倉
                                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            foreach (PositionData p in positionDataList)
                                            {
                                                if (p.BrokerID + "-" + p.Account == AccMask && p.Symbol == symbol)
                                                {
                                                    p.Qty = 0;
                                                    p.SumBuyQty = 0;
                                                    p.SumSellQty = 0;

                                                    // The symbol is unsubscribed only if no earlier row
                                                    // in this callback added it to list_symbol.
                                                    if (!list_symbol.Contains(p.Symbol))
                                                    {
                                                        m_subSymbolList.Remove(p.Symbol);
                                                        DoUnSubSymbol(p.Symbol);
                                                        if (p.Future != null && p.Future != "" && !list_symbol.Contains(p.Future))
                                                        {
                                                            DoUnSubSymbol(p.Future);
                                                        }
                                                    }

                                                    // Only the first matching row is removed; the break
                                                    // also ends the foreach immediately after the
                                                    // collection changes.
                                                    dict_positionData.Remove(p.BrokerID + "-" + p.Account + p.Symbol);
                                                    positionDataList.Remove(p);
                                                    break;
                                                }
                                            }
                                        }));
                                        continue;
                                    }
                                    // 記錄資訊
                                    list_symbol.Add(symbol);

                                    long Commission = 0;
                                    long.TryParse(position.GetItemData("Commission"), out Commission);

                                    long SettlementPrice = 0;
                                    long.TryParse(position.GetItemData("SettlementPrice"), out SettlementPrice);

                                    string AccountMessage = position.Account;
                                    string SymbolMessage = TCoreAPI.Util.GetProductShowName(position.Symbol);
                                    string SideMessage = position.Side.ToString();

                                    int QtyMessage = position.Quantity;
                                    int TQtyMessage = (position.TodayLongQty == AccountManager.INT_NO_VALUE ? 0 : position.TodayLongQty) - (position.TodayShortQty == AccountManager.INT_NO_VALUE ? 0 : position.TodayShortQty);
                                    int YQtyMessage = (position.YdLongQty == AccountManager.INT_NO_VALUE ? 0 : position.YdLongQty) - ((position.YdShortQty == AccountManager.INT_NO_VALUE) ? 0 : position.YdShortQty);
                                    int SumBuyQtyMessage = position.SumLongQty;
                                    int SumSellQtyMessage = position.SumShortQty;
                                    int CurrentMessage = 0;

                                    position.AvgPrice = position.AvgPrice;
                                    long AvgPriceMessage = position.AvgPrice;

                                    string BuyAvgPriceMessage = (position.LongAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.LongAvgPrice);
                                    string SellAvgPriceMessage = (position.ShortAvgPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.ShortAvgPrice);
                                    double PLMessage = (position.UnrealizedPL == long.MinValue) ? (double)long.MinValue : position.UnrealizedPL / 10000000000;
                                    string BrokerIDMessage = position.BrokerID;
                                    string SymbolMessageMessage = position.Symbol;
                                    string SymbolAMessage = position.SymbolA;
                                    string SymbolBMessage = position.SymbolB;
                                    string CurrencyToSystemMessage = position.CurrencyToSystem;
                                    string AccountNameMessage = position.AccountName;
                                    string UsedMarginMessage = position.UsedMargin != long.MinValue ? (position.UsedMargin / 10000000000L).ToString("N") : "";

                                    string CostMessage = Commission == long.MinValue ? "" : ((decimal)Commission / 10000000000L).ToString("N");
                                    string StrikePriceMessage = position.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.StrikePrice);
                                    string CallPutMessage = position.CallPut;
                                    string SettlementPriceMessage = position.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.SettlementPrice);
                                    string PrevSettlementPriceMessage = position.PrevSettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, position.PrevSettlementPrice);
                                    PositionData pdata = new PositionData(AccountMessage, SymbolMessage, SideMessage, QtyMessage, TQtyMessage,
                                        YQtyMessage, SumBuyQtyMessage, SumSellQtyMessage, CurrentMessage, AvgPriceMessage, BuyAvgPriceMessage, SellAvgPriceMessage,
                                        PLMessage, BrokerIDMessage, SymbolMessageMessage, SymbolAMessage, SymbolBMessage,
                                        CurrencyToSystemMessage, AccountNameMessage, UsedMarginMessage, CostMessage,
                                        StrikePriceMessage, CallPutMessage, SettlementPriceMessage, PrevSettlementPriceMessage,
                                        "", "", "", 0,true);
                                    pdata.Currency = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).Currency;
                                    pdata.dataobj = pdata;
                                    // The true flag makes AddPositionData copy only quantity
                                    // fields onto an existing row and keep its cost, side and PL.
                                    AddPositionData(pdata, true, Spreadtype);
                                    //訂閱
                                    if (AccMask == strSelectedAccount && !m_subSymbolList.Contains(pdata.Symbol))
                                    {
                                        m_subSymbolList.Add(pdata.Symbol);
                                        DoSubSymbol(pdata.Symbol);
                                    }
                                   
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                            }

                            // 移除帳號部位資料
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                // The removal pass is queued with BeginInvoke, while the refresh
                                // message and ReCalcPL below run immediately.
                                try
                                {
                                    List<PositionData> removeList = new List<PositionData>();
                                    foreach (PositionData p in positionDataList)
                                    {
                                        // Removal criteria are the same as in the full branch: a
                                        // row of this account whose symbol was not seen in this
                                        // callback.
                                        if (p.BrokerID + "-" + p.Account == AccMask && !list_symbol.Contains(p.Symbol))
                                        {
                                            removeList.Add(p);

                                            m_subSymbolList.Remove(p.Symbol);
                                            DoUnSubSymbol(p.Symbol);
                                            if (p.Future != null && p.Future != "" && !list_symbol.Contains(p.Future))
                                            {
                                                DoUnSubSymbol(p.Future);
                                            }
                                        }
                                    }
                                    for (int i = 0; i < removeList.Count; i++)
                                    {
                                        // The map entry is removed only for symbols that pass the
                                        // symbol-shape filter; the list row is removed in every
                                        // case.
                                        string removeAfter = removeList[i].Symbol.Substring(removeList[i].Symbol.IndexOf(".") + 1);
                                        if (removeAfter[1] == '.')
                                            dict_positionData.Remove(removeList[i].BrokerID + "-" + removeList[i].Account + removeList[i].Symbol);
                                        positionDataList.Remove(removeList[i]);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }));
                            // The refresh message and PL recalculation happen on the callback
                            // thread before the queued removal pass may have run.
                            Func.SendMessage(this, Define.MessageType.Message, AccMask, "KeyTrader_Position_RefreshData");
                            ReCalcPL(AccMask);
                        }
                        break;
                }


            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// broker_account is in "BrokerID-Account" form, the same as AccMask and
        /// strSelectedAccount.
        /// </summary>
        private void ReCalcPL(string broker_account)
        {
            try
            {
                // CalculatePL runs for every row of the account, and SendTotalPLToMargin is called
                // once for each row in the list.
                foreach (PositionData p in positionDataList)
                {
                    if (p.BrokerID + "-" + p.Account == broker_account)
                    {
                        CalculatePL(p);
                    }
                    SendTotalPLToMargin(broker_account);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }



        /// <summary>
        /// Merges one position row into the caches. An existing key updates the stored row in
        /// place, choosing which fields to copy by bRealTime; a new key is added on the UI thread,
        /// and spread rows also go to the multi-leg list.
        /// </summary>
        private void AddPositionData(PositionData pdata,bool bRealTime,string Spreadtype)
        {
            try
            {
                // Rows are keyed "BrokerID-Account" + symbol, so one row exists per account and
                // symbol whichever callback reports it.
                if (dict_positionData.ContainsKey(pdata.BrokerID + "-" + pdata.Account + pdata.Symbol))
                {
                    // 更新選擇權部位表格資料
                    PositionData p = dict_positionData[pdata.BrokerID + "-" + pdata.Account + pdata.Symbol];
                    if (p != null)
                    {

                        p.AvgPriceValue = pdata.AvgPriceValue;
                        p.BuyAvgPrice = pdata.BuyAvgPrice;
                        p.SellAvgPrice = pdata.SellAvgPrice;
                        p.Available = pdata.Available;
                        p.IsShow = true;
                        // Real-time updates refresh only quantity fields; full position reports
                        // refresh cost, fee, side, strike, margin and PL fields as well. Average
                        // prices and Available are copied in both cases.
                        if (bRealTime)
                        {
                            p.Qty = pdata.Qty;
                            p.SumBuyQty = pdata.SumBuyQty;
                            p.SumSellQty = pdata.SumSellQty;
                            p.TQty = pdata.TQty;
                            p.YQty = pdata.YQty;
                        }
                        else
                        {
                            p.Cost = pdata.Cost;                          
                            p.Fee = pdata.Fee;
                            p.Side = pdata.Side;
                            p.StrikePrice = pdata.StrikePrice;
                            p.CallPut = pdata.CallPut;
                            p.UsedMargin = pdata.UsedMargin;
                            p.DayPL = pdata.DayPL;
                            p.PL = pdata.PL;
                            p.ColorSide = pdata.ColorSide;
                            p.ColorQty = pdata.ColorQty;
                            p.ColorAvgPrice = pdata.ColorAvgPrice;                           
                           

                        }

                    }
                }
                else
                {
                    // Adding runs synchronously through Dispatcher.Invoke, so the row is in the
                    // map and the list before the caller continues, e.g. before it subscribes the
                    // symbol.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => 
                    {

                        try
                        {
                            dict_positionData[pdata.BrokerID + "-" + pdata.Account + pdata.Symbol] = pdata;
                            positionDataList.Add(pdata);
                            // A row becomes multi-leg only when a spread type is given and its
                            // symbol does not pass the symbol-shape filter. The real-time branch
                            // drops such symbols before calling here, so only full position
                            // reports add spread rows.
                            if (Spreadtype != "" && pdata.Symbol.Substring(pdata.Symbol.IndexOf(".") + 1)[1] != '.')
                            {
                                // Product becomes the resource text for "SpreadType.k" plus the
                                // type, then the two legs' display names, as "<type text> <leg A>
                                // & <leg B>". If no resource text exists, Product is left as it
                                // was.
                                string mtype = Func.GetResource("SpreadType.k" + Spreadtype, "").ToString();
                                if (mtype != "")
                                {
                                    pdata.Product = mtype;

                                    string symbol1 = TCoreAPI.Util.GetProductShowName(pdata.SymbolA);
                                    string symbol2 = TCoreAPI.Util.GetProductShowName(pdata.SymbolB);
                                    pdata.Product += " " + symbol1 + " & " + symbol2;
                                }
                                mutilpositionDataList.Add(pdata);
                            }

                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                        }


                    }));
                }
                // When instrument info has no point value, pdata's PL is set to a resource text
                // ("No multiplier" by default) with neutral color, since PL cannot be computed.
                if (TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol).PointValue == "")
                {
                    pdata.PL = Func.GetResource("PositionReport.k00", "No multiplier").ToString();
                    pdata.ColorPL = 0;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 路單主機回報委託書(新、刪、改、查)時觸發
        /// </summary>
        /// <param name="recReportID"></param>
        private void TradeAPI_OnExecutionReport(string recReportID)
        {
            // The report ID used for the lookup is the part before the first '-', e.g. "123-4"
            // gives "123"; the full received ID is the key stored in reportMap.
            string reportID = recReportID.Split('-')[0];
            try
            {
                TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                // Result 1 means the report was read into the object; -1 makes the code drop the
                // trimmed ID from the map; any other result is ignored.
                int result = TradeAPI.GetReportData(REPORT_DATA_TYPE_EXECUTION, reportID, report);
                if (result == 1)
                {
                    reportMap[recReportID] = report;
                    
                    Func.SystemLogger(I4Framework.Define.LogStatus.Message, this, "[TradeAPI_OnExecutionReport] ReportID = " + report.ReportID + " ExecType = " + report.ExecType + " Symbol = " + report.Symbol);
                    try
                    {
                        // Only reports with a non-negative ExecType are shown in the report list;
                        // the map keeps all of them.
                        if (report.ExecType >= 0)
                            AddReportData(report, DispatcherPriority.Normal);
                        
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
                else if (result == -1)
                {
                    if (reportMap.ContainsKey(reportID))
                        reportMap.Remove(reportID);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        ///  路單資訊全部清除時
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            // A null TradeAPI ends the reset early, before either the list or the map is touched.
            try
            {
                // 程式關閉時熔斷
                if (TradeAPI == null)
                    return;

                //先清空回路單列表跟map
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        reportDataList.Clear();
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
                // The bound list is cleared on the UI thread asynchronously, but the map is
                // cleared here at once; reports added below are queued later at the same priority,
                // so they arrive after the clear.
                reportMap.Clear();

                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                // The order-type query fills a list of report IDs; each ID is then read
                // individually as an execution report.
                TradeAPI.GetReportData(REPORT_DATA_TYPE_ORDER, "", reports);
                Func.SystemLogger(Define.LogStatus.Message, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);

                //再逐筆將路單加入到路單列表跟map
                for (int i = 0; i < reports.Count; i++)
                {
                    // IDs from this list are stored as they are, without the '-' trimming done in
                    // TradeAPI_OnExecutionReport.
                    string reportID = reports.GetReportID(i);

                    TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                    int result = TradeAPI.GetReportData(REPORT_DATA_TYPE_EXECUTION, reportID, report);
                    if (result == 1)
                        reportMap[reportID] = report;

                    else if (result == -1)
                    {
                        if (reportMap.ContainsKey(reportID))
                            reportMap.Remove(reportID);
                    }
                }

                // 將最後的回報寫入路單頁面去
                foreach (TCTradeWrapperAPILib.RPTExecutionReport report in reportMap.Values.ToList())
                {
                    // 只接單一報價
                    if (report.ExecType >= 0)
                        AddReportData(report, DispatcherPriority.Normal);
                }

                // One refresh message is sent after all reports are queued, with an empty payload.
                Func.SendMessage(this, Define.MessageType.Message, "", "KeyTrader_Report_RefreshData");
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// 路單欄位更新
        /// </summary>
        /// <param name="report"></param>
        /// <param name="priority"></param>
        private void AddReportData(TCTradeWrapperAPILib.RPTExecutionReport report, DispatcherPriority priority)
        {
            // Converts an API report into a ReportData row and merges it into the report list on
            // the UI thread; a null report is ignored.
            if (report == null)
                return;

            try
            {
                

                // TransactDate is a number in yyyymmdd form; the first eight digits are split into
                // "yyyy/mm/dd".
                string TransactDate = report.TransactDate.ToString();
                string TransactTime = "";

                try
                {
                    if (TransactDate.Length >= 8)
                        TransactDate = TransactDate.Substring(0, 4) + "/" + TransactDate.Substring(4, 2) + "/" + TransactDate.Substring(6, 2);

                    // TransactTime is packed as hhmmss, e.g. 93005 gives 93005/10000%100 = 9,
                    // 93005/100%100 = 30 and 93005%100 = 5, formatted "09:30:05".
                    TransactTime = String.Format("{0:00}:{1:00}:{2:00}",
                            (report.TransactTime / 10000) % 100,
                            (report.TransactTime / 100) % 100,
                            report.TransactTime % 100);

                    // 將路單時間由 UTC 轉為本地時間
                    DateTime dt = DateTime.Parse(TransactDate + " " + TransactTime);
                    // The parsed time is treated as UTC and shown in local time. If parsing fails,
                    // the time column becomes empty and the date keeps whatever text it had
                    // reached.
                    dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                    dt = dt.ToLocalTime();
                    TransactDate = dt.ToShortDateString();
                    TransactTime = dt.TimeOfDay.ToString();
                }
                catch (Exception)
                {
                    TransactTime = "";
                }

                string TrailingAmount = "";

                // Only order types 5 and 6 show a trailing amount; for all others the column is
                // empty.
                if (report.OrderType == 5 || report.OrderType == 6)
                {
                    if (TrailingAmount != "")
                        TrailingAmount += ",";
                    TrailingAmount += report.TrailingAmount.ToString();
                }

                double StopPrice = 0;

                // The stop price is the text after the last space in TouchCondition, e.g. "X >=
                // 100" gives 100; a condition without spaces leaves it at 0.
                if (report.TouchCondition.IndexOf(" ") > -1)
                {
                    StopPrice = Convert.ToDouble(report.TouchCondition.Substring(report.TouchCondition.LastIndexOf(" ") + 1));
                }

                // The order number column shows the report ID before the first '-'. The note
                // column shows the error-code text in brackets when there is one, otherwise the
                // report's ExecTypeText; ExecType 3 shows zero leaving quantity.
                ReportData data = new ReportData(
                    TransactDate, // 日期
                    TransactTime, // 時間
                    report.BrokerID, // 券商代號
                    report.Account, // 帳號
                    report.ReportID.Split('-')[0], // 單號
                    TCoreAPI.Util.GetProductShowName(report.Symbol),    // 商品
                    report.Side.ToString(),               // 買賣
                    report.PositionEffect,         // 留倉
                    report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType),                 // 狀態
                    report.OrderQty,                  // 總下單數量
                    report.CumQty,                    // 總成交數量
                    StopPrice.ToString(),  // 觸損價格
                    report.Price < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price),       // 委託價格
                    report.CumQty > 0 ? TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice) : "",    // 成交均價
                    report.ExecType.ToString(),                  // 狀態
                    string.IsNullOrWhiteSpace(TCoreAPI.Util.GetErrorCodeString(report.ErrorCode.ToString())) == true ? report.ExecTypeText : "[" + TCoreAPI.Util.GetErrorCodeString(report.ErrorCode.ToString()) + "]",      // 說明
                    report.UserKey1,                  // 備註
                    report.OrderType,                  // OrderType
                    report.TimeInForce,                  // TimeInForce
                    report.OrderID,                     // OrderID
                    TrailingAmount,                // 追價差價
                    report.GetItemData("ItsOdSeq"),   // ItsOdSeq
                    report.ExecType,
                    report.ExecType == 3 ? 0 : report.LeavesQty, //未成交數量
                    report.Symbol.Contains("TC.O.") ? report.StrikePrice < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice) : "", // 履約價
                    report.Symbol.Contains("TC.O.") ? report.CallPut : "",              // CP
                    report.Symbol,                   // Symbol
                    report.Group, report.TouchCondition, report.OriginalQty, report.ErrorCode, 0
                    );


                Func.SystemLogger(I4Framework.Define.LogStatus.Message, this,
                                       "[Report Update] ●[Date]" + TransactDate +
                                        " ●[Time]" + TransactTime +
                                        " ●[ReportID]" + report.ReportID.Split('-')[0] +
                                        " ●[Account]" + report.Account +
                                        " ●[Product]" + TCoreAPI.Util.GetProductShowName(report.Symbol) +
                                        " ●[Side]" + report.Side.ToString() +
                                        " ●[PositionEffect]" + report.PositionEffect.ToString() +
                                        " ●[Status]" + report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType) +
                                        " ●[OrderQty]" + report.OrderQty +
                                        " ●[CumQty]" + report.CumQty +
                                        " ●[StopPrice]" + StopPrice.ToString() +
                                        " ●[Price]" + (report.Price < 0 ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price)) +
                                        " ●[AvgPrice]" + (report.CumQty > 0 ? TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice) : "") +
                                        " ●[ExecType]" + report.ExecType.ToString() +
                                        " ●[Note]" + (string.IsNullOrWhiteSpace(TCoreAPI.Util.GetErrorCodeString(report.ErrorCode.ToString())) == true ? report.ExecTypeText : "[" + TCoreAPI.Util.GetErrorCodeString(report.ErrorCode.ToString()) + "]") +
                                        " ●[UserKey1]" + report.UserKey1 +
                                        " ●[OrderType]" + Func.GetResource("KeyTrader.TradeReport.orderType" + report.OrderType, report.OrderType.ToString()).ToString() +
                                        " ●[TimeInForce]" + TCoreAPI.Util.GetTimeInForceText(report.TimeInForce) +
                                        " ●[ItsOdSeq]" + report.GetItemData("ItsOdSeq") +
                                         " ●[Symbol]" + report.Symbol);


                // The list is changed only on the UI thread, at the priority the caller chooses,
                // and rows are matched by Account and trimmed report ID.
                Dispatcher.BeginInvoke(priority, new ThreadStart(() =>
                {

                    try
                    {
                        int foundIdx = -1;
                        ReportData found = reportDataList.FirstOrDefault(r => r.Account == data.Account && r.ReportID == data.ReportID);

                        if (found != null)
                            foundIdx = reportDataList.IndexOf(found);

                        // A row already in the list is replaced in place, except that a
                        // RejectedOrReleased report only updates the message text and keeps the
                        // rest of the row.
                        if (foundIdx != -1)
                        {
                            if (data.ExecType == (int)SpExecType.RejectedOrReleased)
                            {
                                //被取代單
                                //只更新訊息
                                reportDataList[foundIdx].ExecTypeText = data.ExecTypeText;
                            }
                            else
                            {
                                // Replacing by index raises a replace notification, so bound views
                                // update that row without reordering.
                                reportDataList[foundIdx] = data;
                            }
                        }
                        else if (data.ExecType != (int)SpExecType.RejectedOrReleased || found == null)
                        {
                            //被取代單現有ID不會停留在報單編號(not found)
                            //正常被取代ID仍在報單編號(found)
                            reportDataList.Add(data);
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                    }




                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        // 行情主機連線指令事件
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // 連線訊息(Type:2)
            if (MsgType != 2)
                return;

            // 連線錯誤
            if (MsgCode != 0)
            {
                return;
            }

            // A type-2 message with code 0 starts another doQuoteConnect on a new thread; other
            // types and non-zero codes are ignored.
            if (QuoteAPI != null)
                new System.Threading.Thread(() => doQuoteConnect()).Start();
        }

        // 行情資訊通知事件
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // 交易
            if (DataType != 1)
                return;

            // 商品資訊物件
            string Security = "";
            // Fields stay empty or zero unless the security-type branch below fills them, so a
            // stock tick leaves Month, CallPut, strike and Future empty.
            string Month = "";
            string Symbol = "";

            // 報價物件
            long TradingPrice = 0;
            // Prices are raw longs converted per symbol for display; long.MinValue marks a missing
            // value.
            long ReferencePrice = 0;
            long UpperLimitPrice = 0;
            long LowerLimitPrice = 0;
            long Bid = 0;
            long Ask = 0;
            long Change = 0;

            // 選掛單量
            int BidVolume = 0;
            int AskVolume = 0;

            // 保留物件
            string EndDate = "";
            long SettlementPrice = 0;
            long PrevSettlementPrice = 0;
            long OpenPrice = 0;
            string CallPut = "";
            string StrikePrice = "";
            string Future = "";

            // 判斷證券型別
            switch (SecurityType)
            {
                // 股票
                case 1:
                    // 轉型
                    TCQuoteWrapperAPILib.QuoteDataStock quoteDataStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;

                    // Each security type casts QuoteData to its own class; a null result ends
                    // handling, and an unknown type leaves Symbol empty, so the check below
                    // returns.
                    if (quoteDataStock == null)
                        return;

                    // 商品資訊
                    string Exchange = quoteDataStock.Exchange;
                    Security = quoteDataStock.Security;
                    Symbol = quoteDataStock.Symbol;

                    // 報價
                    TradingPrice = quoteDataStock.TradingPrice;
                    ReferencePrice = quoteDataStock.ReferencePrice;
                    UpperLimitPrice = quoteDataStock.UpperLimitPrice;
                    LowerLimitPrice = quoteDataStock.LowerLimitPrice;
                    Bid = quoteDataStock.Bid;
                    Ask = quoteDataStock.Ask;
                    Change = quoteDataStock.Change;

                    // 選掛單量
                    BidVolume = quoteDataStock.BidVolume;
                    AskVolume = quoteDataStock.AskVolume;
                    break;

                // 期貨
                case 2:
                    // 轉型
                    TCQuoteWrapperAPILib.QuoteDataFuture quoteDataFuture = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                    if (quoteDataFuture == null)
                        return;

                    // 商品資訊
                    string Exchange1 = quoteDataFuture.Exchange;
                    Security = quoteDataFuture.Security;
                    Month = quoteDataFuture.Month;
                    Symbol = quoteDataFuture.Symbol;

                    // 報價
                    TradingPrice = quoteDataFuture.TradingPrice;
                    ReferencePrice = quoteDataFuture.ReferencePrice;
                    UpperLimitPrice = quoteDataFuture.UpperLimitPrice;
                    LowerLimitPrice = quoteDataFuture.LowerLimitPrice;
                    Bid = quoteDataFuture.Bid;
                    Ask = quoteDataFuture.Ask;
                    Change = quoteDataFuture.Change;

                    // 選掛單量
                    BidVolume = quoteDataFuture.BidVolume;
                    AskVolume = quoteDataFuture.AskVolume;

                    // EndDate in yyyymmdd form becomes "yyyy/mm/dd"; zero gives an empty string.
                    EndDate = quoteDataFuture.EndDate == 0 ? "" : quoteDataFuture.EndDate.ToString().Substring(0, 4) + "/" +
                        quoteDataFuture.EndDate.ToString().Substring(4, 2) + "/" + quoteDataFuture.EndDate.ToString().Substring(6, 2);
                    Month = quoteDataFuture.Month;
                    SettlementPrice = quoteDataFuture.SettlementPrice;
                    PrevSettlementPrice = quoteDataFuture.ReferencePrice;

                    break;

                // 選擇權
                case 3:
                    // 轉型
                    TCQuoteWrapperAPILib.QuoteDataOption quoteDataOption = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;

                    if (quoteDataOption == null)
                        return;

                    // 商品資訊
                    string Exchange2 = quoteDataOption.Exchange;
                    Security = quoteDataOption.Security;
                    Month = quoteDataOption.Month;
                    Symbol = quoteDataOption.Symbol;

                    // 報價
                    TradingPrice = quoteDataOption.TradingPrice;
                    ReferencePrice = quoteDataOption.ReferencePrice;
                    UpperLimitPrice = quoteDataOption.UpperLimitPrice;
                    LowerLimitPrice = quoteDataOption.LowerLimitPrice;
                    Bid = quoteDataOption.Bid;
                    Ask = quoteDataOption.Ask;
                    Change = quoteDataOption.Change;

                    // 選掛單量
                    BidVolume = quoteDataOption.BidVolume;
                    AskVolume = quoteDataOption.AskVolume;

                    EndDate = quoteDataOption.EndDate == 0 ? "" : quoteDataOption.EndDate.ToString().Substring(0, 4) + "/" +
                            quoteDataOption.EndDate.ToString().Substring(4, 2) + "/" + quoteDataOption.EndDate.ToString().Substring(6, 2);

                    CallPut = quoteDataOption.CallPut;
                    StrikePrice = quoteDataOption.StrikePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteDataOption.Symbol, quoteDataOption.StrikePrice);
                    Month = quoteDataOption.Month;
                    SettlementPrice = quoteDataOption.SettlementPrice;
                    PrevSettlementPrice = quoteDataOption.ReferencePrice;
                    // An option's underlying symbol; position rows on that option pick it up below
                    // and subscribe it.
                    Future = quoteDataOption.Future;
                    break;
            }

            // Only ticks for symbols in m_subSymbolList are processed, so position rows of
            // unselected accounts get no price updates here.
            if (Symbol == "" || m_subSymbolList.Contains(Symbol) == false)
                return;

            for (int i = 0; i < positionDataList.Count; i++)
            {
                try
                {
                    PositionData p = positionDataList[i];
                    if (p.Symbol == Symbol)
                    {
                        // The first tick for an option row records its underlying and subscribes
                        // it once, so later ticks for the underlying fill the future columns of
                        // this row.
                        if (Future != "" && (p.Future == null || p.Future == ""))
                        {
                            p.Future = Future;
                            if (!m_subSymbolList.Contains(Future))
                            {
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, Future);
                                m_subSymbolList.Add(Future);
                            }
                        }
                        // A missing last price falls back to the reference price for both the
                        // display and the color calculation below.
                        p.TradingPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, TradingPrice);
                        if (TradingPrice == long.MinValue)
                        {
                            TradingPrice = ReferencePrice;
                            p.TradingPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, ReferencePrice);
                        }
                        p.UpperLimitPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, UpperLimitPrice);
                        p.LowerLimitPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, LowerLimitPrice);
                        p.ReferencePrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, ReferencePrice);
                        p.OpenPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, OpenPrice);
                        p.SettlementPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, SettlementPrice);
                        p.PrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(p.Symbol, PrevSettlementPrice);


                        var tmpIdindex = TCoreAPI.Util.GetInstrumentInfo(Symbol);

                        decimal priceValue = 0;
                        decimal value = 0;
                        // Market value is price × point value × quantity, with quantity negated
                        // for sell positions, e.g. price 100, point value 50, 2 contracts sold
                        // gives -10,000. Without a parsable point value the column shows "-" and
                        // value stays 0 for the color.
                        if (decimal.TryParse(tmpIdindex.PointValue, out priceValue))
                        {
                            decimal price = 0;
                            decimal.TryParse(p.TradingPrice, out price);
                            if (price <= 0)
                                decimal.TryParse(p.ReferencePrice, out price);

                            int qty = p.Qty;
                            if (p.Side == (int)KeyTrader.Defines.BuySell.Sell && p.Qty > 0)
                                qty = -p.Qty;
                            value = price * priceValue * qty;
                            p.MarketValue = value.ToString("N");
                        }
                        else
                        {
                            p.MarketValue = "-";
                        }

                        // 市值顏色
                        int colorPrice = 0;
                        // Colors use 1 for a positive value, 2 for a negative one and 0 for zero.
                        if (value > 0)
                        {
                            colorPrice = 1;
                        }
                        else if (value < 0)
                        {
                            colorPrice = 2;
                        }
                        p.ColorValue = colorPrice;

                        // PL is recomputed right after the market value changes, since CalculatePL
                        // uses MarketValue minus Cost for open rows.
                        CalculatePL(p);
                        SendTotalPLToMargin(p.BrokerID + "-" + p.Account);
                        string strDiff = "";
                        // Change shows an arrow and the absolute amount, ▼ for negative and ▲ for
                        // positive, and an empty string for zero or a missing value.
                        if (Change != long.MinValue)
                        {
                            strDiff = Change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(Change))) :
                                    Change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Change)) : "";
                        }

                        p.Change = strDiff;
                        // 買價報價
                        int colorBid = 0;
                        if (Bid != long.MinValue)
                        {
                            p.Bid = TCoreAPI.Util.ConvertToDisplay(p.Symbol, Bid);
                            colorBid = Common.getColorType((int)TCoreAPI.Types.COLORTYPE.TRADE, Bid, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                        }
                        p.ColorBid = colorBid;

                        // 賣價報價
                        int colorAsk = 0;
                        if (Ask != long.MinValue)
                        {
                            p.Ask = TCoreAPI.Util.ConvertToDisplay(p.Symbol, Ask);
                            colorAsk = Common.getColorType((int)TCoreAPI.Types.COLORTYPE.TRADE, Ask, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                        }
                        p.ColorAsk = colorAsk;

                        // 成交顏色
                        p.ColorTrade = Common.getColorType((int)TCoreAPI.Types.COLORTYPE.TRADE, TradingPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                        //結算價顏色
                        int colorSettlementPrice = 0;
                        // Settlement fields are filled only when the settlement display is neither
                        // empty nor "-".
                        if (p.SettlementPrice != null && p.SettlementPrice != "-" && p.SettlementPrice != "")
                        {
                            colorSettlementPrice = Common.getColorType((int)TCoreAPI.Types.COLORTYPE.TRADE, SettlementPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                            string strSettlementPriceChange = "";
                            // The settlement change is settlement minus reference, shown with an
                            // arrow, or "-" when they are equal.
                            long Diff = SettlementPrice - ReferencePrice;
                            if (Diff == 0)
                            {
                                strSettlementPriceChange = "-";
                            }
                            else
                            {
                                if (Diff != long.MinValue)
                                {
                                    strSettlementPriceChange = Diff < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(Diff))) :
                                            Diff > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Diff)) : "";
                                }
                            }

                            p.SettlementPriceChange = strSettlementPriceChange;

                            string strSettlementPriceChangePercent = "0.00%";
                            if (ReferencePrice == 0)
                            {
                                strSettlementPriceChangePercent = "－";
                            }
                            else
                            {
                                // The percentage is the difference over the reference price, e.g.
                                // 150 / 10,000 × 100 = "1.50%"; a zero reference gives "－".
                                strSettlementPriceChangePercent = string.Format("{0:0.00}%", ((double)Diff / ReferencePrice) * 100);
                            }

                            p.SettlementPriceChangePercent = strSettlementPriceChangePercent;
                        }
                        p.ColorSettlementPrice = colorSettlementPrice;

                        // 部位均價顏色
                        p.ColorUpper = (int)TCoreAPI.Types.COLORTYPE.UPPER;
                        p.ColorLower = (int)TCoreAPI.Types.COLORTYPE.LOWER;

                        long AvgPrice = p.AvgPriceValue;
                        p.ColorAvgPrice = Common.getColorType((int)TCoreAPI.Types.COLORTYPE.TRADE, AvgPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                        p.CallPut = CallPut;
                        p.BidVolume = BidVolume;
                        p.AskVolume = AskVolume;
                        p.StrikePrice = StrikePrice;
                        p.Month = Month;
                    }
                    else if (p.Future == Symbol)
                    {
                        // Rows whose Future matches this tick are option rows; only their
                        // underlying columns are updated, and their own prices stay unchanged.
                        p.FutureName = Security + " " + Month;
                        p.FutureTradingPrice = TCoreAPI.Util.ConvertToDisplay(Symbol, TradingPrice);

                        string strDiff = "";
                        if (Change != long.MinValue)
                        {
                            strDiff = Change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(Change))) :
                                    Change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Change)) : "";

                        }

                        p.FutureChange = strDiff;
                        string strChange = "0.00%";
                        // The percentage is computed only when change and reference are both
                        // present, e.g. 150 over 10,000 gives "1.50%"; otherwise it stays "0.00%".
                        if (Change != long.MinValue && ReferencePrice != long.MinValue)
                        {
                            if (ReferencePrice == 0)
                            {
                                strChange = "－";
                            }
                            else
                            {
                                strChange = string.Format("{0:0.00}%", ((double)Change / ReferencePrice) * 100);
                            }
                        }
                        p.FutureChangePercent = strChange;

                        p.ColorFuture = Common.getColorType((int)TCoreAPI.Types.COLORTYPE.TRADE, TradingPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                }
            }
        }

        // 將總損益餵入至保證金頁面
        private void SendTotalPLToMargin(string broker_acc)
        {

        }

        // 計算帳戶損益
        private decimal CountTotalPL(string broker_acc)
        {
            // Sums the PL of one "BrokerID-Account" into the currency of that account's margin
            // row. Errors are logged and give 0.
            try
            {
                decimal sum_PL = 0;

                // The first margin row of the account supplies the target currency; without one,
                // the currency part of the rate lookup is empty.
                string currency = "";
                // 查找此帳號的交易幣別
                foreach (MarginData m in marginDataList)
                {
                    if (m.BrokerID + "-" + m.Account == broker_acc)
                    {
                        currency = m.CurrencyToSystem;
                        break;
                    }
                }

                foreach (PositionData p in positionDataList.ToList())
                {
                    if (p.BrokerID + "-" + p.Account == broker_acc)
                    {
                        // Rows with no cumulative buys or sells are left out of the total.
                        if (p.SumBuyQty == 0 && p.SumSellQty == 0)
                        {
                            // 忽略此資料
                        }
                        else
                        {
                            if (p.IsShow)
                            {
                                decimal tmp_PL = 0;
                                if (decimal.TryParse(p.PL, out tmp_PL))
                                {
                                    decimal exchange_rate = 0;
                                    // Here PL is always multiplied by the parsed rate, so a rate
                                    // that fails to parse makes that row add 0.
                                    decimal.TryParse(TCoreAPI.Util.GetCurrencyExchangeRate(p.Currency + "/" + currency), out exchange_rate);
                                    tmp_PL *= exchange_rate;
                                    sum_PL += tmp_PL;
                                }
                            }
                        }
                    }
                }

                return sum_PL;
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
                return 0;
            }
        }

        // 計算損益
        private void CalculatePL(PositionData data)
        {
            try
            {
                // Computes one row's PL and its color, then recomputes the open-trade, futures,
                // market-value and margin-ratio fields of that account's margin row from all
                // cached positions.
                decimal MarketValue = 0;                                       // 市值
                decimal.TryParse(data.MarketValue, out MarketValue);
                decimal Cost = 0;
                decimal.TryParse(data.Cost, out Cost);
                TCoreAPI.Util.InstrumentInfo idInfo = TCoreAPI.Util.GetInstrumentInfo(data.Symbol);
                // The raw average price is divided by 10,000,000,000, e.g. 25,000,000,000 gives
                // 2.5.
                decimal AvgValue = (decimal)data.AvgPriceValue / 10000000000;

                decimal PL = 0;
                // With no open quantity, PL is the scaled average price signed by which side
                // averaged higher: buy average 101 over sell average 100 gives -2.5, and a point
                // value of 50 then gives -125.
                if (data.Qty == 0)
                {
                    decimal TmpBuyAvg = 0;
                    decimal TmpSellAvg = 0;
                    decimal.TryParse(data.BuyAvgPrice, out TmpBuyAvg);
                    decimal.TryParse(data.SellAvgPrice, out TmpSellAvg);
                    if (TmpBuyAvg > TmpSellAvg)
                    {
                        PL = AvgValue * (decimal)-1;
                    }
                    else
                    {
                        PL = AvgValue * (decimal)1;
                    }

                    decimal point = 0;
                    if (decimal.TryParse(idInfo.PointValue, out point))
                    {
                        PL *= point;
                    }
                }
                else
                {
                    // Open rows use market value minus cost; both parse from "N" text, and text
                    // that does not parse counts as 0.
                    PL = MarketValue - Cost;
                }

                // PL is stored as "N" text; the margin roll-up below and CountTotalPL parse it
                // back with decimal.TryParse.
                data.PL = ((double)PL).ToString("N");

                // 損益顏色
                int colorPrice1 = 0;
                if (PL == 0)
                {
                    colorPrice1 = 0;
                }
                else if (PL > 0)
                {
                    colorPrice1 = 1;
                }
                else if (PL < 0)
                {
                    colorPrice1 = 2;
                }
                data.ColorPL = colorPrice1;

                // 更新總損益(拿來放到保證金資訊上)
                MarginData margin = null;

                // Only an account that already has a margin row gets the roll-up; otherwise the
                // row's PL is updated and nothing else.
                string tmpkey = data.BrokerID + "-" + data.Account;
                if (dict_marginData.ContainsKey(tmpkey))
                {
                    margin = dict_marginData[tmpkey];

                    #region 計算未平倉損益
                    decimal OpenTradeEquity = 0;
                    decimal fOpenTradeEquity = 0;
                    decimal oOpenTradeEquity = 0;

                    // The same totals as in the margin branch of TradeAPI_OnAccountUpdate: each
                    // position's PL is converted when a positive rate exists, with futures PL and
                    // options market value also summed separately.
                    foreach (PositionData p in dict_positionData.Values)
                    {
                        if (p.BrokerID == margin.BrokerID && p.Account == margin.Account)
                        {
                            decimal exchange_rate = 0;
                            decimal.TryParse(TCoreAPI.Util.GetCurrencyExchangeRate(p.Currency + "/" + margin.CurrencyToSystem), out exchange_rate);
                            decimal tmp_PL = 0;
                            if (p.PL != null && p.PL.Length > 0 && decimal.TryParse(p.PL, out tmp_PL))
                            {
                                if (exchange_rate > 0)
                                    tmp_PL *= exchange_rate;
                                OpenTradeEquity += tmp_PL; // PL(未平倉損益)
                                if (p.Symbol.IndexOf("TC.F.") == 0)
                                    fOpenTradeEquity += tmp_PL; // 期貨未平倉損益
                            }
                            tmp_PL = 0;
                            if (p.Symbol.IndexOf("TC.O.") == 0 && p.MarketValue != null && p.MarketValue.Length > 0 && decimal.TryParse(p.MarketValue, out tmp_PL))
                            {
                                if (exchange_rate > 0)
                                    tmp_PL *= exchange_rate;
                                oOpenTradeEquity += tmp_PL;  // 選擇權市值
                            }
                        }
                    }

                    margin.OpenTradeEquity = OpenTradeEquity.ToString("N");
                    margin.OpenTradeEquityFuture = fOpenTradeEquity.ToString("N");
                    #endregion

                    #region 內含期貨今日總損益
                    decimal f_GrossPL = 0;
                    decimal.TryParse(margin.GrossPL, out f_GrossPL);

                    // Futures PL for today is the margin's gross PL plus the futures open PL.
                    margin.FutureTodayPL = (f_GrossPL + fOpenTradeEquity).ToString("N");
                    #endregion

                    #region  市值
                    decimal dyn = 0;
                    decimal.TryParse(margin.Dynamic, out dyn);
                    // Market value is the margin row's Dynamic amount plus the options market
                    // value.
                    decimal new_dyn = dyn + oOpenTradeEquity;
                    margin.MarketValue = new_dyn.ToString("N");
                    #endregion

                    #region 保證金水位

                    decimal data3 = 0;
                    decimal.TryParse(margin.CurrMargin, out data3);
                    // The margin ratio is CurrMargin over that market value as a percentage, e.g.
                    // 5,000 / 100,000 gives "5.00%".
                    double ex_data = Convert.ToDouble(data3) / Convert.ToDouble(new_dyn) * 100;

                    margin.RefRisk = ex_data.ToString("F2") + "%";
                    #endregion

                    // The stored row was changed in place; this assignment writes the same object
                    // back to its key.
                    dict_marginData[tmpkey] = margin;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        // 期貨選擇權下單
        public static void PlaceFutureOptionOrder(string symbol, string contract, string exchange, string price,
           string stopPrice, int qty, BuySell buySell, OrderType orderType, TimeInForce timeInForce,
           PositionEffect positionEffect, string strategy, string userkey3)
        {
            // An empty symbol, a quantity of zero or less, no selected account, or no trade
            // connection each make the method return without any message.
            if (symbol == string.Empty)
                return;


            if (qty <= 0)
                return;

            //get account object
            if (selectedAccount == null)
                return;

            if (TradeAPI != null)
            {
                string account = selectedAccount.Account;
                string broker = selectedAccount.BrokerID;
                string brokername = selectedAccount.BrokerName;
                // 支援交易所判斷
                if ((":" + selectedAccount.GetStringItem("OrderExchange") + ":").IndexOf(":" + exchange + ":") < 0)
                {
                    // Supported exchanges come from the account's "OrderExchange" item, joined by
                    // colons. Wrapping both sides in colons makes the match exact, e.g. ":A:B:"
                    // contains ":B:" but not a partial name; an unsupported exchange shows a
                    // message and nothing is sent.
                    MessageBox.Show(Func.GetResource("KeyTrader.OrderBox.m03").ToString());
                    return;
                }

                string side = "";
                // parsedSideLogic becomes "Buy" or "Sell" and is used as a style key for the
                // side-related rows of the confirmation window, otherwise "Data".
                string parsedSideLogic = "Data";
                if (buySell == BuySell.Buy)
                {
                    parsedSideLogic = "Buy";
                    side = Func.GetResource("KeyTrader.OrderBox.c01").ToString();
                }
                else if (buySell == BuySell.Sell)
                {
                    parsedSideLogic = "Sell";
                    side = Func.GetResource("KeyTrader.OrderBox.c02").ToString();
                }

                // Display prices are converted to the raw trade format per symbol before the order
                // is built.
                long longPrice = TCoreAPI.Util.ConvertToTrade(symbol, price);
                long longStopPrice = TCoreAPI.Util.ConvertToTrade(symbol, stopPrice);

                string openClose = "";
                switch (positionEffect)
                {
                    case PositionEffect.Open: openClose = Func.GetResource("KeyTrader.OrderBox.c04").ToString(); break;
                    case PositionEffect.Close: openClose = Func.GetResource("KeyTrader.OrderBox.c05").ToString(); break;
                    case PositionEffect.Auto: openClose = Func.GetResource("KeyTrader.OrderBox.c03").ToString(); break;
                }

                string otype = "";
                switch (orderType)
                {
                    case OrderType.Market: otype = Func.GetResource("KeyTrader.OrderBox.c07").ToString(); break;
                    case OrderType.Limit: otype = Func.GetResource("KeyTrader.OrderBox.c06").ToString(); break;
                    case OrderType.Stop: otype = Func.GetResource("KeyTrader.OrderBox.c08").ToString(); break;
                    case OrderType.StopLimit: otype = Func.GetResource("KeyTrader.OrderBox.c09").ToString(); break;
                }

                string timeInForceText = "";

                // Labels for position effect, order type and time in force come from resources and
                // are used only in the confirmation window.
                timeInForceText = TCoreAPI.Util.GetTimeInForceText((int)timeInForce);
               
                if (orderType == OrderType.Market || orderType == OrderType.Stop)
                    Func.GetResource("").ToString();

                try
                {
                    #region open order confirm window
                    // 彈跳確認視窗
                    OrderConfirmWindow window = new OrderConfirmWindow();

                    // Each confirmation row has a resource label with an English default; the stop
                    // price row appears only when a stop price was given.
                    window.SubTitle = Func.GetResource("KeyTrader.OrderBox.s11", "Confirm Order").ToString();
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s12", "Contracts").ToString(), contract, "Header", "Header", "Data", "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s13", "Account").ToString(), account, "Header", "Header", "Data", "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s14", "Broker").ToString(), brokername, "Header", "Header", "Data", "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s15", "Exchange").ToString(), exchange, "Header", "Header", "Data", "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s16", "BuySell").ToString(), side, "Header", "Header", parsedSideLogic, "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s17", "OpenClose").ToString(), openClose, "Header", "Header", parsedSideLogic, "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s18", "Type").ToString(), otype + " / " + timeInForceText, "Header", "Header", parsedSideLogic, "Data");
                    if (stopPrice != string.Empty)
                    {
                        window.AddData(Func.GetResource("KeyTrader.OrderBox.s20", "StopPrice").ToString(), stopPrice, "Header", "Header", "Data", "Data");
                    }
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s19", "Price").ToString(), price, "Header", "Header", "Data", "Data");
                    window.AddData(Func.GetResource("KeyTrader.OrderBox.s21", "Qty").ToString(), qty.ToString(), "Header", "Header", "Data", "Data");
                    window.RecalculateLayout();
                    #endregion

                    // The dialog blocks until closed. Its checkbox result is stored whatever the
                    // answer, and only a true result goes on to send the order.
                    bool? dialogResult = window.ShowDialog();

                    // Checking the window's no-more-popup box sets the shared flag to false.
                    MainControl._ShowOrderConfirm = !window.CheckNoMorePopup.IsChecked.Value;

                    if (dialogResult != true)
                        return;

                    // The order carries the selected account and broker. UserKey1 is set to the
                    // member ID, and the enums are sent as their integer values.
                    TCTradeWrapperAPILib.NOPFutOpt lNOPFutOpt = new TCTradeWrapperAPILib.NOPFutOpt();
                    lNOPFutOpt.Symbol = symbol;
                    lNOPFutOpt.BrokerID = broker;
                    lNOPFutOpt.Account = account;
                    lNOPFutOpt.OrderQty = qty;
                    lNOPFutOpt.Strategy = strategy;
                    lNOPFutOpt.UserKey1 = TCoreAPI.Member.MemberID;
                    lNOPFutOpt.UserKey2 = "";//歸戶修改
                    lNOPFutOpt.UserKey3 = userkey3;
                    lNOPFutOpt.Side = Convert.ToInt32(buySell);
                    lNOPFutOpt.TimeInForce = Convert.ToInt32(timeInForce);
                    lNOPFutOpt.PositionEffect = Convert.ToInt32(positionEffect);
                    lNOPFutOpt.OrderType = Convert.ToInt32(orderType);

                    // The broker's order-type matrix for this account and symbol, in upper case,
                    // decides below whether stop orders are sent as native or synthetic.
                    string typeMatrix = TradeAPI.GetOrderTypeMatrix(broker, account, symbol, 0).ToUpper();
                    switch (orderType)
                    {
                        // Market orders send price "0"; limit orders send the converted price.
                        case OrderType.Market:
                            lNOPFutOpt.Price = "0";
                            break;
                        case OrderType.Limit:
                            lNOPFutOpt.Price = longPrice.ToString();
                            break;
                        // A stop order is marked non-synthetic when the matrix contains "STOP:",
                        // otherwise synthetic. The converted price argument becomes StopPrice and
                        // Price is "0".
                        case OrderType.Stop:
                            if (typeMatrix.Contains("STOP:"))
                            {
                                lNOPFutOpt.Synthetic = 0;
                            }
                            else
                            {
                                lNOPFutOpt.Synthetic = 1;
                            }
                            lNOPFutOpt.StopPrice = longPrice.ToString();

                            lNOPFutOpt.Price = "0";
                            break;
                        // A stop-limit order is non-synthetic when the matrix contains
                        // "STOPLIMIT:" or "STOP_LIMIT:"; it sends both the converted stop price
                        // and the limit price.
                        case OrderType.StopLimit:
                            if (
                                typeMatrix.Contains("STOPLIMIT:")
                                || typeMatrix.Contains("STOP_LIMIT:")
                             )
                            {
                                lNOPFutOpt.Synthetic = 0;
                            }
                            else
                            {
                                lNOPFutOpt.Synthetic = 1;
                            }
                            lNOPFutOpt.StopPrice = longStopPrice.ToString();
                            lNOPFutOpt.Price = longPrice.ToString();
                            break;
                    }

                    // The return code decides the feedback: 0 shows the resource message, a
                    // negative code shows its error text, and a positive code shows nothing; the
                    // order is logged in every case.
                    int ret = TradeAPI.NewOrder2(9, lNOPFutOpt);

                    if (ret == 0)
                    {
                        MessageBoxEx.Show("", Func.GetResource("KeyTrader.OrderBox.m04").ToString(), MessageBoxButton.OK);
                    }
                    else if (ret < 0)
                    {
                        // The error text is looked up from the return code, logged and shown to
                        // the user.
                        string msg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(Define.LogStatus.Message, "[New Order] error message = " + msg);

                        MessageBoxEx.Show("", msg, MessageBoxButton.OK);
                    }
                    // Every field of the sent order is written to the system log with null as the
                    // sender, since this method is static.
                    Func.SystemLogger(I4Framework.Define.LogStatus.Message, null,
                        "[New Order] ●[Symbol]" + lNOPFutOpt.Symbol.ToString() +
                         " ●[BrokerID]" + lNOPFutOpt.BrokerID.ToString() +
                        " ●[Account]" + lNOPFutOpt.Account.ToString() +
                        " ●[OrderQty]" + lNOPFutOpt.OrderQty.ToString() +
                        " ●[UserKey1]" + lNOPFutOpt.UserKey1.ToString() +
                        " ●[UserKey2]" + lNOPFutOpt.UserKey2.ToString() +
                        " ●[UserKey3]" + lNOPFutOpt.UserKey3.ToString() +
                        " ●[Side]" + lNOPFutOpt.Side.ToString() +
                        " ●[OrderType]" + lNOPFutOpt.OrderType.ToString() +
                        " ●[PositionEffect]" + lNOPFutOpt.PositionEffect.ToString() +
                        " ●[TimeInForce]" + lNOPFutOpt.TimeInForce.ToString() +
                        " ●[Price]" + lNOPFutOpt.Price.ToString() +
                        " ●[StopPrice]" + lNOPFutOpt.StopPrice.ToString() +
                        " ●[TouchPrice]" + lNOPFutOpt.TouchPrice.ToString() +
                        " ●[TouchField]" + lNOPFutOpt.TouchField.ToString() +
                        " ●[TouchCondition]" + lNOPFutOpt.TouchCondition.ToString() +
                        " ●[GroupType]" + lNOPFutOpt.GroupType.ToString() +
                        " ●[GroupID]" + lNOPFutOpt.GroupID.ToString() +
                        " ●[ExtCommands]" + lNOPFutOpt.ExtCommands.ToString());
                }
                catch (Exception e)
                {
                    // Exceptions from the dialog or the order call are logged and not rethrown, so
                    // the caller gets no error signal.
                    Func.SystemLogger(Define.LogStatus.Exception, null, e.Message + Environment.NewLine + e.StackTrace);
                }
            }
        }
    }
}
