/*
 * Keeps one static hotkey configuration that every MainControl shares. It builds built-in sections
 * of hotkeys, lays the user's saved XML file over them, flattens the visible sections into a
 * bindable list, and hands each section to the controls registered under that section's ID.
 * Controls join through RegisterHotkeyHost. After that, OnHotkeyUpdate sends them HotkeyUpdate
 * calls and OnHotkeyActivateChanged sends them HotkeyLoaded calls. Each MainControl also watches
 * the main window's PreviewKeyDown: for unmodified keys that match a "System" tab key, it sends a
 * KeyCodeChanged message. The shared collections must exist before LoadHotkeyData runs, which is
 * why the constructor creates them before the settings object.
 */
using I4Framework;
using KeyTrader.Defines;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;

namespace KeyTrader
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : UserControl
    {
        #region 成員變數 / Class Variables

        static public TabItemHotkey m_TabSelected = null; //目前的TabPage
        /// <summary>
        /// Keys are hotkey IDs such as "System.WatchList" and values are KeyDisplay text.
        /// MainWindow_PreviewKeyDown compares KeyConverter output against the values. This class
        /// only rewrites keys that are already present; it never adds them.
        /// </summary>
        static public Dictionary<String, String> mapTabHotkeys = null; //TabPage對應快速鍵
        /// <summary>
        /// SyncHotkeySectionToList rebuilds this from scratch with the hotkeys of visible sections,
        /// in section order. Because it is an ObservableCollection, Clear and each Add notify any
        /// bound view.
        /// </summary>
        static public ObservableCollection<HotkeyObject> hotkeyList = null; //快速鍵列表(註冊所有快速鍵GUI集中管理)
        /// <summary>
        /// Entries are matched to hotkeys by TabID equal to HotkeyID. This class pushes TabKeyName
        /// and Activate into them and never reads those values back.
        /// </summary>
        static public ObservableCollection<TabHeaderData> tabHeaders = null; //分頁標頭快速鍵
        /// <summary>
        /// This flag belongs to each instance, unlike the static settings, so each MainControl's
        /// key handler checks only its own flag.
        /// </summary>
        private bool bLockHotkeyInput = false; // 當快速鍵設定視窗開啟時，鎖住所有快速鍵
        /// <summary>
        /// Stays null until the first constructor or OnHotkeyActivateChanged call. A null value is
        /// what triggers LoadHotkeyData, so the constructor creates it last.
        /// </summary>
        static public HotkeySetting hotkeySetting = null; //快速鍵設定資料
        /// <summary>
        /// Converts in both directions: Key to text in the key handler, and text such as "F1" or
        /// "Space" to Key when the defaults are built.
        /// </summary>
        static public KeyConverter keyConverter = null; //KeyConverter跨平台

        /// <summary> 註冊UserControl/Window ID要讓快速鍵作用之區域 </summary>
        /// <param name="host">item1:UC item2:Hotkey</param>
        private static Dictionary<String, List<IHotkeyHost>> mapHotkeyIDtoUC = null;

        /// <summary>
        /// Static, so the value read by the most recently constructed MainControl applies to all of
        /// them.
        /// </summary>
        public static bool _ShowOrderConfirm = true;

        /// <summary>
        /// Prefix of the "page:key" message that MainWindow_PreviewKeyDown sends.
        /// </summary>
        private string selectedPage = "";

        /// <summary>
        /// One settings window shared by every MainControl; it is created on first use and reused
        /// afterwards.
        /// </summary>
        private static HotkeySettingWindow wndHotkeySetting = null;

        #endregion

        #region 建構子 / Constructor

        /// <summary>
        /// Reads the order-confirmation flag, hooks the main window's key preview and creates any
        /// missing shared collections. Only an instance that finds hotkeySetting null loads the
        /// hotkey data here.
        /// </summary>
        public MainControl()
        {
            InitializeComponent();
            try
            {
                // Convert.ToBoolean accepts only "true" or "false", in any letter case. Any other
                // text throws, and the catch below then skips every later step, including the key
                // hook and the collection setup.
                _ShowOrderConfirm = Convert.ToBoolean(I4Framework.Func.GetAppProperty("KeyTrader.ShowOrderConfirmation", "true").ToString());

                // Each MainControl adds its own handler to the application's main window. Preview
                // events tunnel, so keys are seen before the focused element handles them, even
                // when focus is outside this control.
                Application.Current.MainWindow.PreviewKeyDown += MainWindow_PreviewKeyDown;

                if (mapHotkeyIDtoUC == null)
                    mapHotkeyIDtoUC = new Dictionary<String, List<IHotkeyHost>>();

                if (keyConverter == null)
                {
                    keyConverter = new KeyConverter();
                }
                if (tabHeaders == null)
                {
                    tabHeaders = new ObservableCollection<TabHeaderData>();
                }

                if (mapTabHotkeys == null)
                {
                    mapTabHotkeys = new Dictionary<string, string>();
                }

                if (hotkeyList == null)
                {
                    hotkeyList = new ObservableCollection<HotkeyObject>();
                }

                // Created after keyConverter, hotkeyList, mapHotkeyIDtoUC, mapTabHotkeys and
                // tabHeaders because LoadHotkeyData uses all of them. If any were still null, the
                // load would throw and the error would only be logged.
                if (hotkeySetting == null)
                {
                    hotkeySetting = new HotkeySetting();
                    // LoadHotkeyData runs again in UserControl_Loaded, so an instance that loads
                    // here loads a second time when it is loaded.
                    LoadHotkeyData();
                }
            }
            catch (Exception ex)
            {
                // Every catch in this class only logs the message and stack trace and never
                // rethrows, so callers cannot tell that a step was skipped.
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on every Loaded event, and WPF can raise Loaded more than once. Each time, the
        /// defaults are rebuilt and the XML file is read again, which replaces any in-memory
        /// changes that were not saved.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadHotkeyData();
        }
        #endregion

        #region 事件處理 / Events Handle

        /// <summary>
        /// Filters each key press in order: any modifier, then the lock, then the global Activate
        /// switch, then whether the key text is a tab hotkey. Only a match is marked handled and
        /// announced.
        /// </summary>
        void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // This text is compared below with the stored KeyDisplay values, so both must use
                // the same text form.
                String pres = keyConverter.ConvertToString(e.Key);
                // Keyboard.Modifiers is read live, so combinations such as Alt+A, the default in
                // several sections, never reach the tab switch here.
                ModifierKeys mods = Keyboard.Modifiers;
                //有任何ModifierKeys也不送出Hotkey
                if (!mods.Equals(ModifierKeys.None))
                    return;
                //鎖定時，不送出Hotkey
                if (bLockHotkeyInput)
                    return;
                //系統Hotkey沒啟動，不送出Hotkey
                if (!hotkeySetting.Activate)
                {
                    return;
                }

                // A key that is bound to no tab leaves e.Handled false, so the focused control
                // still receives it.
                if (!mapTabHotkeys.ContainsValue(pres))
                    return;
                // Marking the preview event handled also stops the matching KeyDown from bubbling
                // to ordinary handlers, so a matched key does not also act in the focused control.
                e.Handled = true;

                // For example, selectedPage "Quote" with F2 gives "Quote:F2", and an empty
                // selectedPage gives ":F2".
                String msgPres = String.Format("{0}:{1}", selectedPage, pres);
                if (pres != "")
                {
                    Func.SendMessage(this, Define.MessageType.KeyCodeChanged, msgPres, "KeyTrader_SystemKeyPressed");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared settings window, then copies the System section's key texts into
        /// mapTabHotkeys and the tab headers.
        /// </summary>
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The lock covers creating and showing the window. Show does not wait for the
                // window to close before the next line runs.
                bLockHotkeyInput = true;
                if (wndHotkeySetting == null)
                {
                    wndHotkeySetting = new HotkeySettingWindow(); ;
                }
                // Restores a minimized window so that Show brings it back into view.
                if (wndHotkeySetting.WindowState == WindowState.Minimized)
                    wndHotkeySetting.WindowState = WindowState.Normal;
                wndHotkeySetting.Show();

                bLockHotkeyInput = false;
                // Resyncs from the current System section at the moment the window is shown.
                SyncSystemHotkey();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion 事件處理 / Events Handle

        #region 公用方法 / Common Methods

        /// <summary> 註冊UserControl要讓快速鍵作用之區域 </summary>
        /// <param name="hostID">Host的ID</param>
        /// <param name="host">UserControl Object</param>
        public static void RegisterHotkeyHost(string hostID, IHotkeyHost host)
        {
            try
            {
                // Gets or creates the host list for this section ID. A host is stored at most once
                // per ID, but it may appear under several IDs.
                List<IHotkeyHost> ucLst = null;
                if (mapHotkeyIDtoUC.ContainsKey(hostID))
                {
                    ucLst = mapHotkeyIDtoUC[hostID];
                }
                else
                {
                    ucLst = new List<IHotkeyHost>();
                    mapHotkeyIDtoUC[hostID] = ucLst;
                }

                if (!ucLst.Contains(host))
                    ucLst.Add(host);
                // Only a visible section with the same ID is handed to the host; otherwise the
                // host keeps its current HostHotkeySection. The host is already in the list by
                // now, so even if this lookup throws (for example, while hotkeySetting is still
                // null), later SyncHotkeySectionToList calls still reach it.
                HotkeySection hkSection = hotkeySetting.SectionList.FirstOrDefault((s) => { return s.SectionID == hostID && s.Visible; });
                if (hkSection != null)
                    host.HostHotkeySection = hkSection;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary> Hotkey Activate狀態改變 </summary>
        /// <returns></returns>
        public static void OnHotkeyActivateChanged(bool bActivate)
        {
            // Lazily creates and loads the settings if nothing has done so yet. LoadHotkeyData
            // calls back into this method only after hotkeySetting is set, so this branch is not
            // re-entered.
            if (hotkeySetting == null)
            {
                hotkeySetting = new HotkeySetting();
                LoadHotkeyData();
            }

            try
            {
                hotkeySetting.Activate = bActivate;

                //通知所有的UC更新快速鍵
                foreach (List<IHotkeyHost> hostlst in mapHotkeyIDtoUC.Values)
                {
                    if (hostlst != null)
                    {
                        foreach (IHotkeyHost host in hostlst)
                        {
                            // Called on every registered host, whether or not its section is
                            // visible. Activate is assigned before the loop, so a host that reads
                            // it during HotkeyLoaded sees the new value.
                            host.HotkeyLoaded();
                        }
                    }
                }

                //通知分頁標頭的快速鍵
                foreach (TabHeaderData tab in tabHeaders)
                {
                    // Tab headers are not hosts, so they receive the flag directly.
                    tab.Activate = bActivate;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary> 更新快速鍵 </summary>
        /// <returns></returns>
        public static void OnHotkeyUpdate(HotkeyObject data)
        {
            if (data == null)
                return;

            try
            {
                // The section ID is the text before the first dot. "Quote.AddWatchList" routes to
                // the hosts under "Quote", while "System.Future" takes the tab branch. A null
                // HotkeyID throws and is only logged.
                String[] idarr = data.HotkeyID.Split(new char[] { '.' });
                if (idarr.Length < 1)
                    return;

                String hostID = idarr[0];
                // System hotkeys drive tab switching in this class, so they update mapTabHotkeys
                // and the matching header rather than any host.
                if (hostID == "System")
                {
                    if (mapTabHotkeys.ContainsKey(data.HotkeyID)) mapTabHotkeys[data.HotkeyID] = data.KeyDisplay;
                    TabHeaderData tabheader = tabHeaders.FirstOrDefault((t) => { return t.TabID == data.HotkeyID; });
                    if (tabheader != null)
                        tabheader.TabKeyName = data.KeyDisplay;
                }
                else
                {
                    // An ID with no registered host is ignored. Every host under the ID gets the
                    // same object, in registration order.
                    if (mapHotkeyIDtoUC.ContainsKey(hostID))
                    {

                        List<IHotkeyHost> hostlst = mapHotkeyIDtoUC[hostID];
                        foreach (IHotkeyHost host in hostlst)
                        {
                            host.HotkeyUpdate(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private static void SyncSystemHotkey()
        {
            try
            {
                // Looks up "System" whether or not it is visible, unlike SyncHotkeySectionToList.
                // It copies each KeyDisplay into the existing tab map entry and into the header
                // with the same ID. A missing System section leaves both untouched.
                HotkeySection systemHotkeySection = hotkeySetting.SectionList.FirstOrDefault((t) => { return t.SectionID == "System"; });
                if (systemHotkeySection != null)
                {
                    foreach (HotkeyObject data in systemHotkeySection.HotkeyList)
                    {
                        if (mapTabHotkeys.ContainsKey(data.HotkeyID))
                        {
                            mapTabHotkeys[data.HotkeyID] = data.KeyDisplay;
                        }
                        //同步Tag標頭快速鍵
                        TabHeaderData tabheader = tabHeaders.FirstOrDefault((t) => { return t.TabID == data.HotkeyID; });
                        if (tabheader != null)
                            tabheader.TabKeyName = data.KeyDisplay;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion 公用方法 / Common Methods

        /// <summary>
        /// Maps a section or hotkey ID to its display text through resource keys. IDs without a
        /// case here return String.Empty, and a resource that is not a string gives null because of
        /// the as cast.
        /// </summary>
        private static String HotkeyIDToName(String id)
        {
            switch (id)
            {
                case "System":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k10") as String;
                case "System.WatchList":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k11") as String;
                case "System.Future":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k12") as String;
                case "System.Option":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k13") as String;
                case "System.Stock":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k46") as String;
                case "System.Report":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k14") as String;
                case "System.Position":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k15") as String;
                case "System.OrderBox":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k16") as String;
                case "System.DayTrendChart":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k17") as String;
                case "System.BidAskList":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k18") as String;
                case "Quote":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k19") as String;
                case "Quote.AddWatchList":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k20") as String;
                case "Quote.DelWatchList":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k21") as String;
                case "Quote.SyncOrderBuy":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k22") as String;
                case "Quote.SyncOrderSell":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k23") as String;
                case "Report":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k24") as String;
                case "Report.AllOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k25") as String;
                case "Report.WorkingOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k26") as String;
                case "Report.MatchedOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k27") as String;
                case "Report.FailedOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k28") as String;
                case "Report.CancelOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k29") as String;
                case "Report.CancelAllOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k30") as String;
                case "Report.EditOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k44") as String;
                case "Position":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k31") as String;
                case "Position.Summary":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k32") as String;
                case "Position.Detailed":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k33") as String;
                case "Position.CloseOrderBuy":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k34") as String;
                case "Position.CloseOrderSell":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k35") as String;
                case "Position.CloseOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k36") as String;
                case "Position.CloseAllOrder":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k37") as String;
                case "Order":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k38") as String;
                case "Order.HighLimit":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k39") as String;
                case "Order.Sell":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k40") as String;
                case "Order.Buy":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k41") as String;
                case "Order.LowLimit":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k42") as String;
                case "Order.ClosePosition":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k43") as String;
                case "Order.SwitchBuySell":
                    return I4Framework.Func.GetResource("KeyTrader.HotkeySetting.k45") as String;
            }
            return String.Empty;
        }

        /// <summary>
        /// Rebuilds the flat hotkeyList from the visible sections, gives each registered host the
        /// section object with its ID, and then refreshes the tab keys. Hotkeys of hidden sections
        /// drop out of hotkeyList, while hosts of hidden sections keep whatever section they held
        /// before.
        /// </summary>
        private static void SyncHotkeySectionToList()
        {
            try
            {
                // Cleared first so that repeated calls do not duplicate entries. Bound views see a
                // reset and then one add per hotkey.
                hotkeyList.Clear();
                foreach (HotkeySection hkSection in hotkeySetting.SectionList)
                {
                    if (hkSection.Visible)
                    {
                        foreach (HotkeyObject data in hkSection.HotkeyList)
                        {
                            hotkeyList.Add(data);
                        }

                        if (mapHotkeyIDtoUC.ContainsKey(hkSection.SectionID))
                        {
                            foreach (IHotkeyHost host in mapHotkeyIDtoUC[hkSection.SectionID])
                            {
                                host.HostHotkeySection = hkSection;
                            }
                        }
                    }
                }
                SyncSystemHotkey();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the settings to five built-in sections (System, Quote, Report, Position and
        /// Order) and then syncs them out to hotkeyList, the hosts and the tab keys.
        /// </summary>
        private static void LoadDefaultHotkeyData()
        {
            try
            {
                // An existing settings object is reused and only its SectionList is emptied, so
                // its Activate value survives the reset.
                if (hotkeySetting == null)
                {
                    hotkeySetting = new HotkeySetting();
                }
                else
                {
                    hotkeySetting.SectionList.Clear();
                }

                //01.System--------------------------------------------------
                HotkeySection hkSection = new HotkeySection("System", "視窗切換", true);

                // The name given to the constructor is replaced at once by resource text from
                // HotkeyIDToName, and that name is copied into every hotkey below.
                hkSection.SectionName = HotkeyIDToName(hkSection.SectionID);
                // System gets ten tab keys, F1 to F9 and F11, all without modifiers. That matches
                // MainWindow_PreviewKeyDown, which returns early on any modifier.
                hkSection.HotkeyList.Add(new HotkeyObject("System.WatchList", HotkeyIDToName("System.WatchList"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F1"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.Future", HotkeyIDToName("System.Future"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F2"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.Option", HotkeyIDToName("System.Option"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F3"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.Report", HotkeyIDToName("System.Report"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F4"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.Position", HotkeyIDToName("System.Position"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F5"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.OrderBox", HotkeyIDToName("System.OrderBox"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F6"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.DayTrendChart", HotkeyIDToName("System.DayTrendChart"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F7"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.BidAskList", HotkeyIDToName("System.BidAskList"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F8"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("System.Stock", HotkeyIDToName("System.Stock"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F9"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));

                hkSection.HotkeyList.Add(new HotkeyObject("System.MutilPosition", HotkeyIDToName("System.MutilPosition"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F11"), ModifierKeys.None, Defines.HotkeyType.SystemHotkey));
                hotkeySetting.SectionList.Add(hkSection);
                //02.Quote-----------------------------------------------------
                hkSection = new HotkeySection("Quote", "自選報價/期貨報價/期權報價", true);

                hkSection.SectionName = HotkeyIDToName(hkSection.SectionID);
                // Quote uses Alt plus a letter. The same Alt letters recur in other sections
                // (Alt+A appears in Quote, Report and Position), and OnHotkeyUpdate routes each
                // hotkey by its section prefix.
                hkSection.HotkeyList.Add(new HotkeyObject("Quote.AddWatchList", HotkeyIDToName("Quote.AddWatchList"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("A"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Quote.DelWatchList", HotkeyIDToName("Quote.DelWatchList"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("D"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Quote.SyncOrderBuy", HotkeyIDToName("Quote.SyncOrderBuy"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("B"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Quote.SyncOrderSell", HotkeyIDToName("Quote.SyncOrderSell"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("S"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hotkeySetting.SectionList.Add(hkSection);
                //03.Report------------------------------------------------------
                hkSection = new HotkeySection("Report", "回報", true);

                hkSection.SectionName = HotkeyIDToName(hkSection.SectionID);
                hkSection.HotkeyList.Add(new HotkeyObject("Report.AllOrder", HotkeyIDToName("Report.AllOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("A"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Report.WorkingOrder", HotkeyIDToName("Report.WorkingOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("S"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Report.MatchedOrder", HotkeyIDToName("Report.MatchedOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("D"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Report.FailedOrder", HotkeyIDToName("Report.FailedOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("F"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Report.CancelOrder", HotkeyIDToName("Report.CancelOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("X"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Report.CancelAllOrder", HotkeyIDToName("Report.CancelAllOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("C"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Report.EditOrder", HotkeyIDToName("Report.EditOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("Q"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hotkeySetting.SectionList.Add(hkSection);
                //04.Position----------------------------------------------------
                hkSection = new HotkeySection("Position", "部位", true);

                hkSection.SectionName = HotkeyIDToName(hkSection.SectionID);
                hkSection.HotkeyList.Add(new HotkeyObject("Position.Summary", HotkeyIDToName("Position.Summary"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("A"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Position.Detailed", HotkeyIDToName("Position.Detailed"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("D"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Position.CloseOrderBuy", HotkeyIDToName("Position.CloseOrderBuy"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("B"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Position.CloseOrderSell", HotkeyIDToName("Position.CloseOrderSell"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("S"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Position.CloseOrder", HotkeyIDToName("Position.CloseOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("X"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Position.CloseAllOrder", HotkeyIDToName("Position.CloseAllOrder"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("C"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hotkeySetting.SectionList.Add(hkSection);
                //05.Order-------------------------------------------------------
                hkSection = new HotkeySection("Order", "下單盒", true);

                hkSection.SectionName = HotkeyIDToName(hkSection.SectionID);
                hkSection.HotkeyList.Add(new HotkeyObject("Order.HighLimit", HotkeyIDToName("Order.HighLimit"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("U"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Order.Sell", HotkeyIDToName("Order.Sell"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("S"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Order.Buy", HotkeyIDToName("Order.Buy"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("B"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Order.LowLimit", HotkeyIDToName("Order.LowLimit"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("L"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                hkSection.HotkeyList.Add(new HotkeyObject("Order.ClosePosition", HotkeyIDToName("Order.ClosePosition"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("R"), ModifierKeys.Alt, Defines.HotkeyType.FunctionHotkey));
                // The only key outside System with no modifier: Space, typed CustomHotkey.
                hkSection.HotkeyList.Add(new HotkeyObject("Order.SwitchBuySell", HotkeyIDToName("Order.SwitchBuySell"), hkSection.SectionID, hkSection.SectionName, (Key)keyConverter.ConvertFromString("Space"), ModifierKeys.None, Defines.HotkeyType.CustomHotkey));
                hotkeySetting.SectionList.Add(hkSection);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Runs outside the try, so hotkeyList and the hosts are refreshed with whatever
            // sections were added, even if building failed part-way.
            SyncHotkeySectionToList();
        }

        /// <summary> 讀取設定值 </summary>
        /// <returns></returns>
        public static void LoadHotkeyData()
        {
            // Defaults come first and LoadDefaultHotkeyData syncs them, so a missing file still
            // leaves the full default set. Only a file that is present adds the merge, a second
            // sync and the HotkeyLoaded broadcast.
            LoadDefaultHotkeyData();


            // The file name is appended directly to the per-user root path, so that path needs a
            // trailing separator for the file to land inside it.
            String fpath = I4Framework.Prop.AppUsersRootPath + @"HotkeySetting" + @".xml";
            if (fpath == "") return;
            try
            {
                if (!File.Exists(fpath)) return;
                XmlRootAttribute xRoot = new XmlRootAttribute();
                // This root element name must match the one SaveHotkeyData writes.
                xRoot.ElementName = "HotkeySetting";
                XmlSerializer xs = new XmlSerializer(typeof(HotkeySetting), xRoot);
                StreamReader sr = new StreamReader(fpath, System.Text.Encoding.UTF8);
                HotkeySetting loadSetting = xs.Deserialize(sr) as HotkeySetting;
                // A null result from the as cast makes MergeHotkeySetting return without changes.
                MergeHotkeySetting(loadSetting);
                SyncHotkeySectionToList();
                OnHotkeyActivateChanged(hotkeySetting.Activate);
                if (sr != null) sr.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Lays the loaded settings over the defaults. Activate is copied, and sections matched by
        /// SectionID are merged hotkey by hotkey. Sections the defaults lack are appended as
        /// loaded, without the name refresh that MergeHotkeySection applies.
        /// </summary>
        private static void MergeHotkeySetting(HotkeySetting hkSetting)
        {
            if (hkSetting == null)
                return;
            try
            {
                // Activate from the file replaces whatever value the reused settings object held.
                hotkeySetting.Activate = hkSetting.Activate;
                foreach (HotkeySection newSection in hkSetting.SectionList)
                {
                    HotkeySection section = hotkeySetting.SectionList.FirstOrDefault((s) => { return s.SectionID == newSection.SectionID; });
                    if (section == null)
                    {
                        hotkeySetting.SectionList.Add(newSection);
                    }
                    else
                    {
                        MergeHotkeySection(section, newSection);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Replaces each default hotkey that has the same HotkeyID with the loaded object at the
        /// same index, which keeps the default order. Loaded hotkeys the defaults lack are
        /// appended, and defaults absent from the file stay. For example, a file holding only
        /// Quote.AddWatchList as Alt+Z leaves the other three Quote keys at their defaults and puts
        /// the Alt+Z entry first.
        /// </summary>
        private static void MergeHotkeySection(HotkeySection section, HotkeySection newSection)
        {
            if (section == null || newSection == null)
                return;

            try
            {
                foreach (HotkeyObject newData in newSection.HotkeyList)
                {
                    HotkeyObject data = section.HotkeyList.FirstOrDefault((s) => { return s.HotkeyID == newData.HotkeyID; });
                    // Names are always recomputed from resources, so any names stored in the file
                    // are ignored.
                    newData.SectionName = HotkeyIDToName(newData.SectionID);
                    newData.HotkeyName = HotkeyIDToName(newData.HotkeyID);
                    if (data == null)
                    {
                        section.HotkeyList.Add(newData);
                    }
                    else
                    {
                        int idx = section.HotkeyList.IndexOf(data);
                        section.HotkeyList[idx] = newData;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary> 寫入設定值 </summary>
        /// <returns></returns>
        public static void SaveHotkeyData()
        {
            // Writes the whole in-memory settings, defaults included, to the same path
            // LoadHotkeyData reads. The output is UTF-8 XML with the root element "HotkeySetting".
            String fpath = I4Framework.Prop.AppUsersRootPath + @"HotkeySetting" + @".xml";
            if (fpath == "" || hotkeySetting == null) return;

            try
            {
                if (!File.Exists(fpath))
                    File.Create(fpath).Dispose();

                XmlRootAttribute xRoot = new XmlRootAttribute();
                xRoot.ElementName = "HotkeySetting";
                XmlSerializer xs = new XmlSerializer(typeof(HotkeySetting), xRoot);
                // With append set to false, the writer replaces any previous content of the file.
                StreamWriter sw = new StreamWriter(fpath, false, System.Text.Encoding.UTF8);
                xs.Serialize(sw, hotkeySetting);
                if (sw != null) sw.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, null as ModuleInfo, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
