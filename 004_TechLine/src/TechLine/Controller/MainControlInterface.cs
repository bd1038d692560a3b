/*
 * Declares the contracts shared by a chart's controller and its parts. KData is one bar record,
 * with Int64 price, volume and option-statistic fields. MainControlInterface exposes chart state,
 * and actions that take components, scales, containers and real-time feeds as arguments.
 * RealTimeInterface receives bars one at a time. SymbolOrder carries the same seven values, in the
 * same order, as the parameters of TC_GetKData. MainControlInterface also returns the order side
 * through TC_OrderCtrl and TC_OrderContainer, so code holding only this interface can reach both.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TechLine.Components.Base;
using TechLine.Components;
using System.Windows.Controls;
using TechLine.Container;
using TechLine.DrawLine;
using System.Windows;
using System.Windows.Data;
using System.Runtime.InteropServices;
namespace TechLine.Controller
{
    /// <summary>
    /// The struct has no StructLayout attribute, so the C# default of sequential layout applies.
    /// The field order is therefore the marshalled order, and reordering fields changes the
    /// unmanaged layout.
    /// </summary>
    public struct KData
    {
        public Int64 Open;
        public Int64 High;
        public Int64 Low;
        public Int64 Close;
        public int Date;
        public Int64 Volume;
        /// <summary>
        /// The marshaller writes this inline as a fixed six-character buffer and keeps room for a
        /// terminating null. At most five characters cross the boundary, and longer values are
        /// truncated.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string Time;
        public Int64 todayVolume;
        public int utcTime;
        public int utcDate;

        public int UnchVolume;
        public Int64 ImpVol;
        public Int64 BIV;
        public Int64 SIV;
        public Int64 Delta;
        public Int64 Gamma;
        public Int64 Vega;
        public Int64 Theta;
        public Int64 Rho;
        public Int64 VIX;
        public Int64 VIX1;
        public Int64 VIX2;
        public Int64 CallOI;
        public Int64 PutOI;
        public Int64 CallVol;         //CallVol
        public Int64 PutVol;          //PutVol
        public int iOpenTime;
        public int iCloseTime;
        /// <summary>
        /// This is the only DateTime field; Date, Time, utcDate, utcTime, iOpenTime and iCloseTime
        /// carry dates and times as int or string.
        /// </summary>
        public DateTime localDateTime;
    }
    public interface MainControlInterface
    {
        Int64 TC_PriceMax { get; }
        Int64 TC_PriceMin { get; }
        Int64 TC_VolumeMax { get; }
        Int64 TC_VolumeMin { get; }
        Int64 TC_PriceMax_All { get; }
        Int64 TC_PriceMin_All { get; }
        Int64 TC_VolumeMax_All { get; }
        Int64 TC_VolumeMin_All { get; }
        int TC_TotalBarCount { get; }
        int TC_ViewBarCount { get; }
        int TC_ViewBarIndex { get; }
        int TC_TimeType { get; }
        int TC_MinuteType { get; }
        string TC_GroupName { get; }
        string TC_StartQueryKData { get; }
        string TC_EndQueryKData { get; }
        string TC_OrderBox_FindSymbol { get; }        
        string TC_ZoomIn { get; }       
        string TC_ChangeSlider { get; }
        string TC_ChangeViewRange { get; }
        string TC_TechDataReady { get; }
        string TC_StatusChange { get; }
        string TC_MoveByBar { get; }
        string TC_OrderMsg { get; }
        Dictionary<string, string> TC_MapCustSetting { get; }
        /// <summary>
        /// KData is a struct, so reading an element from this list gives a copy. To change a bar,
        /// assign the whole element back to the list.
        /// </summary>
        List<KData> TC_DataList_All { get; }
        List<double> TC_GetXPosList { get; }
        bool ShowRealTimeData { get;}
        bool isActiveDebug { get; set; }
        bool TC_isLeftScalse { get; }
        bool TC_isDataReady { get; }
        string TC_customFileName { get; set; }
        string TC_defaultTechline { get; set; }
        string TC_Symbol { get; }
        string TC_SymbolMonth { get; }
        string TC_SymbolName { get; set; }
        string TC_start_date_k { get; }
        int TC_day_count_minK { get; }
        int TC_defaultViews { get; }
        int TC_TechLineRowCount { get; set; }
        int TC_ViewsCount { get; set; }
        int TC_ShiftValue { get; }
        int TC_MouseIndex { get; }
        double TC_ShiftHeader { get; set; }
        double TC_ShiftBottom { get; set; }
        double TC_ViewCanvasWidth { get; set; }
        double TC_ScalseWidth { get; }
        double TC_BarWidth { get; set; }
        double TC_BarGap { get; set; }
        double TC_GetTickValue { get; }
        double TC_GetContractValue { get; }
        int TC_changeViews { get; }
        string TC_HashCode { get; set; }
        Window TC_OwnerWindow { get; set; }
        UserControl TC_DragUserCtrl { get; set; }
        OrderControlInterface TC_OrderCtrl { get; set; }
        OrderContainerInterface TC_OrderContainer { get; set; } 
        myPopup TC_UserPopup { get; }

        void TC_AddComponent(BaseControl tech);
        void TC_RemoveComponent(BaseControl tech);
        TechLineContainer TC_GetTechContainer(int row);
        void TC_AddTechContainer(TechLineContainer techcontainer);
        /// <summary>
        /// Omitting row asks for row 0.
        /// </summary>
        BaseControl TC_GetMainKBar(int row = 0);
        void TC_AddMainKBar(BaseControl tech);
        void TC_AddMainScale(BaseScale techScale);
        void TC_RemoveMainScale(BaseScale techScale);
        BaseScale TC_GetMainScale(int row);
        void TC_AddRTcontrol(RealTimeInterface rt);
        /// <summary>
        /// Omitting icnt passes 2.
        /// </summary>
        void TC_RemoveRow(int irow, int icnt=2);
        void TC_SendMessage(TechInterface tech, string message);
        void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK);
        void TC_GetKData2(string symbol, string stkName);
        void TC_setOprate(int ioprate, int inum,int inum2,string stick);
        List<string> TC_SymbolLookup(string symbol);
        void TC_SetSlider(int shift, int views);
        bool TC_IsReDrawChart(int irow);
        void TC_SaveDrawLine();
        void TC_putDrawLine();
        void TC_ZoomView(string sparam);
        void TC_SetViewLimit(BaseControl tech, bool isAdd);
        void TC_ShowInfo(int idx);
        void TC_ShowTimeInfo(int idx);
        double TC_GetScaleMax(int irow);
        double TC_GetScaleMin(int irow);
        /// <summary>
        /// Omitting value passes double.MinValue here and double.MaxValue to TC_SetScaleMin, the
        /// opposite extreme for each.
        /// </summary>
        void TC_SetScaleMax(int irow,double value =double.MinValue);
        void TC_SetScaleMin(int irow, double value = double.MaxValue);
        void TC_SetScaleWidth(double dwidth);
        void TC_SetRowViewLimit(int irow, bool isAdd);
        void DrawTechs(bool refreshData, bool redrawline = false);
        void TC_DrawChangeViews();
        void TC_forceRecovery();
        void TC_SetTechData(BaseControl tech, bool refreshData = false);
        /// <summary>
        /// Overloaded with TC_ValueFormat(long). An int argument, as in TC_ValueFormat(5), binds to
        /// the long overload because int to long is the better conversion. Pass 5.0 or a double
        /// variable to reach this overload.
        /// </summary>
        string TC_ValueFormat(double dval, int type = 2, int decimalCnt = 4);
        string TC_ValueFormat(long lval);
        string TC_TickValue(string sprice);
        void TC_GetSymbolInfo(string symbol);
        string TC_GetSymbolName(string symbol);
        /// <summary>
        /// Returns Int64, the same type as the KData price fields and TC_NowPrice.
        /// </summary>
        Int64 TC_TradeFormat(string sprice, string symbol = "");
        object TC_getGlobalBinding(GlobalSettingType type, string skey, string value);
        void TC_SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key ,IValueConverter BindConvert = null );
        /// <summary>
        /// BlockingCollection is thread-safe, so one thread can add keys while another takes them.
        /// Take blocks while the collection is empty.
        /// </summary>
        BlockingCollection<int> TC_KeyRL { get; }               //按鍵排隊區

    }
    /// <summary>
    /// Instances are registered through TC_AddRTcontrol.
    /// </summary>
    public interface RealTimeInterface
    {
        /// <summary>
        /// KData is passed by value, so an implementer's edits to kd do not reach the sender.
        /// </summary>
        void TC_RealTimeData(KData kd);
        void TC_Close();
    }

    /// <summary>
    /// Holds the arguments of one TC_GetKData call, field for field, so a stored request can be
    /// replayed.
    /// </summary>
    public struct SymbolOrder
    {
        public string symbol;
        public string start_date_k;
        public int views;
        public int type;
        public int shift;
        public int minute_interval;
        public int day_count_minK;
    }



}
