/*
 * Draws a simple moving average of bar closes or volumes as a line over a chart canvas, with an
 * optional gradient fill under it, a triangle marking the first bar of the current averaging
 * window, and, in the trend container, a horizontal line at the latest average plus a dot that
 * follows the crosshair. TC_SetComponent must run first: it parses the saved parameters and
 * attaches the price tag and trend-only shapes. TC_SetTechData then fills list_avg (one value per
 * bar, indexed like the bars), and TC_DrawTech turns the visible slice into path segments. Live
 * quotes go through TC_SetRealTimeData, which appends or replaces the last average, and
 * TC_RedrawLastBar, which moves only the last vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media;

using I4Framework;

using TechLine.Controller;
using TechLine.Components.Base;
using Define = I4Framework.Define;

namespace TechLine.Components
{
    public class Avg : BaseControl
    {
        /// <summary>
        /// Crosshair dot, created only for the trend container in TC_SetComponent, so it stays null
        /// elsewhere.
        /// </summary>
        private Ellipse myRound;
        // 這裡主要是紀錄訊息內容及顯示設定值
        private List<double> list_avg = new List<double>();

        /// <summary>
        /// Both are set at the start of the visible loop in DrawData: first visible bar index and
        /// number of visible bars.
        /// </summary>
        private int m_index = 0;
        private int m_count = 0;

        private bool isLastPrice = false;
        /// <summary>
        /// Last fill state applied to drawPath2, so the gradient brush is rebuilt only when
        /// isFillLine actually changes.
        /// </summary>
        private bool OldisFillLine = false; //做等於減號時的資料
        /// <summary>
        /// Averaging period; defaults to 5 and the settings UI allows 1 and up.
        /// </summary>
        private BaseProperty<int> avg_day = new BaseProperty<int>(5);
        private BaseProperty<bool> isFillLine = new BaseProperty<bool>(false);
        private SolidColorBrush line_color = Brushes.White;
        private int line_thickness = 1;
        private InfoItem infoItem2 = new InfoItem();

        /// <summary>
        /// Triangle outline, apex at the top and 14 px tall, placed under the oldest bar still
        /// inside the latest averaging window.
        /// </summary>
        private Path triangle = new Path();
        private PathGeometry trianglePathGeometry = new PathGeometry();
        private PathFigure triangleFigure = new PathFigure();

        private Path drawPath = new Path();
        private PathFigure myPathFigure = new PathFigure();
        private PathGeometry myPathGeometry = new PathGeometry();

        /// <summary>
        /// Fill area under the average: the same points as drawPath, closed down to the canvas
        /// bottom, stroked transparent so only its fill shows.
        /// </summary>
        private Path drawPath2 = new Path();
        private PathFigure myPathFigure2 = new PathFigure();
        private PathGeometry myPathGeometry2 = new PathGeometry();

        /// <summary>
        /// Only created and added to the canvas in TC_SetComponent for the trend container.
        /// </summary>
        private Path drawPath3 = new Path(); //用來畫交叉位置的線
        private PathFigure myPathFigure3 = new PathFigure();

        /******************Public Function*********************/
        /// <summary>
        /// 用來初始化技術線的參數如顏色
        /// </summary>
        public Avg()
        {
            // All shapes ignore hit testing so mouse events reach the chart beneath; drawPath3 is
            // not added here but later, for trend charts only.
            trianglePathGeometry.Figures.Add(this.triangleFigure);
            triangle.Data = trianglePathGeometry;
            this.triangle.IsHitTestVisible = false;
            this.Tech_Canvas.Children.Add(triangle);

            myPathGeometry.Figures.Add(this.myPathFigure);
            this.drawPath.Data = this.myPathGeometry;
            this.drawPath.IsHitTestVisible = false;

            //  當有填滿線條時使用
            myPathGeometry2.Figures.Add(this.myPathFigure2);
            this.drawPath2.Data = this.myPathGeometry2;
            this.drawPath2.IsHitTestVisible = false;
            this.drawPath2.Stroke = Brushes.Transparent;
            this.Tech_Canvas.Children.Add(this.drawPath);
            this.Tech_Canvas.Children.Add(this.drawPath2);
        }

        public override string TC_GetInfo(int idx)
        {
            // line_type is set from ChartType in TC_SetComponent; when it equals 1 no info text is
            // produced.
            if (this.infoItem2.line_type == 1)
                return "";

            return this.infoItem2.text_title.Text + " : " + this.infoItem2.C0;
        }

        public override bool TC_TechLineOnLine(int idx, Point P)
        {
            // The average line never reports a hit, so it cannot be selected by clicking on it.
            return false;   
        }

        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                // Expected layout is period,color,thickness,lastPriceFlag,fillFlag, the same order
                // TC_GetParameter writes. With fewer than two fields all current settings stay as
                // they are.
                string[] sys_param = param.Split(',');

                if (sys_param.Length > 1)
                {
                    int onday = 0;
                    // A non-numeric period falls back to 5 instead of failing.
                    if (!int.TryParse(sys_param[0], out onday))
                        onday = 5;

                    this.avg_day.Value = onday;
                    this.infoItem2.line_type = this.ChartType;
                    try
                    {
                        // A bad color or thickness throws here; the exception is logged and the
                        // remaining fields are skipped, keeping earlier values.
                        this.line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(sys_param[1]);

                        if (sys_param.Length >= 3)
                        {
                            this.line_thickness = int.Parse(sys_param[2]);
                            if (sys_param.Length >= 4)
                            {
                                if (sys_param[3] == "1")
                                    this.isLastPrice = true;

                                if (sys_param.Length >= 5 && sys_param[4] == "1")
                                    this.isFillLine.Value = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                    }
                }
            }

            // The price-tag flag is looked up once per ChartType under the key "AVG"+ChartType,
            // with the parsed flag as the initial value; later calls reuse it.
            if (this.isShowPriceTag == null)
                this.isShowPriceTag = this.GetGlobalProperty(GlobalSettingType.BooleanProperty, "AVG" + this.ChartType.ToString(), this.isLastPrice) as BaseProperty<bool>;

            // Freezing makes the brush immutable before it is shared by drawPath and the triangle.
            this.line_color.Freeze();

                this.drawPath.Stroke = this.line_color;
                this.drawPath.StrokeThickness = this.line_thickness;
                this.TC_ScaleInterface.SetPathColorBinding(this.drawPath);
                this.triangle.Stroke = this.line_color;
            if (ChartType == CHART_TYPE.VOLUME)
            {
                // Volume averages keep their scale floor at 0 and are shown with 2 decimals.
                TC_scaleOldMin = 0;
                DecimalCnt = 2;
            }

            if (TC_Container == ContainerType.kline)
            {
                this.infoItem2.SetPathColorBinding(this.drawPath);
            }
            else if (TC_Container == ContainerType.trend)
            {
                infoItem2.SetTextBinding(TC_mainCtrl);
                // 8x8 dot whose stroke and fill follow the global crosshair color; ShowInfo
                // centres it by offsetting 4 px.
                myRound = new Ellipse();
                myRound.Height = 8;
                myRound.Width = 8;
                TC_mainCtrl.TC_SetGlobalBinding(myRound, Shape.StrokeProperty, GlobalSettingKey.CrossLineColor);
                TC_mainCtrl.TC_SetGlobalBinding(myRound, Shape.FillProperty, GlobalSettingKey.CrossLineColor);
                
                PathGeometry myPathGeometry3 = new PathGeometry();
                myPathGeometry3.Figures.Add(this.myPathFigure3);
                this.drawPath3.Data = myPathGeometry3;
                this.drawPath3.IsHitTestVisible = false;
                this.Tech_Canvas.Children.Add(drawPath3);
            }
        }

        /// <summary>
        /// 指標設定完後，此功能將會被呼叫，可在此把訊息給秀出來
        /// </summary>
        public override void TC_DrawTech()
        {
            this.DrawData();
        }

        /// <summary>
        /// 當指標被刪除時會去清空技術線的繪圖
        /// </summary>
        public override void TC_ClearView()
        {
            // Clears every figure so nothing remains drawn; for trend charts it also removes the
            // scale's tItem from the main scale canvas.
            base.TC_ClearView();
            this.triangleFigure.Segments.Clear();
            this.myPathFigure.Segments.Clear();
            this.myPathFigure2.Segments.Clear();

            if (TC_Container == ContainerType.trend)
            {
                BaseScale one = TC_mainCtrl.TC_GetMainScale(TC_row);
                one.Item_Canvas.Children.Remove(one.tItem);
            }
            this.myPathFigure3.Segments.Clear();
        }

        /// <summary>
        /// 設定時間區間,K線資料視窗移動時會跑這裡來更新技術線上的訊息,假如繪圖池中無此區間的資料時會自動觸發TC_Invalidate來重繪技術線
        /// </summary>
        /// <param name="refreshData">是否重新計算資料</param>
        public override void TC_SetTechData(bool refreshData)
        {

            if (refreshData)
            {
                // Example: period 20 gives "(20)", appended to the localized title.
                this.TC_Period = "(" + this.avg_day.Value.ToString() + ")";

                if (this.ChartType == CHART_TYPE.PRICE)
                    this.infoItem2.text_title.Text = Func.GetResource("InfoItem.k07", "Avg Price").ToString() + TC_Period;
                else
                    this.infoItem2.text_title.Text = Func.GetResource("InfoItem.k08", "Avg Volume").ToString() + TC_Period;
                this.list_avg.Clear();
                // Recomputes the whole series; afterwards list_avg[i] is the average ending at bar
                // i.
                this.list_avg = TechFunc.SMA(this.avg_day.Value, this, this.ChartType); // 把數值結果存起來
            }
            // Runs even without recomputation so the view limits follow the current window.
            this.setDataLimit(this.list_avg, this.ChartType, false);
        }

        /// <summary>
        /// 每次視窗移動時會知道現在的視窗位置座標，如此便能知道該端現如何繪圖了
        /// </summary>
        private void DrawData()
        {
            // Marker condition: the window start TotalBarCount - period must lie before the view's
            // right edge. Example: 100 bars, period 5, view index 60, count 40: 100 > 95, so px =
            // (95 - 60) * BarWidth + BarWidth/2, the middle of visible bar 35. A period of 1 draws
            // no marker.
            this.triangleFigure.Segments.Clear();

            if (this.ViewBarIndex + this.ViewBarCount > this.TotalBarCount - avg_day.Value && avg_day.Value > 1)
            {
                double px = ((this.TotalBarCount - avg_day.Value - this.ViewBarIndex) * BarWidth) + BarWidth / 2;
                // Price averages are kept scaled by 1e10 relative to the scale limits (see
                // TC_SetRealTimeData), so the scale minimum is scaled up here to place the marker
                // at the bottom of the scale.
                double py = GetTechLineY(TC_scaleMin * 1e10, UnitHeight);

                triangleFigure.StartPoint = new Point(px, py);
                triangleFigure.Segments.Add(new LineSegment(new Point(px + 7, py + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point(px - 7, py + 14), true));
                triangleFigure.Segments.Add(new LineSegment(new Point(px, py), true));
            }

            this.myPathFigure.Segments.Clear();
            this.myPathFigure2.Segments.Clear(); 
            myPathFigure3.Segments.Clear();
            this.m_count = this.ViewBarCount;

            if (this.m_count == 0)
            {
                return;
            }

            //小於設定的均線，不秀
            if (this.TotalBarCount < this.avg_day.Value)
                return;

            m_index = this.ViewBarIndex;
            double x = -1, y = -1;
            if (list_avg.Count > 0)
            {
                double _unit_height = this.UnitHeight;

                double _hw = this.BarWidth / 2;

                // i walks bar indexes from the view start and j counts visible slots; the loop
                // ends at the view width, the end of list_avg, or the last bar, whichever is
                // first.
                for (int i = m_index, j = 0; j < m_count && i < this.list_avg.Count; i++, j++)
                {
                    if (i < 0 || i > this.TotalBarCount - 1)
                        break;

                    double v = this.list_avg[i];
                    // Negative entries, such as the -1 placeholders TC_SetRealTimeData appends
                    // before a full period exists, are skipped, so the line starts at the first
                    // valid average.
                    if (v >= 0)
                    {
                        if (ChartType == CHART_TYPE.PRICE && MinPrice >= 0 || ChartType == CHART_TYPE.VOLUME && MinVolume >= 0)
                        {


                            x = (j * BarWidth) + _hw;
                            y = this.GetTechLineY(v, _unit_height);

                            // The first valid point becomes the start point and is also added as a
                            // segment, so TC_RedrawLastBar can always address the last vertex by
                            // segment index.
                            if (myPathFigure.Segments.Count == 0)
                                this.myPathFigure.StartPoint = new Point(x, y);

                            this.myPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                            if (this.isFillLine.Value)
                                this.myPathFigure2.Segments.Add(new LineSegment(new Point(x, y), true));
                        }
                    }
                    
                }

                this.drawPrcieLine();

                if (this.isFillLine.Value && this.myPathFigure.Segments.Count > 0)
                {
                    // The fill figure is closed down to the canvas bottom: it starts below the
                    // first line point and ends below the last x, so the area under the line is
                    // filled.
                    this.myPathFigure2.StartPoint = new Point(((LineSegment)this.myPathFigure.Segments.First()).Point.X, this.Tech_Canvas.ActualHeight + this.CanvasBoundOffset);
                    this.myPathFigure2.Segments.Add(new LineSegment(new Point(x, this.Tech_Canvas.ActualHeight + this.CanvasBoundOffset), true));
                }

                // 因為換了顏色,因此要調整表面底色
                if (this.OldisFillLine != this.isFillLine.Value)
                {
                    this.OldisFillLine = this.isFillLine.Value;
                    if (this.isFillLine.Value)
                    {
                        // Vertical gradient from the line color at the top to fully transparent
                        // white at the bottom.
                        LinearGradientBrush myBrush = new LinearGradientBrush(((SolidColorBrush)this.drawPath.Stroke).Color, Color.FromArgb(0, 255, 255, 255), new Point(0.0, 0), new Point(0.0, 1));
                        this.drawPath2.Fill = myBrush;
                    }
                    else
                    {
                        this.drawPath2.Fill = null;
                    }
                }
                // Passes the visible count so the tag shows the average of the rightmost visible
                // bar.
                this.showScaleItem(m_count);
            }
        }

        /// <summary>
        /// 將價格秀在右上角的price tag上
        /// </summary>
        /// <param name="idx">要秀那一筆的資料</param>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();

            if (this.isShowPriceTag.Value && this.list_avg.Count > 0)
            {
                KData data = GetLastBarData();
                // Example: view index 60 and idx 40 give end_pos 99, the last visible bar; if that
                // lies past the series, or idx is not positive, the latest average is used.
                if (idx > 0)
                {
                    int end_pos = this.ViewBarIndex + idx - 1;
                    if (end_pos < this.list_avg.Count)
                    {
                        param.Add("value", this.TransValueFormat(this.list_avg[end_pos]));
                        data = GetBarData(end_pos);
                    }
                    else
                    {
                        param.Add("value", this.TransValueFormat(this.list_avg.Last()));
                    }
                }
                else
                {
                    param.Add("value", this.TransValueFormat(this.list_avg.Last()));
                }

                if (TC_Container == ContainerType.trend)
                {
                    
                    // Tag color follows the bar direction: Green when open exceeds close, Red when
                    // close exceeds open, Gray when equal.
                    if (data.Open > data.Close)
                        param.Add("color", "Green");
                    else if (data.Open < data.Close)
                        param.Add("color", "Red");
                    else
                        param.Add("color", "Gray"); 
                }
            }

            // An empty dictionary is still passed when the tag is off or there is no data; trend
            // charts draw on the main scale of this row instead of the own scale interface.
            if (TC_Container != ContainerType.trend)
                this.TC_ScaleInterface.TC_DrawItem(param);
            else
            {
                BaseScale one = TC_mainCtrl.TC_GetMainScale(TC_row);
                if (one != null)
                    one.TC_DrawItem(param);
            }
        }

        /// <summary>
        /// 繪製最後一筆報價的橫線
        /// </summary>
        private void drawPrcieLine()
        {
            if (TC_Container == ContainerType.trend && list_avg.Count > 0)
            {
                myPathFigure3.Segments.Clear();
                double y = GetTechLineY(list_avg.Last(), UnitHeight);
                // The line is drawn only when the latest average falls inside the canvas height;
                // otherwise its segments stay cleared and it disappears.
                if (y >= 0 && y <= Tech_Canvas.ActualHeight)
                {
                    myPathFigure3.StartPoint = new Point(0, y);
                    myPathFigure3.Segments.Add(new LineSegment(new Point(Tech_Canvas.ActualWidth, y), true));
                    KData data = GetLastBarData();
                    if (data.Open > data.Close)
                        drawPath3.Stroke = Brushes.Green;
                    else if (data.Open < data.Close)
                        drawPath3.Stroke = Brushes.Red;
                    else
                        drawPath3.Stroke = Brushes.Gray;  
                }
            }
        }

        /// <summary>
        /// 當產品接受到即時報價時會跑這來，但只會跑繪圖池批次基準線資料
        /// add:          判斷是否為新增一筆的即時報價,若是多交易所,此為額外的新增一筆,目前新增一筆只會多一次(時間週期某判斷延遲時間方式,new bar in)
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (this.TotalBarCount < this.avg_day.Value)
            {
                // Keeps list_avg aligned with the bar count by appending a negative placeholder
                // that DrawData skips.
                if (isAdd)
                    this.list_avg.Add(-1);
                return;
            }

            long value = 0;
            // Sums the closes or volumes of the newest period bars. Example: period 5 with closes
            // 10,11,12,13,14 gives 60 / 5 = 12.
            for (int i = 0; i < avg_day.Value && i < TotalBarCount; i++)
            {
                KData data = GetBarData(this.TotalBarCount - 1 - i);
                long v;
                if (ChartType == CHART_TYPE.PRICE)
                    v = data.Close;
                else
                    v = data.Volume;

                value += v;
            }

            double ma = Convert.ToDouble(value) / avg_day.Value;
                
            // A new bar appends an average; an update to the current bar overwrites the last one.
            if (isAdd)
            {
                this.list_avg.Add(ma);
            }
            else
            {
                if (this.list_avg.Count > 0)
                    this.list_avg[this.list_avg.Count - 1] = ma;
            }

            // Price averages are scaled down by 1e10 only for comparison with the view limits; the
            // stored value remains unscaled.
            if (ChartType == CHART_TYPE.PRICE)
                ma /= 1e10;

            // Only widens the limits. The minimum is checked only when the maximum did not grow,
            // and never for volume, whose floor stays at 0.
            if (this.TC_viewMax < ma)
                this.TC_viewMax = ma; //記錄資料的最大值,是在視窗內的

            else if (this.ChartType != CHART_TYPE.VOLUME && this.TC_viewMin > ma)
                this.TC_viewMin = ma;

            this.drawPrcieLine();
        }

        /// <summary>
        /// 最後一筆的即時資料
        /// 當產品接受到即時報價時需會跑這來，但只會跑繪圖池批次第一根K線段的資料
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            // Skips redraw when the path has been released or the scale range is inverted.
            if (this.drawPath.Data == null || this.TC_scaleMax < this.TC_scaleMin)
                return;

            if (this.myPathFigure.Segments.Count < 1 || this.list_avg.Count == 0)
                return;
            double ypos = this.GetTechLineY(this.list_avg.Last(), this.UnitHeight);

            int end_pos = this.myPathFigure.Segments.Count - 1;
            // Keeps the last vertex's x and moves only its y to the newest average, avoiding a
            // full redraw.
            double xpos = ((LineSegment)this.myPathFigure.Segments.Last()).Point.X;

            this.myPathFigure.Segments[end_pos] = new LineSegment(new Point(xpos, ypos), true);

            if (this.isFillLine.Value)
            {
                // The fill figure holds the same points plus one closing bottom segment, so
                // end_pos still addresses its last line vertex, and that bottom segment shares the
                // same x.
                xpos = ((LineSegment)this.myPathFigure2.Segments.Last()).Point.X;
                this.myPathFigure2.Segments[end_pos] = new LineSegment(new Point(xpos, ypos), true);
            }

            // Called without a count, so the tag shows the latest average.
            this.showScaleItem();
        }

        /// <summary>
        /// 傳回此指標的設定值，這會被記錄起來
        /// </summary>
        /// <returns>傳回該指標的設定內容</returns>
        public override string TC_GetParameter()
        {
            // The brush's string form is written as the color field so BrushConverter can parse it
            // back in TC_SetComponent.
            return string.Format("{0},{1},{2},{3},{4}"
                    ,this.avg_day.Value
                    ,this.drawPath.Stroke
                    ,this.drawPath.StrokeThickness
                    ,this.isShowPriceTag.Number
                    ,this.isFillLine.Number);
        }

        /// <summary>
        /// 輸入技術資訊顯示區，需用標題及內容來搬置
        /// </summary>
        /// <returns></returns>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem2 };
        }

        /// <summary>
        /// 改變線條顏色時的處理
        /// </summary>
        public override void TC_ColorChanged()
        {
            if (isFillLine.Value)
            {
                this.drawPath2.Fill = null;
                LinearGradientBrush myBrush = new LinearGradientBrush(((SolidColorBrush)this.drawPath.Stroke).Color, Color.FromArgb(0, 255, 255, 255), new Point(0.0, 0), new Point(0.0, 1));
                this.drawPath2.Fill = myBrush;
            }
            triangle.Stroke = drawPath.Stroke;
        }

        /// <summary>
        /// 此指標設定的小型視窗，會秀出此介面
        /// </summary>
        /// <returns>傳回介面的List，只秀參數介面而己，不用秀訊息</returns>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> o = new List<ParamControl>();

            // Period is bound with a minimum of 1; color and thickness bind straight to drawPath,
            // which TC_GetParameter reads back.
            o.Add(BaseControl.SettingBindingInteger(this.avg_day, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue));
            o.Add(BaseControl.SettingBindingColor(this.drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0));
            o.Add(BaseControl.SettingBindingStrokeThickness(this.drawPath, Func.GetResource("TechLine.Avg.k05", "Width").ToString(), int.MaxValue));
            o.Add(BaseControl.SettingBindingBoolean(this.isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()));
            // 均線連動的線時，將不會有顯示線條的功能，因其可能為整面的紅綠
            if (TC_mainCtrl.m_GlogbalBindingName != "SolviTec")
                o.Add(BaseControl.SettingBindingBoolean(this.isFillLine, Func.GetResource("TechLine.Avg.k09", "FillLine").ToString()));

            return o;
        }

        /// <summary>
        /// 每次十字線移動到新的一筆報價時會呼叫這功能，用來更新info內容
        /// </summary>
        /// <param name="idx">資料的陣列位置</param>
        public override void TC_ShowInfo(int idx)
        {
            // With no bars the info text and, on trend charts, the crosshair dot are cleared.
            if (TotalBarCount == 0)
            {
                this.clearInfo();
                return;
            }
            if (idx >= 0 && idx < this.list_avg.Count && idx < this.TotalBarCount)
            {
                // The first period-1 bars have no full window. Example: period 5 leaves indexes 0
                // to 3 blank and shows the first value at index 4.
                if (idx < avg_day.Value - 1)
                {
                    this.infoItem2.C0 = "";
                    return;
                }
                // The date is written by a hit-testable line or by the first row of a trend chart,
                // so only one component sets it.
                if (this.IsHitTestVisible ||
                    (TC_Container == ContainerType.trend && TC_row == 0))
                {
                    KData _bd = GetBarData(idx);
                    setDateInfo(_bd.Date.ToString(), _bd.Time);
                }

                // 由於股票圖有兩張圖同時使用同一個im_Last_Mouse_Point, 所以有可能讓此事件觸發兩次
                // 所以這裡檢查是否為核心圖
                if (TC_Container == ContainerType.trend && TC_row == 0)
                {
                    List<double> v = new List<double>();
                    int relative_idx = idx - ViewBarIndex;
                    // x is the centre of the bar slot relative to the view, shifted left by
                    // BarGap; x and y are broadcast as the crosshair position.
                    double x = BarWidth * (relative_idx + 0.5) - BarGap;
                    v.Add(x);
                    double y = GetTechLineY(list_avg[idx], UnitHeight);
                    v.Add(y);
                    Func.SendMessage(this, Define.MessageType.STOCK_CROSSLINE_MOVING, v, TC_mainCtrl.TC_MoveByBar);
                    // Offsets by half the 8 px size so the dot is centred on the point; it is
                    // added once and reused.
                    Canvas.SetTop(myRound, y - 4);
                    Canvas.SetLeft(myRound, x - 4);
                    if (!TC_Tech_Canvas.Children.Contains(myRound))
                        TC_Tech_Canvas.Children.Add(myRound);
                }
                this.infoItem2.C0 = this.TransValueFormat(list_avg[idx]);
            }
            else
                this.clearInfo();
        }

        /// <summary>
        /// 關閉指標的面板
        /// </summary>
        public override void TC_Close()
        {
            // Clears the series and drops references to the info item, main path and dot after
            // base cleanup.
            base.TC_Close();
            this.list_avg.Clear();
            this.infoItem2 = null;
            this.drawPath = null;
            this.myPathFigure = null;
            this.myPathGeometry = null;
            myRound = null;
        }

        private void clearInfo()
        {
            infoItem2.C0 = "";
            // The date text is cleared only by a hit-testable line, matching when TC_ShowInfo
            // writes it.
            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
            if (TC_Container == ContainerType.trend)
            {
                // Hides the crosshair dot for trend charts when no value applies.
                TC_Tech_Canvas.Children.Remove(myRound);
            }
        }
    }
}
