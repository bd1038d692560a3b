/*
 * Holds the state and setup of one chart control that can show more than one symbol. Construction
 * derives message names from the instance hash code, starts quote API creation on its own thread,
 * reads view and data settings, hooks the window's Closing and KeyDown events, and builds a
 * one-row real-time table. It then sets up a settings table and a K-bar offset keyed by the
 * binding name, loads the indicator list once per process, and starts getTechInfo in the
 * background. Other chart parts register rows, main K-bars and scales in row-keyed maps and read
 * the view range from the properties here. Closing saves settings, drawn lines and complete bars,
 * then cancels the data requests; TC_Clear undoes the hooks and empties the maps.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Linq;
using DradaRen.AlgoStars.ByQuavevia;
using TechLine.Container;
using TechLine.Components.Base;
using TechLine.Components;
using I4Framework;
using System.Collections.Generic;
using static I4Framework.Define;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region API 多商品
        /// <summary>
        /// Created by CreateQuoteAPI on the thread started in CreatControl, so it can still be null
        /// shortly after construction; the key handler and TC_Clear check for null, and PublicTopic
        /// checks isConnected instead. TC_Clear detaches its four event handlers before dropping
        /// the reference.
        /// </summary>
        TCQuoteAPIEx QuoteAPI;
     

        public int m_oprate;//開關下單線 true =1 false =2
        public int ShowIdx;//1顯示部與并行后面的交流還在問題  
        public System.Windows.Media.TranslateTransform ttH;//垂直位移;
        KData realData;
        /// <summary>
        /// Other components get this exact instance through TC_KeyRL, so items added or taken on
        /// either side go through one shared queue.
        /// </summary>
        System.Collections.Concurrent.BlockingCollection<int> keyRLCollection = new System.Collections.Concurrent.BlockingCollection<int>();
        /// <summary>
        /// KDataList backs TC_DataList_All, which drives TC_TotalBarCount and the view index and
        /// count math; XDataList and XDataList2 are exposed as TC_DataListA_All and
        /// TC_DataListB_All.
        /// </summary>
        private List<KData> KDataList = new List<KData>();
        private List<KData> XDataList = new List<KData>();
        private List<KData> XDataList2 = new List<KData>();
        private List<KData> OriDataList = new List<KData>();
        private List<KData> OriDataList2 = new List<KData>();
        private List<KData> todayDataList = new List<KData>();
        private List<KData> todayDataList2 = new List<KData>();
        /// <summary>
        /// CreatControl adds the columns and one blank row, and TC_RealTimeDB exposes the table
        /// itself, so callers update row 0 in place.
        /// </summary>
        private DataTable todayData_db = new DataTable("REALTIME");
        private FormulaTool formulaTool = new FormulaTool();
        private bool drawRealTime = false;
        private string SymbolName2 = "";
        public int m_NumVal1 = 1;
        public int m_NumVal2 = 1;
        private List<BaseControl> techList = new List<BaseControl>();
        private List<RealTimeInterface> RTList = new List<RealTimeInterface>();
        private DateTime m_RecoverTime;
        private bool m_isDifType = false;
        private List<string> quoteSubTopicList = new List<string>();
        public List<int> timeScaleMonthList = new List<int>();
        public List<int> timeScaleYearList = new List<int>();
        public bool IsMoveView = true;
        public BlockingCollection<int> TC_KeyRL
        {
            get
            {
                return keyRLCollection;
            }
        }
        public BlockingCollection<int> mouseMoveCollection = new BlockingCollection<int>();
        public Window TC_OwnerWindow { get; set; }
        public UserControl TC_DragUserCtrl { get; set; }
        public OrderControlInterface TC_OrderCtrl { get; set; }
        public OrderContainerInterface TC_OrderContainer { get; set; }

        public Dictionary<int, string> mapLine = new Dictionary<int, string>();

        public DataTable TC_RealTimeDB
        {
            get
            {
                return todayData_db;
            }
        }
        /// <summary>
        /// Reads the table that CreatGlobolData registers under m_GlogbalBindingName, so it only
        /// works after construction has run that method.
        /// </summary>
        public DataTable TC_GlobalSetDB//全局設置和設置的屬性
        {
            get
            {
                return GlobalSetting_db[m_GlogbalBindingName];
            }
        }
        public Dictionary<string, string> TC_MapCustSetting//全局設置和設置的屬性
        {
            get
            {
                return MapCustSetting;
            }
        }

        /// <summary>
        /// The backing list is static, so every chart instance reads the same list, filled once by
        /// GetTechIndexList.
        /// </summary>
        public static List<string> TC_indexList { get { return m_indexList; } }
        public Dictionary<string, string[]> TC_mapTechIndex//Map TechLineList.txt
        {
            get
            {
                return m_mapTechIndex;
            }
        }

        public bool isActiveDebug { get; set; }
        #region 屬性
        #region 設定數值
        /// <summary>
        /// Key into the global settings tables and the global K-bar offsets; charts built with the
        /// same name share one settings table and one offset value. It is assigned in CreatControl
        /// before CreatGlobolData runs.
        /// </summary>
        public string m_GlogbalBindingName = "Chart";
        int m_day_count_minK = 0;
        int m_KbarOffset = 0;
        int m_viewDays;
        int m_shift;
        int m_type;
        public int m_minute_interval;
        int m_index;
        int m_count;
        int m_minute;
        long m_volume;
        long m_volume2;
        int m_yyyymmddhh;
        public int TC_ContainerType;
        public bool TC_isNormalType;
        public int max_index;
        public int min_index;
        public UserControl m_parent;
        public int TC_day_count_minK
        {
            get
            {
                return m_day_count_minK;
            }
        }
        /// <summary>
        /// CreatControl overwrites this from the "View" property and falls back to 100 when the
        /// parsed value is below 10.
        /// </summary>
        int m_defaultViews = 100;
        public int TC_defaultViews
        {
            get
            {
                return m_defaultViews;
            }
        }

        public string m_Name = "";
        string m_start_date_k = "";
        public string TC_start_date_k
        {
            get
            {
                return m_start_date_k;
            }
        }

        bool isSaveTechData = true;
        public bool TC_Greeks = true;//是否下載Greeks數據

        bool isConnected = false;
        bool isSymbolLookUp = false;
        bool isKDataReady = false;
        bool isRecoverData = false;//是否進行漏斷線還原
        bool isRecoverNoData = false;//漏斷線還原后沒有數據
        public bool TC_isDataReady
        {
            get
            {
                return isKDataReady;
            }
        }
        public bool TC_isRecoverData
        {
            get
            {
                return isRecoverData;
            }
        }
        public bool TC_RecoverNoData
        {
            get
            {
                return isRecoverNoData;
            }
        }

        #endregion
        public bool TC_MOUSEIN = false;
        string m_symbol_temp = "";//用於確認show的商品代碼是否存在？
        string m_symbol = "";
        string m_symbol2 = "";
        string m_symbolMonth = "";
        double m_tick = 0;
        double m_contract = 0;
        string m_openclose = "";
        //市場開市關市時間
        public List<int> m_iOpenTime = new List<int>();
        public List<int> m_iCloseTime = new List<int>();
        List<int> m_iLocalOpenTime = new List<int>();

        /// <summary>
        /// Price and volume ranges are stored as long values and are exposed read-only through
        /// TC_PriceMax, TC_PriceMin, TC_VolumeMax and TC_VolumeMin.
        /// </summary>
        long max = 0;
        long min = 0;
        long max_volume = 0;
        long min_volume = 0;
        public long TC_PriceMax
        {
            get
            {
                return max;
            }
        }
        public long TC_PriceMin
        {
            get
            {
                return min;
            }
        }
        public long TC_VolumeMax
        {
            get
            {
                return max_volume;
            }
        }
        public long TC_VolumeMin
        {
            get
            {
                return min_volume;
            }
        }
        public long TC_PriceMax_All { get; set; }
        public long TC_PriceMin_All { get; set; }
        public long TC_VolumeMax_All { get; set; }
        public long TC_VolumeMin_All { get; set; }

        /// <summary>
        /// CreatControl fills these message names. Each one gets the instance hash code appended,
        /// so two charts never share a name, except M_OrderBox_FindSymbol, which stays the same for
        /// all charts.
        /// </summary>
        public string M_StartQueryKData = "";

        public string M_MoveByBar = "";     
        public string M_TechDataReady = "";
        public string M_EndQueryKData = "";
        public string M_OrderBox_FindSymbol = "";
        public string M_ZoomIn = "";
        public string M_ChangeSlider = "";
        public string M_ChangeViewRange = "";
        public string M_StatusChange = "";
        public string M_OrderMsg = "";
        public string M_DrawType = "";
        public string M_GroupName = "";
        #endregion
        #region 屬性  getter and setter
        public int TC_TimeType
        {
            get
            {
                return m_type;
            }
        }


        public string TC_GroupName
        {
            get
            {
                return M_GroupName;
            }
        }

        public string TC_MoveByBar
        {
            get
            {
                return M_MoveByBar;
            }
        }

        public string TC_StartQueryKData
        {
            get
            {
                return M_StartQueryKData;
            }
        }

        public string TC_EndQueryKData
        {
            get
            {
                return M_EndQueryKData;
            }
        }

        public string TC_OrderBox_FindSymbol
        {
            get
            {
                return M_OrderBox_FindSymbol;
            }
        }

        public string TC_ZoomIn
        {
            get
            {
                return M_ZoomIn;
            }
        }

        public string TC_ChangeSlider
        {
            get
            {
                return M_ChangeSlider;
            }
        }

        public string TC_ChangeViewRange
        {
            get
            {
                return M_ChangeViewRange;
            }
        }

        public string TC_TechDataReady
        {
            get
            {
                return M_TechDataReady;
            }
        }

        public string TC_StatusChange
        {
            get
            {
                return M_StatusChange;
            }
        }

        public string TC_OrderMsg
        {
            get
            {
                return M_OrderMsg;
            }
        }
        public string TC_DrawType
        {
            get
            {
                return M_DrawType;
            }
        }
        public string TC_customFileName { get; set; }
        public string TC_defaultTechline { get; set; }
        public List<KData> TC_DataList_All
        {
            get
            {

                return KDataList;
            }
        }
        public List<KData> TC_DataListA_All
        {
            get
            {

                return XDataList;
            }
        }

        public List<KData> TC_DataListB_All
        {
            get
            {
                return XDataList2;
            }
        }

        public string TC_Symbol
        {
            get
            {
                return m_symbol;
            }
        }
        public string TC_SymbolMonth
        {
            get
            {
                return m_symbolMonth;
            }
        }
        public string TC_GreeksType { get; set; }
        public string TC_SymbolName { get; set; }

        string s_decimal = "0.1";
        string sRealDecimal = "0.1";
        int m_DecimalCnt = 4;
        

       
        

        /// <summary>
        /// Always equals the count of KDataList, which is the list behind TC_DataList_All.
        /// </summary>
        public int TC_TotalBarCount
        {
            get
            {
                return TC_DataList_All.Count;
            }
        }

        public int TC_ViewBarIndex
        {
            get
            {
                int first = 0;//KbarOffset的絕對值
                // Only the part of the offset that goes past m_shift moves the view. For example,
                // an offset of 10 with m_shift 0 gives first = 10, while an offset of 3 with
                // m_shift 5 leaves first at 0.
                if (TC_KbarOffset > m_shift)
                    first = TC_KbarOffset - m_shift;

                // When the bars plus the offset cannot fill the window, the view starts at bar 0.
                if (TC_DataList_All.Count + TC_KbarOffset < m_viewDays)
                    return 0;

                if (TC_DataList_All.Count > 0)
                {
                    if (m_viewDays > 0)
                    {
                        int idx = m_index + first;//拖動單根k棒

                        // When there are more bars than the window holds, the index is m_index
                        // plus the offset excess, clamped to the last bar. With 500 bars, a window
                        // of 100, m_index 380 and first 10, the result is 390.
                        if (TC_DataList_All.Count > m_viewDays)
                        {
                            if (idx >= TC_DataList_All.Count)
                                return TC_DataList_All.Count - 1;
                            return idx;
                        }
                        else
                        {
                            // When the data is shorter than the window, the empty part of the
                            // window is subtracted. With 80 bars, a window of 100, m_index 50 and
                            // first 30, idx goes from 80 to 80 - 20 = 60.
                            idx = idx - (m_viewDays - TC_DataList_All.Count);
                            if (idx >= TC_DataList_All.Count)
                                return TC_DataList_All.Count - 1;
                            return idx;
                        }
                    }
                    return 0;
                }
                return 0;
            }
        }

        /// <summary>
        /// Starts from TC_GetViewCount and takes away the offset excess computed the same way as in
        /// TC_ViewBarIndex. With more bars than the window, 100 visible bars and first 30 give 70,
        /// and at least 1 is always returned. When the data is shorter than the window and count +
        /// first reaches m_viewDays, the result is capped at m_viewDays - first: 80 + 30 &gt;= 100
        /// gives 70. A count of 0 or less gives 0.
        /// </summary>
        public int TC_ViewBarCount
        {
            get
            {
                int count = TC_GetViewCount();
                int first = 0;//KbarOffset的絕對值
                if (TC_KbarOffset > m_shift)
                    first = TC_KbarOffset - m_shift;

                if (count > 0)
                {
                    if (TC_DataList_All.Count > m_viewDays)
                    {
                        if (count <= first)
                            return 1;
                        else
                            return count - first;
                    }
                    else if (count + first >= m_viewDays)//TC_DataList_All.Count=6598 < m_viewDays=20000
                    {
                        return m_viewDays - first;
                    }
                    else
                    {
                        return count;
                    }
                }
                return 0;
            }
        }

        public bool ShowRealTimeData
        {
            get
            {
                return drawRealTime;
            }
        }


        public int TC_MinuteType
        {
            get
            {
                return m_minute_interval;
            }
        }

        public int TC_ShiftValue
        {
            get
            {
                return m_shift;
            }
        }

        /// <summary>
        /// The setter stores any value unchecked; the minimum of 10 applies only to the "View"
        /// setting read in CreatControl.
        /// </summary>
        public int TC_ViewsCount
        {
            set
            {
                m_viewDays = value;
            }
            get
            {
                return m_viewDays;
            }
        }

        public double TC_ViewCanvasWidth { get; set; }
        public double TC_BarWidth { get; set; }
        public double TC_BarGap { get; set; }
        public int TC_TechLineRowCount { get; set; }

        /// <summary>
        /// Stored in the shared offset map under the binding name, so setting it on one chart moves
        /// every chart bound to that name. CreatGlobolData resets it from the KbarOffset property
        /// each time a chart is constructed.
        /// </summary>
        public int TC_KbarOffset {
            get
            {
                return GlobalKbarOffset[m_GlogbalBindingName];
            }
            set
            {
                GlobalKbarOffset[m_GlogbalBindingName] = value;
            }
        }//k棒左右移動
        public int TC_DrawCursorType { get; set; }

        /// <summary>
        /// Reads and writes the int in the MouseType column of the settings table's row 0;
        /// CreatGlobolData creates that column with the value 0.
        /// </summary>
        public int TC_DrawLineType//畫圖方式
        {
            get
            {
                return (int)TC_GlobalSetDB.Rows[0]["MouseType"];
            }
            set
            {
                TC_GlobalSetDB.Rows[0]["MouseType"] = value;
            }
        }
        /// <summary>
        /// Static, so a line width set through any chart's TC_DrawLineWidth applies to all
        /// instances.
        /// </summary>
        static int drawLineWidth = 2;//畫圖線寬
        public int TC_DrawLineWidth
        {
            get
            {
                return drawLineWidth;
            }
            set
            {
                drawLineWidth = value;
            }
        }
        /// <summary>
        /// Static like the width: a single brush is shared by every instance through
        /// TC_DrawLineColor.
        /// </summary>
        static SolidColorBrush drawLineColor = new SolidColorBrush();//畫圖顏色
        public SolidColorBrush TC_DrawLineColor
        {
            get
            {
                return drawLineColor;
            }
            set
            {
                drawLineColor = value;
            }
        }
        TechInterface drawLineComponent;
        public TechInterface TC_DrawLineComponent
        {
            get
            {
                return drawLineComponent;
            }
            set
            {
                drawLineComponent = value;
            }
        }
        public BaseControl TC_DrawLineControl { get; set; }
        public double TC_ShiftHeader { get; set; }
        public double TC_ShiftBottom { get; set; }
        /// <summary>
        /// Reports how many entries m_chgLimitList holds, not a view size.
        /// </summary>
        public int TC_changeViews
        {
            get
            {
                return m_chgLimitList.Count;
            }
        }
        public string TC_HashCode { get; set; }

        /// <summary>
        /// 4.2 提供外部訂閱改變比例鍵NAME用 用來區分是哪個圖表的比例結果
        /// </summary>
        public string TC_changeRangeMsgID
        {
            get
            {
                return M_ChangeViewRange;
            }
        }

        /// <summary>
        /// 4.2 提供外部使用的指標X軸坐品清單
        /// </summary>
        public List<double> TC_GetXPosList
        {
            get
            {
                // Before AddTimeScale or after TC_Clear there is no time scale, so a new empty
                // list is returned; otherwise the time scale's own posList is handed out, not a
                // copy.
                if (timeLine == null) return new List<double>();
                return timeLine.posList;
            }
        }

        /// <summary>
        /// 4.2 先回傳SHIFT值 類似K棒INDEX 
        /// </summary>
        public int TC_MouseIndex
        {
            get
            {
                // Returns m_mouseShift, not m_mouseIndex.
                return m_mouseShift;
            }
        }
        public double TC_ScalseWidth
        {
            get
            {
                return m_scalseWidth;
            }
        }
        public bool TC_isLeftScalse
        {
            get
            {
                return m_isLeftScalse;
            }
        }
        public bool TC_isZoomIn
        {
            get
            {
                return isZoomIn;
            }
        }
        #endregion
        string m_startTime = "";
        string m_endTime = "";
        string m_OriStartTime = "";
        string m_startTime2 = "";
        string m_endTime2 = "";
        List<System.Windows.Shapes.Path> lineList = new List<System.Windows.Shapes.Path>();
        List<linePath> mylineList = new List<linePath>();
        TimeScale timeLine;
        public int m_mouseShift;
        public bool m_isLeftScalse = false;//是否左刻度，false = 右刻度
        public bool m_isTopScalse = false;
        public bool isAddData = true;
        bool isZoomIn = false;
        bool isCloseing = false;
        List<BaseControl> drawList = new List<BaseControl>();
        Dictionary<BaseControl, List<int>> mapDrawLine = new Dictionary<BaseControl, List<int>>();
        List<linePath> ordlineList = new List<linePath>();
        /// <summary>
        /// The max, min and scale maps are keyed by row index; TC_RemoveRow moves the max and min
        /// entries down when a row is removed, and TC_RemoveMainScale drops all three for its row.
        /// </summary>
        public Dictionary<int, double> mapScaleMaxList = new Dictionary<int, double>();//主畫圖k棒最大最小
        public Dictionary<int, double> mapScaleMinList = new Dictionary<int, double>();
        public Dictionary<int, BaseScale> mapScaleList = new Dictionary<int, BaseScale>();//刻度
        /// <summary>
        /// Keyed by each container's rowIndex; rows are spaced by the step TC_RemoveRow uses, which
        /// is 2 by default.
        /// </summary>
        Dictionary<int, TechLineContainer> mapTechContainers = new Dictionary<int, TechLineContainer>();//主畫圖
        Dictionary<int, BaseControl> mapMainKBar = new Dictionary<int, BaseControl>();
        int m_oldShift = 0;
        int m_oldViewDays = 0;
        int m_oldTimeType = 0;
        int m_oldMinsVal = 0;
        int m_oldIndex = 0;
        List<int> m_chgLimitList = new List<int>();
        public double m_scalseWidth = 75;
        private ConcurrentQueue<SymbolOrder> m_chgSymbolList = new ConcurrentQueue<SymbolOrder>();
        private ConcurrentQueue<SymbolOrder> m_chgSymbolList2 = new ConcurrentQueue<SymbolOrder>();
        private Stopwatch m_stopWatch = new Stopwatch();
        private Stopwatch m_stopQuoteData = new Stopwatch();
        private string m_oldSymbol = "";
        int m_mouseIndex = 0;//滑鼠右鍵點下的x軸 改成下單位置用
        private System.Windows.Shapes.Path remotepath;
        private List<System.Windows.Shapes.Path> remotepathlist = new List<System.Windows.Shapes.Path>();
        private bool canremove = false;
        private SolidColorBrush orbrush = new SolidColorBrush();
        #endregion

        /// <summary>
        /// The binding name decides which shared settings table and K-bar offset this chart uses;
        /// it defaults to "Chart".
        /// </summary>
        public MultiMainControl(string GlogbalBindingName = "Chart")
        {
            CreatControl(GlogbalBindingName);
        }

        void CreatControl(string GlogbalBindingName)
        {
            isActiveDebug = false;
            TC_ShiftHeader = 50;
            TC_ShiftBottom = 16;
            // The hash code makes the message and group names below unique to this instance, so
            // subscribers can tell charts apart.
            TC_HashCode = this.GetHashCode().ToString();
            M_StartQueryKData = "StartQueryKData" + TC_HashCode;
            M_EndQueryKData = "EndQueryKData" + TC_HashCode;
            M_OrderBox_FindSymbol = "OrderBox_FindSymbol";
            M_ZoomIn = "ZoomIn" + TC_HashCode;
            M_ChangeSlider = "ChangeSlider" + TC_HashCode;
            M_GroupName = "Group1" + TC_HashCode;
            M_ChangeViewRange = "ChangeViewRange" + TC_HashCode;
            M_MoveByBar = "MoveByBar" + TC_HashCode;
            M_TechDataReady = "TechDataReady" + TC_HashCode;
            M_StatusChange = "StatusChange" + TC_HashCode;
            M_OrderMsg = "OrderMsg" + TC_HashCode;
            M_DrawType = "DrawType" + TC_HashCode;

            // QuoteAPI is always null at this point in a new instance, so creation always moves to
            // a new thread and the constructor does not wait for the quote connection.
            if (QuoteAPI == null)
            {
                new System.Threading.Thread(CreateQuoteAPI).Start();
            }
            TC_defaultTechline = I4Framework.Func.GetAppCommonProperty("DefaultTechLine", "0:TechLine.Components.KBar:White,Red,Green").ToString();
            // int.Parse throws on a value that is not a number; a parsed value of zero or less is
            // raised to one row.
            TC_TechLineRowCount = int.Parse(I4Framework.Func.GetAppProperty("TechLineRowCount", "1").ToString());
            if (TC_TechLineRowCount <= 0) TC_TechLineRowCount = 1;
            // If the value cannot be parsed, TryParse leaves 0 in m_defaultViews, and the check
            // below turns it into 100, as it does for any value below 10.
            int.TryParse(I4Framework.Func.GetAppProperty("View", "100").ToString(), out m_defaultViews);
            if (m_defaultViews < 10)
            {
                m_defaultViews = 100;
            }
            m_viewDays = m_defaultViews;

            m_start_date_k = I4Framework.Func.GetAppPermanentData("StartDate_K", "20010101").ToString();

            // Number of days used for minute K-bars, parsed with int.Parse, so a value that is not
            // a number throws here.
            m_day_count_minK = int.Parse(I4Framework.Func.GetAppProperty("DateCount_MinK", "30").ToString());

            // A per-user stored Greeks type wins; an empty stored value falls back to the common
            // property, whose default is "REAL".
            TC_GreeksType = I4Framework.Func.GetAppGlobalPermanentData("GreeksType", "", false).ToString();
            if (TC_GreeksType == "")
            {
                TC_GreeksType = I4Framework.Func.GetAppCommonProperty("GreeksType", "REAL").ToString();
            }

            // Only the exact string "0" turns off saving of K-bar data at close.
            if (I4Framework.Func.GetAppCommonProperty("SaveTechData", "1").ToString() == "0")
            {
                isSaveTechData = false;
            }

            if (myPopup == null)
            {
                myPopup = new TechLine.Container.myPopup();
            }

            #region 視窗關閉M_Main.MainWindowClose時執行
            // TC_OwnerWindow has not been assigned yet during construction, so the handlers attach
            // to the application main window. TC_Clear detaches them from both windows.
            if (TC_OwnerWindow == null)
            {
                I4Framework.Prop.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
                I4Framework.Prop.MainWindow.KeyDown += new System.Windows.Input.KeyEventHandler(MainWindow_KeyDown);
            }
            else
            {
                TC_OwnerWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
                TC_OwnerWindow.KeyDown += new System.Windows.Input.KeyEventHandler(MainWindow_KeyDown);
            }
            #endregion

            #region Todat DataTable設定
            // Prices and volume are stored as long values. The DefaultView flags below block
            // adding, editing and deleting through the view, for example from bound grids, but
            // code can still write to the rows directly.
            todayData_db.Columns.Add("RowTitle", typeof(string));
            todayData_db.Columns.Add("OPEN", typeof(long));
            todayData_db.Columns.Add("HIGH", typeof(long));
            todayData_db.Columns.Add("LOW", typeof(long));
            todayData_db.Columns.Add("CLOSE", typeof(long));
            todayData_db.Columns.Add("UPDOWN", typeof(long));
            todayData_db.Columns.Add("ASK", typeof(long));
            todayData_db.Columns.Add("BID", typeof(long));
            todayData_db.Columns.Add("VOLUME", typeof(long));
            todayData_db.Columns.Add("QTY", typeof(int));
            todayData_db.Columns.Add("DATE", typeof(string));
            todayData_db.Columns.Add("DATE2", typeof(string));
            todayData_db.Columns.Add("TIME", typeof(string));
            todayData_db.Columns.Add("SYMBOL", typeof(string));
            todayData_db.DefaultView.AllowDelete = false;
            todayData_db.DefaultView.AllowEdit = false;
            todayData_db.DefaultView.AllowNew = false;
            todayData_db.DefaultView.ApplyDefaultSort = false;
            // The single blank row gives later code a row 0 to write real-time values into.
            todayData_db.Rows.Add("");
            #endregion
            // Must be set before CreatGlobolData, which uses this name for both the settings table
            // and the K-bar offset.
            m_GlogbalBindingName = GlogbalBindingName;
            CreatGlobolData();
            GetTechIndexList();//技術線清單

            // getTechInfo runs on a background thread, so it does not keep the process alive after
            // the windows close.
            Thread th = new Thread(getTechInfo);
            th.IsBackground = true;
            th.Start();
        }

        void CreatGlobolData()
        {
            // The offset is reset from the KbarOffset property on every construction, even when a
            // table for this binding name already exists and the method returns early.
            m_KbarOffset = int.Parse(I4Framework.Func.GetAppCommonProperty("KbarOffset", "0").ToString());
            TC_KbarOffset = m_KbarOffset;

            System.Data.DataTable dt = null;

            // A second chart with an existing binding name reuses the first chart's table as is
            // and adds no columns.
            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
            {
                dt = GlobalSetting_db[m_GlogbalBindingName];
                return;
            }
            else
            {
                dt = new DataTable("SETTING");
                dt.Columns.Add("RowTitle", typeof(string));
                dt.DefaultView.AllowDelete = false;
                dt.DefaultView.AllowEdit = false;
                dt.DefaultView.AllowNew = false;
                dt.DefaultView.ApplyDefaultSort = false;
                dt.Rows.Add("");
            }

            try
            {
                Array list = Enum.GetValues(typeof(GlobalSettingKey));

                // Each GlobalSettingKey name is looked up as a property in the form "type:value".
                // Type 1 adds an int column, for example "1:5" stores 5. Type 4 converts the value
                // with BrushConverter into a Brush column, so "4:Red" stores a red brush. Type 3
                // stores true only when the value is "1". Any other type, or a value that does not
                // split into exactly two parts, adds no column for that key.
                foreach (GlobalSettingKey item in list)
                {
                    string key = item.ToString();

                    if (!dt.Columns.Contains(key))//不存在colname
                    {
                        string[] ss = I4Framework.Func.GetAppCommonProperty(key, "").ToString().Split(':');//0：類型  1：顏色 0:TechLine.Components.KBar:White,Red,Green

                        if (ss.Length == 2)
                        {
                            int iType = int.Parse(ss[0]);//0：類型  1：整數  2：字串  3：布林
                            if (iType == 1)
                            {
                                int value = int.Parse(ss[1]);
                                dt.Columns.Add(key, typeof(int));
                                dt.Rows[0][key] = value;
                            }
                            else if (iType == 4)
                            {
                                Brush brush = new BrushConverter().ConvertFromString(ss[1]) as Brush;
                                dt.Columns.Add(key, typeof(Brush));
                                dt.Rows[0][key] = brush;
                            }
                            else if (iType == 3)
                            {
                                bool value = false;
                                if (ss[1] == "1")
                                    value = true;
                                dt.Columns.Add(key, typeof(bool));
                                dt.Rows[0][key] = value;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse or conversion error ends the loop, so the remaining keys get no column;
                // the error is logged, and the table is still finished and registered below.
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }

            // These two columns are added outside the loop, so they exist even when the loop
            // failed. TC_DrawLineType depends on MouseType.
            dt.Columns.Add("Order_Canvas", typeof(bool));
            dt.Rows[0]["Order_Canvas"] = true;

            dt.Columns.Add("MouseType", typeof(int));//0：游標，1：十字線，2：畫直線，3：畫矩形，4：畫矩形
            dt.Rows[0]["MouseType"] = 0;
            GlobalSetting_db.Add(m_GlogbalBindingName, dt);
        }

        void GetTechIndexList()
        {
            // m_indexList is static, so the file is read only once per process. If no line
            // qualified, the list stays empty and the file is read again by the next chart.
            if (m_indexList.Count > 0)//加載過不需重新【解析】
                return;
            string file = I4Framework.Prop.AppConfituresPath + "TechLineList.txt";
            if (System.IO.File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    String line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only lines with at least four colon-separated fields are kept. The map
                        // key joins fields 0 and 3, so "A:B:C:D" is stored under "A:D". A repeated
                        // key keeps the later line in the map, while the list keeps both.
                        string[] str = line.Split(':');
                        if (str.Length >= 4)
                        {
                            m_indexList.Add(line);
                            m_mapTechIndex[str[0] + ":" + str[3]] = str;
                        }
                    }
                    sr.Close();
                }
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Alt+D toggles isActiveDebug and logs the new state. When the quote API exists,
            // it also passes command 31 with empty arguments to DoSomething.
            if (e.Key == Key.D && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                isActiveDebug = !isActiveDebug;
                Func.SystemLogger(LogStatus.Info, this, "QuoteAPI Log:" + isActiveDebug.ToString());
                if (QuoteAPI != null)
                {

                    string starts = "";
                    object chartkey = "";
                    QuoteAPI.DoSomething(31, 0, starts, ref chartkey);

                }
                else
                {
                    Func.SystemLogger(LogStatus.Info, this, "QuoteAPI is null");
                }
            }
        }

        /// <summary>
        /// 視窗關閉時儲存設定、畫線與K線資料並取消訂閱
        /// </summary>
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // SaveCustSetting runs before the symbol check, so settings are saved even when no
            // symbol is loaded.
            isCloseing = true;
            SaveCustSetting();
            if (m_symbol == "")
                return;
            TC_SaveDrawLine();
            // K-bar data is saved only for types below 5, when there is data and a start time,
            // and, for trend containers, only in normal type.
            if (m_type < 5 && OriDataList.Count > 0 && m_startTime != "" && (TC_ContainerType != ContainerType.trend || TC_isNormalType))
            {
                // Builds a sort key from the last six digits of utcDate times 100, plus the hour
                // (utcTime / 10000) when m_type is 4. For example, utcDate 1234567 with utcTime
                // 93000 and type 4 gives 234567 * 100 + 9 = 23456709.
                System.Func<KData, int> hour = k => k.utcDate % 1000000 * 100 + (m_type == 4 ? k.utcTime / 10000 : 0);
                // Bars from the start key up to, but not including, the key of the last bar are
                // saved, so the last day or hour, which may be incomplete, is left out. int.Parse
                // requires m_startTime to hold digits only.
                int start = int.Parse(m_startTime), last = hour(OriDataList.Last());
                saveSymbolData(m_symbol, OriDataList.Where(k => hour(k) >= start && hour(k) < last).ToList());//只存完整的日/時
            }
            // Requests are cancelled only while connected. The second symbol is cancelled with
            // m_OriStartTime rather than m_startTime.
            if (isConnected && m_startTime != "" && m_endTime != "")
            {
                CancelOrder(m_symbol, m_startTime, m_endTime);
                if (m_symbol2 != "")
                    CancelOrder(m_symbol2, m_OriStartTime, m_endTime);
            }
        }

        /// <summary>
        /// 關閉圖表時釋放
        /// </summary>
        public void TC_Clear()
        {
            // Both the main window and the owner window are checked because CreatControl may have
            // attached to either; removing a handler that was never added has no effect.
            foreach (Window w in new Window[] { I4Framework.Prop.MainWindow, TC_OwnerWindow })
            {
                if (w == null) continue;
                w.Closing -= MainWindow_Closing;
                w.KeyDown -= MainWindow_KeyDown;
            }
            techList.Clear();
            RTList.Clear();
            mapTechContainers.Clear();
            mapMainKBar.Clear();
            mapScaleList.Clear();
            drawList.Clear(); mapDrawLine.Clear();//圖表已關閉, 畫線隨之移除
            lineList.Clear(); mylineList.Clear();
            timeLine = null;
            // Handlers are detached before the reference is dropped, so later quote events do not
            // reach this cleared chart.
            if (QuoteAPI != null)
            {
                QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
                QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;
                QuoteAPI.OnSymbolLookupUpdate -= QuoteAPI_OnSymbolLookupUpdate;
                QuoteAPI.OnSetTopic -= QuoteAPI_OnSetTopic;
            }
            QuoteAPI = null;
        }

        public void AddTimeScale(Grid grid_time, Style style, int irow = 0)
        {
            // TimeScale is created by reflection from the "TechLine" assembly. If the created
            // object is not a TimeScale, timeLine stays null and nothing is added to the grid.
            Assembly asm = Assembly.Load("TechLine");
            Type type = asm.GetType("TechLine.Components.TimeScale");
            timeLine = Activator.CreateInstance(type) as TimeScale;
            if (timeLine != null)
            {
                timeLine.setComponet(this);
                timeLine.Style = style;
                // The background follows the ChartBackground setting of this chart's binding name.
                TC_SetGlobalBinding(timeLine, Control.BackgroundProperty, GlobalSettingKey.ChartBackground, null);
                Grid.SetColumn(timeLine, 0);//排TimeLine
                Grid.SetRow(timeLine, irow);
                grid_time.Children.Add(timeLine);
            }
        }

        public void TC_AddRTcontrol(RealTimeInterface rt)
        {
            RTList.Add(rt);
        }

        /// <summary>
        /// Duplicates are allowed; TC_RemoveComponent removes only the first matching entry.
        /// </summary>
        public void TC_AddComponent(BaseControl tech)
        {
            techList.Add(tech);
        }
        public void TC_RemoveComponent(BaseControl tech)
        {
            if (techList.Contains(tech))
                techList.Remove(tech);
        }

        /// <summary>
        /// 移除指定行來取代移除匯流排
        /// </summary>
        /// <param name="irow"></param>
        /// <param name="icnt"></param>
        public void TC_RemoveRow(int irow, int icnt = 2)
        {
            // Rows are keyed in steps of icnt, so row key irow is slot irow / icnt. If the removed
            // slot was the last one, its container is simply dropped.
            TC_TechLineRowCount--;

            if (TC_TechLineRowCount == irow / icnt)
            {
                mapTechContainers.Remove(irow);
            }
            else
            {
                int i = 0;
                // Otherwise each later entry moves down by icnt until the last slot is reached and
                // removed. With 3 rows falling to 2, irow 2 and icnt 2, the entry at 4 is copied
                // to 2, then 4 is removed because 2 == 4 / 2. Only keys present in mapScaleMaxList
                // are moved; the loop still ends because the slot on the right-hand side grows
                // with i.
                while (TC_TechLineRowCount > (irow + (icnt * i)) / icnt)
                {
                    i++;

                    int icur = irow + (icnt * i);
                    if (mapScaleMaxList.ContainsKey(icur))
                    {
                        mapScaleMaxList[icur - icnt] = mapScaleMaxList[icur];//顯示最低值
                        mapScaleMinList[icur - icnt] = mapScaleMinList[icur];//顯示最高值
                        mapTechContainers[icur - icnt] = mapTechContainers[icur];


                        if (TC_TechLineRowCount == icur / icnt)//最後一筆刪除
                        {
                            mapScaleMaxList.Remove(icur);//顯示最低值
                            mapScaleMinList.Remove(icur);//顯示最高值
                            mapTechContainers.Remove(icur);
                            break;
                        }

                    }
                }
            }

        }

        public void TC_AddTechContainer(TechLineContainer techcontainer)
        {
            // A container added for an existing row replaces the previous one.
            mapTechContainers[techcontainer.rowIndex] = techcontainer;
        }

        public TechLineContainer TC_GetTechContainer(int row)
        {
            if (mapTechContainers.ContainsKey(row))
                return mapTechContainers[row];
            return null;
        }

        public BaseControl TC_GetMainKBar(int row = 0)
        {
            if (mapMainKBar.ContainsKey(row))
                return mapMainKBar[row];
            return null;
        }


        public void TC_AddMainKBar(BaseControl tech)
        {


            mapMainKBar[tech.TC_row] = tech;

            // When an order container is set, the row's tech container must already have been
            // added with TC_AddTechContainer; otherwise TC_GetTechContainer returns null and the
            // next line throws. The order canvas is created only once per container.
            if (TC_OrderContainer != null)
            {
                TechLineContainer myTechContainer = TC_GetTechContainer(tech.TC_row);
                if (myTechContainer.foundation.Order_Canvas == null) myTechContainer.foundation.CreateOrderCanvas();
            }
        }

        public void TC_AddMainScale(BaseScale techScale)
        {
            mapScaleList[techScale.TC_row] = techScale;
        }


        public void TC_RemoveMainScale(BaseScale techScale)
        {
            // The row is removed from the scale map and from both min and max maps, so
            // TC_RemoveRow will not move stale values for it.
            int row = techScale.TC_row;
            mapScaleList.Remove(row);
            mapScaleMinList.Remove(row);
            mapScaleMaxList.Remove(row);
        }

        public BaseScale TC_GetMainScale(int row = 0)
        {
            if (mapScaleList.ContainsKey(row))
                return mapScaleList[row];
            return null;
        }


        public void TC_SendMessage(TechInterface tech, string message)
        {
            // Sent as a Tick message with this chart's hash-suffixed group name, so it reaches
            // only the group tied to this instance.
            I4Framework.Func.SendMessage(tech, MessageType.Tick, message, M_GroupName);
        }

        //訂閱
        public void subTopic()
        {


            if (QuoteAPI != null)
            {

                Func.SystemLogger(LogStatus.Info, this, "QuoteAPI_subTopic");

                // The topic name comes from the I3TOPIC property, with "i3_changesymbol" as the
                // default. Each call adds it to quoteSubTopicList again, even if it is already
                // there.
                string resub = I4Framework.Func.GetAppCommonProperty("I3TOPIC", "i3_changesymbol").ToString();
                quoteSubTopicList.Add(resub);

                QuoteAPI.TopicSub(resub);
            }
        }

        public void PublicTopic(string strTopic, int iParam, string strParam)
        {
            // Publishing is skipped until isConnected is set; the result returned by TopicPublish
            // is not used.
            if (isConnected == true)
            {
                Func.SystemLogger(LogStatus.Info, this, "PublicTopic:" + strTopic );
                object result = null;
                QuoteAPI.TopicPublish(strTopic, iParam, strParam, ref result);
            }
        }

        #region 取得合約tick和每點金額
        /// <summary>
        /// m_tick and m_contract are read-only here; nothing in this code assigns them, so they
        /// read 0 until set elsewhere.
        /// </summary>
        public double TC_GetTickValue
        {
            get
            {
                return m_tick;
            }
        }
        public double TC_GetContractValue
        {
            get
            {
                return m_contract;
            }
        }
        #endregion
    }
}
