/*
 * Computes a rolling On-Balance-Volume series and draws it as a polyline on Tech_Canvas. Each
 * value sums the signed volume of the last m_OBV bar-to-bar changes: a higher close adds the bar's
 * volume and a lower close subtracts it. TC_SetComponent parses and binds the settings,
 * TC_SetTechData fills list_k for all bars, and DrawData draws the visible slice.
 * TC_SetRealTimeData and TC_RedrawLastBar update only the newest value and segment. Each entry is
 * built from the one before it, so list_k must hold every earlier bar before a real-time update.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    public class OBV : BaseControl
    {
        private bool isLastPrice = false;

        InfoItem infoItem1 = new InfoItem();
        SolidColorBrush colorK = Brushes.White;
        /// <summary>
        /// Holds the OBV value per bar, starting at 0 for bar 0; each later entry is derived from
        /// the one before it.
        /// </summary>
        List<double> list_k = new List<double>();

        /// <summary>
        /// Window length counted in bar-to-bar changes; it is the second field of the parameter
        /// string.
        /// </summary>
        public BaseProperty<int> m_OBV = new BaseProperty<int>(0);
  
        Path drawPathK = new Path();
        PathFigure kPathFigure = new PathFigure();
        PathFigureCollection kPathFigureCollection = new PathFigureCollection();
        PathGeometry kPathGeometry = new PathGeometry();

        public OBV()
        {
            this.drawPathK.StrokeThickness = 1;

            this.kPathFigureCollection.Add(this.kPathFigure);
            this.kPathGeometry.Figures = this.kPathFigureCollection;
            this.drawPathK.Data = this.kPathGeometry;

            Tech_Canvas.Children.Add(this.drawPathK);
        }


        /// <summary>
        /// Expects "color,period[,flag]", the reverse of MTM's field order. With fewer than two
        /// fields nothing is parsed. A failing color keeps White, and a failing period keeps the
        /// old value after the color is already set. Either failure skips the flag.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            if (param != "")
            {
                string[] tmp = param.Split(',');
                if (tmp.Count() >= 2)
                {
                    try
                    {
                        this.colorK = new SolidColorBrush((Color)ColorConverter.ConvertFromString(tmp[0]));
                        this.m_OBV.Value = int.Parse(tmp[1]);

                        if (tmp.Length >= 3 && tmp[2] == "1")
                        {
                            isLastPrice = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
                    }

                    // Called after the try, so it runs whether or not parsing succeeded.
                    this.colorK.Freeze();
                }
            }

            // The shared price-tag setting is looked up only while it is still null, under the key
            // "OBV" with the parsed flag passed in.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "OBV", isLastPrice) as TechLine.Components.Base.BaseProperty<bool>;
            }

            this.drawPathK.Stroke = this.colorK;
            infoItem1.SetPathColorBinding(drawPathK);

            DecimalCnt = 2;

            TC_ScaleInterface.SetPathColorBinding(drawPathK);
        }

        /// <summary>
        /// Uses the same field order TC_SetComponent reads, so the saved string round-trips.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}",
                drawPathK.Stroke,
                m_OBV.Value,
                isShowPriceTag.Number
                );
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.kPathFigure.Segments.Clear();
        }


        public override void TC_SetTechData(bool refreshData)
        {
            // With no bars it returns before setDataLimit, so the limits are left untouched.
            if (TotalBarCount == 0)
                return;

            if (refreshData)
            {
                TC_Period = "(" + this.m_OBV.Value.ToString() + ")";
                infoItem1.text_title.Text = "OBV" + TC_Period;

                this.list_k.Clear();

                // Bar 0 has no earlier close, so the series starts at 0.
                this.list_k.Add(0);
                // Up to bar m_OBV the window is still filling, so values only accumulate. A higher
                // close adds the volume, a lower close subtracts it, and an equal close adds
                // nothing.
                for (int i = 1; i <= m_OBV.Value &&  i< this.TotalBarCount; i++)
                {
                    TechLine.Controller.KData currenBarData = GetBarData(i);
                    TechLine.Controller.KData prevBarData = GetBarData(i-1);

                    double current_obv = list_k[i - 1];

                    if (currenBarData.Close > prevBarData.Close)
                    {
                        current_obv += currenBarData.Volume;
                    }
                    else if (currenBarData.Close < prevBarData.Close)
                    {
                        current_obv -= currenBarData.Volume;
                    }

                    this.list_k.Add(current_obv);
                }


                // Once the window is full, each step drops the change that leaves it and adds the
                // new one. With m_OBV 2, closes 10,11,10,12 and volumes 100,200,300,400, the
                // entries are 0, 200 and -100. Bar 3 then removes +200 and adds +400, giving 100,
                // the sum of the last two changes.
                for (int i = m_OBV.Value+1; i< this.TotalBarCount; i++)
                {
                    double current_obv = list_k[i - 1];

                    TechLine.Controller.KData currenBarData = GetBarData(i);
                    TechLine.Controller.KData prevBarData = GetBarData(i - 1);

                    TechLine.Controller.KData currenOldBarData = GetBarData(i - m_OBV.Value);
                    TechLine.Controller.KData prevOldBarData = GetBarData(i - m_OBV.Value - 1);

                    // Applies the opposite sign rule to the bar leaving the window, undoing what
                    // it added when it entered.
                    if (currenOldBarData.Close > prevOldBarData.Close )
                {
                        current_obv -= currenOldBarData.Volume;
                }
                    else if (currenOldBarData.Close < prevOldBarData.Close)
                {
                        current_obv += currenOldBarData.Volume;
                }

                    if (currenBarData.Close > prevBarData.Close)
                {
                        current_obv += currenBarData.Volume;
                }
                    else if (currenBarData.Close < prevBarData.Close)
                    {
                        current_obv -= currenBarData.Volume;
                    }


                    this.list_k.Add(current_obv);

                }

            }

            setDataLimit(this.list_k,CHART_TYPE.INDICATOR);  //將最大最小同步更新


        }


        private void DrawData()
        {
            // Rebuilds the figure from list_k starting at ViewBarIndex, one point per bar,
            // stopping at the window size, at the end of list_k, or at a negative start index.
            this.kPathFigure.Segments.Clear();

            int viewBarCount = ViewBarCount;
            if (viewBarCount == 0)
            {
                return;
            }


            double unitHeight = this.UnitHeight;
            double dif = BarWidth / 2;


            int idx = this.ViewBarIndex;
            double unitX = -1;
            double unitY = -1;

            for (int k =idx, i=0; i<viewBarCount && k < this.list_k.Count;k++,i++)
            {
                if (k < 0)
                    break;
                
                // Centers each point in its bar slot, at i * BarWidth plus half a bar.
                unitX = i * BarWidth + dif;

                unitY = GetTechLineY(list_k[k], unitHeight);

                //1.計算起始位置
                if (i == 0)
                {
                    // The first point is the start point and not a segment, which TC_RedrawLastBar
                    // relies on when it edits the last segment.
                    kPathFigure.StartPoint = new Point(unitX, unitY);
                }
                else
                {
                    LineSegment segment = new LineSegment(new Point(unitX, unitY), true);
                    kPathFigure.Segments.Add(segment);
                }
            }


            this.showScaleItem(viewBarCount);


        }


        /// <summary>
        /// idx == -1 : 最後一筆; 大於 0 為正常顯示
        /// </summary>
        /// <param name="idx"></param>
        private void showScaleItem(int idx = -1)
        {

            // A positive idx is the visible bar count, so the tag reads list_k[ViewBarIndex + idx
            // - 1], the last visible value. With no index, or idx -1, it reads the newest value.
            // An empty dictionary is still passed on.
            Dictionary<string, string> itemInfo = new Dictionary<string, string>();
            if (isShowPriceTag.Value == true && list_k.Count > 0)
            {
                if (idx > 0)
                {
                    int index = ViewBarIndex + idx - 1;
                    if (index < list_k.Count)
                    {
                        itemInfo.Add("value", this.TransValueFormat(list_k[index]));
                    }
                }
                else 
                {
                    itemInfo.Add("value", this.TransValueFormat(list_k.Last()));
                }
            }

            TC_ScaleInterface.TC_DrawItem(itemInfo);

        }


        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            // Needs two bars because the newest change is compared with the bar before it.
            if (TotalBarCount < 2) { return; }

            int index = TotalBarCount - 1;

            // Starts from the entry before the newest bar, so list_k must already hold every
            // earlier bar. With isAdd the result is appended at index; otherwise it replaces the
            // last entry.
            double current_obv = index > 0 ? list_k[index - 1] : 0;


            TechLine.Controller.KData currenBarData = GetBarData(index);

            // Uses the same two phases as TC_SetTechData: while index is at most m_OBV the window
            // is still filling, so no old change is removed.
            if (index <= this.m_OBV.Value)
            {
                TechLine.Controller.KData prevBarData = GetBarData(index - 1);

                if (currenBarData.Close > prevBarData.Close)
                {
                    current_obv += currenBarData.Volume;
                }
                else if (currenBarData.Close < prevBarData.Close)
                {
                    current_obv -= currenBarData.Volume;
                }

                if (isAdd)
                {
                    list_k.Add(current_obv);
                }
                else if (list_k.Count > 0)
                {
                    this.list_k[list_k.Count - 1] = current_obv;
                }
            }
            else
            {
                TechLine.Controller.KData prevBarData = GetBarData(index - 1);

                // This is the pair whose change leaves the window, matching the second loop of
                // TC_SetTechData.
                TechLine.Controller.KData currenOldBarData = GetBarData(index - this.m_OBV.Value);
                TechLine.Controller.KData prevOldBarData = GetBarData(index - this.m_OBV.Value - 1);

                if (currenOldBarData.Close > prevOldBarData.Close)
                {
                    current_obv -= currenOldBarData.Volume;
                }
                else if (currenOldBarData.Close < prevOldBarData.Close)
                {
                    current_obv += currenOldBarData.Volume;
                }

                if (currenBarData.Close > prevBarData.Close)
                {
                    current_obv += currenBarData.Volume;
                }
                else if (currenBarData.Close < prevBarData.Close)
                {
                    current_obv -= currenBarData.Volume;
                }

                if (isAdd)
                {
                    this.list_k.Add(current_obv);
                }
                else if (list_k.Count > 0)
                {
                    this.list_k[list_k.Count - 1] = current_obv;
                }

            }

            // Widens the cached view range to include the new value, changing at most one side.
            if (TC_viewMax < this.list_k.Last())
            {
                this.TC_viewMax = this.list_k.Last();
            }
            else if (TC_viewMin > this.list_k.Last())
            {
                this.TC_viewMin = this.list_k.Last();
            }
        }


        /// <summary>
        /// Keeps the last segment's X and moves its Y to the newest value. It returns early when
        /// the scale max is below the min, when no segment exists, or when list_k is empty.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;

            if (scaleMax < scaleMin)
                return;

            if (kPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) { return; }


            double unitHeight = this.UnitHeight;
            double unitY = this.GetTechLineY(this.list_k.Last(), unitHeight);

            int indexDraw = kPathFigureCollection[0].Segments.Count - 1;
            double startX = ((LineSegment)kPathFigureCollection[0].Segments.Last()).Point.X;

            kPathFigureCollection[0].Segments[indexDraw] = new LineSegment(
                new Point(startX, unitY),
                true);


            // Called without an index, so the scale tag shows the newest value.
            this.showScaleItem();
        }




        /// <summary>
        /// The period is limited to 1..int.MaxValue. The color setting edits drawPathK, which
        /// TC_GetParameter reads back.
        /// </summary>
        public override System.Collections.Generic.List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>(){
                SettingBindingInteger(m_OBV, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue),
                SettingBindingColor(drawPathK, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }

        public override System.Collections.Generic.List<InfoItem> TC_GetInfoItemList()
        {
            System.Collections.Generic.List<InfoItem> infoItemList = new System.Collections.Generic.List<InfoItem>() { 
                infoItem1 
            };

            return infoItemList;
        }


        /// <summary>
        /// Shows the value under the hovered bar. An index inside the bar range but past the end of
        /// list_k leaves the previous text unchanged.
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                this.clearInfo();
                return;
            }
            else if (idx >= 0 && idx < TotalBarCount)
            {
                if (idx < list_k.Count)
                {
                    infoItem1.C0 = TransValueFormat(list_k[idx]);

                    return;
                }
            }
            else
            {
                this.clearInfo();
            }
        }

        /// <summary>
        /// Clears the shown value, and clears the date info only while the control takes part in
        /// hit testing.
        /// </summary>
        private void clearInfo()
        {
            infoItem1.C0 = "";
            if (this.IsHitTestVisible == true)
            {
                this.setDateInfo("", "");
            }
        }
    }
}
