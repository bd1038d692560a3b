/*
 * Computes a momentum series and draws it as one polyline on Tech_Canvas. Each value is a bar's
 * close minus the close m_MTM bars earlier, divided by 1e+10. TC_SetComponent parses the settings
 * and binds the colors, and TC_SetTechData rebuilds list_k from all bars and updates the limits.
 * DrawData turns the visible slice into path segments. TC_SetRealTimeData and TC_RedrawLastBar
 * touch only the newest value and the last segment. Every method indexes list_k by bar number, so
 * TC_SetTechData must fill it before drawing or showing info.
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
    public class MTM : BaseControl
    {
        private bool isLastPrice = false;

        /// <summary>
        /// Holds one momentum value per bar, with index k matching bar k. TC_SetTechData fills it,
        /// and TC_SetRealTimeData appends to it or overwrites its last entry.
        /// </summary>
        List<double> list_k = new List<double>();

        /// <summary>
        /// Momentum period in bars. The settings panel limits it to 1..int.MaxValue, and it is the
        /// first field of the parameter string.
        /// </summary>
        public BaseProperty<int> m_MTM = new BaseProperty<int>(0);

        SolidColorBrush line_color = Brushes.Red;

        /// <summary>
        /// The path, geometry, collection and single figure are created once and linked in the
        /// constructor, so drawing only rebuilds the figure's segments.
        /// </summary>
        Path drawPath = new Path();
        PathFigure myPathFigure = new PathFigure();
        PathFigureCollection myPathFigureCollection = new PathFigureCollection();
        PathGeometry myPathGeometry = new PathGeometry();

        InfoItem infoItem1 = new InfoItem();

        public MTM()
        {
            this.myPathFigureCollection.Add(this.myPathFigure);
            this.myPathGeometry.Figures = this.myPathFigureCollection;
            this.drawPath.Data = this.myPathGeometry;

            Tech_Canvas.Children.Add(this.drawPath);

        }

        /// <summary>
        /// Expects "period,color[,flag]"; for example "10,#FFFF0000,1" gives a 10-bar period, a red
        /// stroke and a price-tag default of true. A non-numeric period keeps the old value. A
        /// missing or invalid color throws, the exception is logged, and the flag is skipped.
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            try
            {
                if (param != "")
                {
                    string[] tmp = param.Split(',');

                    int tmpNumber = 0;
                    if (Int32.TryParse(tmp[0], out tmpNumber))
                    {
                        m_MTM.Value = tmpNumber;
                    }

                    this.line_color = (SolidColorBrush)new BrushConverter().ConvertFrom(tmp[1]);
                    // Freezing makes the brush unmodifiable from here on.
                    line_color.Freeze();

                    if (tmp.Length >=3 && tmp[2] == "1")
                    {
                        isLastPrice = true;
                    }
                }
            }
            catch (Exception  ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
            }

            // The shared price-tag setting is looked up only while it is still null, under the key
            // "MTM" with the parsed flag passed in. Later calls keep the existing object.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "MTM", isLastPrice) as TechLine.Components.Base.BaseProperty<bool>;
            }

            // The path stroke is the single color source: the info item and the scale are bound to
            // drawPath, and TC_GetParameter reads the color back from it.
            this.drawPath.Stroke = this.line_color;
            infoItem1.SetPathColorBinding(drawPath);

            DecimalCnt = 2;

            TC_ScaleInterface.SetPathColorBinding(drawPath);
            
        }

        /// <summary>
        /// Writes the fields in the order TC_SetComponent reads them, so the string round-trips. It
        /// relies on isShowPriceTag having been assigned by TC_SetComponent.
        /// </summary>
        public override string TC_GetParameter()
        {
            return string.Format("{0},{1},{2}", m_MTM.Value, drawPath.Stroke, isShowPriceTag.Number);
        }

        public override void TC_DrawTech()
        {
            DrawData();
        }

        public override void TC_ClearView()
        {
            base.TC_ClearView();
            this.myPathFigure.Segments.Clear();
        }

        public override void TC_SetTechData(bool refreshData)
        {
            // When refreshData is false, list_k is kept and only the data limits are recomputed.
            if (refreshData)
            {
                TC_Period = "(" + this.m_MTM.Value.ToString() + ")";
                infoItem1.text_title.Text = "MTM" + TC_Period;

                this.list_k.Clear();

                // Bars before the period have no bar m_MTM back, so they are measured against bar
                // 0. With m_MTM = 3, bars 0, 1 and 2 give 0, C1-C0 and C2-C0 before the division.
                for (int i = 0; i < this.m_MTM.Value && i < this.TotalBarCount; i++)
                {
                    TechLine.Controller.KData currenBarData = GetBarData(i);
                    TechLine.Controller.KData prevBarData = GetBarData(0);

                    this.list_k.Add((currenBarData.Close - prevBarData.Close) / 1e+10);
                }


                // From bar m_MTM on, each bar compares with the close exactly m_MTM bars earlier;
                // bar 5 with period 3 uses C5-C2. The two loops together add one value per bar.
                for (int i = this.m_MTM.Value; i< this.TotalBarCount; i++)
                {
                    TechLine.Controller.KData currenBarData = GetBarData(i);
                    TechLine.Controller.KData prevBarData = GetBarData(i - this.m_MTM.Value);

                    this.list_k.Add((currenBarData.Close - prevBarData.Close) / 1e+10);
                }
            }

            setDataLimit(this.list_k, this.ChartType);  //將最大最小同步更新

        }


        /// <summary>
        /// idx == -1 : 最後一筆; 大於 0 為正常顯示
        /// </summary>
        /// <param name="idx"></param>
        private void showScaleItem(int idx = -1)
        {

            // A positive idx is the visible bar count, so the tag shows the last visible value;
            // ViewBarIndex 100 with 50 bars reads list_k[149]. A hidden tag or an out-of-range
            // index leaves the dictionary empty, and the empty dictionary is still passed to the
            // scale.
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



        /// <summary>
        /// Recomputes only the newest bar with the same rule as TC_SetTechData. It appends when
        /// isAdd is true and otherwise overwrites the last value for an updated bar.
        /// </summary>
        public override void TC_SetRealTimeData(bool isAdd = false )
        {
            if (TotalBarCount < 1) { return; }

            int index = TotalBarCount - 1;

            TechLine.Controller.KData currenBarData = GetBarData(index);
            TechLine.Controller.KData prevBarData = GetBarData(0);
            // Clamped at 0 so it stays a valid index when fewer than m_MTM bars exist; that case
            // uses prevBarData instead.
            TechLine.Controller.KData mPrevBarData = GetBarData(Math.Max(index - this.m_MTM.Value, 0));

            double value = 0;

            if (index < this.m_MTM.Value)
            {
                value = (currenBarData.Close - prevBarData.Close) / 1e+10;
            }
            
            else
            {
                value = (currenBarData.Close - mPrevBarData.Close) / 1e+10;
            }


            if (isAdd)
            {
                this.list_k.Add(value);
            }
            else if (list_k.Count > 0)
            {
                this.list_k[list_k.Count - 1] = value;
            }


            // Widens the cached view range to include the new value, changing at most one side.
            if (TC_viewMax < value)
            {
                this.TC_viewMax = value;
            }
            else if (TC_viewMin > value)
            {
                this.TC_viewMin = value;
            }
        }

        
        /// <summary>
        /// Moves only the end point of the last segment to the newest value and keeps its X, so a
        /// tick update avoids rebuilding the whole path. It needs at least one segment, meaning
        /// DrawData drew two or more points.
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            double scaleMax = TC_scaleMax;
            double scaleMin = TC_scaleMin;

            if (this.Tech_Canvas.Children.Count < 1 || TotalBarCount < 1 || scaleMax < scaleMin) { return; }

            if (myPathFigureCollection[0].Segments.Count < 1 || list_k.Count == 0) { return; }


            double unitHeight = this.UnitHeight;


            if (this.drawPath.Data != null)
            {
                double unitY = this.GetTechLineY(this.list_k.Last(), unitHeight);
                int indexDraw = myPathFigureCollection[0].Segments.Count - 1;
                double startX = ((LineSegment)myPathFigureCollection[0].Segments.Last()).Point.X;

                myPathFigureCollection[0].Segments[indexDraw] = new LineSegment(
                    new Point(startX, unitY),
                    true);
            }

            // Called without an index, so the scale tag shows the newest value.
            this.showScaleItem();
        }


        private void DrawData()
        {
            // Rebuilds the figure from list_k starting at ViewBarIndex, one point per bar. It
            // stops at the window size, at the end of list_k, or at a negative start index.
            this.myPathFigure.Segments.Clear();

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

            for (int k = idx, i = 0; i < viewBarCount && k < list_k.Count; k++, i++)
            {
                if (k < 0)
                    break;


                // Centers each point in its bar slot; with BarWidth 8, bars 0 and 1 land at x 4
                // and 12.
                unitX = i * BarWidth + dif;

                unitY = GetTechLineY(list_k[k], unitHeight);

                //1.計算起始位置
                if (i == 0)
                {
                    // The first point becomes the start point rather than a segment, so the
                    // segment count is one less than the point count.
                    myPathFigure.StartPoint = new Point(unitX, unitY);
                }
                else
                {
                    LineSegment segment = new LineSegment(new Point(unitX, unitY), true);
                    myPathFigure.Segments.Add(segment);
                }
            }


            this.showScaleItem(viewBarCount);


        }



        public override System.Collections.Generic.List<InfoItem> TC_GetInfoItemList()
        {
            System.Collections.Generic.List<InfoItem> infoItemList = new System.Collections.Generic.List<InfoItem>() { 
                infoItem1 
            };
            return infoItemList;
        }

         public override System.Collections.Generic.List<ParamControl> TC_ShowSettingItem()
        {
            return new List<ParamControl>(){
                SettingBindingInteger(m_MTM, Func.GetResource("TechLine.Avg.k01", "Period").ToString(), 1, int.MaxValue), 
                SettingBindingColor(drawPath, Func.GetResource("TechLine.Avg.k02", "Color").ToString()),
                SettingBindingBoolean(isShowPriceTag, Func.GetResource("TechLine.Avg.k06", "ShowItem").ToString())
            };
        }


        /// <summary>
        /// Shows the value under the hovered bar. An index inside the bar range but past the end of
        /// list_k leaves the previous text in place instead of clearing it.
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
