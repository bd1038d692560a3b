/*
 * Computes and draws a BR line. For each bar it keeps two running sums over the last m_BR steps:
 * High minus the previous Close, and the previous Close minus Low. It plots the ratio of the two
 * sums. TC_SetComponent reads the color, the period and the price-tag default. TC_SetTechData
 * rebuilds list_k and the matching sums in list_sm from all bars, and TC_SetRealTimeData then
 * appends or rewrites only the newest value from those stored sums. DrawData turns the visible
 * slice of list_k into one polyline in kPathFigure, and TC_RedrawLastBar moves just its last
 * point.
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
    public class BR : BaseControl
    {
        #region 技術線物件定義區
        /// <summary>
        /// Default for the price-tag setting, taken from the third parameter; it is only read when
        /// isShowPriceTag is first fetched.
        /// </summary>
        private bool isLastPrice = false;

        private InfoItem infoItem1 = new InfoItem();
        private SolidColorBrush colorK = Brushes.White;

        /// <summary>
        /// One BR value per bar; index 0 is always 0 because the first bar has no previous close.
        /// </summary>
        private List<Double> list_k = new List<Double>();
        /// <summary>
        /// Running sums after each bar from bar 1 on: high is the upward sum, low the downward sum.
        /// So list_sm[j] belongs to bar j + 1, and the list is one entry shorter than list_k.
        /// </summary>
        private List<DataPoint> list_sm = new List<DataPoint>();

        /// <summary>
        /// drawPathK shows kPathGeometry, whose only figure is kPathFigure; drawing only edits that
        /// figure's start point and segments.
        /// </summary>
        private System.Windows.Shapes.Path drawPathK = new Path();
        private PathFigure kPathFigure = new PathFigure();
        private PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        private PathGeometry kPathGeometry = new PathGeometry();
        #endregion 

        #region 定義使用者調整屬性
        /// <summary>
        /// Look-back period N; the settings UI limits it to 1..Int32.MaxValue.
        /// </summary>
        public BaseProperty<Int32> m_BR = new BaseProperty<Int32>(0);//0
        #endregion

        #region 內部邏輯

        public BR()
        {
            // Wires path, geometry and figure together once and adds the path to the canvas, so
            // later redraws need no new visual objects.
            this.drawPathK.StrokeThickness = 1;
            this.kPathFigureCollection.Add(this.kPathFigure);
            this.kPathGeometry.Figures = this.kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;
            this.Tech_Canvas.Children.Add(this.drawPathK);
        }

        public override void TC_SetComponent(string param)
        {
            // Expects "color,period[,1]"; a third field of "1" turns the price tag on by default.
            // A parse error is logged and keeps whatever fields were read before it; the brush is
            // frozen either way.
            if (param != "")
            {
                string[] allparams = param.Split(',');

                if (allparams.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(allparams[0]));
                        this.m_BR.Value = int.Parse(allparams[1]);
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
            // The tag setting is fetched from the global property keyed "BR" only the first time,
            // so later calls keep the current choice.
            if (this.isShowPriceTag == null)
            {
                this.isShowPriceTag = this.GetGlobalProperty(GlobalSettingType.BooleanProperty, "BR", this.isLastPrice) as BaseProperty<bool>;
            }
            this.drawPathK.Stroke = this.colorK;
            // The info text and the scale tag both take their color from the path's stroke.
            this.infoItem1.SetPathColorBinding(this.drawPathK);
            this.TC_ScaleInterface.SetPathColorBinding(this.drawPathK);
            this.DecimalCnt = 2;
        }

        public override string TC_GetParameter()
        {
            // Writes the same comma order that TC_SetComponent reads.
            return string.Format("{0},{1},{2}", this.drawPathK.Stroke, this.m_BR.Value, this.isShowPriceTag.Number);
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
            // Nothing is computed without bars; with refreshData false, only the data limits are
            // reset from the existing list_k.
            if (this.TotalBarCount == 0)
                return;

            if (refreshData)
            {
                //顯示時間
                this.TC_Period = "(" + this.m_BR.Value.ToString() + ")";
                this.infoItem1.text_title.Text = "BR" + this.TC_Period;

                this.list_k.Clear();
                this.list_sm.Clear();



                double sumH = 0F;
                double sumL = 0F;
                DataPoint tempSum = new DataPoint();
                tempSum.high = sumH;
                tempSum.low = sumL;
                this.list_k.Add(0);

                // Example with N = 2: previous close 10 and a bar with H 12, L 9 add 2 to sumH and
                // 1 to sumL, giving 2. From bar N + 1 on, the step of bar i − N is taken out, so
                // each sum covers exactly N steps.
                for (int i = 1; i < this.TotalBarCount; i++)
                {
                    KData curBar = this.GetBarData(i);
                    KData prevBar = this.GetBarData(i - 1);

                    

                    if (i <= m_BR.Value)
                    {
                        sumH = sumH + curBar.High - prevBar.Close;
                        sumL = sumL + prevBar.Close - curBar.Low;                    
                    }
                    else
                    {
                        // toSubCur and toSubPrev are the bar pair whose step leaves the window.
                        KData toSubCur = this.GetBarData(i - m_BR.Value);
                        KData toSubPrev = this.GetBarData(i - 1 - m_BR.Value);
                        sumH = sumH + curBar.High - prevBar.Close -(toSubCur.High - toSubPrev.Close);
                        sumL = sumL + prevBar.Close - curBar.Low - (toSubPrev.Close - toSubCur.Low);

                    }

                    tempSum = new DataPoint();
                    tempSum.high = sumH;
                    tempSum.low = sumL;

                    // A zero downward sum would divide by zero, so the value is stored as 0.
                    if (sumL == 0)
                    {
                        list_k.Add(0);
                    }
                    else
                    {
                        list_k.Add(sumH / sumL);
                    }
                    list_sm.Add(tempSum);
                }

            }
            
            this.setDataLimit(this.list_k, CHART_TYPE.INDICATOR, false);
        }

        private void DrawData()
        {
            this.kPathFigure.Segments.Clear();
            // Each visible bar i is centered at x = i × BarWidth + BarWidth / 2. The first point
            // starts the figure and each later point adds a line segment. The loop stops at the
            // end of list_k or on a negative start index.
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

                for (k = tempviewindex, i = 0; i < tempViewBarCount; k++, i++)
                {
                    if (k >= this.list_k.Count)
                        break;
                    if (k < 0)
                        break;
                    x = i * this.BarWidth + halfWidth;
                    y = this.GetTechLineY(this.list_k[k], decimalwidth);

                    if (i == 0)
                    {
                        this.kPathFigure.StartPoint = new Point(x, y);
                    }
                    else
                    {
                        this.kPathFigure.Segments.Add(new LineSegment(new Point(x, y), true));
                    }
                }

                // The tag shows the value of the last visible bar.
                this.showScaleItem(tempViewBarCount);
            }
        }

        /// <summary>
        /// 顯示價格標籤
        /// </summary>
        /// <param name="idx"></param>
        private void showScaleItem(int idx = -1)
        {
            // With idx > 0, the tag shows the value at ViewBarIndex + idx − 1, the last visible
            // bar; with the default −1, it shows the newest value. When the tag is off, an empty
            // dictionary is still passed to the scale item.
            Dictionary<string, string> content = new Dictionary<string, string>();
            if (this.isShowPriceTag.Value && this.list_k.Count > 0)
            {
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
            this.TC_ScaleInterface.TC_DrawItem(content);
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // Updates only the newest bar from stored sums instead of a full rebuild. With isAdd
            // true (a new bar), it starts from the last sums in list_sm and appends. With isAdd
            // false (the newest bar changed), it starts from the second-to-last sums and
            // overwrites the last entries.
            if (this.TotalBarCount < 2)
                return;

            int idx = this.TotalBarCount - 1;

            double SH = 0;
            double SL = 0;


            KData curBar = this.GetBarData(idx);
            KData prevBar = this.GetBarData(idx - 1);
            // Math.Max keeps these indexes from going below 0; the two bars are only used once idx
            // exceeds N.
            KData toSubCur = this.GetBarData(Math.Max(idx - m_BR.Value, 0));
            KData toSubPrev = this.GetBarData(Math.Max(idx - m_BR.Value - 1, 0));
            
            if (isAdd)
            {
                if (this.list_sm.Count > 0)
                {
                    SH = this.list_sm.Last().high;
                    SL = this.list_sm.Last().low;
                }
                // Same window rule as TC_SetTechData: the sums grow while idx ≤ N and slide after
                // that.
                if (idx <= m_BR.Value)
                {
                    SH = SH + curBar.High - prevBar.Close;
                    SL = SL + prevBar.Close - curBar.Low;
                }
                else
                {
                    SH = SH + curBar.High - prevBar.Close - (toSubCur.High - toSubPrev.Close);
                    SL = SL + prevBar.Close - curBar.Low - (toSubPrev.Close - toSubCur.Low);

                }
                DataPoint tempSum = new DataPoint();
                tempSum.high = SH;
                tempSum.low = SL;

                if (SL != 0)
                {
                    this.list_k.Add( SH / SL);
                }
                else
                {
                    this.list_k.Add(0);
                }
                this.list_sm.Add(tempSum);                
            }
            else
            {
                if (this.list_k.Count > 0)
                {
                    // With only one stored sum, the start stays 0, matching the first step of a
                    // rebuild.
                    if (this.list_sm.Count > 1)
                    {
                        SH = this.list_sm[this.list_sm.Count - 2].high;
                        SL = this.list_sm[this.list_sm.Count - 2].low;
                    }

                    if (idx <= m_BR.Value)
                    {
                        SH = SH + curBar.High - prevBar.Close;
                        SL = SL + prevBar.Close - curBar.Low;
                    }
                    else
                    {
                        SH = SH + curBar.High - prevBar.Close - (toSubCur.High - toSubPrev.Close);
                        SL = SL + prevBar.Close - curBar.Low - (toSubPrev.Close - toSubCur.Low);

                    }

                    if (SL != 0)
                    {
                        this.list_k[this.list_k.Count - 1] = SH / SL;
                    }
                    else
                    {
                        this.list_k[this.list_k.Count - 1] = 0;
                    }

                    DataPoint tempSum = new DataPoint();
                    tempSum.high = SH;
                    tempSum.low = SL;
                    this.list_sm[this.list_sm.Count - 1] = tempSum;

                }
            }

            // Widens the view range only: a new value above the max raises it, and otherwise a
            // value below the min lowers it.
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
            // Moves only the last line segment to the newest value and keeps its x. It is skipped
            // when the scale range is inverted or nothing has been drawn; the tag then shows the
            // newest value.
            double max = this.TC_scaleMax;
            double min = this.TC_scaleMin;
            if (max < min)
                return;
            if (this.kPathFigureCollection[0].Segments.Count < 1 || this.list_k.Count == 0)
                return;
            double unit = this.UnitHeight;
            double y = GetTechLineY(this.list_k.Last(), unit);
            int idx = this.kPathFigureCollection[0].Segments.Count - 1;
            double x = ((LineSegment)this.kPathFigureCollection[0].Segments.Last()).Point.X;
            this.kPathFigureCollection[0].Segments[idx] = new LineSegment(new Point(x, y), true);
            this.showScaleItem();
        }

        #endregion

        #region control setting UI 控制項設定
        public override List<ParamControl> TC_ShowSettingItem()
        {
            // Period, line color and price-tag switch, each bound straight to the live property or
            // path.
            List<ParamControl> tempItem = new List<ParamControl>(){
                SettingBindingInteger(m_BR,Func.GetResource("TechLine.Avg.k01", "Period").ToString(),1,Int32.MaxValue),
				SettingBindingColor(drawPathK,Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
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

        public override void TC_ShowInfo(int idx)
        {
            // Shows the value at bar idx. An index outside the bars clears the text; an index with
            // no computed value yet leaves the text unchanged.
            if (this.TotalBarCount == 0 || this.TotalBarCount == 0)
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
            // Clears the value, and clears the date info too only when the control takes hit
            // testing.
            this.infoItem1.C0 = "";
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }
        #endregion


    }
}
