/*
 * Computes the Commodity Channel Index from each bar's typical price and draws it as one polyline
 * on the indicator canvas. TC_SetComponent reads the colour, period and price-tag flag.
 * TC_SetTechData then fills list_tp and list_k for every bar and sets the value limits.
 * TC_DrawTech turns the visible slice of list_k into path segments. During live updates,
 * TC_SetRealTimeData appends or overwrites the last value in both lists, and TC_RedrawLastBar
 * moves only the final segment. All of these share list_tp, list_k and kPathFigure, so the full
 * calculation must have run before the real-time methods give meaningful results.
 */
using I4Framework;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class CCI : BaseControl
    {
        #region 技術線物件定義區
        /// <summary>
        /// Set only when the third parameter is "1". It serves only as the default when the global
        /// price-tag property is first created.
        /// </summary>
        private bool isLastPrice = false;

        private InfoItem infoItem1 = new InfoItem();
        private SolidColorBrush colorK = Brushes.Yellow;

        /// <summary>
        /// Holds one CCI value per bar index, aligned with list_tp. Bars before the first full
        /// window hold 0.
        /// </summary>
        private List<Double> list_k = new List<Double>();
		private List<Double> list_tp = new List<Double>();

        /// <summary>
        /// A single Path owns a geometry with exactly one figure. Drawing only rewrites
        /// kPathFigure's StartPoint and Segments, so the chain built in the constructor must stay
        /// intact.
        /// </summary>
        private System.Windows.Shapes.Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();

        private string m_name = "";
        #endregion 

        #region 定義使用者調整屬性
        /// <summary>
        /// Period length of the averaging window, 14 by default. It is also the divisor for SMA and
        /// MD.
        /// </summary>
        public BaseProperty<Int32> m_CCI = new BaseProperty<Int32>(14);
        #endregion

        #region 內部邏輯

        public CCI()
        {
            this.drawPathK.StrokeThickness = 1;
            this.kPathFigureCollection.Add(this.kPathFigure);
            this.kPathGeometry.Figures = this.kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;

            this.Tech_Canvas.Children.Add(this.drawPathK);

            //init property 
            this.m_name = Func.GetResource("TechLine.CCI.k01", "CCI").ToString();
        }

        /// <summary>
        /// Expects "colour,period[,flag]", for example "Yellow,20,1". Fewer than two fields keeps
        /// the current colour and period.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] allparams = param.Split(',');

                if (allparams.Count() >= 2)
                {
                    // A parse failure is logged, and any values assigned before the failing field
                    // are kept.
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(allparams[0]));
                        this.m_CCI.Value = int.Parse(allparams[1]);
                        if (allparams.Length >= 3)
                        {
                            if (allparams[2] == "1")
                            {
                                this.isLastPrice = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, new string[] { ex.StackTrace });
                    }
                    this.colorK.Freeze();
                }
            }
            // The price-tag property is created once. Later calls keep it, so a changed third
            // field has no effect after that.
            if (this.isShowPriceTag == null)
            {
                this.isShowPriceTag = this.GetGlobalProperty(GlobalSettingType.BooleanProperty, "CCI", this.isLastPrice) as BaseProperty<bool>;
            }
            this.drawPathK.Stroke = this.colorK;
            this.infoItem1.SetPathColorBinding(drawPathK);
            this.TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
            this.DecimalCnt = 2;
        }

        public override string TC_GetParameter()
        {
            // Writes the fields in the same order TC_SetComponent reads them.
            return string.Format("{0},{1},{2}", this.drawPathK.Stroke, this.m_CCI.Value, this.isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            this.DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars, both lists and the limits are left untouched.
            if (this.TotalBarCount == 0)
                return;

            if (refreshData)
            {
                //顯示時間
                this.TC_Period = "(" + this.m_CCI.Value.ToString() + ")";
                this.infoItem1.text_title.Text = this.m_name + TC_Period;

                // When refreshData is false, the lists are reused and only the limits below are
                // reapplied.
                this.list_k.Clear();

                double baseData = 0;

                int i = 0;
                this.list_tp = TechFunc.TypicalPrice(this);
                // The first period bars get 0 and their typical prices seed the running sum. If
                // there are fewer bars than the period, the loop stops at TotalBarCount.
                while (i < this.m_CCI.Value)
                {
                    if (i >= TotalBarCount)
                        break;
                    else
                    {
                        list_k.Add(0);
                        baseData += this.list_tp[i];
                        i++;
                    }
                }

                while (i < this.TotalBarCount)
                {
                    // Slides the window by adding the newest price and dropping the oldest. With
                    // period 3, baseData starts as tp0+tp1+tp2 and becomes tp1+tp2+tp3 at i=3. As
                    // a result, index period-1 stays 0 even though its window is complete.
                    baseData += this.list_tp[i] - this.list_tp[i - this.m_CCI.Value];
                    double SMA = 0;
                    double MD = 0;
                                        
                    SMA = baseData / this.m_CCI.Value;
                    // Mean absolute deviation over the same window, tp[i-period+1..i].
                    for (int j = 0; j < this.m_CCI.Value; j++)
                    {
                        MD += Math.Abs(this.list_tp[i - j] - SMA);
                    }
                    MD /= this.m_CCI.Value;
                    // A flat window gives MD 0, so 0 is stored instead of dividing by zero.
                    if (MD == 0)
                    {
                        this.list_k.Add(0);
                    }
                    else
                    {
                        // Example: tp 12, SMA 10, MD 2 gives 2 / 0.03 ≈ 66.67.
                        this.list_k.Add( (this.list_tp[i] - SMA) / (0.015 * MD));
                    }
                    
                    i++;
                }
            }
            this.setDataLimit(this.list_k, CHART_TYPE.INDICATOR, false);
        }

        private void DrawData()
        {
            // Segments are cleared before the early return, so an empty view shows no line.
            this.kPathFigure.Segments.Clear();
            int tempViewBarCount = this.ViewBarCount;
            if (tempViewBarCount == 0)
                return;

            if (this.list_k.Count > 0)
            {
                double decimalwidth = this.UnitHeight;
                double halfWidth = this.BarWidth / 2;
                int k = 0;
                int i = 0;
                int tempviewindex = this.ViewBarIndex;
                double x = -1;
                double y = -1;

                // k walks bar indices from ViewBarIndex, and i is the screen slot. x centres the
                // point in its slot, so BarWidth 8 and i=2 give x=20. A negative ViewBarIndex
                // draws nothing.
                for (k = tempviewindex, i = 0; i < tempViewBarCount; k++, i++)
                {
                    if (k >= this.list_k.Count)
                        break;
                    if (k < 0)
                        break;
                    x = i * this.BarWidth + halfWidth;
                    y = this.GetTechLineY(this.list_k[k], decimalwidth);

                    // The first visible value becomes the start point, and each later value adds a
                    // line segment.
                    if (i == 0)
                    {
                        this.kPathFigure.StartPoint = new Point(x, y);
                    }
                    else
                    {
                        this.kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                    }
                }

                // Passing the view count makes the tag show the last visible bar's value, not the
                // last stored value.
                this.showScaleItem(tempViewBarCount);
            }
        }

        /// <summary>
        /// 顯示價格標籤
        /// </summary>
        /// <param name="idx"></param>
        private void showScaleItem(int idx = -1)
        {
            Dictionary<string, string> content = new Dictionary<string, string>();
            if (this.isShowPriceTag.Value && this.list_k.Count > 0)
            {
                // With ViewBarIndex 100 and idx 50, this reads list_k[149]. The default -1 takes
                // the newest value instead.
                if (idx > 0)
                {
                    int tempidx = this.ViewBarIndex + idx - 1;
                    if (tempidx < this.list_k.Count)
                    {
                        content.Add("value", TransValueFormat(this.list_k[tempidx]));
                    }
                }
                else
                {
                    content.Add("value", TransValueFormat(this.list_k.Last()));
                }
            }
            // When the tag is hidden or there is no data, an empty dictionary is still sent.
            this.TC_ScaleInterface.TC_DrawItem(content);
        }

        /// <summary>
        /// isAdd true appends a new value to both lists, and false overwrites their last entries.
        /// Both paths use the same window calculation.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (this.TotalBarCount < 1)
                return;

            double SMA = 0;
            double MD = 0;

			var curBar = this.GetLastBarData(0);
			// Typical price is (High+Low+Close)/3 of the current bar.
			double newTP = (curBar.High + curBar.Low + curBar.Close) / 3;

			var idx = this.TotalBarCount - 1;

			// The window is newTP plus list_tp[idx-1] down to list_tp[idx-period+1]. Indices below
			// zero are skipped, but the divisor stays period, which pulls early values toward
			// zero.
			SMA = newTP;
			for (int i = 1; i < m_CCI.Value; i++)
			{
				if (idx <= list_tp.Count && (idx - i) > -1)
				{
					SMA += list_tp[idx - i];
				}
			}
			SMA = SMA / m_CCI.Value;

			// MD uses the same window and the same skipping rule as SMA.
			MD = Math.Abs(newTP - SMA); //先把自己算出來d丟近去
			for (int i = 1; i < m_CCI.Value; i++)
			{
				if (idx <= list_tp.Count && (idx - i) > -1)
					MD += Math.Abs(list_tp[idx - i] - SMA);
			}
			MD = MD / m_CCI.Value;


			// The TP is appended after the CCI, so the window above never includes the new price
			// twice.
			if (isAdd)
			{
				if (MD == 0)
				{
					this.list_k.Add(0);
				}
				else
				{
					this.list_k.Add((newTP - SMA) / (0.015 * MD));
				}
				this.list_tp.Add(newTP);
			}
			else
			{
				if (this.list_k.Count > 0)
				{
					if (MD == 0)
					{
						this.list_k[this.list_k.Count - 1] = 0;
					}
					else
					{
						this.list_k[this.list_k.Count - 1] = (newTP - SMA) / (0.015 * MD); 
					}
				}
				if (list_tp.Count > 0)
					this.list_tp[list_tp.Count - 1] = newTP;
			}

			// Only widens the view range. It never shrinks it, and at most one bound changes per
			// call.
			if (this.list_k.Count > 0)
			{
				if (this.TC_viewMax < this.list_k.Last())
				{
					this.TC_viewMax = this.list_k.Last();
				}
				else if (this.TC_viewMin > this.list_k.Last())
				{
					this.TC_viewMin = this.list_k.Last();
				}
			}
		}

        public override void TC_RedrawLastBar()
        {
            double max = this.TC_scaleMax;
            double min = this.TC_scaleMin;
            // A scale with max below min is treated as not yet set, and nothing is redrawn.
            if (max < min)
                return;
            // A figure with only a start point has no segment to move, so single-point views are
            // skipped.
            if (this.kPathFigureCollection[0].Segments.Count < 1 || this.list_k.Count == 0)
                return;
            double unit = this.UnitHeight;
            double y = GetTechLineY(this.list_k.Last(), unit);
            int idx = this.kPathFigureCollection[0].Segments.Count - 1;
            // Keeps the last segment's x and only recomputes y from the updated last CCI value.
            double x = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(x, y), true);
            this.showScaleItem();
        }

        #endregion

        #region control setting UI 控制項設定
        /// <summary>
        /// Period input is limited to 1 through Int32.MaxValue, so the divisor is never zero.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> tempItem = new List<ParamControl>(){
                SettingBindingInteger(m_CCI,Func.GetResource("TechLine.CCI.k03", "Period").ToString(),1,Int32.MaxValue),
				SettingBindingColor(drawPathK,Func.GetResource("TechLine.CCI.k02", "Color").ToString()),
                SettingBindingBoolean(isShowPriceTag,Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
			};
            return tempItem;
        }

        #endregion

        #region info 浮水印資訊
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { this.infoItem1 };
        }

        /// <summary>
        /// idx is a bar index. Bars that are within TotalBarCount but beyond list_k leave the
        /// previous text shown.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (this.TotalBarCount == 0)
            {
                this.clearInfo();
                return;
            }

            if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < this.list_k.Count)
                {
                    this.infoItem1.C0 = TransValueFormat(list_k[idx]);
                }

            }
            else
            {
                this.clearInfo();
            }


        }

        private void clearInfo()
        {
            this.infoItem1.C0 = "";
            // Date text is cleared only while the control is hit-test visible.
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
        #endregion


    }
}
