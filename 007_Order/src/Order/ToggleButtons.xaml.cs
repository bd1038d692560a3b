/*
 * Keeps one user control in step with a trading API. On first load it creates the shared API
 * object and listens to its account, report and instrument callbacks. It turns their raw records
 * into display rows held in the shared Common collections: accounts, margins, positions, exercise
 * and closed-position rows, and order reports. Account records also become toggle buttons in two
 * wrap panels, one for single accounts and one for account groups, and the checked accounts are
 * kept as BrokerID-Account keys in Common.dict_groupID_showAcc under this control's groupID.
 * Button clicks and framework messages change that list and send refresh messages, while amounts
 * arrive as scaled integers with Int64.MinValue meaning "no value", which the code shows as empty
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using TCoreAPI;
using System.Collections.ObjectModel;
using TCTradeWrapperAPILib;
using System.Windows.Threading;
using TCoreService;
using I4Framework;
using static I4Framework.Define;
using TCQuoteWrapperAPILib;

namespace Order
{
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Init assigns this on every construction, so it always refers to the instance built last,
        /// not to the one that created TradeAPI or the one currently visible.
        /// </summary>
        public static ToggleButtons self = null;
        /// <summary>
        /// One API object shared by every instance. UserControl_Loaded creates it only while it is
        /// still null, and TradeAPI_OnReportReset returns at once while it is null. The callbacks
        /// subscribed to it are methods of whichever instance created it.
        /// </summary>
        public static CTCTradeAPIEx TradeAPI = null;
        public static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Eight buckets of execution-type codes. A code may sit in several buckets; for example 4
        /// is in buckets 1, 2 and 6. GetExecTypeGroup, and the same checks written out in
        /// SendMessageToUC2, turn membership into a string such as "6,2,1,". Comparing the old and
        /// new strings decides whether OrderManager_RefreshReportDataByGroupType is sent.
        /// </summary>
        static public int[] list_execType1 = new int[] { 0, 1, 2, 4, 6, 11, 13, 14, 15, 16, 23 };
        static public int[] list_execType2 = new int[] { 3, 4, 5, 6, 7 };
        static public int[] list_execType3 = new int[] { 8, 9, 10, 12,18 };
        static public int[] list_execType4 = new int[] { 13, 14, 15, 16, 20 };
        static public int[] list_execType6 = new int[] { 0, 1, 2, 4, 6, 9, 23 };
        static public int[] list_execType7 = new int[] { 8, 9 };
        static public int[] list_execType8 = new int[] { 10, 12, 18 };
        static public int[] list_execType9 = new int[] { 20 };

        /// <summary>
        /// Set from the control's Tag on each instance's first load. Because it is static, the last
        /// instance that loads with a Tag decides the value for all of them.
        /// </summary>
        public static int productType = 0;
        /// <summary>
        /// Broker-account key passed to the constructor. When non-empty, AddBtn checks only the
        /// single-account button with this key, and both account branches of
        /// TradeAPI_OnAccountUpdate keep only this key, from the accounts they see, in the shown
        /// list.
        /// </summary>
        string default_BrokerAccount = "";
        /// <summary>
        /// Key of this control's list in Common.dict_groupID_showAcc. Init runs while it is still
        /// empty, so the list Init creates is stored under the empty key.
        /// </summary>
        public string groupID = "";
        /// <summary>
        /// Loaded can fire more than once for the same control. This flag limits the Tag parse, the
        /// splitter hook and the row-size restore to the first time.
        /// </summary>
        bool isFirstLoad = true;
        /// <summary>
        /// Keys the user switched off, or that tBtn_Click switched off when the other panel was
        /// chosen. AddBtn checks this list so that buttons rebuilt after an account update keep
        /// their off state.
        /// </summary>
        List<string> list_unchecked_account = new List<string>();

        /// <summary>
        /// Used when the control is created without arguments, for example from XAML. It behaves
        /// like passing an empty account.
        /// </summary>
        public ToggleButtons()
        {
            Init("");
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor above. The optional
        /// default here therefore only matters for callers that name the parameter or pass a value.
        /// </summary>
        public ToggleButtons(string acc = "")
        {
            Init(acc);
        }

        /// <summary>
        /// Setup shared by both constructors. InitializeComponent must run first so that wrapPanel
        /// and wrapPanel_Group exist before any handler or message touches them.
        /// </summary>
        private void Init(string acc)
        {
            InitializeComponent();

            self = this;
            default_BrokerAccount = acc;
            // Storing a fresh list replaces any list already held under the empty key. A second
            // control built with the same empty groupID therefore resets the shown accounts of the
            // first.
            List<string> list=new List<string>();
            Common.dict_groupID_showAcc[groupID] = list;

            Common.DispatcherHelper.Initialize();
         
            // Every name registered here has a matching case in OnFrameworkMessageEx, which
            // receives it as the Group argument. A new message needs both a registration here and
            // a case there.
            Func.RegisterMessage(this, "OrderManager_ListType");
            Func.RegisterMessage(this, "ReloadPositionData");
            Func.RegisterMessage(this, "ReloadMarginData");
            Func.RegisterMessage(this, "OrderComponentReady");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountPositionPL");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountPositionPLFuture");
            Func.RegisterMessage(this, "OrderManager_ChangeAccount");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountByGroupID");
            Func.RegisterMessage(this, "OrderManager_ChangeAccountMVO");

            Func.RegisterMessage(this, "TCoreAPI_OnSymbolLookupUpdate");
        }


        /// <summary>
        /// Runs on each Loaded event. While no API object exists, a new thread first clears all
        /// shared stores and both panels through a blocking Dispatcher.Invoke of ResetData. Only
        /// then does it create the object and subscribe the five callbacks, so that callbacks start
        /// from empty state.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // TradeAPI is static, so only a load that finds it null starts the creation
                // thread. Later loads, and loads of other instances, reuse the same object
                // together with the handlers of the instance that created it.
                if (TradeAPI == null)
                {
                    ThreadStart doWork = delegate
                    {
                        // Invoke waits until ResetData has finished on the UI thread. ResetData
                        // clears the two panels, and WPF panels may only be changed on the thread
                        // that owns them.
                        this.Dispatcher.Invoke(ResetData);
                        TradeAPI = new CTCTradeAPIEx();
                        TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                        TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                        TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                        TradeAPI.OnInstrumentInfoUpdate += TradeAPI_OnInstrumentInfoUpdate;
                        TradeAPI.OnExecTCReport += TradeAPI_OnExecTCReport;
                    };
                    (new System.Threading.Thread(doWork)).Start();
                }

                // Everything in this block runs once per instance. The flag is cleared before the
                // work, so an exception below is never retried on a later load.
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    if (this.Tag != null)
                    {
                        // int.Parse throws on a Tag that is not an integer. The catch below logs
                        // it, and because isFirstLoad is already false, the splitter hook and the
                        // row restore are then skipped for good.
                        productType = int.Parse(this.Tag.ToString());
                    }

                    // The splitter and the grid are found by name on the main page, not inside
                    // this control. If either is missing, the hook or the restore is simply
                    // skipped.
                    GridSplitter splitter = Prop.MainPage.FindName("splitter2") as GridSplitter;
                    if (splitter != null)
                    {
                        // Saving after every finished drag keeps the stored row heights current
                        // without polling.
                        splitter.DragCompleted += new DragCompletedEventHandler(splitter_DragCompleted);
                    }

                    RestoreGridRowSize();
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading is only logged; the control stays usable, but the API
                // object may not exist yet.
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void splitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SaveGridRowSize();
        }

        /// <summary>
        /// Stores the actual pixel heights of rows 1 and 2 of OM_MainGrid as the text "top,bottom".
        /// RestoreGridRowSize reads them back as star weights, so only their ratio matters. For
        /// example, 300 and 150 pixels come back as 300* and 150*, a 2:1 split at any window size.
        /// </summary>
        private void SaveGridRowSize()
        {
            try
            {
                Grid og = Prop.MainPage.FindName("OM_MainGrid") as Grid;
                if (og != null)
                {
                    // If the grid has fewer than three rows, the RowDefinitions indexer throws and
                    // the catch logs it; nothing is saved then.
                    double TopHeightRatio = og.RowDefinitions[1].ActualHeight;
                    double BottomHeightRatio = og.RowDefinitions[2].ActualHeight;

                    // Both this number-to-text conversion and double.TryParse in
                    // RestoreGridRowSize use the current culture.
                    Func.SetAppCommonProperty("OrderManager_RowHeightRatio", TopHeightRatio + "," + BottomHeightRatio);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Turns the stored "top,bottom" text back into star heights. The default "1,1" gives two
        /// equal rows when nothing was saved yet.
        /// </summary>
        private void RestoreGridRowSize()
        {
            try
            {
                string[] sSize = Func.GetAppCommonProperty("OrderManager_RowHeightRatio", "1,1").ToString().Split(',');

                Grid og = Prop.MainPage.FindName("OM_MainGrid") as Grid;
                if (og != null)
                {
                    double dTopHeightRatio = 1;
                    double dBottomHeightRatio = 1;

                    // TryParse writes 0 to its out argument on failure, replacing the 1 set above,
                    // so an unreadable part gives that row a zero star weight. A stored value with
                    // no comma makes sSize[1] throw; the catch logs it and the rows keep their
                    // current heights.
                    double.TryParse(sSize[0], out dTopHeightRatio);
                    double.TryParse(sSize[1], out dBottomHeightRatio);

                    og.RowDefinitions[1].Height = new GridLength(dTopHeightRatio, GridUnitType.Star);
                    og.RowDefinitions[2].Height = new GridLength(dBottomHeightRatio, GridUnitType.Star);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the API reports new instrument information, every row in Common.positionDatas
        /// recomputes its position cost and open cost, whatever its account or visibility.
        /// </summary>
        private void TradeAPI_OnInstrumentInfoUpdate()
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[" + "TradeAPI_OnInstrumentInfoUpdate" + "]");

                foreach (PositionData pdata in Common.positionDatas)
                {
                    pdata.CalcPositionCost();
                    pdata.CalcOpenCost();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Central callback for account data. dataType selects the record kind. itemCount is how
        /// many records to read with GetAccountData at indexes 0 to itemCount-1. AccMask is the
        /// BrokerID-Account key of the batch, and the margin, position, exercise and
        /// closed-position branches ignore a batch whose AccMask is empty. A negative itemCount
        /// makes every read loop run zero times; some branches react to -100 or -200 instead.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "[" + "TradeAPI_OnAccountUpdate" + "] "
                            + "dataType=" + dataType + " "
                            + "AccMask=" + AccMask + " "
                            + "itemCount=" + itemCount);

            try
            {
                // A record kind without a case here produces only the debug line above.
                switch (dataType)
                {
                    // Group accounts: rebuilds accountGroupMap and accountGroupDetail from scratch
                    // on the calling thread, then rebuilds the group panel on the UI thread.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_GROUP_ACCOUNT:
                        Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_GROUP_ACCOUNT " + itemCount + " " + AccMask);

                        // Before the old group details are cleared, every shown entry that is a
                        // group key is dropped from this control's list. Looping over a ToList
                        // copy lets the loop remove items from the live list.
                        foreach (string groupAccount in Common.dict_groupID_showAcc[groupID].ToList())
                        {
                            if (Common.accountGroupDetail.ContainsKey(groupAccount))
                            {
                                Common.dict_groupID_showAcc[groupID].Remove(groupAccount);
                            }
                        }

                        // Both group maps are emptied, so a group that is missing from the new
                        // batch loses both its button and its member list.
                        Common.accountGroupMap.Clear();
                        Common.accountGroupDetail.Clear();

                        for (int i = 0; i < itemCount; i++)
                        {
                            // Each record gets a fresh object that GetAccountData fills by index.
                            ADIAccount acc = (ADIAccount)new TCTradeWrapperAPILib.ADIAccountClass();

                            TradeAPI.GetAccountData(dataType, i, "", acc);

                            // Keys have the form BrokerID-Account, the same form as button tags
                            // and shown-list entries. A later record with the same key overwrites
                            // the earlier one.
                            Common.accountGroupMap[acc.BrokerID + "-" + acc.Account] = acc;
                            Common.dict_accountName[acc.BrokerID + "-" + acc.Account] = acc.AccountName;
                            Func.SystemLogger(LogStatus.DEBUG, this, "(Group) Account=" + acc.Account + " AccountName=" + acc.AccountName + " AccountType=" + acc.AccountType);

                            // Member strings are stored exactly as returned. tBtn_Click and
                            // ChangeAccount later split them on ':' into broker and account, so an
                            // entry "B1:100" becomes the key "B1-100".
                            int iSubAccountCount = acc.GetSubAccountCount();
                            List<string> list = new List<string>();
                            for (int j = 0; j < iSubAccountCount; j++)
                            {
                                string data = acc.GetSubAccountData(j);
                                Func.SystemLogger(LogStatus.DEBUG, this, "(Group) Sub Account=" + data);
                                list.Add(data);
                            }
                            Common.accountGroupDetail[acc.BrokerID + "-" + acc.Account] = list;
                        }

                        // BeginInvoke returns at once, so the panel is rebuilt later on the UI
                        // thread while this callback goes on. The OrderManager_RefreshData message
                        // below can therefore go out before the new buttons exist.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            wrapPanel_Group.Children.Clear();
                            // Iterates a copy of the keys. The per-account try keeps one bad
                            // record from stopping the rest of the panel.
                            foreach (string mKey in Common.accountGroupMap.Keys.ToList())
                            {
                                try
                                {
                                    var acc = Common.accountGroupMap[mKey];
                                    // true puts the button in the group panel. Group buttons start
                                    // unchecked and do not add themselves to the shown list.
                                    AddBtn(acc, true);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + "TradeAPI_OnAccountUpdate" + "] "
                                            + "(Group) Account=" + acc.Account + " "
                                            + "AccountName=" + acc.AccountName + " "
                                            + "LoginID=" + acc.LoginID + " "
                                            + "Status=" + acc.Status);

                                    // With a constructor account set, the shown list is forced to
                                    // hold that key and no other key seen in this batch. A
                                    // matching key is added; every other key from the batch is
                                    // removed.
                                    if (default_BrokerAccount != "")
                                    {
                                        string broker_acc = acc.BrokerID + "-" + acc.Account;
                                        if (broker_acc == default_BrokerAccount)
                                        {
                                            if (!Common.dict_groupID_showAcc[groupID].Contains(broker_acc))
                                            {
                                                Common.dict_groupID_showAcc[groupID].Add(broker_acc);
                                            }
                                        }
                                        else
                                        {
                                            if (Common.dict_groupID_showAcc[groupID].Contains(broker_acc))
                                            {
                                                Common.dict_groupID_showAcc[groupID].Remove(broker_acc);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        });

                        Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshData");
                        break;
                    // Single accounts: rebuilds accountMap on the calling thread, then rebuilds
                    // the single-account panel on the UI thread.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                        Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT " + itemCount + " " + AccMask);

                        // Drops every shown entry that is not a group key in accountGroupDetail.
                        // Single accounts therefore leave the list here and come back only through
                        // AddBtn for buttons that end up checked, or through the default-account
                        // rule below.
                        foreach (string account in Common.dict_groupID_showAcc[groupID].ToList())
                        {
                            if (!Common.accountGroupDetail.ContainsKey(account))
                            {
                                Common.dict_groupID_showAcc[groupID].Remove(account);
                            }
                        }

                        // Only accountMap is cleared. dict_accountName keeps names from earlier
                        // batches and is just overwritten key by key.
                        Common.accountMap.Clear();
                        

                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount acc = (ADIAccount)new TCTradeWrapperAPILib.ADIAccountClass();

                            TradeAPI.GetAccountData(dataType, i, "", acc);
                            // accountMap uses the same BrokerID-Account key as the group map.
                            // GetMarginData and GetPositionData search it by prefix.
                            Common.accountMap[acc.BrokerID + "-" + acc.Account] = acc;
                            Common.dict_accountName[acc.BrokerID + "-" + acc.Account] = acc.AccountName;
                            string brokerType = acc.GetStringItem("BrokerType");
                            Func.SystemLogger(LogStatus.DEBUG, this,
                                    "Account=" + acc.Account + " "
                                    + "AccountName=" + acc.AccountName + " "
                                    + "AccountType=" + acc.AccountType + " "
                                    + "BrokerType=" + brokerType
                                    );
                        }

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            // The whole panel is cleared and rebuilt. AddBtn restores each
                            // button's checked state from default_BrokerAccount or
                            // list_unchecked_account.
                            wrapPanel.Children.Clear();
                            foreach (string mKey in Common.accountMap.Keys.ToList())
                            {
                                try
                                {
                                    var acc = Common.accountMap[mKey];
                                    // Only accounts whose Status prints as "2" get a button.
                                    // Others stay in accountMap, so GetMarginData and
                                    // GetPositionData can still find them, but they cannot be
                                    // selected here.
                                    if (acc.Status.ToString() != "2")
                                    {
                                        continue;
                                    }
                                    // false puts the button in the single-account panel. There
                                    // AddBtn also sets its checked state and may add its key to
                                    // the shown list.
                                    AddBtn(acc, false);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "[" + "TradeAPI_OnAccountUpdate" + "] "
                                            + "Account=" + acc.Account + " "
                                            + "AccountName=" + acc.AccountName + " "
                                            + "LoginID=" + acc.LoginID + " "
                                            + "Status=" + acc.Status);

                                    // Same default-account rule as in the group branch, applied
                                    // here only to accounts that got a button.
                                    if (default_BrokerAccount != "")
                                    {
                                        string broker_acc = acc.BrokerID + "-" + acc.Account;
                                        if (broker_acc == default_BrokerAccount)
                                        {
                                            if (!Common.dict_groupID_showAcc[groupID].Contains(broker_acc))
                                            {
                                                Common.dict_groupID_showAcc[groupID].Add(broker_acc);
                                            }
                                        }
                                        else
                                        {
                                            if (Common.dict_groupID_showAcc[groupID].Contains(broker_acc))
                                            {
                                                Common.dict_groupID_showAcc[groupID].Remove(broker_acc);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }
                        });

                        // Sent straight after queuing the panel rebuild, as in the group branch.
                        Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshData");
                        break;
                    // Margin records for one account, possibly one per currency pair. The first
                    // loop runs on the calling thread: it refreshes marginMap and collects the
                    // records. The second part is queued to the UI thread at ContextIdle priority
                    // and turns each record into a MarginData row of formatted strings.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN:
                        {
                            Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_MARGIN " + itemCount + " " + AccMask);

                            // Margin data with an empty account key is ignored entirely; no
                            // reload-complete or failure message is sent for it.
                            if (AccMask == "")
                            {
                                return;
                            }

                            List<ADIMargin> list_margin = new List<ADIMargin>();
                            // Set when any record in this batch is in Common.BaseCurrencyString.
                            // The queued part uses it to decide which new rows become visible.
                            bool hasBaseCurrency = false;
                            for (int i = 0; i < itemCount; i++)
                            {
                                ADIMargin margin = (ADIMargin)new TCTradeWrapperAPILib.ADIMarginClass();

                                // The same AccMask is passed for every index, so all records of
                                // the batch belong to one account.
                                TradeAPI.GetAccountData(dataType, i, AccMask, margin);

                                Func.SystemLogger(LogStatus.DEBUG, this, "margin "
                                + "Account=" + margin.Account + " "
                                + "CurrencyToSystem=" + margin.CurrencyToSystem + " "
                                + "CurrencyToClient=" + margin.CurrencyToClient + " "
                                + "ExcessEquity=" + margin.ExcessEquity + " "
                                + "TotalEquity=" + margin.TotalEquity + " "
                                + "EndingBalance=" + margin.EndingBalance);

                                string CurrencyToClient = margin.CurrencyToClient;
                                string CurrencyToSystem = margin.CurrencyToSystem;

                                if (CurrencyToClient == Common.BaseCurrencyString)
                                {
                                    hasBaseCurrency = true;
                                }

                                // Removes the stored record whose key is exactly
                                // BrokerID-Account-CurrencyToClient-CurrencyToSystem. Looping over
                                // a key copy with an equality test has the same effect as removing
                                // that key directly.
                                foreach (string mKey in Common.marginMap.Keys.ToList())
                                {
                                    if (mKey == margin.BrokerID + "-" + margin.Account + "-" + CurrencyToClient + "-" + CurrencyToSystem && Common.marginMap.ContainsKey(mKey))
                                    {
                                        Common.marginMap.Remove(mKey);
                                    }
                                }

                                // Prefix match: every dict_marginData key that begins with this
                                // record's four-part key is dropped. The queued part writes the
                                // exact key back later.
                                foreach (string mKey in Common.dict_marginData.Keys.ToList())
                                {
                                    if (mKey.StartsWith(margin.BrokerID + "-" + margin.Account + "-" + CurrencyToClient + "-" + CurrencyToSystem))
                                    {
                                        Common.dict_marginData.Remove(mKey);
                                    }
                                }

                                // Records with an empty account are neither stored nor formatted.
                                if (margin.Account != "")
                                {
                                    Common.marginMap[margin.BrokerID + "-" + margin.Account + "-" + CurrencyToClient + "-" + CurrencyToSystem] = margin;
                                    list_margin.Add(margin);
                                }
                            }

                            // Despite the ThreadStart type, this delegate gets no thread of its
                            // own. It is handed to BeginInvoke below and runs on the UI thread
                            // once the dispatcher reaches ContextIdle priority.
                            ThreadStart doWork = delegate
                            {
                                foreach (ADIMargin margin in list_margin)
                                {
                                    try
                                    {
                                        MarginData mdata = null;

                                        // Reuses the existing row for the same broker, account and
                                        // both currencies, so bound views see the same object
                                        // updated in place rather than a new one.
                                        foreach (MarginData m in Common.marginData)
                                        {
                                            if (m.BrokerID == margin.BrokerID
                                                && m.Account == margin.Account
                                                && m.CurrencyToClient == margin.CurrencyToClient
                                                && m.CurrencyToSystem == margin.CurrencyToSystem
                                                )
                                            {
                                                mdata = m;
                                                break;
                                            }
                                        }

                                        if (mdata == null)
                                        {
                                            // A new row starts with empty strings for every
                                            // formatted field; they are filled in below.
                                            mdata = new MarginData(margin.AccountName, margin.LoginID, margin.BrokerID, margin.Account,
                                                    "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");

                                            // Visibility rule: if the batch had a base-currency
                                            // record, only new rows in that currency are added to
                                            // Common.marginData; otherwise every new row is. A row
                                            // left out is still filled in and reachable through
                                            // dict_marginData. For example, a batch with a
                                            // base-currency record and one other currency lists
                                            // one new row, not two.
                                            if (!hasBaseCurrency || margin.CurrencyToClient == Common.BaseCurrencyString)
                                            {
                                                Common.marginData.Add(mdata);
                                            }
                                        }

                                        // Stored under the full four-part key whether or not the
                                        // row was listed above.
                                        Common.dict_marginData[margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient + "-" + margin.CurrencyToSystem] = mdata;

                                        long BeginningBalance = margin.BeginningBalance;
                                        long PreCredit = margin.PreCredit;
                                        long PreMortgage = margin.PreMortgage;
                                        long Mortgage = margin.Mortgage;
                                        long Deposit = margin.Deposit;
                                        long Withdraw = margin.Withdraw;
                                        long EndingBalance = margin.EndingBalance;
                                        long GrossPL = margin.GrossPL;
                                        long GrossOptionPL = 0;
                                        // These three values come from the record's string items.
                                        // TryParse leaves 0 when an item is missing or unreadable,
                                        // so such a field shows "0.00" rather than an empty cell.
                                        long.TryParse(margin.GetItemData("GrossOptionPL"), out GrossOptionPL);
                                        long Commission = 0;
                                        long.TryParse(margin.GetItemData("Commissions"), out Commission);
                                        long CurrMargin = margin.CurrMargin;
                                        long FrozenMargin = margin.FrozenMargin;
                                        long FrozenCommission = margin.FrozenCommission;
                                        long OptionPremium = margin.OptionPremium;
                                        long FrozenCash = margin.FrozenCash;
                                        long Credit = margin.Credit;
                                        long ExcessEquity = margin.ExcessEquity;
                                        long ReserveBalance = margin.ReserveBalance;
                                        long WithdrawQuota = margin.WithdrawQuota;
                                        long PreMargin = margin.PreMargin;
                                        long CashIn = margin.CashIn;
                                        long OpenTradeEquity = margin.OpenTradeEquity;
                                        long TotalEquity = margin.TotalEquity;
                                        long MarginLevel = 0;
                                        long.TryParse(margin.GetItemData("MarginLevel"), out MarginLevel);

                                        string sCurrencyToClient = margin.CurrencyToClient;
                                        string sCurrencyToSystem = margin.CurrencyToSystem;

                                        // Currencies are copied first, so a reused row always
                                        // carries the currencies of the record that filled it
                                        // last.
                                        mdata.CurrencyToClient = sCurrencyToClient;
                                        mdata.CurrencyToSystem = sCurrencyToSystem;
                                        // Each amount arrives as an integer scaled by 1,000,000,
                                        // with Int64.MinValue meaning no value. A raw 12345670000
                                        // becomes 12345.67 and, with the "N" format under a
                                        // culture such as en-US, "12,345.67". Int64.MinValue
                                        // becomes an empty string.
                                        mdata.BeginningBalance = BeginningBalance == Int64.MinValue ? "" : (BeginningBalance / ((decimal)1000000)).ToString("N");
                                        mdata.PreCredit = PreCredit == Int64.MinValue ? "" : (PreCredit / ((decimal)1000000)).ToString("N");
                                        mdata.PreMortgage = PreMortgage == Int64.MinValue ? "" : (PreMortgage / ((decimal)1000000)).ToString("N");
                                        mdata.Mortgage = Mortgage == Int64.MinValue ? "" : (Mortgage / ((decimal)1000000)).ToString("N");
                                        mdata.Deposit = Deposit == Int64.MinValue ? "" : (Deposit / ((decimal)1000000)).ToString("N");
                                        mdata.Withdraw = Withdraw == Int64.MinValue ? "" : (Withdraw / ((decimal)1000000)).ToString("N");
                                        mdata.EndingBalance = EndingBalance == Int64.MinValue ? "" : (EndingBalance / ((decimal)1000000)).ToString("N");
                                        mdata.GrossPL = GrossPL == Int64.MinValue ? "" : (GrossPL / ((decimal)1000000)).ToString("N");
                                        mdata.GrossOptionPL = GrossOptionPL == Int64.MinValue ? "" : (GrossOptionPL / ((decimal)1000000)).ToString("N");
                                        mdata.Commission = Commission == Int64.MinValue ? "" : (Commission / ((decimal)1000000)).ToString("N");
                                        mdata.CurrMargin = CurrMargin == Int64.MinValue ? "" : (CurrMargin / ((decimal)1000000)).ToString("N");
                                        mdata.FrozenMargin = FrozenMargin == Int64.MinValue ? "" : (FrozenMargin / ((decimal)1000000)).ToString("N");
                                        mdata.FrozenCommission = FrozenCommission == Int64.MinValue ? "" : (FrozenCommission / ((decimal)1000000)).ToString("N");
                                        mdata.OptionPremium = OptionPremium == Int64.MinValue ? "" : (OptionPremium / ((decimal)1000000)).ToString("N");
                                        mdata.FrozenCash = FrozenCash == Int64.MinValue ? "" : (FrozenCash / ((decimal)1000000)).ToString("N");
                                        mdata.Credit = Credit == Int64.MinValue ? "" : (Credit / ((decimal)1000000)).ToString("N");
                                        mdata.ExcessEquity = ExcessEquity == Int64.MinValue ? "" : (ExcessEquity / ((decimal)1000000)).ToString("N");
                                        mdata.ReserveBalance = ReserveBalance == Int64.MinValue ? "" : (ReserveBalance / ((decimal)1000000)).ToString("N");
                                        mdata.WithdrawQuota = WithdrawQuota == Int64.MinValue ? "" : (WithdrawQuota / ((decimal)1000000)).ToString("N");
                                        mdata.PreMargin = PreMargin == Int64.MinValue ? "" : (PreMargin / ((decimal)1000000)).ToString("N");
                                        mdata.CashIn = CashIn == Int64.MinValue ? "" : (CashIn / ((decimal)1000000)).ToString("N");
                                        mdata.OpenTradeEquity = OpenTradeEquity == Int64.MinValue ? "" : (OpenTradeEquity / ((decimal)1000000)).ToString("N");
                                        // TotalEquity is shown through the row's Dynamic field.
                                        mdata.Dynamic = TotalEquity == Int64.MinValue ? "" : (TotalEquity / ((decimal)1000000)).ToString("N");
                                        // Risk uses the same scaling and is shown as a percentage
                                        // with two decimals. A raw 1234567 gives 1.234567, times
                                        // 100 is 123.4567, shown as "123.46%".
                                        mdata.Risk = MarginLevel == Int64.MinValue ? "" : (MarginLevel / ((decimal)1000000) * 100).ToString("F2") + "%";

                                        // Figures received through the ChangeAccountPositionPL,
                                        // PLFuture and MVO messages are cached under
                                        // BrokerID-Account-CurrencyToSystem. When present, they
                                        // replace the API's OpenTradeEquity and fill
                                        // OpenTradeEquityFuture and MVO, so a margin refresh keeps
                                        // the last values sent by those messages.
                                        if (Common.m_dict_AccPL.ContainsKey(mdata.BrokerID + "-" + mdata.Account + "-" + mdata.CurrencyToSystem))
                                        {
                                            // The cached decimal is already unscaled and is
                                            // formatted with "N", like the other amounts.
                                            decimal dOpenTradeEquity = Common.m_dict_AccPL[mdata.BrokerID + "-" + mdata.Account + "-" + mdata.CurrencyToSystem];
                                            mdata.OpenTradeEquity = dOpenTradeEquity.ToString("N");
                                        }

                                        if (Common.m_dict_AccPLFuture.ContainsKey(mdata.BrokerID + "-" + mdata.Account + "-" + mdata.CurrencyToSystem))
                                        {
                                            decimal dOpenTradeEquity = Common.m_dict_AccPLFuture[mdata.BrokerID + "-" + mdata.Account + "-" + mdata.CurrencyToSystem];
                                            mdata.OpenTradeEquityFuture = dOpenTradeEquity.ToString("N");
                                        }

                                        if (Common.m_dict_AccMVO.ContainsKey(mdata.BrokerID + "-" + mdata.Account + "-" + mdata.CurrencyToSystem))
                                        {
                                            decimal dMVO = Common.m_dict_AccMVO[mdata.BrokerID + "-" + mdata.Account + "-" + mdata.CurrencyToSystem];
                                            mdata.MVO = dMVO.ToString("N");
                                        }

                                        // One update message per record, keyed by
                                        // BrokerID-Account-CurrencyToClient, goes out after that
                                        // record's row is filled.
                                        if (itemCount >= 0)
                                        {
                                            Func.SendMessage(this, MessageType.NORMAL, margin.BrokerID + "-" + margin.Account + "-" + margin.CurrencyToClient, "OrderManager_AccountMarginUpdate");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }

                                // After all records: a non-negative count reports completion. -200
                                // instead asks for the margin query failure window, passing 4. Any
                                // other negative count sends nothing.
                                if (itemCount >= 0)
                                {
                                    Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_MarginReloadOK");
                                }
                                else if (itemCount == -200)
                                {
                                    Func.SendMessage(this, MessageType.NORMAL, 4, "OrderManager_ShowQueryMarginFailMsgWindow");
                                }
                            };
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, doWork);
                        }
                        break;
                    // Real-time position snapshot for the account in AccMask. All work, including
                    // the GetAccountData reads, is queued to the UI thread at ContextIdle
                    // priority. Each record updates or adds a row through SendMessageToUC4 with
                    // isRealTime true, which copies quantity and price fields onto an existing
                    // row.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION:
                        Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_REALTIME_POSITION "
                                + "itemCount=" + itemCount + " "
                                + "AccMash=" + AccMask);

                        if (AccMask == "")
                        {
                            return;
                        }

                        // Rows are changed on the UI thread, so bound collections are only touched
                        // there.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate
                        {
                            try
                            {
                                // Symbols that still hold a position in this batch. Rows of this
                                // account whose symbol is not listed are hidden after the loop.
                                List<string> processed_symbol = new List<string>();

                                // A failure on one record is logged by the inner catch and the
                                // loop goes on with the next index.
                                for (int i = 0; i < itemCount; i++)
                                {
                                    try
                                    {
                                        ADIPosition p = (ADIPosition)new TCTradeWrapperAPILib.ADIPositionClass();

                                        TradeAPI.GetAccountData(dataType, i, AccMask, p);

                                        // Records without a symbol are skipped and are not counted
                                        // as processed.
                                        if (p.Symbol == "")
                                            continue;

                                        // A flat position, with no long and no short quantity,
                                        // zeroes the quantities of the first matching row by
                                        // broker, account and symbol. It is not added to
                                        // processed_symbol, so the sweep after the loop also hides
                                        // that row.
                                        if (p.SumLongQty <= 0 && p.SumShortQty <= 0)
                                        {
                                            foreach (PositionData pdata in Common.positionDatas)
                                            {
                                                if (pdata.BrokerID == p.BrokerID && pdata.Account == p.Account && pdata.Symbol == p.Symbol)
                                                {
                                                    pdata.Qty = 0;
                                                    pdata.SumLongQty = 0;
                                                    pdata.SumShortQty = 0;
                                                    break;
                                                }
                                            }
                                            continue;
                                        }

                                        processed_symbol.Add(p.Symbol);

                                        string proName = "";
                                        try
                                        {
                                            // When the quote API returns a non-empty symbol name,
                                            // it later replaces the product show name. A failure
                                            // here is logged and the show name is kept.
                                            proName = ConnectChecker.QuoteAPI.GetSymbolName(p.Symbol);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                        string ProductName = "";
                                        if (ProductName == "")
                                        {
                                            // The product show name for the symbol is the default
                                            // display name.
                                            ProductName = Util.GetProductShowName(p.Symbol);
                                        }

                                        string Time = "";
                                        try
                                        {
                                            // TransactTime is an HHMMSS integer: 93015 gives 9, 30
                                            // and 15, shown as "09:30:15".
                                            Time = String.Format("{0:00}:{1:00}:{2:00}", p.TransactTime / 10000 % 100, p.TransactTime / 100 % 100, p.TransactTime % 100);
                                        }
                                        catch (Exception)
                                        {
                                            Time = "";
                                        }

                                        // Prices go through Util.ConvertToDisplay for the symbol.
                                        // Money fields are divided by 10,000,000,000 and formatted
                                        // with "N". Int64.MinValue becomes an empty string or 0,
                                        // depending on the argument's type. The fifth and sixth
                                        // arguments are net quantities: today's long minus short,
                                        // and yesterday's long minus short.
                                        PositionData pdata1 = new PositionData(
                                            p.Account,
                                            ProductName,
                                            p.Side.ToString(),
                                            p.Quantity,
                                            p.TodayLongQty - p.TodayShortQty,
                                            p.YdLongQty - p.YdShortQty,
                                            p.SumLongQty,
                                            p.SumShortQty,
                                            p.AvgPrice == Int64.MinValue ? 0 : p.AvgPrice,
                                            p.LongAvgPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.LongAvgPrice),
                                            p.ShortAvgPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.ShortAvgPrice),
                                            p.UnrealizedPL == Int64.MinValue ? 0 : p.UnrealizedPL / 10000000000,
                                            p.BrokerID,
                                            p.Symbol,
                                            p.CurrencyToSystem,
                                            p.AccountName,
                                            p.UsedMargin == Int64.MinValue ? "" : (p.UsedMargin / ((decimal)10000000000)).ToString("N"),
                                            p.Commission == Int64.MinValue ? "" : (p.Commission / ((decimal)10000000000)).ToString("N"),
                                            p.StrikePrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.StrikePrice),
                                            p.CallPut,
                                            p.SettlementPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.SettlementPrice),
                                            p.PrevSettlementPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.PrevSettlementPrice),
                                            "", "", "", 0, true, 0,
                                            p.LongFrozen, p.ShortFrozen, p.LongFrozenAmount == Int64.MinValue ? 0 : (int)p.LongFrozenAmount,
                                            p.ShortFrozenAmount == Int64.MinValue ? 0 : (int)p.ShortFrozenAmount, p.OpenVolume, p.CloseVolume,
                                            p.PositionCost == Int64.MinValue ? "" : (p.PositionCost / ((decimal)10000000000)).ToString("N"),   //positionCost
                                            p.OpenCost == Int64.MinValue ? "" : (p.OpenCost / ((decimal)10000000000)).ToString("N"),           //openCost
                                            p.OpenAmount == Int64.MinValue ? "" : (p.OpenAmount / ((decimal)10000000000)).ToString("N"),       //OpenAmount
                                            p.CloseAmount == Int64.MinValue ? "" : (p.CloseAmount / ((decimal)10000000000)).ToString("N"),     //CloseAmount
                                            p.CloseProfitByDate == Int64.MinValue ? "" : (p.CloseProfitByDate / ((decimal)10000000000)).ToString("N"), //CloseProfitByDate
                                            p.CloseProfitByTrade == Int64.MinValue ? "" : (p.CloseProfitByTrade / ((decimal)10000000000)).ToString("N"), //CloseProfitByTrade
                                            p.PreMargin == Int64.MinValue ? "" : (p.PreMargin / ((decimal)10000000000)).ToString("N"),          //PreMargin
                                            p.FrozenCash == Int64.MinValue ? "" : (p.FrozenCash / ((decimal)10000000000)).ToString("N"),         //FrozenCash
                                            p.CashIn == Int64.MinValue ? "" : (p.CashIn / ((decimal)10000000000)).ToString("N"),               //CashIn
                                            p.StrikeFrozen,                     //StrikeFrozen
                                            p.StrikeFrozenAmount == Int64.MinValue ? "" : (p.StrikeFrozenAmount / ((decimal)10000000000)).ToString("N"),     //StrikeFrozenAmount
                                            p.AbandonFrozen,                    //AbandonFrozen
                                            p.CombPosition,                     //CombPosition
                                            p.CombLongFrozen,                   //CombLongFrozen
                                            p.CombShortFrozen,                  //CombShortFrozen
                                            p.Covered,                          //Covered
                                            p.TodayLongQty,                     //TodayLongQty
                                            p.TodayShortQty,                    //TodayShortQty
                                            p.YdLongQty,                        //YSLongQty
                                            p.YdShortQty,                       //YSShortQty
                                            p.WorkingLong,                      //WorkingLong
                                            p.WorkingShort,                     //WorkingShort
                                            Time,                               //TransactTime
                                            p.Lock_ExecFrozen,                  //Lock_ExecFrozen
                                            p.LongAvailable,                    //LongAvailable
                                            p.ShortAvailable,                   //ShortAvailable
                                            p.TdBuyQty,                         //p.TdBuyQty
                                            p.TdSellQty,                        //p.TdSellQty
                                            p.TdTotalQty,                        //p.TdTotalQty
                                            p.OpenPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.OpenPrice)
                                            );
                                        // A sell-side position's cost is forced negative.
                                        // "1,234.50" parses, since thousand separators are
                                        // allowed, to 1234.50 and becomes "-1,234.50". An empty
                                        // cost parses as 0 and becomes "0.00".
                                        if (p.Side == (int)BS_DEF.BS_Sell)
                                        {
                                            decimal dPositionCost = 0;
                                            decimal.TryParse(pdata1.PositionCost, out dPositionCost);
                                            pdata1.PositionCost = (-Math.Abs(dPositionCost)).ToString("N");
                                        }

                                        if (proName != "")
                                        {
                                            pdata1.ProductName = proName;
                                        }
                                        // The client currency comes from the instrument table, not
                                        // from the position record.
                                        pdata1.CurrencyToClient = Util.GetInstrumentInfo(p.Symbol).Currency;
                                        // dataobj points back to the row itself.
                                        pdata1.dataobj = pdata1;

                                        // Symbols starting with "TC.F." or "TC.S." get a fixed
                                        // delta of 1, formatted with Common.frac_Delta decimals;
                                        // with frac_Delta 2 the text is "1.00".
                                        if (pdata1.Symbol.StartsWith("TC.F.") || pdata1.Symbol.StartsWith("TC.S."))
                                        {
                                            pdata1.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                        }

                                        // true selects the real-time field set when an existing
                                        // row is updated.
                                        SendMessageToUC4(pdata1, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }

                                // Sweep: every row of this account whose symbol was not processed
                                // in this batch is hidden, not removed. SendMessageToUC4 makes it
                                // visible again when a later batch lists the symbol.
                                foreach (PositionData pdata in Common.positionDatas)
                                {
                                    if (pdata.BrokerID + "-" + pdata.Account == AccMask && !processed_symbol.Contains(pdata.Symbol))
                                    {
                                        pdata.IsShow = false;
                                    }
                                }

                                // OrderManager_ReCalcPL carries AccMask as its data, so the
                                // receiver knows which account changed.
                                Func.SendMessage(this, MessageType.NORMAL, "", "OrderManager_UpdatePosition");
                                Func.SystemLogger(LogStatus.DEBUG, this, "send message OrderManager_UpdatePosition");
                                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshPositionData");
                                Func.SendMessage(this, MessageType.NORMAL, AccMask, "OrderManager_ReCalcPL");

                                // Other controls keep their own lists under non-empty group ids.
                                // Each such id gets its own position refresh message after the
                                // general one.
                                if (Common.dict_groupID_showAcc.Keys != null && Common.dict_groupID_showAcc.Keys.Count > 0)
                                {
                                    foreach (string group_id in Common.dict_groupID_showAcc.Keys)
                                    {
                                        if (group_id != "")
                                        {
                                            Func.SendMessage(this, MessageType.NORMAL, group_id, "OrderManager_RefreshPositionData");
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });

                        break;
                    // Position query results are handled like the real-time branch, with three
                    // differences. SendMessageToUC4 copies side, cost, margin and P&L fields
                    // instead of quantities. A flat position matches rows by account and symbol
                    // only. Completion or failure is reported at the end.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION:
                        Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_POSITION "
                                + "itemCount=" + itemCount + " "
                                + "AccMash=" + AccMask);

                        if (AccMask == "")
                        {
                            return;
                        }

                        // -100 only asks for a loading indicator, and only when no position rows
                        // exist at all; nothing is read and the branch ends.
                        if (itemCount == -100)
                        {
                            if (Common.positionDatas.Count == 0)
                            {
                                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_ShowLoadingPosition");
                            }
                            return;
                        }

                        // As in the real-time branch, all reads and row changes are queued to the
                        // UI thread at ContextIdle priority.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate
                        {
                            try
                            {
                                // tmp_b and tmp_a keep the broker and account of the last record
                                // read, including records skipped afterwards. They form the
                                // OrderManager_ReCalcPL key; with no records the key is just "-".
                                string tmp_b = "";
                                string tmp_a = "";
                                List<string> processed_symbol = new List<string>();

                                for (int i = 0; i < itemCount; i++)
                                {
                                    try
                                    {
                                        ADIPosition p = (ADIPosition)new TCTradeWrapperAPILib.ADIPositionClass();

                                        TradeAPI.GetAccountData(dataType, i, AccMask, p);

                                        tmp_b = p.BrokerID;
                                        tmp_a = p.Account;

                                        if (p.Symbol == "")
                                            continue;

                                        if (p.SumLongQty <= 0 && p.SumShortQty <= 0)
                                        {
                                            foreach (PositionData pdata in Common.positionDatas)
                                            {
                                                // Unlike the real-time branch, this flat-position
                                                // match does not compare the broker, only account
                                                // and symbol.
                                                if (pdata.Account == p.Account && pdata.Symbol == p.Symbol)
                                                {
                                                    pdata.Qty = 0;
                                                    pdata.SumLongQty = 0;
                                                    pdata.SumShortQty = 0;
                                                    break;
                                                }
                                            }
                                            continue;
                                        }

                                        // Only symbols with an open quantity are protected from
                                        // the hide sweep below.
                                        processed_symbol.Add(p.Symbol);

                                        string proName = "";
                                        try
                                        {
                                            proName = ConnectChecker.QuoteAPI.GetSymbolName(p.Symbol);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                        string ProductName = "";
                                        if (ProductName == "")
                                        {
                                            ProductName = Util.GetProductShowName(p.Symbol);
                                        }

                                        string Time = "";
                                        try
                                        {
                                            Time = String.Format("{0:00}:{1:00}:{2:00}", p.TransactTime / 10000 % 100, p.TransactTime / 100 % 100, p.TransactTime % 100);
                                        }
                                        catch (Exception)
                                        {
                                            Time = "";
                                        }

                                        PositionData pdata1 = new PositionData(
                                            p.Account,
                                            ProductName,
                                            p.Side.ToString(),
                                            p.Quantity,
                                            p.TodayLongQty - p.TodayShortQty,
                                            p.YdLongQty - p.YdShortQty,
                                            p.SumLongQty,
                                            p.SumShortQty,
                                            p.AvgPrice == Int64.MinValue ? 0 : p.AvgPrice,
                                            p.LongAvgPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.LongAvgPrice),
                                            p.ShortAvgPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.ShortAvgPrice),
                                            p.UnrealizedPL == Int64.MinValue ? 0 : p.UnrealizedPL / 10000000000,
                                            p.BrokerID,
                                            p.Symbol,
                                            p.CurrencyToSystem,
                                            p.AccountName,
                                            p.UsedMargin == Int64.MinValue ? "" : (p.UsedMargin / ((decimal)10000000000)).ToString("N"),
                                            p.Commission == Int64.MinValue ? "" : (p.Commission / ((decimal)10000000000)).ToString("N"),
                                            p.StrikePrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.StrikePrice),
                                            p.CallPut,
                                            p.SettlementPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.SettlementPrice),
                                            p.PrevSettlementPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.PrevSettlementPrice),
                                            "", "", "", 0, true, 0,
                                            p.LongFrozen, p.ShortFrozen, p.LongFrozenAmount == Int64.MinValue ? 0 : (int)p.LongFrozenAmount,
                                            p.ShortFrozenAmount == Int64.MinValue ? 0 : (int)p.ShortFrozenAmount, p.OpenVolume, p.CloseVolume,
                                            p.PositionCost == Int64.MinValue ? "" : (p.PositionCost / ((decimal)10000000000)).ToString("N"),    //positionCost
                                            p.OpenCost == Int64.MinValue ? "" : (p.OpenCost / ((decimal)10000000000)).ToString("N"),            //openCost
                                            p.OpenAmount == Int64.MinValue ? "" : (p.OpenAmount / ((decimal)10000000000)).ToString("N"),        //OpenAmount
                                            p.CloseAmount == Int64.MinValue ? "" : (p.CloseAmount / ((decimal)10000000000)).ToString("N"),      //CloseAmount
                                            p.CloseProfitByDate == Int64.MinValue ? "" : (p.CloseProfitByDate / ((decimal)10000000000)).ToString("N"), //CloseProfitByDate
                                            p.CloseProfitByTrade == Int64.MinValue ? "" : (p.CloseProfitByTrade / ((decimal)10000000000)).ToString("N"), //CloseProfitByTrade
                                            p.PreMargin == Int64.MinValue ? "" : (p.PreMargin / ((decimal)10000000000)).ToString("N"),          //PreMargin
                                            p.FrozenCash == Int64.MinValue ? "" : (p.FrozenCash / ((decimal)10000000000)).ToString("N"),        //FrozenCash
                                            p.CashIn == Int64.MinValue ? "" : (p.CashIn / ((decimal)10000000000)).ToString("N"),                //CashIn
                                            p.StrikeFrozen,                     //StrikeFrozen
                                            p.StrikeFrozenAmount == Int64.MinValue ? "" : (p.StrikeFrozenAmount / ((decimal)10000000000)).ToString("N"),     //StrikeFrozenAmount
                                            p.AbandonFrozen,                    //AbandonFrozen
                                            p.CombPosition,                     //CombPosition
                                            p.CombLongFrozen,                   //CombLongFrozen
                                            p.CombShortFrozen,                  //CombShortFrozen
                                            p.Covered,                          //Covered
                                            p.TodayLongQty,                     //TodayLongQty
                                            p.TodayShortQty,                    //TodayShortQty
                                            p.YdLongQty,                        //YSLongQty
                                            p.YdShortQty,                       //YSShortQty
                                            p.WorkingLong,                      //WorkingLong
                                            p.WorkingShort,                     //WorkingShort
                                            Time,                               //TransactTime
                                            p.Lock_ExecFrozen,                  //Lock_ExecFrozen
                                            p.LongAvailable,                    //LongAvailable
                                            p.ShortAvailable,                   //ShortAvailable
                                            p.TdBuyQty,                         //p.TdBuyQty
                                            p.TdSellQty,                        //p.TdSellQty
                                            p.TdTotalQty,                        //p.TdTotalQty
                                            p.OpenPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(p.Symbol, p.OpenPrice)
                                            );
                                        if (p.Side == (int)BS_DEF.BS_Sell)
                                        {
                                            decimal dPositionCost = 0;
                                            decimal.TryParse(pdata1.PositionCost, out dPositionCost);
                                            pdata1.PositionCost = (-Math.Abs(dPositionCost)).ToString("N");
                                        }

                                        if (proName != "")
                                        {
                                            pdata1.ProductName = proName;
                                        }
                                        // Same currency and delta handling as in the real-time
                                        // branch.
                                        pdata1.CurrencyToClient = Util.GetInstrumentInfo(p.Symbol).Currency;
                                        pdata1.dataobj = pdata1;

                                        if (pdata1.Symbol.StartsWith("TC.F.") || pdata1.Symbol.StartsWith("TC.S."))
                                        {
                                            pdata1.Delta = string.Format("{0:F" + Common.frac_Delta + "}", 1);
                                        }

                                        // false selects the query field set in SendMessageToUC4:
                                        // product, side, commission, strike, margin, P&L, colors
                                        // and costs.
                                        SendMessageToUC4(pdata1, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }

                                // Same hide sweep as in the real-time branch, limited to rows
                                // whose BrokerID-Account equals AccMask.
                                foreach (PositionData pdata in Common.positionDatas)
                                {
                                    if (pdata.BrokerID + "-" + pdata.Account == AccMask && !processed_symbol.Contains(pdata.Symbol))
                                    {
                                        pdata.IsShow = false;
                                    }
                                }

                                Func.SendMessage(this, MessageType.NORMAL, "", "OrderManager_UpdatePosition");
                                Func.SystemLogger(LogStatus.DEBUG, this, "send message OrderManager_UpdatePosition");
                                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshPositionData");
                                // The recalculation key comes from the records read, not from
                                // AccMask.
                                Func.SendMessage(this, MessageType.NORMAL, tmp_b + "-" + tmp_a, "OrderManager_ReCalcPL");

                                if (Common.dict_groupID_showAcc.Keys != null && Common.dict_groupID_showAcc.Keys.Count > 0)
                                {
                                    foreach (string group_id in Common.dict_groupID_showAcc.Keys)
                                    {
                                        if (group_id != "")
                                        {
                                            Func.SendMessage(this, MessageType.NORMAL, group_id, "OrderManager_RefreshPositionData");
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            // This runs after the try block, so completion is reported even if
                            // building the rows threw. -200 asks for the position query failure
                            // window, passing 5.
                            if (itemCount >= 0)
                            {
                                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_PositionReloadOK");
                            }
                            else if (itemCount == -200)
                            {
                                Func.SendMessage(this, MessageType.NORMAL, 5, "OrderManager_ShowQueryPositionFailMsgWindow");
                            }
                        });
                        break;
                    // Exercise status rows for AccMask are replaced as a whole. All existing rows
                    // of the account are removed, then each record is read into an ExerciseData
                    // and appended, all on the UI thread at ContextIdle priority.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_EXERCISE_STATUS:
                        Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_EXERCISE_STATUS "
                                + "itemCount=" + itemCount + " "
                                + "AccMash=" + AccMask);

                        if (AccMask == "")
                        {
                            return;
                        }

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate
                        {
                            try
                            {
                                try
                                {
                                    // Removal iterates a copy so the live collection can be
                                    // changed. A failure here is logged and the reload still goes
                                    // on.
                                    foreach (ExerciseData data in Common.exerciseDatas.ToList())
                                    {
                                        if (data.BrokerID + "-" + data.Account == AccMask)
                                        {
                                            Common.exerciseDatas.Remove(data);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                for (int i = 0; i < itemCount; i++)
                                {
                                    try
                                    {
                                        ADIExerciseStatus x = (ADIExerciseStatus)new TCTradeWrapperAPILib.ADIExerciseStatusClass();

                                        // Each record is read into a fresh object by index, then
                                        // every field is taken as a named string item.
                                        TradeAPI.GetAccountData(dataType, i, AccMask, x);

                                        string LoginID = x.GetItemData("LoginID");
                                        string UserName = x.GetItemData("UserName");
                                        string BrokerID = x.GetItemData("BrokerID");
                                        string BrokerName = x.GetItemData("BrokerName");
                                        string Account = x.GetItemData("Account");
                                        string AccountName = x.GetItemData("AccountName");
                                        string Symbol = x.GetItemData("Symbol");
                                        string Volume = x.GetItemData("Volume");
                                        string OffsetFlag = x.GetItemData("OffsetFlag");
                                        string HedgeFlag = x.GetItemData("HedgeFlag");
                                        string ActionType = x.GetItemData("ActionType");
                                        string PosiDirection = x.GetItemData("PosiDirection");
                                        string ReservePositionFlag = x.GetItemData("ReservePositionFlag");
                                        string CloseFlag = x.GetItemData("CloseFlag");
                                        string RequestID = x.GetItemData("RequestID");
                                        string ExchangeID = x.GetItemData("ExchangeID");
                                        string ExchangeInstID = x.GetItemData("ExchangeInstID");
                                        string TradingDay = x.GetItemData("TradingDay");
                                        string SettlementID = x.GetItemData("SettlementID");
                                        string InsertDate = x.GetItemData("InsertDate");
                                        string InsertTime = x.GetItemData("InsertTime");
                                        string CancelTime = x.GetItemData("CancelTime");
                                        string ExecResult = x.GetItemData("ExecResult");
                                        string StatusMsg = x.GetItemData("StatusMsg");
                                        string ExecOrderSysID = x.GetItemData("ExecOrderSysID");
                                        string ExecStatus = x.GetItemData("ExecStatus");
                                        // An InsertTime of up to six characters with no colon is
                                        // read as HHMMSS, so "93015" becomes "09:30:15". Text that
                                        // is not an integer, including an empty string, makes
                                        // int.Parse throw; the empty catch then keeps the text
                                        // unchanged.
                                        if (InsertTime.Length <= 6 && InsertTime.IndexOf(':') < 0)
                                        {
                                            try
                                            {
                                                int iTime = int.Parse(InsertTime);
                                                InsertTime = String.Format("{0:00}:{1:00}:{2:00}", iTime / 10000 % 100, iTime / 100 % 100, iTime % 100);
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                        Func.SystemLogger(LogStatus.DEBUG, this, string.Format("Account={0},Symbol={1},Volume={2},ExecResult={3}", Account, Symbol, Volume, ExecResult));

                                        // Records with an empty symbol are logged above but
                                        // produce no row.
                                        if (Symbol == "")
                                            continue;

                                        // Every value is passed on as text, in the order the
                                        // fields were read.
                                        ExerciseData edata = new ExerciseData(LoginID, UserName, BrokerID, BrokerName,
                                        Account, AccountName, Symbol, Volume, OffsetFlag, HedgeFlag, ActionType,
                                        PosiDirection, ReservePositionFlag, CloseFlag, RequestID, ExchangeID, ExchangeInstID,
                                        TradingDay, SettlementID, InsertDate, InsertTime, CancelTime, ExecResult, StatusMsg,
                                        ExecOrderSysID, ExecStatus);
                                        // SendMessageToExerciseStatus only appends. The removal at
                                        // the start of this block keeps repeated batches from
                                        // doubling the rows.
                                        SendMessageToExerciseStatus(edata);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });

                        break;
                    // Closed futures positions for AccMask. Existing rows of the account are
                    // removed, then every record becomes two rows, an opening leg and a closing
                    // leg. Finally the per-symbol summary is rebuilt, all on the UI thread at
                    // ContextIdle priority.
                    case (int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_FUTURE_CLOSED:
                        Func.SystemLogger(LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_FUTURE_CLOSED "
                                + "itemCount=" + itemCount + " "
                                + "AccMash=" + AccMask);

                        if (AccMask == "")
                        {
                            return;
                        }

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate
                        {
                            try
                            {
                                try
                                {
                                    // Iterates a copy so rows can be removed from the live
                                    // collection.
                                    foreach (ClosedPositionData data in Common.closedPositionDatas.ToList())
                                    {
                                        if (data.BrokerID + "-" + data.Account == AccMask)
                                        {
                                            Common.closedPositionDatas.Remove(data);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }

                                for (int i = 0; i < itemCount; i++)
                                {
                                    try
                                    {
                                        ADIFutureClosedPosition x = (ADIFutureClosedPosition)new TCTradeWrapperAPILib.ADIFutureClosedPositionClass();

                                        // Records are read by index into a fresh object; a failure
                                        // on one record is logged and the loop goes on.
                                        TradeAPI.GetAccountData(dataType, i, AccMask, x);

                                        string Account = x.Account;
                                        string AccountName = x.AccountName;
                                        string BrokerID = x.BrokerID;
                                        string BrokerName = x.BrokerName;
                                        // Open and close prices are converted for display by
                                        // symbol. Money values are divided by 10,000,000,000 and
                                        // formatted with "N", and Int64.MinValue gives an empty
                                        // string.
                                        string ClosePrice = x.ClosePrice == Int64.MinValue ? "" : Util.ConvertToDisplay(x.Symbol, x.ClosePrice);
                                        string CloseProfitByDate = x.CloseProfitByDate == Int64.MinValue ? "" : (x.CloseProfitByDate / ((decimal)10000000000)).ToString("N");
                                        string CloseProfitByTrade = x.CloseProfitByTrade == Int64.MinValue ? "" : (x.CloseProfitByTrade / ((decimal)10000000000)).ToString("N");
                                        string Fee = x.Fee == Int64.MinValue ? "" : (x.Fee / ((decimal)10000000000)).ToString("N");
                                        string OpenPrice = x.OpenPrice == Int64.MinValue ? "" : Util.ConvertToDisplay(x.Symbol, x.OpenPrice);
                                        string OrderID = x.OrderID;
                                        string OrgOrderID = x.OrgOrderID;
                                        int Side = x.Side;
                                        string Symbol = x.Symbol;
                                        string Tax = x.Tax == Int64.MinValue ? "" : (x.Tax / ((decimal)10000000000)).ToString("N");
                                        string TradingDay = x.TradingDay.ToString();
                                        int CloseQuantity = x.CloseQuantity;

                                        // OpenDate is an integer whose digits are split 4/2/2 with
                                        // slashes, so 12345678 becomes "1234/56/78". Zero or a
                                        // negative value gives an empty string. A positive value
                                        // shorter than eight digits stays as plain digits.
                                        string OpenDate = x.OpenDate.ToString();
                                        if (x.OpenDate > 0)
                                        {
                                            try
                                            {
                                                if (OpenDate.Length >= 8)
                                                {
                                                    OpenDate = OpenDate.Substring(0, 4) + "/" + OpenDate.Substring(4, 2) + "/" + OpenDate.Substring(6, 2);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                OpenDate = "";
                                            }
                                        }
                                        else
                                        {
                                            OpenDate = "";
                                        }

                                        // TradingDay gets the same split but is not stored on
                                        // either row.
                                        if (TradingDay.Length >= 8)
                                        {
                                            TradingDay = TradingDay.Substring(0, 4) + "/" + TradingDay.Substring(4, 2) + "/" + TradingDay.Substring(6, 2);
                                        }

						                // TransactDate gets the same 4/2/2 split and becomes the
						                // closing leg's date; if the split fails, the raw digits
						                // are kept.
						                string TransactDate = x.TransactDate.ToString();
						                try
						                {
							                if (TransactDate.Length >= 8)
							                {
								                TransactDate = TransactDate.Substring(0, 4) + "/" + TransactDate.Substring(4, 2) + "/" + TransactDate.Substring(6, 2);
							                }
							                string TransactTime = String.Format("{0:00}:{1:00}:{2:00}", x.TransactTime / 10000 % 100, x.TransactTime / 100 % 100, x.TransactTime % 100);
						                }
						                catch (Exception ex)
						                {
						                }

                                        // A timestamp to the millisecond shared by both legs. The
                                        // suffixes " 0" and " 1" in Index place the opening leg
                                        // just before its closing leg when rows are ordered by
                                        // Index.
                                        string sSerno = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
						                
                                        // The closing leg carries the close price, both profit
                                        // figures, fee and tax, and the record's own side. Its
                                        // OpenPrice stays empty.
                                        ClosedPositionData data1 = new ClosedPositionData();
                                        data1.Account = Account;
                                        data1.AccountName = AccountName;
                                        data1.BrokerID = BrokerID;
                                        data1.BrokerName = BrokerName;
                                        data1.ClosePrice = ClosePrice;
                                        data1.CloseProfitByDate = CloseProfitByDate;
                                        data1.CloseProfitByTrade = CloseProfitByTrade;
                                        // Both legs show the closed quantity.
                                        data1.CloseVolume = CloseQuantity;
                                        data1.Fee = Fee;
                                        data1.OpenPrice = "";
                                        data1.OrderID = OrderID;
                                        data1.OrgOrderID = OrgOrderID;
                                        data1.Side = Side;
                                        data1.Symbol = Symbol;
                                        data1.Tax = Tax;
                                        data1.TransactDate = TransactDate;
                                        data1.Index = sSerno + " 1";
						                
                                        // Color codes come from the raw scaled value: 0 for zero,
                                        // 1 for a gain, 2 for a loss.
                                        int ColorCloseProfitByDate = 0;
                                        if (x.CloseProfitByDate == 0)
                                        {
                                            ColorCloseProfitByDate = 0;
                                        }
                                        else if (x.CloseProfitByDate > 0)
                                        {
                                            ColorCloseProfitByDate = 1;
                                        }
                                        else if (x.CloseProfitByDate < 0)
                                        {
                                            ColorCloseProfitByDate = 2;
                                        }
                                        data1.ColorCloseProfitByDate = ColorCloseProfitByDate;

                                        int ColorCloseProfitByTrade = 0;
                                        if (x.CloseProfitByTrade == 0)
                                        {
                                            ColorCloseProfitByTrade = 0;
                                        }
                                        else if (x.CloseProfitByTrade > 0)
                                        {
                                            ColorCloseProfitByTrade = 1;
                                        }
                                        else if (x.CloseProfitByTrade < 0)
                                        {
                                            ColorCloseProfitByTrade = 2;
                                        }
                                        data1.ColorCloseProfitByTrade = ColorCloseProfitByTrade;

                                        // The opening leg carries the open price and open date,
                                        // the same quantity and order ids, and the opposite side:
                                        // a buy record gives a sell opening leg, and any other
                                        // side gives buy. Its profit, fee and tax stay empty, so
                                        // the summary adds them only once per record.
                                        ClosedPositionData data2 = new ClosedPositionData();
                                        data2.Account = Account;
                                        data2.AccountName = AccountName;
                                        data2.BrokerID = BrokerID;
                                        data2.BrokerName = BrokerName;
                                        data2.ClosePrice = "";
                                        data2.CloseProfitByDate = "";
                                        data2.CloseProfitByTrade = "";
                                        data2.CloseVolume = CloseQuantity;
                                        data2.Fee = "";
                                        data2.OpenPrice = OpenPrice;
                                        data2.OrderID = OrderID;
                                        data2.OrgOrderID = OrgOrderID;
                                        // Only BS_Buy maps to BS_Sell; every other side value
                                        // becomes BS_Buy.
                                        data2.Side = (Side == (int)BS_DEF.BS_Buy) ? (int)BS_DEF.BS_Sell : (int)BS_DEF.BS_Buy;
                                        data2.Symbol = Symbol;
                                        data2.Tax = "";
                                        data2.TransactDate = OpenDate;
                                        data2.Index = sSerno + " 0";

                                        // The opening leg is added first, then the closing leg, so
                                        // each record appears as two adjacent rows in the
                                        // collection.
                                        Common.closedPositionDatas.Add(data2);
                                        Common.closedPositionDatas.Add(data1);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }

                                // Sent once after all records, not once per record.
                                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshClosedPositionData");
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }

                            // CreateClosedPositionSummary runs outside the try, so the summary is
                            // rebuilt even when reading the records failed part way through.
                            CreateClosedPositionSummary(AccMask);
                        });
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the per-symbol summary rows of one account from Common.closedPositionDatas. The
        /// account's old summary rows are removed first, so each run starts from fresh rows whose
        /// sums begin at zero. For each closed row of the account, the summary with the same
        /// account key and symbol is found or created. The row's profits, fee, tax and lot counts
        /// are then added, and the average open and close prices are updated.
        /// </summary>
        private void CreateClosedPositionSummary(string AccMask)
        {
            try
            {
                // Iterates a copy so summary rows can be removed from the live collection.
                foreach (ClosedPositionData i in Common.closedPositionSummary.ToList())
                {
                    if (i.BrokerID + "-" + i.Account == AccMask)
                    {
                        Common.closedPositionSummary.Remove(i);
                    }
                }

                // For each summary row, four running values: open price sum, open price count,
                // close price sum and close price count, all in trade units from
                // Util.ConvertToTrade.
                Dictionary<ClosedPositionData, long[]> dict_priceSum = new Dictionary<ClosedPositionData, long[]>();
                foreach (ClosedPositionData i in Common.closedPositionDatas)
                {
                    ClosedPositionData i1 = null;

                    if (i.BrokerID + "-" + i.Account == AccMask)
                    {
                        // At most one summary row per account and symbol; the first match wins.
                        foreach (ClosedPositionData i0 in Common.closedPositionSummary)
                        {
                            if (i0.BrokerID + "-" + i0.Account == AccMask && i0.Symbol == i.Symbol)
                            {
                                i1 = i0;
                                break;
                            }
                        }

                        if (i1 == null)
                        {
                            // A new summary row is added to the shared collection straight away
                            // and copies only the identity fields; all amounts start empty.
                            i1 = new ClosedPositionData();
                            Common.closedPositionSummary.Add(i1);

                            i1.Account = i.Account;
                            i1.AccountName = i.AccountName;
                            i1.BrokerID = i.BrokerID;
                            i1.BrokerName = i.BrokerName;
                            i1.Symbol = i.Symbol;
                        }

                        decimal d_i1_CloseProfitByDate = 0;
                        decimal d_i_CloseProfitByDate = 0;
                        // Amounts stored as text are parsed back to decimals, and empty or
                        // unreadable text counts as 0. The sums are written back with "N", except
                        // tax, which uses the plain decimal ToString without group separators.
                        decimal.TryParse(i1.CloseProfitByDate, out d_i1_CloseProfitByDate);
                        decimal.TryParse(i.CloseProfitByDate, out d_i_CloseProfitByDate);

                        decimal d_i1_CloseProfitByTrade = 0;
                        decimal d_i_CloseProfitByTrade = 0;
                        decimal.TryParse(i1.CloseProfitByTrade, out d_i1_CloseProfitByTrade);
                        decimal.TryParse(i.CloseProfitByTrade, out d_i_CloseProfitByTrade);

                        i1.CloseProfitByDate = (d_i1_CloseProfitByDate + d_i_CloseProfitByDate).ToString("N");
                        i1.CloseProfitByTrade = (d_i1_CloseProfitByTrade + d_i_CloseProfitByTrade).ToString("N");
                        // Lot counts are summed as stored on the rows; this method does not set
                        // them on the legs.
                        i1.LongLots = i1.LongLots + i.LongLots;
                        i1.ShortLots = i1.ShortLots + i.ShortLots;

                        decimal d_i1_Fee = 0;
                        decimal d_i_Fee = 0;
                        decimal.TryParse(i1.Fee, out d_i1_Fee);
                        decimal.TryParse(i.Fee, out d_i_Fee);
                        i1.Fee = (d_i1_Fee + d_i_Fee).ToString("N");

                        decimal d_i1_Tax = 0;
                        decimal d_i_Tax = 0;
                        decimal.TryParse(i1.Tax, out d_i1_Tax);
                        decimal.TryParse(i.Tax, out d_i_Tax);
                        i1.Tax = (d_i1_Tax + d_i_Tax).ToString();

                        // Prices are converted back to trade units so they can be summed as
                        // integers.
                        long l_OpenPrice1 = Util.ConvertToTrade(i.Symbol, i.OpenPrice);
                        long l_ClosePrice1 = Util.ConvertToTrade(i.Symbol, i.ClosePrice);
                        if (!dict_priceSum.ContainsKey(i1))
                        {
                            dict_priceSum[i1] = new long[4];
                        }
                        long[] priceSum = dict_priceSum[i1];
                        // Only rows whose converted price is above zero enter an average. The
                        // average uses integer division in trade units: open prices 101 and 104
                        // sum to 205 over 2 rows, giving 102.
                        if (l_OpenPrice1 > 0)
                        {
                            priceSum[0] += l_OpenPrice1;
                            priceSum[1]++;
                            i1.OpenPrice = Util.ConvertToDisplay(i1.Symbol, priceSum[0] / priceSum[1]);
                        }
                        // The close price average works the same way, with its own sum and count.
                        if (l_ClosePrice1 > 0)
                        {
                            priceSum[2] += l_ClosePrice1;
                            priceSum[3]++;
                            i1.ClosePrice = Util.ConvertToDisplay(i1.Symbol, priceSum[2] / priceSum[3]);
                        }

                        // Colors follow the running sum after this row: 0 for zero, 1 for
                        // positive, 2 for negative.
                        int ColorCloseProfitByDate = 0;
                        if (d_i1_CloseProfitByDate + d_i_CloseProfitByDate == 0)
                        {
                            ColorCloseProfitByDate = 0;
                        }
                        else if (d_i1_CloseProfitByDate + d_i_CloseProfitByDate > 0)
                        {
                            ColorCloseProfitByDate = 1;
                        }
                        else if (d_i1_CloseProfitByDate + d_i_CloseProfitByDate < 0)
                        {
                            ColorCloseProfitByDate = 2;
                        }
                        i1.ColorCloseProfitByDate = ColorCloseProfitByDate;

                        int ColorCloseProfitByTrade = 0;
                        if (d_i1_CloseProfitByTrade + d_i_CloseProfitByTrade == 0)
                        {
                            ColorCloseProfitByTrade = 0;
                        }
                        else if (d_i1_CloseProfitByTrade + d_i_CloseProfitByTrade > 0)
                        {
                            ColorCloseProfitByTrade = 1;
                        }
                        else if (d_i1_CloseProfitByTrade + d_i_CloseProfitByTrade < 0)
                        {
                            ColorCloseProfitByTrade = 2;
                        }
                        i1.ColorCloseProfitByTrade = ColorCloseProfitByTrade;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called with the id of a changed order report. A successful fetch, return value 1, stores
        /// the report in Common.reportMap and pushes it into the individual report list at Normal
        /// priority. Any other return value removes the id from reportMap and is logged.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string recReportID)
        {
            string sReportID = recReportID;
            try
            {
                RPTExecutionReport report = (RPTExecutionReport)new TCTradeWrapperAPILib.RPTExecutionReportClass();

                int ret = TradeAPI.GetReportData((int)REPORT_TYPE.REPORT_TYPE_ORDER, sReportID, report);
                if (ret == 1/*TC_API_OK*/)
                {
                    // reportMap keeps the raw report so that OrderManager_ListType and
                    // OrderComponentReady can rebuild the rows later.
                    Common.reportMap[sReportID] = report;

                    try
                    {
                        // reportType stays 0, so live updates touch only the individual report
                        // collections, not the group ones.
                        SendMessageToUC2(report, true, DispatcherPriority.Normal);
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                else
                {
                    if (Common.reportMap.ContainsKey(sReportID))
                    {
                        // Only the raw map entry is removed here; the display collections are left
                        // as they are.
                        Common.reportMap.Remove(sReportID);
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnExecutionReport] (" + ret + ") ReportID = " + recReportID);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Full reload of order reports. It fetches the report list, clears reportMap, has the UI
        /// thread clear the display collection and waits for that, then re-reads every report and
        /// rebuilds the rows. It ends by sending OrderManager_CreateView.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }

                RPTReports reports = (RPTReports)new TCTradeWrapperAPILib.RPTReportsClass();

                // The call with type 3 and an empty id fills reports, whose Count and GetReportID
                // drive the loop below.
                TradeAPI.GetReportData(3, "", reports);
                Common.reportMap.Clear();

                Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);
                // The UI-thread step empties the display collection and sends the loading and
                // delete-view messages before any row is rebuilt.
                DispatcherOperation op = this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        Common.reportDatas.Clear();
                        // After Clear, Common.reportDatas is replaced by a new empty collection,
                        // so the rows added below go into the new instance.
                        Common.reportDatas = new ObservableCollection<ReportData>();

                        Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_ShowLoadingReport");
                        Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_DeleteView");
                    }
                    catch (Exception Ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, Ex.Message + Environment.NewLine + Ex.StackTrace);
                    }
                });
                // Wait blocks this thread until the queued clear has run, so no old row survives
                // into the rebuilt list.
                op.Wait();

                // Walking from the last index to the first and appending gives the same order as
                // inserting each report at the top in index order, which is what live updates do.
                for (int i = reports.Count - 1; i >= 0; i--)
                {
                    string sReportID = reports.GetReportID(i);

                    RPTExecutionReport report = (RPTExecutionReport)new TCTradeWrapperAPILib.RPTExecutionReportClass();

                    int ret = TradeAPI.GetReportData((int)(REPORT_TYPE.REPORT_TYPE_ORDER), sReportID, report);
                    // Reports that fail to load are skipped without a log line.
                    if (ret == 1/*TC_API_OK*/)
                    {
                        Common.reportMap[sReportID] = report;
                        // useDispatcher false appends directly to Common.reportDatas from this
                        // thread.
                        SendMessageToUC2(report, false);
                    }
                }
                Func.SystemLogger(LogStatus.DEBUG, this, "[TradeAPI_OnReportReset] end");
                // Sent after every report has been appended.
                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_CreateView");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnExecTCReport(string ReportID)
        {
        }

        #region Button Handler

        /// <summary>
        /// Creates one toggle button for an account in the single or group panel, unless the
        /// control is not visible or a matching button already exists. Tag holds the
        /// BrokerID-Account key that the rest of the selection logic uses. For single accounts it
        /// also sets the first checked state and, when checked, adds the key to the shown list.
        /// Group buttons start unchecked.
        /// </summary>
        public void AddBtn(ADIAccount acc, bool isGroupAccount)
        {
            try
            {
                // A hidden control adds no buttons at all and, for single accounts, does not touch
                // the shown list.
                if (this.Visibility != System.Windows.Visibility.Visible)
                {
                    return;
                }

                bool bExist = false;
                if (isGroupAccount)
                {
                    // Scans the group panel's existing buttons for a duplicate.
                    foreach (ToggleButton child in wrapPanel_Group.Children)
                    {
                        if (child.Tag.ToString() == acc.Account)
                        {
                            bExist = true;
                        }
                    }
                }
                else
                {
                    // Scans the single-account panel's existing buttons for a duplicate.
                    foreach (ToggleButton child in wrapPanel.Children)
                    {
                        if (child.Tag.ToString() == acc.Account)
                        {
                            bExist = true;
                        }
                    }
                }

                if (bExist)
                {
                    return;
                }

                // AccountType letters become a slash-separated label. The regex appends "/" after
                // each character ("SFO" becomes "S/F/O/"), the last character is dropped
                // ("S/F/O"), then each letter is replaced by its resource text, giving
                // "Stock/Future/Option" with the fallbacks. An empty AccountType makes Substring
                // get length -1, which throws; the catch logs it and no button is added.
                string AccountType = System.Text.RegularExpressions.Regex.Replace(acc.AccountType, ".{1}", "$0/").Trim();
                AccountType = AccountType.Substring(0, AccountType.Length - 1);
                AccountType = AccountType.Replace("S", Func.GetResource("AccountType.S", "Stock").ToString());
                AccountType = AccountType.Replace("F", Func.GetResource("AccountType.F", "Future").ToString());
                AccountType = AccountType.Replace("O", Func.GetResource("AccountType.O", "Option").ToString());

                ToggleButton tBtn = new ToggleButton();
                // The tag is the key that tBtn_Click, ChangeAccount and list_unchecked_account all
                // use.
                tBtn.Tag = acc.BrokerID + "-" + acc.Account;

                // Both panels share one click handler. tBtn_Click tells them apart by looking the
                // tag up in Common.accountGroupMap.
                tBtn.Click += tBtn_Click;
                if (isGroupAccount)
                {
                    // Group buttons show type and account with the red style. Single buttons also
                    // show the account name in parentheses.
                    tBtn.Content = string.Format("{0} {1}", AccountType, acc.Account);
                    tBtn.Style = Func.GetResource("MyToggleButtonRedStyle", null) as Style;
                }
                else
                {
                    tBtn.Content = string.Format("{0} {1} ({2})", AccountType, acc.Account, acc.AccountName);
                    tBtn.Style = Func.GetResource("MyToggleButtonStyle", null) as Style;
                }

                if (!isGroupAccount)
                {
                    // With a constructor account, exactly that account's button starts checked,
                    // and its key is added to the shown list once.
                    if (default_BrokerAccount != "")
                    {
                        tBtn.IsChecked = (default_BrokerAccount == acc.BrokerID + "-" + acc.Account);
                        if ((bool)tBtn.IsChecked && (!Common.dict_groupID_showAcc[groupID].Contains(default_BrokerAccount)))
                        {
                            Common.dict_groupID_showAcc[groupID].Add(default_BrokerAccount);
                        }
                    }
                    else
                    {
                        // Without one, every single account starts checked unless the user, or a
                        // switch between panels, unchecked it before, as recorded in
                        // list_unchecked_account.
                        if (list_unchecked_account.Contains(tBtn.Tag.ToString()))
                        {
                            tBtn.IsChecked = false;
                        }
                        else
                        {
                            tBtn.IsChecked = true;
                        }

                        if (((bool)tBtn.IsChecked))
                        {
                            // Only checked buttons put their key in the shown list; unchecked ones
                            // leave the list as it is.
                            string broker_acc = acc.BrokerID + "-" + acc.Account;
                            if (!Common.dict_groupID_showAcc[groupID].Contains(broker_acc))
                            {
                                Common.dict_groupID_showAcc[groupID].Add(broker_acc);
                            }
                        }
                    }
                }

                if (isGroupAccount)
                {
                    // The button is added last, after its checked state is set, so it appears in
                    // its first state.
                    wrapPanel_Group.Children.Add(tBtn);
                }
                else
                {
                    wrapPanel.Children.Add(tBtn);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a click on any account button. It records the new state in
        /// list_unchecked_account and makes the two panels exclusive. It then works out the full
        /// set of accounts that should be shown and applies only the difference against the current
        /// shown list through the Show methods.
        /// </summary>
        void tBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton btn = sender as ToggleButton;

                string broker_acc = btn.Tag.ToString();
                // A ToggleButton has already flipped IsChecked when Click is raised, so this is
                // the state after the click.
                if ((bool)btn.IsChecked)
                {
                    if (list_unchecked_account.Contains(broker_acc))
                    {
                        list_unchecked_account.Remove(broker_acc);
                    }
                }
                else
                {
                    if (!list_unchecked_account.Contains(broker_acc))
                    {
                        list_unchecked_account.Add(broker_acc);
                    }
                }

                List<string> list_old = new List<string>();
                List<string> list_new = new List<string>();

                // Copy of the shown list before any change, used for the difference below.
                list_old = Common.dict_groupID_showAcc[groupID].ToList();

                // Clicking a group button, checked or not, unchecks every single-account button
                // and every other group button, so at most one group is selected and never
                // together with single accounts. Clicking a single-account button unchecks all
                // group buttons. Everything unchecked this way is recorded as user-unchecked.
                if (Common.accountGroupMap.ContainsKey(broker_acc))
                {
                    foreach (ToggleButton btnAcc in wrapPanel.Children)
                    {
                        btnAcc.IsChecked = false;
                        if (!list_unchecked_account.Contains(btnAcc.Tag.ToString()))
                        {
                            list_unchecked_account.Add(btnAcc.Tag.ToString());
                        }
                    }

                    foreach (ToggleButton btnAccGroup in wrapPanel_Group.Children)
                    {
                        if (btnAccGroup != btn)
                        {
                            btnAccGroup.IsChecked = false;
                            if (!list_unchecked_account.Contains(btnAccGroup.Tag.ToString()))
                            {
                                list_unchecked_account.Add(btnAccGroup.Tag.ToString());
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToggleButton btnAccGroup in wrapPanel_Group.Children)
                    {
                        btnAccGroup.IsChecked = false;
                        if (!list_unchecked_account.Contains(btnAccGroup.Tag.ToString()))
                        {
                            list_unchecked_account.Add(btnAccGroup.Tag.ToString());
                        }
                    }
                }

                // The new set is the checked single accounts plus the expanded members of the
                // checked group.
                foreach (ToggleButton accBtn in wrapPanel.Children)
                {
                    if ((bool)accBtn.IsChecked)
                    {
                        list_new.Add(accBtn.Tag.ToString());
                    }
                }

                foreach (ToggleButton accGroupBtn in wrapPanel_Group.Children)
                {
                    if ((bool)accGroupBtn.IsChecked)
                    {
                        string groupAccount = accGroupBtn.Tag.ToString();
                        // Group members are stored as "broker:account" text and become
                        // BrokerID-Account keys; entries without ':' are skipped. The indexer
                        // throws if the group has no entry in accountGroupDetail; the catch logs
                        // it and nothing is shown or hidden.
                        List<string> brokerAccounts = Common.accountGroupDetail[groupAccount];
                        foreach (string brokerAccount in brokerAccounts)
                        {
                            string[] sS = brokerAccount.Split(':');
                            if (sS.Length > 1)
                            {
                                string broker_id = sS[0];
                                string account = sS[1];

                                list_new.Add(broker_id + "-" + account);
                            }
                        }
                    }
                }

                List<string> list_hide = new List<string>();
                List<string> list_show = new List<string>();

                // Only the difference is applied: old {A, B} and new {B, C} hide A and show C, and
                // leave B alone.
                foreach (string str_old in list_old)
                {
                    if (!list_new.Contains(str_old))
                    {
                        list_hide.Add(str_old);
                    }
                }
                foreach (string str_new in list_new)
                {
                    if (!list_old.Contains(str_new))
                    {
                        list_show.Add(str_new);
                    }
                }

                // Each Show method changes the same shown list and sends its own refresh message.
                // After the first call the list already holds the change, and the other calls only
                // send their messages.
                foreach (string mKey in list_hide)
                {
                    ShowMarginData(false, mKey);
                    ShowReportData(false, mKey);
                    ShowPositionData(false, mKey);
                    ShowExerciseData(false, mKey);
                    ShowClosedPositionData(false, mKey);
                }

                foreach (string mKey in list_show)
                {
                    ShowMarginData(true, mKey);
                    ShowReportData(true, mKey);
                    ShowPositionData(true, mKey);
                    ShowExerciseData(true, mKey);
                    ShowClosedPositionData(true, mKey);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies a check box's state to all five data kinds for the account in its Tag, without
        /// the panel exclusivity of tBtn_Click. A null IsChecked makes the bool cast throw, and the
        /// catch logs it.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                string broker_acc = checkBox.Tag.ToString();

                ShowMarginData((bool)checkBox.IsChecked, broker_acc);
                ShowReportData((bool)checkBox.IsChecked, broker_acc);
                ShowPositionData((bool)checkBox.IsChecked, broker_acc);
                ShowExerciseData((bool)checkBox.IsChecked, broker_acc);
                ShowClosedPositionData((bool)checkBox.IsChecked, broker_acc);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds or removes one key in this control's shown list, ignoring a key that is already in
        /// the wanted state, and always sends OrderManager_RefreshMarginData.
        /// </summary>
        public void ShowMarginData(bool show, string broker_account)
        {
            try
            {
                if (show)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(broker_account);
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(broker_account);
                    }
                }

                // The refresh goes out even when the list did not change.
                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshMarginData");

                if (UserControl1.self != null)
                {
                    foreach (string broker in Common.dict_groupID_showAcc[groupID].ToList())
                    {
                        ADIAccount account = null;
                        foreach (string mKey in Common.accountMap.Keys.ToList())
                        {
                            if (mKey.StartsWith(broker))
                            {
                                account = Common.accountMap[mKey];
                                break;
                            }
                        }
                        if (account == null && Common.accountGroupMap.ContainsKey(broker))
                        {
                            account = Common.accountGroupMap[broker];
                        }
                        if (account != null)
                        {
                            string brokerType = account.GetStringItem("BrokerType");
                            if (brokerType == "1")
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same add-or-remove step on the same list as ShowMarginData; only the refresh message
        /// differs.
        /// </summary>
        public void ShowReportData(bool show, string broker_account)
        {
            try
            {
                if (show)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(broker_account);
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(broker_account);
                    }
                }

                // Sent on every call, whether or not the key was added or removed.
                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshReportData");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same add-or-remove step on the shared shown list, followed by a position refresh.
        /// </summary>
        public void ShowPositionData(bool show, string broker_account)
        {
            try
            {
                if (show)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(broker_account);
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(broker_account);
                    }
                }
                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshPositionData");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same add-or-remove step on the shared shown list, followed by an exercise-data refresh.
        /// </summary>
        public void ShowExerciseData(bool show, string broker_account)
        {
            try
            {
                if (show)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(broker_account);
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(broker_account);
                    }
                }
                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshExerciseData");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same add-or-remove step on the shared shown list, followed by a closed-position refresh.
        /// </summary>
        public void ShowClosedPositionData(bool show, string broker_account)
        {
            try
            {
                if (show)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(broker_account);
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(broker_account))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(broker_account);
                    }
                }
                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshClosedPositionData");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lists the buckets a code belongs to, highest bucket first, each followed by a comma. 4
        /// gives "6,2,1,", 9 gives "7,6,3,", 20 gives "9,4,", and a code in no bucket gives an
        /// empty string. Two codes map to the same text only when they share exactly the same
        /// buckets.
        /// </summary>
        private static string GetExecTypeGroup(int execType)
        {
            string execTypeGroup = "";
            if (list_execType9.Contains(execType))
            {
                execTypeGroup += "9,";
            }
            if (list_execType8.Contains(execType))
            {
                execTypeGroup += "8,";
            }
            if (list_execType7.Contains(execType))
            {
                execTypeGroup += "7,";
            }
            if (list_execType6.Contains(execType))
            {
                execTypeGroup += "6,";
            }
            if (list_execType4.Contains(execType))
            {
                execTypeGroup += "4,";
            }
            if (list_execType3.Contains(execType))
            {
                execTypeGroup += "3,";
            }
            if (list_execType2.Contains(execType))
            {
                execTypeGroup += "2,";
            }
            if (list_execType1.Contains(execType))
            {
                execTypeGroup += "1,";
            }
            return execTypeGroup;
        }

        /// <summary>
        /// Turns one order report into a ReportData row and places it in a display collection.
        /// reportType 0 uses Common.dict_reportData and Common.reportDatas; 1 uses the group pair.
        /// With useDispatcher, the collection change is queued to the UI thread at the given
        /// priority; without it, the change happens on the calling thread. An existing row is
        /// updated in place and sends a regroup message only when its execution-type buckets
        /// change.
        /// </summary>
        private void SendMessageToUC2(RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle, int reportType = 0)
        {
            try
            {
                // TransactDate and TransactTime are read as UTC and shown in local time. An
                // eight-digit or longer date gets 4/2/2 slashes, and the time follows the HHMMSS
                // rule. If parsing the combined text fails, the time becomes empty while the date
                // keeps its slashed form.
                string TransactDate = report.TransactDate.ToString();
                string TransactTime = "";

                try
                {
                    if (TransactDate.Length >= 8)
                    {
                        TransactDate = TransactDate.Substring(0, 4) + "/" + TransactDate.Substring(4, 2) + "/" + TransactDate.Substring(6, 2);
                    }

                    TransactTime = String.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);


                    DateTime dateTime = DateTime.SpecifyKind(DateTime.Parse(TransactDate + " " + TransactTime), DateTimeKind.Utc);
                    DateTime localDtDt = dateTime.ToLocalTime();
                    TransactDate = localDtDt.ToString("yyyy/MM/dd");
                    TransactTime = localDtDt.ToString("HH:mm:ss");
                }
                catch (Exception ex)
                {
                    TransactTime = "";
                }

                // COND holds the trailing amount for the two trailing-stop order types and stays
                // empty for every other type.
                string COND = "";
                if (report.OrderType == (int)ORDER_TYPE.TRAILING_STOP || report.OrderType == (int)ORDER_TYPE.TRAILING_STOP_LIMIT)
                {
                    if (COND != "")
                    {
                        COND += ",";
                    }
                    COND += report.TrailingAmount;
                }

                ReportData reportData = null;
                bool Exist = false;

                long stopPrice = report.StopPrice;
                if (stopPrice <= 0)
                {
                    Int64.TryParse(report.GetItemData("TouchPrice"), out stopPrice);
                }
                stopPrice = 0;

                // The trigger price finally comes from the last space-separated token of
                // TouchCondition, converted to trade units for the symbol. An empty TouchCondition
                // splits into one empty token.
                string touchCondition = report.TouchCondition;
                string[] s = touchCondition.Split(' ');
                if (s.Length > 0)
                {
                    stopPrice = Util.ConvertToTrade(report.Symbol, s[s.Length - 1]);
                }

                int slicedType = 0;
                // SlicedType is 0 when the item is missing or not a number.
                int.TryParse(report.GetItemData("SlicedType"), out slicedType);

                if (reportType == 0)
                {
                    // An existing row is found by ReportID, and Exist is set so that the display
                    // step below does not insert it a second time.
                    if (Common.dict_reportData.ContainsKey(report.ReportID))
                    {
                        Exist = true;
                        reportData = Common.dict_reportData[report.ReportID];

                        // A rejection keeps the row's earlier fields and only records the error
                        // code and text.
                        if (report.ExecType == (int)EXEC_TYPE.EXEC_TYPE_REJECTED)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            // These are the bucket strings GetExecTypeGroup builds, computed for
                            // the stored code and the incoming code. When they differ,
                            // OrderManager_RefreshReportDataByGroupType is sent with "old,new",
                            // for example "2,,6,2,1," when a code 3 row becomes code 4.
                            string oldExecType = "";
                            if (list_execType9.Contains(reportData.ExecType))
                            {
                                oldExecType += "9,";
                            }
                            if (list_execType8.Contains(reportData.ExecType))
                            {
                                oldExecType += "8,";
                            }
                            if (list_execType7.Contains(reportData.ExecType))
                            {
                                oldExecType += "7,";
                            }
                            if (list_execType6.Contains(reportData.ExecType))
                            {
                                oldExecType += "6,";
                            }
                            if (list_execType4.Contains(reportData.ExecType))
                            {
                                oldExecType += "4,";
                            }
                            if (list_execType3.Contains(reportData.ExecType))
                            {
                                oldExecType += "3,";
                            }
                            if (list_execType2.Contains(reportData.ExecType))
                            {
                                oldExecType += "2,";
                            }
                            if (list_execType1.Contains(reportData.ExecType))
                            {
                                oldExecType += "1,";
                            }


                            string newExecType = "";
                            if (list_execType9.Contains(report.ExecType))
                            {
                                newExecType += "9,";
                            }
                            if (list_execType8.Contains(report.ExecType))
                            {
                                newExecType += "8,";
                            }
                            if (list_execType7.Contains(report.ExecType))
                            {
                                newExecType += "7,";
                            }
                            if (list_execType6.Contains(report.ExecType))
                            {
                                newExecType += "6,";
                            }
                            if (list_execType4.Contains(report.ExecType))
                            {
                                newExecType += "4,";
                            }
                            if (list_execType3.Contains(report.ExecType))
                            {
                                newExecType += "3,";
                            }
                            if (list_execType2.Contains(report.ExecType))
                            {
                                newExecType += "2,";
                            }
                            if (list_execType1.Contains(report.ExecType))
                            {
                                newExecType += "1,";
                            }
                            bool bChangeView = false;
                            if (oldExecType != newExecType)
                            {
                                bChangeView = true;
                            }

                            reportData.PositionEffect = report.PositionEffect;
                            // ExecType is overwritten only after both bucket strings are built, so
                            // the old one still describes the stored state.
                            reportData.ExecType = report.ExecType;
                            reportData.Date = TransactDate;
                            reportData.Time = TransactTime;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType);
                            // Negative quantities show as 0 and negative prices as empty text. The
                            // average price is shown only once something has filled, that is when
                            // CumQty is above 0.
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            reportData.StopPrice = stopPrice < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, stopPrice, true);
                            reportData.OrderPrice = report.Price < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, report.Price, true);
                            reportData.AvgPrice = report.CumQty > 0 ? Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true) : "";
                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = COND;
                            reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            reportData.LeavesQty = report.LeavesQty;
                            // Strike price and call/put are filled only for symbols starting with
                            // "TC.O."; other symbols get empty text.
                            reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? (report.CallPut) : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;

                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = slicedType;

                            if (bChangeView)
                            {
                                // The message is queued at ContextIdle priority, so listeners
                                // regroup after the more urgent UI work.
                                Func.SendMessage(this, MessageType.NORMAL, oldExecType + "," + newExecType, DispatcherPriority.ContextIdle, "OrderManager_RefreshReportDataByGroupType");
                            }
                        }
                    }
                    else
                    {
                        // A report seen for the first time builds a new row with the same mappings
                        // and is stored under its ReportID.
                        reportData = new ReportData(
                            TransactDate,								                            //Date,
                            TransactTime,							                                //Time,
                            report.BrokerID,                                                        //brokerID
                            report.Account,							                                //Account,
                            report.ReportID,						                                //Order,
                            Util.GetProductShowName(report.Symbol),                                 //Product,
                            report.Side.ToString(), 				                                //Side,
                            report.PositionEffect,                                                  //OpenClose,
                            report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType),		//Status,
                            report.OrderQty < 0 ? 0 : report.OrderQty,					            //Lots,
                            report.CumQty < 0 ? 0 : report.CumQty,						            //Match Lots,
                            stopPrice < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, stopPrice, true),						        //Trigger Price,
                            report.Price < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, report.Price, true),						//Order Price,
                            report.CumQty > 0 ? Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true) : "",	                //Match Price,
                            report.ExecType.ToString(),						                        //C13,
                            report.ExecTypeText,					                                //ErrorMessage,
                            report.UserKey1,							                            //Trader,
                            report.OrderType,							                            //Order Type,
                            report.TimeInForce,						                                //TIF,
                            report.OrderID,							                                //OrgOrder,
                            COND,						                                            //XL,
                            report.GetItemData("ItsOdSeq"),					    //CID,
                            report.ExecType,                                                        //ExecType
                            report.LeavesQty,                                                       //Leaves Qty
                            report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",        //Strike Price
                            report.Symbol.StartsWith("TC.O.") ? (report.CallPut) : "",        //Call/Put
                            report.Symbol,                                                          //Symbol     
                            report.Group,                                                           //Group
                            report.TouchCondition,  //Touch Condition                                    
                            report.OriginalQty < 0 ? 0 : report.OriginalQty,         //Original Quantity                    
                            report.ErrorCode,                                                       //Error Code
                            slicedType                                                              //SlicedType
                        );

                        // A non-empty symbol name from the quote API replaces the product show
                        // name; a lookup failure is logged and the show name is kept.
                        string symbolname = "";
                        try
                        {
                            symbolname = ConnectChecker.QuoteAPI.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (symbolname != "")
                        {
                            reportData.ProductName = symbolname;
                        }

                        // Stored in the dictionary before the display step, so a later report with
                        // the same id updates this same object.
                        Common.dict_reportData[report.ReportID] = reportData;
                    }
                }
                else if (reportType == 1)
                {
                    // The group branch mirrors the individual one and uses GetExecTypeGroup for
                    // the bucket strings.
                    if (Common.dict_groupReportData.ContainsKey(report.ReportID))
                    {
                        Exist = true;
                        reportData = Common.dict_groupReportData[report.ReportID];

                        if (report.ExecType == (int)EXEC_TYPE.EXEC_TYPE_REJECTED)
                        {
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                        }
                        else
                        {
                            string oldExecType = GetExecTypeGroup(reportData.ExecType);
                            string newExecType = GetExecTypeGroup(report.ExecType);
                            bool bChangeView = (oldExecType != newExecType);

                            reportData.PositionEffect = report.PositionEffect;
                            reportData.ExecType = report.ExecType;
                            reportData.Date = TransactDate;
                            reportData.Time = TransactTime;
                            reportData.Account = report.Account;
                            reportData.ReportID = report.ReportID;
                            reportData.Status = report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType);
                            reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
                            reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
                            reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
                            reportData.StopPrice = stopPrice < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, stopPrice, true);
                            reportData.OrderPrice = report.Price < 0 ? "" : Util.ConvertToDisplay2(report.Symbol, report.Price, true);
                            reportData.AvgPrice = report.CumQty > 0 ? Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true) : "";
                            reportData.C13 = report.ExecType.ToString();
                            reportData.ErrorCode = report.ErrorCode;
                            reportData.ExecTypeText = report.ExecTypeText;
                            reportData.Trader = report.UserKey1;
                            reportData.OrderType = report.OrderType;
                            reportData.TimeInForce = report.TimeInForce;
                            reportData.OrderID = report.OrderID;
                            reportData.COND = COND;
                            reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
                            reportData.LeavesQty = report.LeavesQty;
                            reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
                            reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? (report.CallPut) : "";
                            reportData.Symbol = report.Symbol;
                            reportData.Group = report.Group;

                            reportData.TouchCondition = report.TouchCondition;
                            reportData.SlicedType = slicedType;

                            if (bChangeView)
                            {
                                Func.SendMessage(this, MessageType.NORMAL, oldExecType + "," + newExecType, DispatcherPriority.ContextIdle, "OrderManager_RefreshReportDataByGroupType");
                            }
                        }
                    }
                    else
                    {
                        reportData = new ReportData(
                            TransactDate,                                                           //Date,
                            TransactTime,                                                           //Time,
                            report.BrokerID,                                                        //brokerID
                            report.Account,                                                         //Account,
                            report.ReportID,                                                        //Order,
                            Util.GetProductShowName(report.Symbol),                                 //Product,
                            report.Side.ToString(),                                                 //Side,
                            report.PositionEffect,                                                  //OpenClose,
                            report.ExecType + ": " + Trade.GetExecTypeText(report.ExecType),        //Status,
                            report.OrderQty < 0 ? 0 : report.OrderQty,                              //Lots,
                            report.CumQty < 0 ? 0 : report.CumQty,                                  //Match Lots,
                            stopPrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, stopPrice),                       //Trigger Price,
                            report.Price < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.Price),                 //Order Price,
                            report.CumQty > 0 ? Util.ConvertToDisplay(report.Symbol, report.AvgPrice) : "",             //Match Price,
                            report.ExecType.ToString(),                                             //C13,
                            report.ExecTypeText,                                                    //ErrorMessage,
                            report.UserKey1,                                                        //Trader,
                            report.OrderType,                                                       //Order Type,
                            report.TimeInForce,                                                     //TIF,
                            report.OrderID,                                                         //OrgOrder,
                            COND,                                                                   //XL,
                            report.GetItemData("ItsOdSeq"),                                         //CID,
                            report.ExecType,                                                        //ExecType
                            report.LeavesQty,                                                       //Leaves Qty
                            report.Symbol.StartsWith("TC.O.") ? (report.StrikePrice < 0 ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",        //Strike Price
                            report.Symbol.StartsWith("TC.O.") ? (report.CallPut) : "",              //Call/Put
                            report.Symbol,                                                          //Symbol
                            report.Group,                                                           //Group
                            report.TouchCondition,                                                  //Touch Condition
                            report.OriginalQty < 0 ? 0 : report.OriginalQty,                        //Original Quantity
                            report.ErrorCode,                                                       //Error Code
                            slicedType                                                              //SlicedType
                        );

                        string symbolname = "";
                        try
                        {
                            symbolname = ConnectChecker.QuoteAPI.GetSymbolName(report.Symbol);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        if (symbolname != "")
                        {
                            reportData.ProductName = symbolname;
                        }

                        // New group rows go only into the group dictionary.
                        Common.dict_groupReportData[report.ReportID] = reportData;
                    }
                }

                // A negative ExecType removes the row from both display collections but leaves it
                // in its dictionary. Otherwise, through the dispatcher, only a new row is
                // inserted, at the top; an existing row has already been updated in place.
                if (useDispatcher)
                {
                    if (reportData.ExecType < 0)
                    {
                        this.Dispatcher.BeginInvoke(priority, (ThreadStart)delegate
                        {
                            try
                            {
                                if (Common.reportDatas.Contains(reportData))
                                {
                                    Common.reportDatas.Remove(reportData);
                                }
                                if (Common.groupReportDatas.Contains(reportData))
                                {
                                    Common.groupReportDatas.Remove(reportData);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                    }
                    else if (!Exist)
                    {
                        this.Dispatcher.BeginInvoke(priority, (ThreadStart)delegate
                        {
                            try
                            {
                                if (reportType == 0)
                                {
                                    // Inserting at index 0 keeps the newest report first in the
                                    // list.
                                    Common.reportDatas.Insert(0, reportData);
                                }
                                else if (reportType == 1)
                                {
                                    Common.groupReportDatas.Insert(0, reportData);
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        });
                    }
                }
                else
                {
                    // Without the dispatcher, a negative ExecType removes the row right away and
                    // the method returns.
                    if (reportData.ExecType < 0)
                    {
                        try
                        {
                            if (Common.reportDatas.Contains(reportData))
                            {
                                Common.reportDatas.Remove(reportData);
                            }
                            if (Common.groupReportDatas.Contains(reportData))
                            {
                                Common.groupReportDatas.Remove(reportData);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        return;
                    }

                    // Otherwise the row is appended at the end, whether it existed or not. The one
                    // caller that passes false, TradeAPI_OnReportReset, clears the collection
                    // first and walks the reports in reverse.
                    if (reportType == 0)
                    {
                        Common.reportDatas.Add(reportData);
                    }
                    else if (reportType == 1)
                    {
                        Common.groupReportDatas.Add(reportData);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges a newly built position into Common.positionDatas. A row with the same account,
        /// symbol and broker is made visible and gets either the real-time field set (quantities,
        /// average prices, frozen and available amounts) or the query field set (side, costs,
        /// margin, P&amp;L and colors). With no match, the new object itself is appended. Every
        /// matching row is updated, not only the first.
        /// </summary>
        private void SendMessageToUC4(PositionData pdata, bool isRealTime)
        {
            try
            {
                int index = -1;
                // Iterates a copy; index ends as the position of the last match.
                foreach (PositionData dataobj in Common.positionDatas.ToList())
                {
                    if (pdata.Account == dataobj.Account && pdata.Symbol == dataobj.Symbol && pdata.BrokerID == dataobj.BrokerID)
                    {
                        index = Common.positionDatas.IndexOf(dataobj);

                        // Visibility is restored here for rows hidden by a sweep or by
                        // GetPositionData.
                        dataobj.IsShow = true;
                        if (isRealTime)
                        {
                            dataobj.YQty = pdata.YQty;   
                            dataobj.YdLongQty = pdata.YdLongQty;
                            dataobj.YdShortQty = pdata.YdShortQty;
                            dataobj.Time = pdata.Time;
                            dataobj.Qty = 0;
                            dataobj.Qty = pdata.Qty;
                            dataobj.SumLongQty = pdata.SumLongQty;
                            dataobj.SumShortQty = pdata.SumShortQty;
                            dataobj.TQty = pdata.TQty;
                            dataobj.TodayLongQty = pdata.TodayLongQty;
                            dataobj.TodayShortQty = pdata.TodayShortQty;
                            dataobj.LongAvgPrice = pdata.LongAvgPrice;
                            dataobj.ShortAvgPrice = pdata.ShortAvgPrice;
                            dataobj.AvgPrice = pdata.AvgPrice;
                            dataobj.FrozenAmount = pdata.FrozenAmount;
                            dataobj.LongFrozen = pdata.LongFrozen;
                            dataobj.ShortFrozen = pdata.ShortFrozen;
                            dataobj.Covered = pdata.Covered;
                            dataobj.WorkingLong = pdata.WorkingLong;
                            dataobj.WorkingShort = pdata.WorkingShort;
                            dataobj.Lock_ExecFrozen = pdata.Lock_ExecFrozen;
                            dataobj.LongAvailable = pdata.LongAvailable;
                            dataobj.ShortAvailable = pdata.ShortAvailable;
                            dataobj.TodayBuyQty = pdata.TodayBuyQty;
                            dataobj.TodaySellQty = pdata.TodaySellQty;
                            dataobj.TodayTotalQty = pdata.TodayTotalQty;
                            dataobj.OpenPrice = pdata.OpenPrice;
                        }
                        else
                        {
                            // The query set does not touch quantities, so real-time quantities
                            // stay as they are.
                            dataobj.Product = pdata.Product;
                            dataobj.Side = pdata.Side;
                            dataobj.Commission = pdata.Commission;
                            dataobj.StrikePrice = pdata.StrikePrice;
                            dataobj.CallPut = pdata.CallPut;
                            dataobj.UsedMargin = pdata.UsedMargin;
                            dataobj.DayPL = pdata.DayPL;
                            dataobj.OpenPL = pdata.OpenPL;
                            dataobj.ColorSide = pdata.ColorSide;
                            dataobj.ColorQty = pdata.ColorQty;
                            dataobj.ColorAvgPrice = pdata.ColorAvgPrice;
                            dataobj.PositionCost = pdata.PositionCost;
                            dataobj.OpenAmount = pdata.OpenAmount;
                            dataobj.CloseAmount = pdata.CloseAmount;
                            dataobj.CloseProfitByDate = pdata.CloseProfitByDate;
                            dataobj.CloseProfitByTrade = pdata.CloseProfitByTrade;
                            dataobj.PreMargin = pdata.PreMargin;
                            dataobj.FrozenCash = pdata.FrozenCash;
                            dataobj.CashIn = pdata.CashIn;
                            dataobj.StrikeFrozen = pdata.StrikeFrozen;
                            dataobj.StrikeFrozenAmount = pdata.StrikeFrozenAmount;
                            dataobj.AbandonFrozen = pdata.AbandonFrozen;
                            dataobj.CombPosition = pdata.CombPosition;
                            dataobj.CombLongFrozen = pdata.CombLongFrozen;
                            dataobj.CombShortFrozen = pdata.CombShortFrozen;
                        }
                    }
                }

                if (index < 0)
                {
                    // Only an unmatched position is appended, so each account, symbol and broker
                    // appears once unless duplicates already existed.
                    Common.positionDatas.Add(pdata);
                }

                // When the symbol's instrument info has no point value, the incoming object's day
                // P&L is set to 0 and its open P&L shows the "No multiplier" resource text.
                Util.InstrumentInfo pointValueTable = Util.GetInstrumentInfo(pdata.Symbol);
                string sPointValue = pointValueTable.PointValue;
                if (sPointValue == "")
                {
                    pdata.DayPL = 0;
                    pdata.ColorDayPL = 0;
                    pdata.OpenPL = Func.GetResource("PositionReport.k00", "No multiplier").ToString();
                    pdata.ColorOpenPL = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Appends the row to Common.exerciseDatas. The exercise branch of TradeAPI_OnAccountUpdate
        /// removes the account's old rows before calling it.
        /// </summary>
        private void SendMessageToExerciseStatus(ExerciseData edata)
        {
            try
            {
                int index = -1;
                if (index < 0)
                {
                    Common.exerciseDatas.Add(edata);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Maps strategy numbers in pairs to six resource texts: "1" or "3" to Strategy.k00, "2" or
        /// "4" to k01, "5" or "12" to k02, "6" or "11" to k03, "7" or "10" to k04, and "8" or "9"
        /// to k05. Any other string, null included, returns an empty string.
        /// </summary>
        public static string GetStrategyName(string strategyNo)
        {
            string strStrategyName = "";
            if (strategyNo == "1" || strategyNo == "3")
            {
                strStrategyName = Func.GetResource("Strategy.k00", "").ToString();
            }
            else if (strategyNo == "2" || strategyNo == "4")
            {
                strStrategyName = Func.GetResource("Strategy.k01", "").ToString();
            }
            else if (strategyNo == "5" || strategyNo == "12")
            {
                strStrategyName = Func.GetResource("Strategy.k02", "").ToString();
            }
            else if (strategyNo == "6" || strategyNo == "11")
            {
                strStrategyName = Func.GetResource("Strategy.k03", "").ToString();
            }
            else if (strategyNo == "7" || strategyNo == "10")
            {
                strStrategyName = Func.GetResource("Strategy.k04", "").ToString();
            }
            else if (strategyNo == "8" || strategyNo == "9")
            {
                strStrategyName = Func.GetResource("Strategy.k05", "").ToString();
            }
            else
            {
                strStrategyName = "";
            }
            return strStrategyName;
        }

        private void SendMessageToUC5(PositionData pdata)
        {
        }

        #endregion Button Handler

        /// <summary>
        /// Asks the API for fresh margin data of every shown account. For each shown key it takes
        /// the first accountMap key that starts with it, removes that account's MarginData rows and
        /// sends one margin query. The answers arrive later in the margin branch of
        /// TradeAPI_OnAccountUpdate.
        /// </summary>
        private void GetMarginData()
        {
            try
            {
                Func.SendMessage(this, MessageType.NORMAL, null, DispatcherPriority.ContextIdle, "OrderManager_ShowLoadingMargin");

                bool bQuery = false;

                foreach (string broker_acc in Common.dict_groupID_showAcc[this.groupID].ToList())
                {
                    foreach (string mKey in Common.accountMap.Keys.ToList())
                    {
                        // Prefix match against accountMap keys; the break stops after the first
                        // matching account for this shown key.
                        if (mKey.StartsWith(broker_acc))
                        {
                            //先將資料清掉
                            foreach (MarginData mdata in Common.marginData.ToList())
                            {
                                if (mdata.BrokerID + "-" + mdata.Account == broker_acc)
                                {
                                    Common.marginData.Remove(mdata);
                                }
                            }
                            ADIAccount acc = Common.accountMap[mKey];
                            // The query only starts the request; rows are rebuilt when the
                            // callback delivers the data.
                            TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, acc.BrokerID, acc.Account);
                            bQuery = true;

                            Func.SystemLogger(LogStatus.DEBUG, this, "[" + "GetMarginData" + "] "
                                + "account=" + mKey);

                            break;
                        }
                    }
                }

                // With nothing queried, it sends the same completion message the margin branch
                // sends after a reply, so a reload with no matching account still finishes.
                if (!bQuery)
                {
                    Func.SendMessage(this, MessageType.NORMAL, null, DispatcherPriority.ContextIdle, "OrderManager_MarginReloadOK");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides every position row of the shown accounts, asks for a refresh and a loading state,
        /// then sends one position query per shown account found in accountMap. The query branch of
        /// TradeAPI_OnAccountUpdate makes rows visible again as it matches them. With no query
        /// sent, PositionReloadOK is sent at once.
        /// </summary>
        private void GetPositionData()
        {
            try
            {
                foreach (PositionData pdata in Common.positionDatas)
                {
                    // Rows are hidden, not removed, so the query results can update and show them
                    // again.
                    if (Common.dict_groupID_showAcc[groupID].Contains(pdata.BrokerID + "-" + pdata.Account))
                    {
                        pdata.IsShow = false;
                    }
                }

                Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_RefreshPositionData");

                Func.SendMessage(this, MessageType.NORMAL, null, DispatcherPriority.ContextIdle, "OrderManager_ShowLoadingPosition");

                bool bQuery = false;

                foreach (string broker_acc in Common.dict_groupID_showAcc[this.groupID].ToList())
                {
                    foreach (string mKey in Common.accountMap.Keys.ToList())
                    {
                        if (mKey.StartsWith(broker_acc))
                        {
                            ADIAccount acc = Common.accountMap[mKey];
                            // Queries use ACCOUNT_DATA_TYPE_POSITION, so replies take the query
                            // branch of the callback, with its -100 and -200 handling.
                            TradeAPI.QueryAccountData((int)ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION, acc.BrokerID, acc.Account);
                            bQuery = true;

                            Func.SystemLogger(LogStatus.DEBUG, this, "[" + "GetPositionData" + "] "
                                + "BrokerID=" + acc.BrokerID + " "
                                + "Account=" + acc.Account);

                            break;
                        }
                    }
                }

                if (!bQuery)
                {
                    Func.SendMessage(this, MessageType.NORMAL, null, DispatcherPriority.ContextIdle, "OrderManager_PositionReloadOK");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region Frame Work
        /// <summary>
        /// Receives the framework messages registered in Init: Group carries the message name and
        /// MsgData its payload. Cases that parse payloads catch their own errors, and the outer
        /// catch logs anything else, for example a payload of the wrong type.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    // Once symbol lookup updates, report rows with an empty product name,
                    // individual and group, get the quote API's name for their symbol; rows that
                    // already have a name keep it.
                    case "TCoreAPI_OnSymbolLookupUpdate":
                        foreach (ReportData rData in Common.reportDatas.ToList())
                        {
                            if (rData.ProductName == "")
                            {
                                rData.ProductName = ConnectChecker.QuoteAPI.GetSymbolName(rData.Symbol);
                            }
                        }
                        foreach (ReportData rData in Common.groupReportDatas.ToList())
                        {
                            if (rData.ProductName == "")
                            {
                                rData.ProductName = ConnectChecker.QuoteAPI.GetSymbolName(rData.Symbol);
                            }
                        }
                        break;
                    case "OrderManager_ListType":
                        {
                            // Rebuilds the individual report list on a new MTA thread. The UI
                            // thread clears the list and its dictionary while this thread waits.
                            // Then every report in Common.reportMap is replayed as a new row and
                            // queued for insertion at the top at ContextIdle priority.
                            ThreadStart doWork = delegate
                            {
                                try
                                {
                                    DispatcherOperation op = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                    {
                                        try
                                        {
                                            Common.reportDatas.Clear();
                                            Common.dict_reportData.Clear();
                                        }
                                        catch (Exception Ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, Ex.Message + Environment.NewLine + Ex.StackTrace);
                                        }
                                    });
                                    // Waiting guarantees that the dictionary is empty before the
                                    // replay, so every report counts as new and is inserted, not
                                    // merely updated.
                                    op.Wait();
                                    foreach (RPTExecutionReport report in Common.reportMap.Values)
                                    {
                                        SendMessageToUC2(report, true, DispatcherPriority.ContextIdle);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            };
                            System.Threading.Thread thread = new System.Threading.Thread(doWork);
                            thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                            thread.Start();
                        }
                        break;
                    case "ReloadPositionData":
                        GetPositionData();
                        break;
                    case "ReloadMarginData":
                        GetMarginData();
                        break;
                    case "OrderComponentReady":
                        {
                            // Same rebuild as OrderManager_ListType, but both the individual and
                            // the group collections are cleared, and group reports from
                            // Common.groupReportMap are then replayed with reportType 1.
                            ThreadStart doWork = delegate
                            {
                                try
                                {
                                    DispatcherOperation op = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate 
                                    { 
                                        try
                                        {
                                            Common.reportDatas.Clear(); 
                                            Common.dict_reportData.Clear(); 
                                            Common.groupReportDatas.Clear(); 
                                            Common.dict_groupReportData.Clear(); 
                                        }
                                        catch (Exception Ex)
                                        {
                                            Func.SystemLogger(LogStatus.ERROR, this, Ex.Message + Environment.NewLine + Ex.StackTrace);
                                        }
                                    });
                                    op.Wait();
                                    foreach (RPTExecutionReport report in Common.reportMap.Values)
                                    {
                                        SendMessageToUC2(report, true, DispatcherPriority.ContextIdle);
                                    }
                                    foreach (RPTExecutionReport report in Common.groupReportMap.Values)
                                    {
                                        SendMessageToUC2(report, true, DispatcherPriority.ContextIdle, 1);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            };
                            System.Threading.Thread thread = new System.Threading.Thread(doWork);
                            thread.SetApartmentState(System.Threading.ApartmentState.MTA);
                            thread.Start();
                        }
                        break;
                    // The payload is a list of three strings: the cache key, under which the
                    // margin branch later looks the value up (BrokerID-Account-CurrencyToSystem),
                    // the value, and the BrokerID-Account key. A value that does not parse counts
                    // as 0.
                    case "OrderManager_ChangeAccountPositionPL":
                        {
                            try
                            {
                                List<string> lAccountPL = (List<string>)MsgData;

                                string key = lAccountPL[0];
                                string valuePL = lAccountPL[1];
                                string dict_key = lAccountPL[2];
                                decimal d_valuePL = 0;

                                decimal.TryParse(valuePL, out d_valuePL);

                                // The cache is written even when no margin row matches yet, so the
                                // next margin refresh picks the value up.
                                Common.m_dict_AccPL[key] = d_valuePL;

                                int count = 0;
                                foreach (MarginData m in Common.marginData)
                                {
                                    if (m.BrokerID + "-" + m.Account == dict_key)
                                    {
                                        count++;
                                    }
                                }

                                // With several margin rows for the account (several currencies),
                                // only base-currency rows take the value. With a single row, that
                                // row takes it whatever its currency. Each updated row sends an
                                // update message keyed by the first payload entry.
                                if (count > 1)
                                {
                                    foreach (MarginData m in Common.marginData)
                                    {
                                        if (m.BrokerID + "-" + m.Account == dict_key && m.CurrencyToClient == Common.BaseCurrencyString)
                                        {
                                            m.OpenTradeEquity = d_valuePL.ToString("N");
                                            Func.SendMessage(this, MessageType.NORMAL, key, "OrderManager_AccountMarginUpdate");
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (MarginData m in Common.marginData)
                                    {
                                        if (m.BrokerID + "-" + m.Account == dict_key)
                                        {
                                            m.OpenTradeEquity = d_valuePL.ToString("N");
                                            Func.SendMessage(this, MessageType.NORMAL, key, "OrderManager_AccountMarginUpdate");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;
                    // Same as the previous case for the futures figure, cached in
                    // m_dict_AccPLFuture and written to OpenTradeEquityFuture.
                    case "OrderManager_ChangeAccountPositionPLFuture":
                        {
                            try
                            {
                                List<string> lAccountPL = (List<string>)MsgData;

                                string key = lAccountPL[0];
                                string valuePL = lAccountPL[1];
                                string dict_key = lAccountPL[2];
                                decimal d_valuePL = 0;

                                decimal.TryParse(valuePL, out d_valuePL);

                                Common.m_dict_AccPLFuture[key] = d_valuePL;

                                int count = 0;
                                foreach (MarginData m in Common.marginData)
                                {
                                    if (m.BrokerID + "-" + m.Account == dict_key)
                                    {
                                        count++;
                                    }
                                }

                                if (count > 1)
                                {
                                    foreach (MarginData m in Common.marginData)
                                    {
                                        if (m.BrokerID + "-" + m.Account == dict_key && m.CurrencyToClient == Common.BaseCurrencyString)
                                        {
                                            m.OpenTradeEquityFuture = d_valuePL.ToString("N");
                                            Func.SendMessage(this, MessageType.NORMAL, key, "OrderManager_AccountMarginUpdate");
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (MarginData m in Common.marginData)
                                    {
                                        if (m.BrokerID + "-" + m.Account == dict_key)
                                        {
                                            m.OpenTradeEquityFuture = d_valuePL.ToString("N");
                                            Func.SendMessage(this, MessageType.NORMAL, key, "OrderManager_AccountMarginUpdate");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;
                    // A payload "group,broker-account" targets another control's list: "G1,B1-100"
                    // gives group G1 and account B1-100. Only the first two comma parts are used.
                    // Without a comma, the whole text is the account list for this control's own
                    // group. A null payload becomes ChangeAccount with two empty strings, which
                    // empties this control's list.
                    case "OrderManager_ChangeAccountByGroupID":
                        Func.SystemLogger(LogStatus.DEBUG, this, "[" + "OnFrameworkMessageEx" + "] " + "Group=" + "OrderManager_ChangeAccountByGroupID" + " " + "MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                        {
                            string broker_acc = "";
                            string group_id = "";
                            if (MsgData != null)
                            {
                                if (MsgData.ToString().IndexOf(",") >= 0)
                                {
                                    string[] s123 = MsgData.ToString().Split(',');
                                    group_id = s123[0];
                                    broker_acc = s123[1];
                                }
                                else
                                {
                                    broker_acc = MsgData.ToString();
                                }
                            }
                            ChangeAccount(broker_acc, group_id);
                        }
                        break;
                    // Here a null payload does nothing. Otherwise the text, which may list several
                    // keys separated by commas, is applied to this control's own list.
                    case "OrderManager_ChangeAccount":
                        Func.SystemLogger(LogStatus.DEBUG, this, "[" + "OnFrameworkMessageEx" + "] " + "Group=" + "OrderManager_ChangeAccount" + " " + "MsgData=" + (MsgData == null ? "null" : MsgData.ToString()));
                        {
                            string broker_acc = "";
                            string group_id = "";
                            if (MsgData != null)
                            {
                                broker_acc = MsgData.ToString();
                                ChangeAccount(broker_acc, group_id);
                            }
                        }
                        break;
                    // Same currency rule as the P&L cases, for the MVO figure, but no update
                    // message is sent.
                    case "OrderManager_ChangeAccountMVO":
                        {
                            try
                            {
                                List<string> lAccountMVO = (List<string>)MsgData;

                                string key = lAccountMVO[0];
                                string valueMVO = lAccountMVO[1];
                                string dict_key = lAccountMVO[2];
                                decimal d_valueMVO = 0;

                                decimal.TryParse(valueMVO, out d_valueMVO);

                                Common.m_dict_AccMVO[key] = d_valueMVO;

                                int count = 0;
                                foreach (MarginData m in Common.marginData)
                                {
                                    if (m.BrokerID + "-" + m.Account == dict_key)
                                    {
                                        count++;
                                    }
                                }

                                if (count > 1)
                                {
                                    foreach (MarginData m in Common.marginData)
                                    {
                                        if (m.BrokerID + "-" + m.Account == dict_key && m.CurrencyToClient == Common.BaseCurrencyString)
                                        {
                                            m.MVO = d_valueMVO.ToString("N");
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (MarginData m in Common.marginData)
                                    {
                                        if (m.BrokerID + "-" + m.Account == dict_key)
                                        {
                                            m.MVO = d_valueMVO.ToString("N");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces a shown list with the accounts named in broker_acc. A button is checked when
        /// its tag occurs anywhere in broker_acc. The target list, group_id's or this control's
        /// own, is cleared or created, then filled with the comma-separated keys, group keys
        /// expanded into their members, and refresh messages go out.
        /// </summary>
        private void ChangeAccount(string broker_acc, string group_id)
        {
            foreach (ToggleButton accBtn in wrapPanel.Children)
            {
                // Button states change on this control's panels even when group_id names another
                // list.
                accBtn.IsChecked = (broker_acc.Contains(accBtn.Tag.ToString()));
            }
            foreach (ToggleButton accBtn in wrapPanel_Group.Children)
            {
                accBtn.IsChecked = (broker_acc.Contains(accBtn.Tag.ToString()));
            }
            {
                // An existing list is cleared in place rather than replaced, so holders of that
                // list object see the new contents.
                if (group_id != "")
                {
                    if (Common.dict_groupID_showAcc.ContainsKey(group_id))
                    {
                        Common.dict_groupID_showAcc[group_id].Clear();
                    }
                    else
                    {
                        List<string> list = new List<string>();
                        Common.dict_groupID_showAcc[group_id] = list;
                    }
                }
                else
                {
                    if (Common.dict_groupID_showAcc.ContainsKey(groupID))
                    {
                        Common.dict_groupID_showAcc[groupID].Clear();
                    }
                    else
                    {
                        List<string> list = new List<string>();
                        Common.dict_groupID_showAcc[groupID] = list;
                    }
                }
                {
                    // Each comma part is either a group key, replaced by its "broker:account"
                    // members as BrokerID-Account, or taken as a key as it stands. Duplicates are
                    // added once. For example "GRP" with members "B1:100" and "B1:200" yields
                    // B1-100 and B1-200.
                    if (broker_acc != "")
                    {
                        List<string> list = new List<string>();
                        foreach (string account in broker_acc.Split(','))
                        {
                            if (Common.accountGroupDetail.ContainsKey(account))
                            {
                                List<string> list1 = Common.accountGroupDetail[account];
                                foreach (string item1 in list1)
                                {
                                    string[] ss = item1.Split(':');
                                    if (ss.Length > 1)
                                    {
                                        string broker_id = ss[0];
                                        string acc = ss[1];
                                        list.Add(broker_id + "-" + acc);
                                    }
                                }
                            }
                            else
                            {
                                list.Add(account);
                            }
                        }

                        foreach (string item in list)
                        {
                            if (group_id != "")
                            {
                                if (!Common.dict_groupID_showAcc[group_id].Contains(item))
                                {
                                    Common.dict_groupID_showAcc[group_id].Add(item);
                                }
                            }
                            else
                            {
                                if (!Common.dict_groupID_showAcc[groupID].Contains(item))
                                {
                                    Common.dict_groupID_showAcc[groupID].Add(item);
                                }
                            }
                        }
                    }
                    
                    // OrderManager_RefreshData carries the id of the list that changed;
                    // OrderManager_UpdatePosition follows with no data.
                    if (group_id != "")
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[" + "OnFrameworkMessageEx" + "] " + "dict_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[group_id].ToArray()));
                        Func.SendMessage(this, MessageType.NORMAL, group_id, "OrderManager_RefreshData");
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "[" + "OnFrameworkMessageEx" + "] " + "dict_showAcc contains " + string.Join(",", Common.dict_groupID_showAcc[groupID].ToArray()));
                        Func.SendMessage(this, MessageType.NORMAL, groupID, "OrderManager_RefreshData");
                    }
                    Func.SendMessage(this, MessageType.NORMAL, null, "OrderManager_UpdatePosition");
                }
            }
        }
        #endregion Frame Work

        /// <summary>
        /// Empties the shared account, margin and report stores and both button panels. It touches
        /// the panels, so it must run on the UI thread; UserControl_Loaded calls it through
        /// Dispatcher.Invoke before the API object exists. Positions, exercise and closed-position
        /// rows, the group account maps and the shown lists are left as they are.
        /// </summary>
        private void ResetData()
        {
            try
            {
                Common.marginData.Clear();
                Common.dict_marginData.Clear();
                // Clearing the panels removes the buttons but not list_unchecked_account, so
                // rebuilt buttons still remember which accounts were switched off.
                wrapPanel.Children.Clear();
                wrapPanel_Group.Children.Clear();
                Common.reportDatas.Clear();
                Common.groupReportDatas.Clear();
                Common.dict_reportData.Clear();
                Common.dict_groupReportData.Clear();
                Common.accountMap.Clear();
                Common.reportMap.Clear();
                Common.groupReportMap.Clear();
                Common.marginMap.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
