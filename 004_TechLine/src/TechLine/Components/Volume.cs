/*
 * Draws traded volume as one bar per visible candle. The bars are split across three paths so each
 * is coloured by whether its close rose, fell or stayed level against the previous bar's close.
 * TC_SetComponent reads the bar type and an optional single colour, then binds strokes and fills;
 * TC_SetTechData fixes the vertical range at 0 to MaxVolume. TC_DrawTech clears the three
 * geometries, and DrawData adds one figure per bar through creatVolume. Live updates only raise
 * the range in TC_SetRealTimeData and redraw every visible bar in TC_RedrawLastBar. m_ktype and
 * m_oldtype together track the bar type, so a type changed in settings resets the fills on the
 * next draw.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Components
{
    /// <summary>
    /// help to show the traded volume of each bar as a chart on the screen.
    /// </summary>

    public class Volume : BaseControl
    {
        /// <summary>
        /// only one volume component can be shown.
        /// </summary>
        public override bool TC_IsOnlyOne
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Bar type last applied to the fills; it starts at 0 and is also the fallback when no type
        /// was given.
        /// </summary>
        private int m_oldtype;

        /// <summary>
        /// display the volume value on the screen.
        /// </summary>
        private InfoItem infoItem2 = new InfoItem();     

        /// <summary>
        /// property for the defined object. 
        /// </summary>
        private Path drawPath1 = new Path();
        /// <summary>
        /// One path per colour group (unchanged, rising, falling closes), each holding many bar
        /// figures and ignoring hit tests.
        /// </summary>
        private Path drawPathPar = new Path();
        private Path drawPathUp = new Path();
        private Path drawPathDn = new Path();
        private PathGeometry myPathGeometryPar = new PathGeometry();
        private PathGeometry myPathGeometryUp = new PathGeometry();
        private PathGeometry myPathGeometryDn = new PathGeometry();
        /// <summary>
        /// Visible bar count stored by TC_DrawTech and reused by DrawData, showScaleItem and later
        /// TC_RedrawLastBar calls.
        /// </summary>
        private int m_count;

        /// <summary>
        /// object of Volume 
        /// </summary>
        public Volume()
        {
            infoItem2.text_title.Text = Func.GetResource("InfoItem.k05", "Volume").ToString();  
            infoItem2.line_type = 1;

            drawPathPar.StrokeThickness = 1;
            drawPathUp.StrokeThickness = 1;
            drawPathDn.StrokeThickness = 1;
            drawPathPar.IsHitTestVisible = false;
            drawPathUp.IsHitTestVisible = false;
            drawPathDn.IsHitTestVisible = false;
            drawPathPar.Data = myPathGeometryPar;
            drawPathUp.Data = myPathGeometryUp;
            drawPathDn.Data = myPathGeometryDn;
            // The three paths are added once; drawing only changes their geometries.
            Tech_Canvas.Children.Add(drawPathPar);
            Tech_Canvas.Children.Add(drawPathUp);
            Tech_Canvas.Children.Add(drawPathDn);
        }


        /// <summary>
        /// helps to defined the display color of the items. 
        /// </summary>
        /// <param name="param"></param>
        public override void TC_SetComponent(string param)
        {
            // Fields are read by position: a fourth field sets the bar type and a fifth sets one
            // colour for all three paths. At least three fields must be present before either is
            // looked at.
            Brush standard = Brushes.White;
            bool IsCustomColor = false;
            if (param != "")
            {
                string[] st1 = param.Split(',');
                if (st1.Length > 2)
                {                    
                    BrushConverter brushConverter = new BrushConverter();
                    try
                    {
                        if (st1.Length > 3)
                        {
                            // The type from the string is used only while m_ktype still holds its
                            // -1 default, so a type already set, such as one from settings, is
                            // kept.
                            if (m_ktype.Value < 0)
                                m_ktype.Value = int.Parse(st1[3]);
                            if (st1.Length > 4)
                            {
                                standard = brushConverter.ConvertFromString(st1[4]) as Brush;
                                IsCustomColor = true;
                            }
                                
                        }
                                               
                    }
                    catch (Exception err)
                    {
                        // A failed type parse also skips the colour, leaving the fallback below
                        // and global colours; a failed colour keeps IsCustomColor false.
                        Func.SystemLogger(Define.LogStatus.ERROR, this, err.StackTrace);
                    }
                }
            }

            // drawPath1 is never placed on the canvas; it only carries the stroke that the info
            // item's colour follows, and SetInfoitemColor rebinds it for each hovered bar.
            infoItem2.SetPathColorBinding(drawPath1);
            DecimalCnt = 0;

            // Still -1 means no type was given, so m_oldtype is used, which is 0 (filled bars) on
            // first use.
            if (m_ktype.Value < 0)
                m_ktype.Value = m_oldtype;

            // A custom colour sets stroke and fill on all three paths, so rising and falling bars
            // look alike; DrawData still makes the fills transparent if the type differs from
            // m_oldtype.
            if (IsCustomColor)
            {
                drawPathPar.Stroke = standard;
                drawPathPar.Fill = standard;
                drawPathDn.Stroke = standard;
                drawPathDn.Fill = standard;
                drawPathUp.Stroke = standard;
                drawPathUp.Fill = standard;
            }
            else
            {
                SetGlobalBinding(drawPathPar, Path.StrokeProperty, GlobalSettingKey.ChartParColor);
                SetGlobalBinding(drawPathUp, Path.StrokeProperty, GlobalSettingKey.ChartUpColor);
                SetGlobalBinding(drawPathDn, Path.StrokeProperty, GlobalSettingKey.ChartDnColor);

                // Type 0 means filled bars; any other type leaves only outlines.
                if (m_ktype.Value == 0)
                {
                    SetGlobalBinding(drawPathPar, Path.FillProperty, GlobalSettingKey.ChartParColor);
                    SetGlobalBinding(drawPathUp, Path.FillProperty, GlobalSettingKey.ChartUpColor);
                    SetGlobalBinding(drawPathDn, Path.FillProperty, GlobalSettingKey.ChartDnColor);
                }
                else
                {
                    drawPathPar.Fill = Brushes.Transparent;
                    drawPathUp.Fill = Brushes.Transparent;
                    drawPathDn.Fill = Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// return the modified string.
        /// </summary>
        /// <returns></returns>
        public override string TC_GetParameter()
        {                
            // Writes the three stroke colours and the type; TC_SetComponent reads the type back
            // from the fourth field and does not read the first three.
            return string.Format("{0},{1},{2},{3}", drawPathPar.Stroke, drawPathUp.Stroke, drawPathDn.Stroke, m_ktype.Value);
        }

        /// <summary>
        /// helps to define the maximum value for the volums along with the minimum.
        /// </summary>
        /// <param name="refreshData"></param>
        public override void TC_SetTechData(bool refreshData)
        {
            // The range is reset to 0..MaxVolume on every call, whatever refreshData says.
            TC_viewMax = MaxVolume;            
            TC_viewMin = 0;          
        }

        /// <summary>
        /// helps to draw the Volume on the screen.
        /// </summary>
        public override void TC_DrawTech()
        {
            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();
            // A 0..0 range means there is no volume, so the cleared geometries stay empty.
            if (TC_viewMax == 0 && TC_viewMin == 0) return;
            m_count = ViewBarCount;
            if (m_count == 0) return;
            // false because the geometries were just cleared above.
            DrawData(false);
        }

        /// <summary>
        /// clear the graphics of the drawing.
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();
        }

        /// <summary>
        /// helps to draw the graph for Volume.
        /// </summary>
        /// <param name="clearView"></param>
        private void DrawData(bool clearView = true)
        {
            if (clearView)
            {
                myPathGeometryPar.Clear();
                myPathGeometryUp.Clear();
                myPathGeometryDn.Clear();
            }
                
            // Applies a bar type changed since the last draw; updating m_oldtype makes this run
            // once per change.
            if (m_oldtype != m_ktype.Value)
            {
                m_oldtype = m_ktype.Value;
                if (m_ktype.Value == 0)
                {
                    SetGlobalBinding(drawPathPar, Path.FillProperty, GlobalSettingKey.ChartParColor);
                    SetGlobalBinding(drawPathUp, Path.FillProperty, GlobalSettingKey.ChartUpColor);
                    SetGlobalBinding(drawPathDn, Path.FillProperty, GlobalSettingKey.ChartDnColor);
                }
                else
                {
                    drawPathPar.Fill = Brushes.Transparent;
                    drawPathUp.Fill = Brushes.Transparent;
                    drawPathDn.Fill = Brushes.Transparent;
                }
            }

            double uh = UnitHeight;
            // Nothing is drawn before the canvas has a real height or while UnitHeight is not
            // positive.
            if (Tech_Canvas.ActualHeight <= 0 || uh <= 0) return;
            // Bars stand on the canvas's bottom edge.
            double dW = Tech_Canvas.Height;
            // The bar leaves BarGap on both sides, with a minimum of 0.5; BarWidth 8 and BarGap 1
            // give 6.
            double width = BarWidth - BarGap * 2;
            if (width < 0.5)
                width = 0.5;
            double tmpVolume = 0;

            int drawIdx = ViewBarIndex;
            // Screen slot i maps to data bar ViewBarIndex+i, and the loop stops once that leaves
            // the data.
            for (int i = 0; i < m_count; i++)
            {
                if (drawIdx < 0 || drawIdx > TotalBarCount - 1)
                    break;
                KData srcData = GetBarData(drawIdx);
                // Height is volume times UnitHeight and x is the slot's left edge: UnitHeight
                // 0.01, volume 5000 and slot 3 with BarWidth 8 give a bar 50 high starting at x
                // 24.
                tmpVolume = srcData.Volume;
                // Zero or negative volume adds no figure, but its slot still advances.
                if (tmpVolume > 0)
                {
                    // The first bar in the data has no previous close and is always drawn in the
                    // unchanged group.
                    if (drawIdx - 1 >= 0)
                    {
                        KData srcData1 = GetBarData(drawIdx - 1);

                        if (srcData.Close == srcData1.Close)
                            myPathGeometryPar.Figures.Add(creatVolume(width, uh * tmpVolume, BarWidth * i, dW));
                        else if (srcData1.Close < srcData.Close)
                            myPathGeometryUp.Figures.Add(creatVolume(width, uh * tmpVolume, BarWidth * i, dW));
                        else if (srcData1.Close > srcData.Close)
                            myPathGeometryDn.Figures.Add(creatVolume(width, uh * tmpVolume, BarWidth * i, dW));
                    }
                    else
                    {
                        myPathGeometryPar.Figures.Add(creatVolume(width, uh * tmpVolume, BarWidth * i, dW));
                    }
                }
                drawIdx++;
            }
            // The scale tag is refreshed after every draw.
            showScaleItem();
        }



        /// <summary>
        /// help to define the volume bar figure. 
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <returns></returns>
        private PathFigure creatVolume(double width, double height, double dx, double dy)
        {
            PathFigure figure1 = new PathFigure();
            // dy is the baseline, so the figure starts at the bar's top-left corner, height above
            // it.
            figure1.StartPoint = new Point(dx, dy - height);
            figure1.Segments.Add(new LineSegment(new Point(dx + width, dy - height), true));
            // Bars 1 unit high or less get only the top edge, a single horizontal line; taller
            // bars close into a rectangle.
            if (height > 1)
            {
                figure1.Segments.Add(new LineSegment(new Point(dx + width, dy), true));
                figure1.Segments.Add(new LineSegment(new Point(dx, dy), true));
                figure1.IsClosed = true;
            }
            return figure1;
        }

        /// <summary>
        /// show the last volume and its color on the main scale. 
        /// </summary>
        private void showScaleItem()
        {
            // Shown only in a trend container after a draw with visible bars; the value is always
            // the newest bar in the data, not the last visible one.
            if (TC_Container == ContainerType.trend && m_count > 0)
            {
                Dictionary<string, string> items = new Dictionary<string, string>();
                KData srcData = GetLastBarData();                
                items.Add("value", srcData.Volume.ToString());

                // This colour compares the newest bar's open with its close, unlike the bars,
                // which compare with the previous close: open above close gives Green, below gives
                // Red, equal gives Gray.
                if (srcData.Open > srcData.Close)
                    items.Add("color", "Green");
                else if (srcData.Open < srcData.Close)
                    items.Add("color", "Red");
                else
                    items.Add("color", "Gray");

                // The tag goes to the main chart's scale for this row and is skipped when that
                // scale is null.
                BaseScale scale = TC_mainCtrl.TC_GetMainScale(TC_row);
                if (scale != null) scale.TC_DrawItem(items);
            }
        }

        /// <summary>
        /// action to update the graph display in real time.
        /// </summary>
        /// <param name="isAdd"></param>
        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount == 0) return;
            // Only raises the top of the range, for new and updated bars alike; TC_SetTechData is
            // what resets it.
            if (TC_viewMax < MaxVolume)
                TC_viewMax = MaxVolume;
        }

        /// <summary>
        /// helps to draw the last frame in the current graph. 
        /// </summary>
        public override void TC_RedrawLastBar()
        {
            // Redraws all visible bars, clearing first, with the m_count from the last
            // TC_DrawTech.
            if (Tech_Canvas.Children.Count < 1 ||
                TotalBarCount < 1) return;
            
            DrawData();          
        }

        /// <summary>
        /// return the list of variables for the configuration like color and bar type. 
        /// </summary>
        /// <returns></returns>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            List<ParamControl> res = new List<ParamControl>();
            // The three colour settings edit the global chart colour keys these paths bind to when
            // no custom colour is set.
            res.Add(SettingBindingBrush(GlobalSettingKey.ChartUpColor, Func.GetResource("TechLine.Volume.k01", "Color").ToString()));
            res.Add(SettingBindingBrush(GlobalSettingKey.ChartDnColor, Func.GetResource("TechLine.Volume.k02", "Color").ToString()));
            res.Add(SettingBindingBrush(GlobalSettingKey.ChartParColor, Func.GetResource("TechLine.Volume.k03", "Color").ToString()));
            // The bar type combo edits m_ktype, which DrawData applies on the next draw.
            res.Add(SettingBindingComboBox(m_ktype, Func.GetResource("TechLine.KBar.k01", "BarType").ToString(), Func.GetResource("TechLine.Volume.k06","").ToString()));

            return res;
        }

        /// <summary>
        /// return the list for the defined items. 
        /// </summary>
        /// <returns></returns>
        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem> { infoItem2 };
        }


        /// <summary>
        /// action for the mouse hover event. 
        /// </summary>
        /// <param name="idx"></param>
        public override void TC_ShowInfo(int idx)
        {
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            // For a bar in range, shows its volume and colours the info item like that bar; any
            // other index clears the text.
            if (idx < TotalBarCount && idx >= 0)
            {

                KData srcData = GetBarData(idx);
                #region 要顯示數值
                infoItem2.C0 = srcData.Volume.ToString();
                SetInfoitemColor(idx);
                #endregion
            }
            else
                clearInfo();
        }


        /// <summary>
        /// Date text is cleared only when the control takes hit tests.
        /// </summary>
        private void clearInfo()
        {
            infoItem2.C0 = "";
            if (this.IsHitTestVisible)
                setDateInfo("", "");
        }

        /// <summary>
        /// Same rule as the bars: falling, rising or level close against the previous bar, and
        /// level for the first bar.
        /// </summary>
        private void SetInfoitemColor(int idx)
        {
            KData srcData = GetBarData(idx);
            if (idx - 1 >= 0)
            {
                KData srcData1 = GetBarData(idx - 1);

                if (srcData1.Close > srcData.Close)
                {
                    SetGlobalBinding(drawPath1,Path.StrokeProperty, GlobalSettingKey.ChartDnColor);
                }
                else if (srcData1.Close < srcData.Close)
                {
                    SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartUpColor);
                }
                else                
                {
                    SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartParColor);
                }
            }
            else            
            {
                SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartParColor);
            }    
        }

        /// <summary>
        /// bar type of the volume chart (0 = filled). 
        /// </summary>
        private BaseProperty<int> m_ktype = new BaseProperty<int>(-1);

    }
}
