/*
 * Abstract WPF canvas that each technical-indicator layer of a chart derives from. It hosts an
 * inner Tech_Canvas bound to its own size, and derived classes fill that canvas by implementing
 * TC_DrawTech and TC_SetTechData. Most members read scale limits, the visible bar range, bar data
 * and settings through TC_mainCtrl and TC_drawCtrl, so SetMainControl must run before they are
 * used. The m_quoteData mutex is shared by the resize redraw, setDataLimit and TC_ClearView, which
 * redraw or change TC_viewMax/TC_viewMin. Setting factories build bindings for parameter editors,
 * and the date/time info items and max/min tags owned here are released by TC_Close.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;
using I4Framework;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 技轉共同類別
    /// </summary>
    public abstract class BaseControl : Canvas,TechInterface
    {
        #region 共同參數
        /// <summary>
        /// 設定顯示價格標籤
        /// </summary>
        public BaseProperty<bool> isShowPriceTag;
        public bool isFoundation = true;
        /// <summary>
        /// Decimal places that TransValueFormat hands to the main control's formatter; defaults to
        /// 4.
        /// </summary>
        public int DecimalCnt = 4;
        public bool isOrderDrag = false;
        public bool isDragging=false;
        public double m_dh = 0.0;
        /// <summary>
        /// Last size for which the resize handler redrew or recorded a zero size; lets repeated
        /// SizeChanged events with an unchanged size be skipped.
        /// </summary>
        double old_width = 0;
        double old_height = 0;
        /// <summary>
        /// When m_isMultiSymbol is true, m_DataType picks the series that GetBarData and
        /// GetLastBarData read: 0 the main list, 1 list A, 2 list B, and any other value an empty
        /// KData. When it is false, the main list is used whatever m_DataType holds.
        /// </summary>
        public bool m_isMultiSymbol = false;
        public int m_DataType = 0;
        /// <summary>
        /// Raw date string last passed to setDateInfo; the date is reformatted only when a new
        /// string differs from this one.
        /// </summary>
        private string oldsDate = "";
        protected int m_DrawLineType = -100;
        #endregion
        /// <summary>
        /// 技轉公用Canvas
        /// </summary>
        public Canvas Tech_Canvas = new Canvas();
        /// <summary>
        /// Draws the indicator onto Tech_Canvas; the resize handler calls it on the UI dispatcher
        /// while holding m_quoteData.
        /// </summary>
        public abstract void TC_DrawTech();
        public abstract void TC_SetTechData(bool refreshData);

        #region 基本參數
        /// <summary>
        /// Windows主控制項
        /// </summary>
        protected Controller.MultiMainControl TC_mainCtrl { get; set; }
        /// <summary>
        /// 繪圖工具主控制項
        /// </summary>
        protected Controller.DrawControlInterface TC_drawCtrl { get; set; }
        /// <summary>
        /// 價量控制項，設定是bar、ohlc、k線、線
        /// </summary>
        public int ChartType { get; set; }
        /// <summary>
        /// 設定為只有一個元件
        /// </summary>
        public virtual bool TC_IsOnlyOne { get { return false; } }
        /// <summary>
        /// 設定技轉垂直刻度元件
        /// </summary>
        public ScaleInterface TC_ScaleInterface { get; set; }
        /// <summary>
        /// 資料共用Mutex
        /// </summary>
        public Mutex m_quoteData=new Mutex();
        /// <summary>
        /// 螢幕寬度
        /// </summary>
        public double TC_CanvasWidth 
        {
            // Falls back to 0 once TC_Close has set Tech_Canvas to null.
            get 
            {
                if (Tech_Canvas != null) 
                    return Tech_Canvas.ActualWidth;
                return 0;
            } 
        }
        /// <summary>
        /// 底部邊界位移
        /// </summary>
        public double CanvasBoundOffset { 
            // Like most getters below, this reads through TC_mainCtrl and so needs SetMainControl
            // to have run first.
            get { return TC_mainCtrl.TC_ShiftBottom;} 
        }
        /// <summary>
        /// 是否己經出現最後一根Bar
        /// </summary>
        public bool IsLastBarInView {
            get {
                // Any nonzero shift means the view has scrolled away from the newest bar.
                if (TC_mainCtrl.TC_ShiftValue != 0)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Draw-line settings come from TC_drawCtrl, which is set only when the main control object
        /// also implements DrawControlInterface.
        /// </summary>
        public SolidColorBrush DrawLineColor { get { return TC_drawCtrl.TC_DrawLineColor; } }
        public int DrawLineWidth { get { return TC_drawCtrl.TC_DrawLineWidth; } }
        public int DrawLineType { get { return TC_drawCtrl.TC_DrawLineType; } }
        public int TimeType { get { return TC_mainCtrl.TC_TimeType; } }
        public int MinuteType { get { return TC_mainCtrl.TC_MinuteType; } }
        public Canvas TC_Tech_Canvas { get { return Tech_Canvas; } }
        public int ViewBarIndex { get { return TC_mainCtrl.TC_ViewBarIndex; } }
        public int TotalBarCount { get { return TC_mainCtrl.TC_TotalBarCount; } }
        public int ViewBarCount { get { return TC_mainCtrl.TC_ViewBarCount; } }
        /// <summary>
        /// 技轉內左邊內部表格，第幾個
        /// </summary>
        public int TC_row { get; set; }
        /// <summary>
        /// 技轉右邊隸屬容器
        /// </summary>
        public int TC_Container { get; set; }      
        /// <summary>
        /// 技轉期間
        /// </summary>
        public string TC_Period { get; set; }
        /// <summary>
        /// 技#名稱
        /// </summary>
        public string TC_TechName { get; set; }
        /// <summary>
        /// 圖示寬度
        /// </summary>
        public double BarWidth {
            get { return TC_mainCtrl.TC_BarWidth; } 
        }
        /// <summary>
        /// 圖示間格
        /// </summary>
        public double BarGap { get { return TC_mainCtrl.TC_BarGap; } }
        /// <summary>
        /// 取得最高值與最小值，兩者的相差倍數
        /// </summary>
        public double UnitHeight {
            get {
                // Pixels per scale unit: canvas height divided by the row's scale span, e.g.
                // height 300 with scale 100 to 120 gives 15. With no main control or a zero span
                // it returns the full height and avoids a division by zero. The null test comes
                // first, so the scale getters are never reached without a controller.
                if (TC_mainCtrl == null||TC_scaleMax==TC_scaleMin)
                    return this.Tech_Canvas.Height; 
              return (this.Tech_Canvas.Height / (TC_scaleMax - TC_scaleMin)); }
        }
        /// <summary>
        /// 取得最高值
        /// </summary>
        public double TC_viewMax { get; set; }
        /// <summary>
        /// 取得最小值
        /// </summary>
        public double TC_viewMin { get; set; }
        /// <summary>
        /// Both old scale limits are reset to 0 by TC_ClearView.
        /// </summary>
        public double TC_scaleOldMax { get; set; }
        public double TC_scaleOldMin { get; set; }
        /// <summary>
        /// 垂直刻度最高值
        /// </summary>
        public double TC_scaleMax {
            get {
                // Scale limits are kept per row by the main control and looked up by TC_row.
                return TC_mainCtrl.TC_GetScaleMax(TC_row);               
            }
        }
        /// <summary>
        /// 垂直刻度最小值
        /// </summary>
        public double TC_scaleMin { get { return TC_mainCtrl.TC_GetScaleMin(TC_row); } }
        /// <summary>
        /// 價格最高值
        /// </summary>
        public long MaxPrice { get { return TC_mainCtrl.TC_PriceMax; } }
        /// <summary>
        /// 價格最小值
        /// </summary>
        public long MinPrice { get { return TC_mainCtrl.TC_PriceMin; } }
        /// <summary>
        /// 成量最高值
        /// </summary>
        public long MaxVolume { get { return TC_mainCtrl.TC_VolumeMax; } }
        /// <summary>
        /// 成量最小值
        /// </summary>
        public long MinVolume { get { return TC_mainCtrl.TC_VolumeMin; } }

        /// <summary>
        /// Info items and limit tags belong to this control. getDateInfoItem hands them out,
        /// setMaxTag and setMinTag place them, and TC_Close sets them to null.
        /// </summary>
        InfoItem dateInfo = new InfoItem();
        InfoItem timeInfo = new InfoItem();
        LimitItem maxValueTag = new LimitItem(LimitType.MAX);
        LimitItem minValueTag = new LimitItem(LimitType.MIN);
        #endregion

        #region 方法
        /// <summary>
        /// 基本建構子
        /// </summary>
        public BaseControl()
        {
            // A transparent background, unlike a null one, makes the whole control hit-testable,
            // while the inner canvas keeps a null background.
            this.ClipToBounds = false;
            this.Background = Brushes.Transparent;
           
            Tech_Canvas.ClipToBounds = false;
            Tech_Canvas.Background = null;

            // Binding the inner canvas's Width and Height to this control's actual size is what
            // gives Tech_Canvas.Height a value for UnitHeight.
            setCanvasBinding(Tech_Canvas);
            this.Children.Add(Tech_Canvas);          
            TC_Period = "";
            TC_Container = ContainerType.kline;
            ChartType = CHART_TYPE.PRICE;
            // Resizes trigger a deferred redraw; TC_Close removes this handler.
            this.SizeChanged += new SizeChangedEventHandler(BaseControl_SizeChanged);
        }
        void BaseControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Nothing to do when both dimensions match the last handled size.
            if (old_width == e.NewSize.Width)
                if (old_height == e.NewSize.Height)
                    return;
            // A zero-by-zero size, as when the control is not laid out, is only recorded, so the
            // next real size counts as a change and redraws.
            if (e.NewSize.Width == 0)
                if (e.NewSize.Height == 0)
                {
                    old_width = e.NewSize.Width;
                    old_height = e.NewSize.Height;
                    return;
                }
            // Skip while the row has no scale yet (both limits 0); the old size is not updated, so
            // a later event with the same size still redraws.
            if (TC_scaleMax == 0 && TC_scaleMin == 0) return;
            //當螢幕大小改變時,要等畫面重新拉完再GetPoint,避免拉時當掉
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // The control may have been closed between queueing and running, and closing nulls
                // both fields.
                if (Tech_Canvas == null || TC_mainCtrl == null)
                    return;
                // Holding m_quoteData stops setDataLimit and TC_ClearView from changing the view
                // limits mid-draw; the draw-line slider is refreshed in the same critical section.
                m_quoteData.WaitOne();
                TC_DrawTech();
                if (TC_drawCtrl != null)
                {
                    TC_drawCtrl.TC_drawLineSlider(this, false);
                }
                m_quoteData.ReleaseMutex();
                // The size is recorded only after the redraw has run.
                if (old_width != e.NewSize.Width)
                    old_width = e.NewSize.Width;
                if (old_height != e.NewSize.Height)
                    old_height = e.NewSize.Height;
            }));
        }
        /// <summary>
        /// 設定主控制項與Grid行位置
        /// </summary>
        /// <param name="mainCtrl">mainControl例外</param>
        public void SetMainControl(object mainCtrl)
        {            
            // Both casts come from one object, and as gives null for a type it does not match.
            // TC_drawCtrl may therefore stay null, while TC_mainCtrl is dereferenced just below
            // and must be non-null.
            TC_mainCtrl = mainCtrl as Controller.MultiMainControl;
            TC_drawCtrl = mainCtrl as Controller.DrawControlInterface;
            // A type whose full name contains KBar after its first character gets a hidden date
            // item and localized date/time titles, with Date and Time as the fallback text.
            if (this.GetType().FullName.IndexOf("KBar") > 0)
            {
                dateInfo.Visibility = Visibility.Hidden;
                dateInfo.text_title.Text = Func.GetResource("InfoItem.k06", "Date").ToString();
                timeInfo.text_title.Text = Func.GetResource("InfoItem.k09", "Time").ToString();
            }
            // The value text of both info items follows the global chart font color setting.
            TC_mainCtrl.TC_SetGlobalBinding(dateInfo.text_value, Control.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            TC_mainCtrl.TC_SetGlobalBinding(timeInfo.text_value, Control.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            
        }
        /// <summary>
        /// 取得idx Bar的資訊
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public Controller.KData GetBarData(int idx)
        {
            // Returns the idx-th bar counted from the oldest. An index at or past TotalBarCount,
            // or an unknown m_DataType in multi-symbol mode, yields a new empty KData.
            if (idx < TotalBarCount)
            {
                if (!m_isMultiSymbol || m_DataType == 0)
                    return TC_mainCtrl.TC_DataList_All[idx];
                else if (m_DataType == 1)
                    return TC_mainCtrl.TC_DataListA_All[idx];
                else if (m_DataType == 2)
                    return TC_mainCtrl.TC_DataListB_All[idx];
            }
            return new Controller.KData();
        }
        /// <summary>
        /// 取得末尾(0)或idx Bar的資訊
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public Controller.KData GetLastBarData(int idx=0)
        {
            // Counts back from the newest bar: with 100 bars, idx 0 reads element 99 and idx 2
            // reads element 97. The fallbacks are the same as in GetBarData.
            if (idx < TotalBarCount)
            {
                if (!m_isMultiSymbol || m_DataType == 0)
                    return TC_mainCtrl.TC_DataList_All[TotalBarCount - idx - 1];
                else if (m_DataType == 1)
                    return TC_mainCtrl.TC_DataListA_All[TotalBarCount - idx - 1];
                else if (m_DataType == 2)
                    return TC_mainCtrl.TC_DataListB_All[TotalBarCount - idx - 1];
            }
            return new Controller.KData();
        }
        /// <summary>
        /// 轉換顯示時的數值格式
        /// </summary>
        /// <param name="dval"></param>
        /// <returns></returns>
        public string TransValueFormat(double dval)
        {
            // The main control does the formatting, using this layer's ChartType and DecimalCnt.
            return TC_mainCtrl.TC_ValueFormat(dval, ChartType, DecimalCnt);
        }
        /// <summary>
        /// 設定Canvas 跟技轉技轉容器的Size一致
        /// </summary>
        /// <param name="cv"></param>
        public void setCanvasBinding(Canvas cv)
        {
            // One-way bindings to ActualWidth and ActualHeight make cv follow this control's
            // laid-out size.
            var wbinding = new Binding("ActualWidth") { Source = this };
            cv.SetBinding(Canvas.WidthProperty, wbinding);
            var Hbinding = new Binding("ActualHeight") { Source = this };
            cv.SetBinding(Canvas.HeightProperty, Hbinding);
        }
        /// <summary>
        /// 設定畫筆的屬性
        /// </summary>
        /// <param name="source"></param>
        private void setStrokeBinding(Shape target, Shape source)
        {
            // The target mirrors the source shape's Stroke and Fill, so color changes on the
            // source show on the target.
            Binding b = new Binding("Stroke") { Source = source };
            target.SetBinding(Shape.StrokeProperty, b);
            Binding b2 = new Binding("Fill") { Source = source };
            target.SetBinding(Shape.FillProperty, b2);
        }

        /// <summary>
        /// 設定技#參數combobox的連繫
        /// </summary>
        /// <param name="source"></param>
        /// <param name="s_title"></param>
        /// <param name="ComboList"></param>
        /// <returns></returns>
        public static ParamControl SettingBindingComboBox(BaseProperty<int> source, string s_title, string ComboList)
        {
            // Static overloads bind to a BaseProperty's Value two-way with PropertyChanged
            // updates, so each edit in the parameter editor is written back at once. The comboList
            // string goes to the editor unchanged.
            Binding b = new Binding(ClassLibrary.PropertyString.VALUE) { Source = source, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.COMBOBOX, comboList = ComboList };
        }

        public ParamControl SettingBindingComboBox(GlobalSettingKey Key, string s_title, string ComboList)
        {
            // Instance overloads bind instead to the property named by the setting key on the main
            // control's global setting object, so they need SetMainControl first.
            Binding b = new Binding(Key.ToString()) { Source = TC_mainCtrl.TC_GlobalSetDB, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };

            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.COMBOBOX, comboList = ComboList };
        }
        /// <summary>
        /// 設定技#參數Label Text的設定
        /// </summary>
        /// <param name="s_title"></param>
        /// <returns></returns>
        public static ParamControl SettingLabelString(string s_title)
        {
            // Label entries carry only a title and no binding.
            return new ParamControl() { Title = s_title,  type = ClassLibrary.ControlType.LABEL };
        }
        /// <summary>
        /// 設定技#參數checkbox state的連繫
        /// </summary>
        /// <param name="source"></param>
        /// <param name="s_title"></param>
        /// <returns></returns>
        public static ParamControl  SettingBindingBoolean(BaseProperty<bool> source, string s_title)
        {
            Binding b = new Binding(ClassLibrary.PropertyString.VALUE) { Source = source, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.CHECKBOX };
        }

        public ParamControl SettingBindingBoolean(GlobalSettingKey Key, string s_title)
        {
            Binding b = new Binding(Key.ToString()) { Source = TC_mainCtrl.TC_GlobalSetDB, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.CHECKBOX };
        }
        /// <summary>
        /// 設定技#參數數值的連繫
        /// </summary>
        /// <param name="source"></param>
        /// <param name="s_title"></param>
        /// <returns></returns>
        public static ParamControl SettingBindingInteger(BaseProperty<int> source, string s_title, int imin=Int32.MinValue, int imax=Int32.MaxValue)
        {
            // The default bounds span the whole int range, leaving the value effectively
            // unbounded.
            Binding b = new Binding(ClassLibrary.PropertyString.VALUE) { Source = source, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.INTEGERUPDOWN, bindValMax = imax, bindValMin = imin };
        }

        public ParamControl SettingBindingInteger(GlobalSettingKey Key, string s_title, int imin = Int32.MinValue, int imax = Int32.MaxValue)
        {
            Binding b = new Binding(Key.ToString()) { Source = TC_mainCtrl.TC_GlobalSetDB, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.INTEGERUPDOWN, bindValMax = imax, bindValMin = imin };
        }
        /// <summary>
        /// 設定技#參數顏色的連繫
        /// </summary>
        /// <param name="source"></param>
        /// <param name="s_title"></param>
        /// <returns></returns>
        public static ParamControl SettingBindingBrush(BaseProperty<Brush> source, string s_title)
        {
            // The converter translates between the stored Brush and the color value the editor
            // works with.
            Binding b = new Binding(ClassLibrary.PropertyString.VALUE) { Source = source, Converter = new BrushToColorValueConverter(), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.COLOR };
        }

        public ParamControl SettingBindingBrush(GlobalSettingKey Key, string s_title)
        {
            Binding b = new Binding(Key.ToString()) { Source = TC_mainCtrl.TC_GlobalSetDB, Converter = new BrushToColorValueConverter(), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.COLOR };
        }

        public static ParamControl SettingBindingColor(Shape source, string s_title, int type = 0)
        {
            Binding b = new Binding();
            b.Source = source;
            // A type of 1 binds the shape's Fill; any other value binds its Stroke.
            if (type == 1)
                b.Path = new PropertyPath(ClassLibrary.PropertyString.FILL);
            else
                b.Path = new PropertyPath(ClassLibrary.PropertyString.STROKE);
            b.Converter = new BrushToColorValueConverter();
            b.Mode = BindingMode.TwoWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            return new ParamControl() { bindObj = b, Title = s_title, type = ClassLibrary.ControlType.COLOR };
        }
        /// <summary>
        /// 設定技#參數寬度的連繫
        /// </summary>
        /// <param name="source"></param>
        /// <param name="s_title"></param>
        /// <param name="imax"></param>
        /// <returns></returns>
        public static ParamControl SettingBindingStrokeThickness(Shape source, string s_title, int imax = Int32.MaxValue)
        {
            // Only an upper bound is passed for the thickness editor.
            Binding b = new Binding(ClassLibrary.PropertyString.STROKETHICKNESS) { Source = source, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            return new ParamControl() { bindObj = b, Title = s_title, type = 5, bindValMax = imax };
        }
        /// <summary>
        /// 取得GlobalSetting用的屬性
        /// </summary>
        /// <param name="type"></param>
        /// <param name="Key"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public object GetGlobalProperty(GlobalSettingType type, object Key, object DefaultValue)
        {
            // Key and DefaultValue are passed on as strings, so both must be non-null.
            return TC_mainCtrl.TC_getGlobalBinding(type, Key.ToString(), DefaultValue.ToString());
        }

        public object GetGlobalValue(GlobalSettingType type, object Key, object DefaultValue)
        {
            return TC_mainCtrl.TC_GetGlobalValue(type, Key.ToString(), DefaultValue.ToString());
        }

        public void SetGlobalBinding(FrameworkElement control, DependencyProperty dp, GlobalSettingKey Key, IValueConverter BindConvert=null)
        {
            TC_mainCtrl.TC_SetGlobalBinding(control, dp, Key, BindConvert);
        }
        /// <summary>
        /// 取得篩選時綁定的物件
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Binding GetBingingObject<T>(BaseProperty<T> source)
        {
            // No Mode is set, so the target property's default binding mode applies.
            return new Binding(ClassLibrary.PropertyString.VALUE) { Source = source };
        }

        /// <summary>
        /// 取得此dval的技轉Y座標
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dh"></param>
        /// <returns></returns>
        public double GetTechLineY(double value, double dh)
        {
            // Maps a value to a Y offset below the scale top as (TC_scaleMax - value) * dh; price
            // values arrive multiplied by DecFormatMutiple and are divided back first. For
            // example, a non-price value of 40 with scale max 50 and dh 3 gives 30.
            if (ChartType == CHART_TYPE.PRICE)
                return (TC_scaleMax - value / ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple) * dh;
            else
                return (TC_scaleMax - value) * dh;
        }
        /// <summary>
        /// 依據目前的高度求價格
        /// </summary>
        /// <param name="dHeight"></param>
        /// <returns></returns>
        public double GetValueFromHeight(double dHeight)
        {
            // Inverse of the Y mapping over the canvas's actual height: 0 gives the scale max and
            // the full height gives the min. With scale 100 to 120 on a 200-pixel canvas, dHeight
            // 50 gives 120 - 50 * 20 / 200 = 115.
            return TC_scaleMax - dHeight * (TC_scaleMax - TC_scaleMin) / Tech_Canvas.ActualHeight;
        }
        /// <summary>
        /// 依類別類型回傳特定畫線物件
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public DrawLine.BaseDrawLine GetDrawLineClass(int type)
        {
            // Needs TC_drawCtrl, which is null unless the main control implements
            // DrawControlInterface.
            return TC_drawCtrl.TC_DrawLineClass(type);
        }
        /// <summary>
        /// 檢查是否停止更新
        /// </summary>
        /// <returns></returns>
        public bool IsReDrawChart()
        {
            // Without a main control the answer defaults to true.
            if (TC_mainCtrl != null)
                return TC_mainCtrl.TC_IsReDrawChart(TC_row);
            return true;
        }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <param name="param"></param>
        public virtual void TC_SetComponent(string param) { }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <returns></returns>
        public virtual string TC_GetParameter() { return ""; }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        public virtual void TC_RedrawLastBar() { }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <param name="isAdd"></param>
        public virtual void TC_SetRealTimeData(bool isAdd=false) { }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        public virtual void TC_ColorChanged() { } 
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <returns></returns>
        public virtual UserControl TC_ShowSettingWindow() { return null; }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <returns></returns>
        public virtual List<ParamControl> TC_ShowSettingItem() { return null; }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <returns></returns>
        public virtual List<InfoItem> TC_GetInfoItemList() { return null; }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <param name="idx"></param>
        public virtual void TC_ShowInfo(int idx) { }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <returns></returns>
        public virtual string TC_GetInfo(int idx) { return ""; }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <returns></returns>
        public virtual bool TC_TechLineOnLine(int idx, Point P) { return false; }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        public virtual void TC_LineCommand(int lineType){  }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        public virtual void TC_putDrawLine(string[] paramAry){  }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        public virtual void TC_Close()
        {
            // Locks this, as TC_ClearView does, so a clear cannot run while references are
            // dropped. The handler is removed first so no further resize redraws are queued, and
            // callbacks already queued return early on their null checks. Methods that touch
            // Tech_Canvas or the tags without checks must not be called after this.
            lock (this)
            {
            this.SizeChanged -= new SizeChangedEventHandler(BaseControl_SizeChanged);
                Tech_Canvas.Children.Clear();
                Tech_Canvas = null;
                dateInfo = null;
                timeInfo = null;
                maxValueTag = null;
                minValueTag = null;
                TC_mainCtrl = null;
                TC_drawCtrl = null;
                // The attached scale component is closed along with this one.
                if(TC_ScaleInterface!=null)
                    TC_ScaleInterface.TC_Close();
 
            }

        }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        public virtual void TC_ClearView()
        {
            lock (this)
            {
                // Nothing to reset before SetMainControl or after TC_Close.
                if(TC_mainCtrl==null)
                    return;
                m_quoteData.WaitOne();
                // Sentinel limits: any real value is above this min and below this max, so the
                // next scan replaces them.
                TC_viewMax = double.MinValue;
                TC_viewMin = double.MaxValue;
                m_quoteData.ReleaseMutex();
                TC_scaleOldMax = 0;
                TC_scaleOldMin = 0;
                if (TC_ScaleInterface != null)
                    TC_ScaleInterface.TC_ClearView();
                
                if(timeInfo!=null)
                {
                    // The time item is shown only when the main control's time type is above 3;
                    // otherwise it is collapsed.
                    if (TC_mainCtrl.TC_TimeType > 3)
                        timeInfo.Visibility = Visibility.Visible;
                    else
                        timeInfo.Visibility = Visibility.Collapsed;
                }
                // Ends by calling the overridable TC_ShowInfo with -1.
                TC_ShowInfo(-1);
            }
        }
        /// <summary>
        /// 虛擬函式
        /// </summary>
        /// <param name="skey"></param>
        public virtual void TC_CacheData(string skey)
        {
            // Builds a cache key from the colon-separated skey, which needs at least two parts,
            // and stores the current parameter string under it. The second part is used unless it
            // has no dot and there are more than three parts, in which case the fourth is used. So
            // p:q:r:s gives p:<TC_TechName>:s, and p:q.1:r:s gives p:<TC_TechName>:q.1.
            var  key = skey.Split(':');
            var c = key[1];
            if (key[1].IndexOf(".") < 0 && key.Length > 3)
                c = key[3];
            skey = key[0] + ":" + TC_TechName + ":" + c;
            TC_mainCtrl.TC_MapCustSetting[skey] = TC_GetParameter();
        }

        public List<InfoItem> getDateInfoItem(int itype)
        {
            List<InfoItem> dateList = new List<InfoItem>();
            // itype 0 returns both items, 1 only the date, 2 only the time, and anything else an
            // empty list.
            switch (itype)
            {
                case 0:
                    dateList.Add(dateInfo);
                    dateList.Add(timeInfo);
                    break;
                case 1:
                    dateList.Add(dateInfo);
                    break;
                case 2:
                    dateList.Add(timeInfo);
                    break;
            }
            // The date item is made visible on every call, undoing the hiding done for KBar types
            // in SetMainControl.
            dateInfo.Visibility = Visibility.Visible;
            return dateList;
        }

        public void setDateInfo(string sdate, string stime)
        {
            // The date is formatted only when the raw string changes, and an empty date is stored
            // as is. The time is assigned on every call.
            if (oldsDate != sdate)
            {
                oldsDate = sdate;
                if (sdate != "")
                    sdate = Controller.MultiMainControl.TC_GetTimeFormat(sdate, 1);
                dateInfo.C0 = sdate;
            }
            timeInfo.C0 = stime;
        }
        /// <summary>
        /// 重新取最高值與最小值
        /// </summary>
        /// <param name="datalist"></param>
        /// <param name="itype"></param>
        public void setDataLimit(List<double> datalist, int itype=CHART_TYPE.PRICE,bool isMulti=false, int iperiod=0)
        {
            // Null or empty input leaves the view limits untouched and never takes the mutex.
            if (datalist == null || datalist.Count == 0)
                return;
            // Starting sentinels; for volume, min is pinned at 0 and the check below never lowers
            // it.
            double max = double.MinValue;
            double min = double.MaxValue;
            if (itype == CHART_TYPE.VOLUME)
                min = 0;
            m_quoteData.WaitOne();
            // In multi mode the current view limits seed the scan, so several series widen one
            // shared range. Price limits are scaled back up into the raw units of datalist first.
            if (isMulti)
            {
                if (itype == CHART_TYPE.PRICE)
                {
                    max = TC_viewMax * ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple;
                    min = TC_viewMin * ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple;
                }
                else
                {
                    max = TC_viewMax;
                    min = TC_viewMin;
                }
            }

            // Scans the visible window, widened iperiod bars to the left, clipped to the list end,
            // and skipping negative indexes. For example, ViewBarIndex 10, ViewBarCount 50 and
            // iperiod 5 cover indexes 5 through 59.
            for (int i = ViewBarIndex - iperiod; i < datalist.Count && i < (ViewBarCount + ViewBarIndex); i++)
            {
                if (i < 0)
                    continue;
                // A single-series indicator restarts both limits from the first value in the
                // window.
                if (itype == CHART_TYPE.INDICATOR && i == ViewBarIndex - iperiod && !isMulti)
                {
                    max = datalist[i];
                    min = datalist[i];
                }
                // If both limits are still exactly 0, as after a zero seed, a positive value
                // becomes the max, and for prices the min too, so the zero does not stay as the
                // min.
                if (max == 0 && min == 0 && datalist[i] > 0)
                {
                    max = datalist[i];
                    if (itype == CHART_TYPE.PRICE)
                        min = datalist[i];
                }
                else if (max < datalist[i])
                    max = datalist[i];
                // Volume mins stay where they are, and price mins ignore zero and negative values.
                // For example, raw prices 1000, 0 and 1050 give max 1050 and min 1000, which
                // become 10.5 and 10 when DecFormatMutiple is 100.
                if (itype != CHART_TYPE.VOLUME && min > datalist[i])
                    if (itype != CHART_TYPE.PRICE || datalist[i] > 0)
                        min = datalist[i];

            }
            // Price limits are converted back from raw units before they are stored.
            if (itype == CHART_TYPE.PRICE)
            {
                max = max / ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple;
                min = min / ClassLibrary.Quote.QuoteStaticInfo.DecFormatMutiple;
            }

            // If the window held no index, the sentinels or multi-mode seeds are what gets stored.
            TC_viewMax = max;
            TC_viewMin = min;
            m_quoteData.ReleaseMutex();


        }
        /// <summary>
        /// 顯示最高值標籤
        /// </summary>
        /// <param name="sval"></param>
        /// <param name="dleft"></param>
        /// <param name="dtop"></param>
        public void setMaxTag(string sval, double dleft, double dtop)
        {
            // Runs on the UI dispatcher, so it can be called from any thread; the null checks
            // cover a control closed before the callback runs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (Tech_Canvas == null || maxValueTag == null || TC_mainCtrl == null)
                    return;
                // Removing and then re-adding keeps a single copy of the tag, placed last among
                // the canvas children.
                if (Tech_Canvas.Children.Contains(maxValueTag))
                    Tech_Canvas.Children.Remove(maxValueTag);
                maxValueTag.text_value.Text = sval;
                // Left of a margin before the scale area, the tag's right edge sits at dleft with
                // a right-pointing arrow; otherwise it starts at dleft with a left arrow. Setting
                // the unused side to NaN lets the other anchor apply.
                if (dleft < Tech_Canvas.ActualWidth - TC_mainCtrl.TC_ScalseWidth - 80)
                {
                    maxValueTag.drawRighArrow();
                    Canvas.SetRight(maxValueTag, Tech_Canvas.Width - dleft);
                    Canvas.SetLeft(maxValueTag, Double.NaN);
                }
                else
                {
                    maxValueTag.drawLeftArrow();
                    Canvas.SetRight(maxValueTag, Double.NaN);
                    Canvas.SetLeft(maxValueTag, dleft);
                }
                // The max tag's top is shifted up by the main control's bottom shift, while
                // setMinTag uses dtop unchanged.
                Canvas.SetTop(maxValueTag, dtop - TC_mainCtrl.TC_ShiftBottom);
                Tech_Canvas.Children.Add(maxValueTag);
            }));
        }
        /// <summary>
        /// 顯示最小值標籤
        /// </summary>
        /// <param name="sval"></param>
        /// <param name="dleft"></param>
        /// <param name="dtop"></param>
        public void setMinTag(string sval, double dleft, double dtop)
        {
            // Same dispatch, null checks and left/right flip as setMaxTag, applied to the min tag.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (Tech_Canvas == null || minValueTag == null || TC_mainCtrl == null)
                    return;
                if (Tech_Canvas.Children.Contains(minValueTag))
                    Tech_Canvas.Children.Remove(minValueTag);
                minValueTag.text_value.Text = sval;
                if (dleft < Tech_Canvas.ActualWidth - TC_mainCtrl.TC_ScalseWidth - 80)
                {
                    minValueTag.drawRighArrow();
                    Canvas.SetRight(minValueTag, Tech_Canvas.Width - dleft);
                    Canvas.SetLeft(minValueTag, Double.NaN);
                }
                else
                {
                    minValueTag.drawLeftArrow();
                    Canvas.SetRight(minValueTag, Double.NaN);
                    Canvas.SetLeft(minValueTag, dleft);
                }
                Canvas.SetTop(minValueTag, dtop);
                Tech_Canvas.Children.Add(minValueTag);
            }));
        }
        /// <summary>
        /// 顯示或影藏最大與最小值標籤
        /// </summary>
        /// <param name="ishow"></param>
        public void VisibleLimitTag(bool ishow)
        {
            // Hidden keeps the tags on the canvas and in layout while they are invisible.
            if (ishow)
            {
                maxValueTag.Visibility = Visibility.Visible;
                minValueTag.Visibility = Visibility.Visible;
            }
            else
            {
                maxValueTag.Visibility = Visibility.Hidden;
                minValueTag.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// 移除最大最小值的標籤
        /// </summary>
        public void removeLimitTag()
        {
            // Unlike the set methods, this runs on the calling thread without null checks, so it
            // needs the UI thread and a control that has not been closed.
            if (Tech_Canvas.Children.Contains(maxValueTag))
                Tech_Canvas.Children.Remove(maxValueTag);
            if (Tech_Canvas.Children.Contains(minValueTag))
                Tech_Canvas.Children.Remove(minValueTag);
            
            
        }
        /// <summary>
        /// 設定最大或最小值標籤顏色
        /// </summary>
        /// <param name="scolor"></param>
        /// <param name="type"></param>
        public void setTagColor(System.Windows.Media.Brush scolor, int type)
        {
            // Type values other than MAX and MIN are ignored.
            if (type == LimitType.MAX)
                maxValueTag.text_value.Foreground = scolor;
            else if (type == LimitType.MIN)
                minValueTag.text_value.Foreground = scolor;
        }
        #endregion
    }
}
