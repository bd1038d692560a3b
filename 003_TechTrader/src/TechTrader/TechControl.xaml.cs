/*
 * Hosts one chart view built around a MultiMainControl: it creates and wires that chart, its
 * indicator rows, real-time panel, scrollbar and optional order container, then requests bar data
 * for the current symbol and period. The owning UserControl1 sets the symbol, period and
 * multi-symbol fields before load, and calls changeSymbol, changePerid and SetOprate later.
 * Framework topics registered in SetMainControl arrive in OnFrameworkMessageEx, and TC_Close
 * unregisters them and releases everything. Reload requests are queued and handled by a background
 * thread that hands recovery back to the UI thread. SetMainControl and TC_Close both lock on this
 * instance, so setup and teardown never interleave.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Collections.Concurrent;

using I4Framework;
using Define = I4Framework.Define;

using TechLine.Components.Base;
using TechLine.Controller;
using TechApp;
using TechOrder2;
using System.Windows.Controls.Primitives;

namespace TechTrader
{
    /// <summary>
    /// TechControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechControl : UserControl
    {
        
        /// <summary>
        /// Null until SetMainControl runs with m_parent set, and null again after TC_Close; most
        /// public methods use it without a null check, so they need the control to be loaded.
        /// </summary>
        MultiMainControl mainControl;
        public MultiMainControl GetMainCtrl { get { return mainControl; } }
        /// <summary>
        /// Must be assigned before load: SetMainControl returns at once without it, and
        /// TechControl_Loaded then reads its erase button.
        /// </summary>
        public UserControl1 m_parent;
        public OrderControlInterface orderCtrl;

        public OrderContainer m_orderContainer = null;


        /// <summary>
        /// Bar count that the last slider message asked to show, capped at the total bar count;
        /// changeSymbol compares it with TC_defaultViews to decide whether to reload.
        /// </summary>
        public int m_views = 0;
        /// <summary>
        /// Row count for the indicator area; it is applied to the chart only when it is greater
        /// than 0.
        /// </summary>
        public int m_rowcnt = 0;


        public string m_symbol = "";
        public string m_symbolname = "";
        public string m_exchange = "";

        // 多商品線帶報價
        public string m_symbol2 = "";
        public string m_symbolNmae2 = "";

        /// <summary>
        /// Period type passed to TC_GetKData; 0 selects "D" in GetMultiParam, and any other value
        /// selects "m".
        /// </summary>
        public int m_type = 4;
        public int m_minute_interval = 1;
        public int m_day_count_minK = 30;

        /// <summary>
        /// Set from "DataCount" slider messages and used only to compute m_views.
        /// </summary>
        private int totalCount = 0, viewCount =0;
        /// <summary>
        /// Quote-alert settings for the second symbol, kept so SetMainControl can apply them when
        /// it builds the chart.
        /// </summary>
        private int m_oprate = 0, m_numA = 1, m_numB = 3500;
        public string customFileName = "", m_symbolKind = "";
        public int m_Fileindex = 0;
        public bool m_isMultiSymbol = false;
        public string s_loadPath = "";

        private BaseControl techline;
        /// <summary>
        /// Each item is one reload request; setReolad consumes them, so a burst of requests
        /// collapses into one recovery.
        /// </summary>
        public BlockingCollection<int> reloadCollection = new BlockingCollection<int>();
        private string s_decimal = "";


        public TechControl()
        {
            InitializeComponent();
            Loaded += TechControl_Loaded;
            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            // Background thread, so this loop does not keep the process alive when the application
            // exits.
            Thread thread = new Thread(setReolad) { IsBackground = true };
            thread.Start();
        }


        void btn_add_Click(object sender, RoutedEventArgs e)
        {
            // Adds an empty indicator row; the button is disabled once 11 rows exist and enabled
            // again by a "DeleteRow" status message.
            techControl.addRow(false, null);
        }

        void setReolad()
        {
            // Runs for the life of the process; Take blocks until TechReload queues a request.
            while (true)
            {
                reloadCollection.Take();//會等待
                // Recovery runs only when the queue is empty after Take, so it runs once per burst
                // of requests; for example, three quick TechReload calls leave counts 2, 1 and 0,
                // and only the third Take triggers recovery.
                if (reloadCollection.Count <= 0)
                {
                    // TC_forceRecovery must run on the UI thread; Wait blocks this thread until it
                    // finishes, and the 30 ms sleep then spaces out back-to-back recoveries.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                             {
                                 mainControl.TC_forceRecovery();
                             })).Wait();
                    Thread.Sleep(30);
                }
            }
        }

        /// <summary>
        /// Recomputes the visible range first, because SetTechData and DrawTechs draw against it.
        /// </summary>
        void reDrawTechLine()
        {
            mainControl.GetViewMaxMin();
            mainControl.SetTechData(false);
            mainControl.DrawTechs(false);
        }



        public void SaveAppStatus(int idx, string spath = "")
        { 
            // The save is skipped and logged while the chart is not built or after TC_Close.
            if( mainControl == null || techControl == null ) 
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, "SaveAppStatus null");
                return;

            }
            // Prefixes the slot index, for example 2 and "TechTrader" give "2TechTrader", so each
            // slot saves to its own name.
            mainControl.TC_customFileName = idx.ToString() + customFileName;
            techControl.saveTechRow(spath);
        }

        public void TechReload()
        {
            reloadCollection.Add(1); 
        }


        public int getRowCnt()
        {
            if (mainControl != null)
                return mainControl.TC_TechLineRowCount;
            // Returns 2 while the chart does not exist.
            return 2;
        }

        public string getSymbolKey()
        {
            string key = m_symbol; 

            if(m_isMultiSymbol)
                key = string.Format("{0};{1}", m_symbol, m_symbol2);

            return key;
        }


        public void setLineType(int itype)
        {
            mainControl.TC_DrawLineType = itype;
        }

        //get main kbar chart for auto reset model
        public BaseControl GetMainKBarChart()
        {
            return mainControl.TC_GetMainKBar(0);
        }

        /// <summary>
        /// 更變商品
        /// </summary>
        /// <param name="symbol"></param>
        public void changeSymbol(string symbol, string sname = "")
        {

            // An empty symbol is ignored. A new symbol is stored with its name and, once the chart
            // exists, a status command is broadcast and bars are reloaded from TC_start_date_k.
            if (symbol != "" && m_symbol != symbol)
            {
                m_symbol = symbol;
                m_symbolname = sname;

                if (mainControl != null)
                {
                    mainControl.TC_SymbolName = m_symbolname;
                    Func.SendMessage(this, Define.MessageType.Normal, "Command:" + m_symbol, mainControl.TC_StatusChange);  
                    mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, m_day_count_minK);
                }
            }
            else if (m_symbol == symbol && mainControl != null)
            {
                // For the same symbol, bars are reloaded only if the default view count has
                // changed since the last slider report; otherwise a zoomed-in chart is reset
                // through TC_ZoomView.
                if (m_views != mainControl.TC_defaultViews)
                {
                    Func.SendMessage(this, Define.MessageType.Normal, "Command:" + m_symbol, mainControl.TC_StatusChange);
                    mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, m_day_count_minK);
                }
                else if (mainControl.TC_isZoomIn)
                {
                    mainControl.TC_ZoomView("2,1");
                }  
            }
            
        }

        /// <summary>
        /// 變更週期
        /// </summary>
        public void changePerid(int type, int typeCnt = 0, int dayCnt = 0)
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "changePerid:"+ dayCnt.ToString());
            m_type = type;
            // typeCnt is always taken, while a dayCnt of 0 or less keeps the previous day count.
            m_minute_interval = typeCnt;
            if(dayCnt > 0)
                m_day_count_minK = dayCnt;

            if (mainControl != null)
            {
                Func.SendMessage(this, Define.MessageType.Normal, "ChangMins", mainControl.TC_StatusChange);

                mainControl.TC_SymbolName = m_symbolname; 

                // Uses the current TC_ViewsCount instead of the default, so the number of visible
                // bars is kept across the period change.
                mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, typeCnt, m_day_count_minK);

                // The second symbol in a multi-symbol chart is reloaded as well, so both series
                // use the new period.
                if (m_isMultiSymbol)
                {
                    if (m_symbol2 != "")
                        mainControl.TC_GetKData2(m_symbol2, m_symbolNmae2);
                }
            }	
        }

        /// <summary>
        /// 送單
        /// </summary>
        /// <param name="iside"></param>
        public void sentPlaceOrder(int orderType, int iside, string price = "0")
        {
            // Uses the symbol the chart holds, not m_symbol.
            orderCtrl.TC_NewPlaceOrder(orderType, iside, price, mainControl.TC_Symbol);
        }




        // 關閉程式
        public void TC_Close()
        {
            // Shares this lock with SetMainControl. If the chart was never built, nothing is
            // released.
            lock (this)
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.Debug, this, "TechControl_Close");

                    if (mainControl == null) return;

                    // Unregisters the same five topics that SetMainControl registered.
                    Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
                    Func.UnRegisterMessage(this, mainControl.TC_ChangeSlider);
                    Func.UnRegisterMessage(this, mainControl.M_StatusChange);

                    Func.UnRegisterMessage(this, "TopicForAddTechIndex");
                    Func.UnRegisterMessage(this, "TopicForKBarSetting");

                    mainControl.MainWindow_Closing(null, null);

                    techControl.TC_Clear();
                    techControl = null;

                    // Asks for data with an empty symbol after the row control is cleared.
                    mainControl.TC_GetKData("", mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, mainControl.TC_day_count_minK);


                    // remove all event handlers
                    this.Loaded -= TechControl_Loaded;
                    btn_add.Click -= btn_add_Click;

                    scrollbar.TC_Clear();
                    scrollbar = null;

                    rtControl = null;

                    m_parent = null;
                    m_orderContainer = null;

                    mainControl.TC_Clear();
                    mainControl = null;

                    orderCtrl = null;

                }
                catch (Exception msg)
                {
                    Func.SystemLogger(Define.LogStatus.Error, this, msg.StackTrace);
                }
            }
        }

        /// <summary>
        /// topic control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // Messages are dropped while this view is hidden, so only the visible tab reacts to
            // shared topics.
            if (!IsVisible)
                return;

            try
            {
                String topic = Group as String;

                // Slider messages look like "DataCount:total:view"; for example,
                // "DataCount:500:120" sets m_views to 120, and "DataCount:80:120" sets it to 80,
                // the smaller of the two.
                if(topic == mainControl.TC_ChangeSlider)
                {
                    string data = MsgData.ToString();
                    if (data.StartsWith("DataCount")) // 一單位時間顯示多少
                    {
                        string[] ss = data.Split(':');
                        totalCount = int.Parse(ss[1]);
                        viewCount = int.Parse(ss[2]);
                        
                        // A total of 0 leaves m_views unchanged.
                        if (totalCount == 0) 
                            return;

                        if(m_views != viewCount)
                        {
                            if(totalCount > viewCount)
                            {
                                m_views = viewCount;
                            }
                            else
                            {
                                m_views = totalCount;
                            }
                        }
                    }

                }
                else if (topic == mainControl.TC_OrderMsg)// BidAsk:HideOrder  BidAsk:ShowOrder
                {
                    if (MsgData.ToString().StartsWith("BidAsk"))
                    {
                        // Both BidAsk variants only refresh the parent's button text.
                        m_parent.setButtonText();
                    }
                }
                else if (topic == mainControl.TC_StatusChange)
                {
                    if (MsgData.ToString().StartsWith("DeleteRow"))
                    {
                        if (!this.btn_add.IsEnabled)
                            this.btn_add.IsEnabled = true;  
                    }
                }
                else if (topic == "TopicForAddTechIndex")
                {
                    // 進來host有兩個
                    Window mWindow = Window.GetWindow(this);
                    // Every host gets this topic, so only the host in the active window adds the
                    // indicator.
                    if (mWindow.IsActive == false)
                        return;

                    if (btn_add.IsEnabled)
                    {
                        ListBoxItem techname = MsgData as ListBoxItem;

                        if (techname != null)
                        {
                            // Any tag that does not begin with "0" first adds a new row, which
                            // then receives the indicator.
                            if (techname.Tag.ToString().Substring(0, 1) != "0") //新增row 如果是指標
                                btn_add_Click(null, null);

                            techControl.AddTechIndex(techname); ;
                        }
                    }
                }
                else if (topic == "TopicForKBarSetting")
                {
                    MultiMainControl mc = MsgData as MultiMainControl;

                    if (mc != null)
                    {
                        // Setting changes that come from another chart only trigger a redraw here;
                        // a message from this chart's own control is ignored.
                        if(mainControl != mc)
                        {
                            reDrawTechLine();
                        }
                    }
                }
            }
            catch (Exception eEx)
            {
                // Malformed data, such as a non-numeric count, lands here and is only logged.
                Func.SystemLogger(Define.LogStatus.Error, this, eEx.StackTrace);
            }
        }

        /// <summary>
        /// 複式單 商品1
        /// </summary>
        /// <param name="ioprate"></param>
        /// <param name="inum"></param>
        /// <param name="inum2"></param>
        /// <param name="stick"></param>
        public void SetOprate(int ioprate, int inum, int inum2, string stick)
        {
            // Values are always stored, so a chart built later still receives them in
            // SetMainControl.
            m_oprate = ioprate;
            m_numA = inum;
            m_numB = inum2;
            s_decimal = stick;

            // 多商品線帶報價
            if (m_isMultiSymbol)
            {
                // The values are sent to the chart right away only in multi-symbol mode.
                if (mainControl != null)
                {
                    mainControl.TC_setOprate(ioprate, inum, inum2, stick);
                }
            }            
        }
        //scrollbar

        public void SetZoomInOut(int iview)
        {

            // A 0 step is ignored; other values are queued on TC_KeyRL.
            if (iview != 0)
                mainControl.TC_KeyRL.Add(iview);
        }

        public void SetDelete()
        {
            mainControl.Delete_Key();
        }

        public void SetRight()
        {
            mainControl.SetLeft();
        }

        public void SetLeft()
        {
            mainControl.SetRight();
        }


        public string GetMultiParam()
        {
            string smtype = "m";

            if (m_type == 0)
                smtype = "D";

            // Joins the stored fields with "&"; for example, with the default values, symbols X
            // and Y, an empty tick string and a minute period, it gives "#1&1&X&0&3500&Y&&5&m&1".
            return string.Format("#1&{0}&{1}&{2}&{3}&{4}&{5}&5&{6}&{7}",
                  m_numA, m_symbol, m_oprate, m_numB, m_symbol2, s_decimal, smtype, m_minute_interval);
        }


        /// <summary>
        /// 主圖
        /// </summary>
        public void SetMainControl(bool isCloseing = false)
        {
            if (m_parent == null) return;
           
                lock (this)
                {
                    try
                    {
                        // The first call builds and wires the chart. Later calls only redraw, and
                        // only when data is already loaded, because drawing before bars exist is
                        // not possible.
                        if (mainControl == null)
                        {
                            customFileName = "TechTrader";
                            mainControl = new MultiMainControl("Chart");
                            
                            mainControl.m_parent = this;
                            mainControl.Name = customFileName;
                            mainControl.m_Name = mainControl.Name;
                            mainControl.TC_customFileName = m_Fileindex.ToString() + customFileName;
                            mainControl.TC_ContainerType = TechLine.Components.ContainerType.trend;
                            mainControl.TC_isNormalType = true;

                            if (m_rowcnt > 0)
                                mainControl.TC_TechLineRowCount = m_rowcnt;

                            // The order container is created only when an order control was
                            // assigned beforehand; the cast requires it to be an OrderControl.
                            if (orderCtrl != null)
                            { 
                                mainControl.TC_OrderCtrl = orderCtrl;
                                m_orderContainer = new OrderContainer((OrderControl)mainControl.TC_OrderCtrl);
                                m_orderContainer.setMainControl(mainControl);

                                // 訂單上token service
                                mainControl.TC_OrderContainer = m_orderContainer;
                                mainControl.TC_OrderCtrl.TC_addOrderContainer(m_orderContainer);
                            }

                            m_parent.isActiveTab(this);

                            // The row control needs the load path before setMainControl so that
                            // saved rows can be restored.
                            techControl.s_loadPath = s_loadPath;
                            techControl.setMainControl(mainControl);
                            
                            techControl.itype = mainControl.TC_ContainerType;

                            //即時資訊
                            rtControl.setMainControl(mainControl);
                            mainControl.TC_AddRTcontrol(rtControl);

                            //資訊欄
                            mainControl.TC_SetGlobalBinding(grid_command, Control.BackgroundProperty, TechLine.Components.GlobalSettingKey.ChartBackground);


                            // ------------- scrollbar 自訂控制項---------
                            scrollbar.setMainControl(mainControl);

                            // ------------- 時間序軸 -------2016/04/08  時間刻度normal scr---------
                            Style main_timeScaleStyle = Func.GetResource("TimeLine.Canvas", null) as Style;
                            mainControl.AddTimeScale(main_grid, main_timeScaleStyle, 2);
                        
                            // ------------- message -------------------

                            Func.RegisterMessage(this, mainControl.TC_ChangeSlider);
                            // Topics are registered only after every part is wired, so incoming
                            // messages find the chart complete.
                            Func.RegisterMessage(this, mainControl.TC_StatusChange);

                            Func.RegisterMessage(this, mainControl.TC_OrderMsg);

                            Func.RegisterMessage(this, "TopicForAddTechIndex");
                            Func.RegisterMessage(this, "TopicForKBarSetting");

                            setLineType(m_parent.m_lineType);
                            // Stored settings are restored after the line type is set.
                            mainControl.RestoreCustSetting();
                            
                            m_parent.SetPosition();

                            // When isCloseing is true, the chart is wired but no alert values are
                            // applied and no data is requested.
                            if (!isCloseing)
                            {
                                mainControl.TC_setOprate(m_oprate, m_numA, m_numB, s_decimal); // 報價警示 價格

                                if (m_symbol != "")
                                {
                                    Func.SendMessage(this, Define.MessageType.Normal, "Command:" + m_symbol, mainControl.TC_StatusChange);

                                    Func.SystemLogger(Define.LogStatus.Debug, this, "load-changePerid:" + m_day_count_minK.ToString());

                                    mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, m_day_count_minK);
                                }

                                if (m_isMultiSymbol)
                                {
                                    if (m_symbol2 != "")
                                        mainControl.TC_GetKData2(m_symbol2, m_symbolNmae2);
                                }
                            }
                        }
                        else if (mainControl.TC_isDataReady)
                        {
                            reDrawTechLine();
                        }
                        //無畫K棒後，不能繪圖。

                    
                    }
                    catch (Exception msg)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, msg.StackTrace);
                    }
                }
            
        }
        // -----------------------------------局部使用
        private void TechControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load; the chart is built only the first time, and later loads just
            // redraw.
            SetMainControl(false);

            if (m_parent.btn_erase.IsChecked.Value)
            {
                // Keeps the chart in erase mode when the parent's erase button is already checked.
                mainControl.TC_DrawCursorType = -9; // 清除畫線
            }

            // The 11-row limit matches the check on btn_add; the button stays disabled until a row
            // is deleted.
            if (techControl.TC_GetRowCount >= 11)
            {
                btn_add.IsEnabled = false;
            }

        }
    }
}
