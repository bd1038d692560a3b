/*
 * Computes a ratio indicator from bar prices and draws it as one polyline on the indicator canvas.
 * For each bar it keeps two running sums over the last m_AR bars in list_sm: High minus Open, and
 * Open minus Low. Their quotient goes into list_k. TC_SetComponent parses the saved settings and
 * TC_SetTechData rebuilds both lists from the first bar. DrawData turns the visible part of list_k
 * into line segments. TC_SetRealTimeData updates or appends the newest entry from the stored sums,
 * and TC_RedrawLastBar then moves only the final point of the line.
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
    public class AR : BaseControl
    {
        // 這裡主要是紀錄訊息內容及顯示設定值
        private bool isLastPrice = false;
        /// <summary>
        /// Info panel entry; its title shows "AR" plus the period and its C0 field shows the value
        /// at the cross-line index.
        /// </summary>
        private InfoItem infoItem1 = new InfoItem();
        /// <summary>
        /// Line colour; it stays the shared white brush when the saved settings give no valid
        /// colour.
        /// </summary>
        private SolidColorBrush colorK = Brushes.White;

        /// <summary>
        /// One ratio per bar, index-aligned with GetBarData; 0 is stored where the downward sum is
        /// exactly 0, so the division never runs on zero.
        /// </summary>
        private List<double> list_k = new List<double>();
        /// <summary>
        /// Per-bar running sums: high holds the High−Open sum and low the Open−Low sum. They are
        /// kept so real-time updates can continue the window from the previous bar without
        /// rescanning every bar.
        /// </summary>
        private List<DataPoint> list_sm = new List<DataPoint>();

        /// <summary>
        /// The constructor nests kPathFigure inside the collection, the geometry and this path
        /// once, so later drawing only edits kPathFigure's StartPoint and Segments.
        /// </summary>
        private Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

		/******************Setting Property*********************/
        private BaseProperty<int> m_AR = new BaseProperty<int>(0);

        /******************Public Function*********************/
        /// <summary>
        /// 用來初始化技術線的參數如顏色
        /// </summary>
        public AR()
        {
            this.drawPathK.StrokeThickness = 1;

            this.kPathFigureCollection.Add(this.kPathFigure);
            this.kPathGeometry.Figures = this.kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;
            this.Tech_Canvas.Children.Add(this.drawPathK);
        }

        /// <summary>
        /// Expects comma-separated fields: colour, period, and an optional third field where only
        /// "1" turns the price tag on, e.g. "#FFFF0000,26,1". An empty string or a single field
        /// leaves every setting unchanged.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] sys_param = param.Split(',');
                if (sys_param.Count() >= 2)
                { //舊資料
                    // A parse failure is logged and the remaining fields are skipped; fields
                    // already read before the failure keep their new values.
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(sys_param[0]));
                        this.m_AR.Value = int.Parse(sys_param[1]);
                        this.TC_Period = "(" + sys_param[1] + ")";
                        if (sys_param.Length >= 3)
                        {
                            if (sys_param[2] == "1")
                                this.isLastPrice = true;
                        }
                    }
                    catch(Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                    }

                    // The title is written even after a failure, using whatever TC_Period holds at
                    // that point.
                    this.infoItem1.text_title.Text = "AR" + this.TC_Period;
                    this.colorK.Freeze();
                }
            }

            // The price-tag flag is a global boolean property keyed "AR", fetched only while still
            // null, with isLastPrice passed in.
            if (this.isShowPriceTag == null)
                this.isShowPriceTag = this.GetGlobalProperty(GlobalSettingType.BooleanProperty, "AR", this.isLastPrice) as BaseProperty<bool>;

            this.drawPathK.Stroke = this.colorK;
            // The info item and, when one exists, the scale interface both receive a binding to
            // drawPathK.
            this.infoItem1.SetPathColorBinding(this.drawPathK);

            if (this.TC_ScaleInterface != null)
                this.TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
        }

        /// <summary>
        /// Writes the settings in the order TC_SetComponent reads them: the stroke brush's text
        /// form, the period, and the price-tag flag's Number. It reads isShowPriceTag, which
        /// TC_SetComponent assigns when it is null.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}"
                    , this.drawPathK.Stroke
                    , this.m_AR.Value
                    , this.isShowPriceTag.Number);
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
            base.TC_ClearView();
            // Only the segments are removed; StartPoint keeps its old value until DrawData sets a
            // new one.
            this.kPathFigure.Segments.Clear();
        }

        /// <summary>
        /// 設定時間區間,K線資料視窗移動時會跑這裡來更新技術線上的訊息,假如繪圖池中無此區間的資料時會自動觸發TC_Invalidate來重繪技術線
        /// </summary>
        /// <param name="refreshData">是否要馬上更新info的訊息</param>
        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars, the lists and the data limits are left untouched.
            if (this.TotalBarCount == 0)
                return;

            // Rebuilds both lists from bar 0. Example with period 2 and bars (O,H,L) = (10,12,9),
            // (10,11,8), (11,13,10): the up-sums are 2, 3, 3 and the down-sums 1, 3, 3, so list_k
            // holds 2, 1, 1. The third bar adds its 2 and drops the first bar's 2.
            if (refreshData)
            {
                //設定標題
                this.TC_Period = "(" + this.m_AR.Value.ToString() + ")";
                this.infoItem1.text_title.Text = "AR" + this.TC_Period;

                this.list_k.Clear();
                this.list_sm.Clear();

                double sm1 = 0;
                double sm0 = 0;
                DataPoint d;
                for (int i = 0; i < this.TotalBarCount; i++)
                {
                    KData rawData_now = this.GetBarData(i);
                    // The first m_AR bars only accumulate, so the early values cover a shorter
                    // window. After that each step adds the new bar and subtracts the bar m_AR
                    // positions back, which keeps the window m_AR bars long.
                    if (i < this.m_AR.Value)
                    {
                        sm1 += rawData_now.High - rawData_now.Open;
                        sm0 += rawData_now.Open - rawData_now.Low;
                    }
                    else
                    {
                        KData rawData_pre = this.GetBarData(i - this.m_AR.Value);
                        sm1 += rawData_now.High - rawData_now.Open - (rawData_pre.High - rawData_pre.Open);
                        sm0 += rawData_now.Open - rawData_now.Low - (rawData_pre.Open - rawData_pre.Low);
                        
                    }

                    d = new DataPoint();
                    d.high = sm1;
                    d.low = sm0;

                    // An exact-zero check: when every Open equals its Low inside the window, the
                    // ratio is stored as 0 instead of dividing.
                    if (sm0 == 0)
                        this.list_k.Add(0);
                    else
                        this.list_k.Add(sm1 / sm0);

                    this.list_sm.Add(d);
                }
            }
            // Runs on every call, refreshed or not, so moving the window passes the existing
            // list_k to setDataLimit again.
            this.setDataLimit(this.list_k, CHART_TYPE.INDICATOR, false);
        }

        /// <summary>
        /// 每次視窗移動時會知道現在的視窗位置座標，如此便能知道該端現如何繪圖了
        /// </summary>
        private void DrawData()
        {
            // Clearing comes before the empty-view check, so a ViewBarCount of 0 leaves an empty
            // line.
            this.kPathFigure.Segments.Clear();
            
            int iCount = this.ViewBarCount;

            if (iCount == 0)
            {
                return;
            }

            if (this.list_k.Count > 0)
            {
                double _unit_height = this.UnitHeight;
                double _hw = this.BarWidth / 2;

                int iindex = this.ViewBarIndex;
                double x = -1, y = -1;
                // Walks the visible bars from ViewBarIndex and stops at the view width or at the
                // end of list_k. Bar j is centred at j*BarWidth + BarWidth/2, e.g. BarWidth 8
                // gives x = 4, 12, 20. The first point becomes StartPoint and each later point a
                // LineSegment.
                for (int i = iindex, j = 0; j < iCount && i < this.list_k.Count; i++, j++)
                {
                    // A negative ViewBarIndex ends drawing at once instead of skipping ahead to
                    // index 0.
                    if (i < 0)
                        break;
                    x = j * this.BarWidth + _hw;
                    y = this.GetTechLineY(this.list_k[i], _unit_height);
                    if (j == 0)
                        this.kPathFigure.StartPoint = new Point(x, y);
                    else
                        this.kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));

                }
                // Passes the visible count so the tag shows the right-most visible bar.
                this.showScaleItem(iCount);
            }
        }

        /// <summary>
        /// 將價格秀在右上角的price tag上
        /// </summary>
        /// <param name="idx">要秀那一筆的資料</param>
        private void showScaleItem(int idx = -1)
        {
            // With idx > 0 the tag uses the bar at ViewBarIndex + idx - 1, the right-most visible
            // one (ViewBarIndex 100 and idx 50 give 149), and adds nothing when that index lies
            // past list_k. The default -1 takes the newest value. TC_DrawItem is called in every
            // case, with an empty dictionary when the tag is off.
            Dictionary<string, string> param = new Dictionary<string, string>();
            if (this.isShowPriceTag.Value && this.list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int end_pos = this.ViewBarIndex + idx - 1;
                    if (end_pos < this.list_k.Count)
                    {
                        param.Add("value", this.TransValueFormat(this.list_k[end_pos]));
                    }
                }
                else
                {
                    param.Add("value", this.TransValueFormat(this.list_k.Last()));
                }
            }

            this.TC_ScaleInterface.TC_DrawItem(param);
        }

        /// <summary>
        /// 當產品接受到即時報價時會跑這來，但只會跑繪圖池批次基準線資料
        /// add:          判斷是否為新增一筆的即時報價,若是多交易所,此為額外的新增一筆,目前新增一筆只會多一次(時間週期某判斷延遲時間方式,new bar in)
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // Keeps the newest entry of both lists in step with live quotes. With isAdd an entry
            // is appended for a new bar by extending the last stored sums. Otherwise the last
            // entry is recomputed from the second-to-last sums, so repeated ticks on the same bar
            // do not add up.
            if (this.TotalBarCount < 1)
                return;

            int total = this.TotalBarCount - 1;

            double high = 0, low = 0;

            KData rawdata = this.GetLastBarData(0);
            // The bar leaving the window. Math.Max keeps the index at 0 or above; when the clamp
            // matters (total < m_AR) this bar is not used.
            KData rawdata_pre = this.GetBarData(Math.Max(total - this.m_AR.Value, 0));

            if (isAdd) //若為新的一筆
            {
                // Appending requires list_sm to hold at least one entry.
                high = this.list_sm.Last().high;
                low = this.list_sm.Last().low;

                if (total < this.m_AR.Value)
                {
                    high += rawdata.High - rawdata.Open;
                    low += rawdata.Open - rawdata.Low;
                }
                else
                {
                    high += rawdata.High - rawdata.Open - (rawdata_pre.High - rawdata_pre.Open);
                    low += rawdata.Open - rawdata.Low - (rawdata_pre.Open - rawdata_pre.Low);
                }

                DataPoint d = new DataPoint();
                d.high = high;
                d.low = low;

                if (low == 0)
                    this.list_k.Add(0);
                else
                    this.list_k.Add(high / low);

                this.list_sm.Add(d);
            }
            else //原有的
            {
                if (this.list_k.Count > 0)
                {
                    // With a single stored entry the base sums stay 0, so that bar is recomputed
                    // from scratch.
                    if (this.list_sm.Count > 1)
                    {
                        high = this.list_sm[this.list_sm.Count - 2].high;
                        low = this.list_sm[this.list_sm.Count - 2].low;
                    }

                    if (total < this.m_AR.Value)
                    {
                        high += rawdata.High - rawdata.Open;
                        low += rawdata.Open - rawdata.Low;
                    }
                    else
                    {
                        high += rawdata.High - rawdata.Open - (rawdata_pre.High - rawdata_pre.Open);
                        low += rawdata.Open - rawdata.Low - (rawdata_pre.Open - rawdata_pre.Low);
                    }

                    if (low == 0)
                        this.list_k[this.list_k.Count - 1] = 0;
                    else
                        this.list_k[this.list_k.Count - 1] = high / low;

                    DataPoint d = new DataPoint();
                    d.high = high;
                    d.low = low;
                    this.list_sm[this.list_sm.Count - 1] = d;
                }
            }

            //記錄資料的最大最小值,在視窗內的
            if (this.list_k.Count > 0)
            {
                // Only the newest value is compared, and at most one bound moves per call.
                if (this.TC_viewMax < this.list_k.Last())
                    this.TC_viewMax = this.list_k.Last();
                else if (this.TC_viewMin > this.list_k.Last())
                    this.TC_viewMin = this.list_k.Last();
            }
        }

        /// <summary>
        /// 最後一筆的即時資料
        /// 當產品接受到即時報價時需會跑這來，但只會跑繪圖池批次第一根K線段的資料
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            // Returns when the scale range is inverted, or when the figure has no segments, which
            // includes a line of a single point.
            double _max = this.TC_scaleMax;
            double _min = this.TC_scaleMin;

            if (_max < _min)
                return;

            if (this.kPathFigureCollection[0].Segments.Count < 1 || this.list_k.Count == 0)
                return;
            double _unit_height = this.UnitHeight;

            double y = this.GetTechLineY(this.list_k.Last(), _unit_height);

            int end_pos = this.kPathFigureCollection[0].Segments.Count - 1;
            // Segments.Last() and Segments[end_pos] are the same segment; its X is reused so only
            // y changes.
            double x = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;

            this.kPathFigureCollection[0].Segments[end_pos] = new LineSegment(new Point(x, y), true);

            // Called without an index, so the tag shows the newest value.
            this.showScaleItem();
        }

        /// <summary>
        /// 此指標設定的小型視窗，會秀出此介面
        /// </summary>
        /// <returns>傳回介面的List，只秀參數介面而己，不用秀訊息</returns>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Period input is limited to 1 through int.MaxValue. The colour editor is bound to
            // drawPathK, the same path whose Stroke TC_GetParameter saves.
            return new List<ParamControl>() {
                    BaseControl.SettingBindingInteger(this.m_AR , Func.GetResource("TechLine.Avg.k01", "Period").ToString() , 1, int.MaxValue),
                    BaseControl.SettingBindingColor(this.drawPathK , Func.GetResource("TechLine.Avg.k02", "Color").ToString(), 0),
                    BaseControl.SettingBindingBoolean(this.isShowPriceTag , Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString()),
                    };
        }

        /// <summary>
        /// 輸入技術資訊顯示區，需用標題及內容來搬置
        /// </summary>
        /// <returns></returns>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem1 };
        }

        /// <summary>
        /// 每次十字線移動到新的一筆報價時會呼叫這功能，用來更新info內容
        /// </summary>
        /// <param name="idx">資料的陣列位置</param>
        public override void TC_ShowInfo(int idx)
        {
            // Shows list_k at the cross-line index. An index within the bars but past list_k
            // leaves the previous text in place; an index outside the bars clears it.
            if (this.TotalBarCount == 0)
            {
                this.clearInfo();
                return;
            }
            if (idx >= 0 && idx < this.TotalBarCount)
            {
                if (idx < this.list_k.Count)
                {
                    this.infoItem1.C0 = this.TransValueFormat(this.list_k[idx]);
                    
                }
            }
            else
                this.clearInfo();

        }

        /// <summary>
        /// Date text is cleared only while this control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            this.infoItem1.C0 = "";
            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
        }
    }
}
