/*
 * Draws one column per visible bar from a per-bar series chosen by m_Voltype: mode 1 uses the
 * bar's UnchVolume, mode 2 uses PutOI/CallOI − 1 and mode 3 uses PutVol/CallVol − 1.
 * TC_SetTechData rebuilds list_k and the view range, and TC_SetRealTimeData keeps its last entry
 * current. TC_DrawTech and DrawData turn the visible slice of list_k into figures on three paths
 * (Par, Up, Dn). In mode 1 the path follows the bar's open versus close; in modes 2 and 3 it
 * follows the value's sign. m_ktype picks filled or outline-only columns, and TC_ShowInfo colours
 * the info entry by the same rules as the columns.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using static I4Framework.Define;
using static I4Framework.Func;

namespace TechLine.Components
{
    public class OptVol : BaseControl
    {
        public OptVol()
        {
            // Each path ignores hit testing, so mouse input on the chart passes through the
            // columns. Each path is bound once to its own geometry, and later redraws only edit
            // that geometry's Figures.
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

            Tech_Canvas.Children.Add(drawPathPar);
            Tech_Canvas.Children.Add(drawPathUp);
            Tech_Canvas.Children.Add(drawPathDn);
        }

        /// <summary>
        /// Holds the bar type whose fill was last applied, so DrawData redoes the fills only when
        /// m_ktype has changed, such as after the settings combo box edits it.
        /// </summary>
        private int m_oldtype;
        /// <summary>
        /// Starts at -1 to mean "not set yet", so only the first parameter string can set it, and
        /// later strings leave a user's choice in place.
        /// </summary>
        private BaseProperty<int> m_ktype = new BaseProperty<int>(-1);
        private int m_Voltype = 0;
        private int m_count = 0;
        private InfoItem infoItem2 = new InfoItem();
        private Path drawPath1 = new Path();
        private Path drawPathPar = new Path();
        private Path drawPathUp = new Path();
        private Path drawPathDn = new Path();
        private PathGeometry myPathGeometryPar = new PathGeometry();
        private PathGeometry myPathGeometryUp = new PathGeometry();
        private PathGeometry myPathGeometryDn = new PathGeometry();

        /// <summary>
        /// Holds one value per bar, in bar order, so list_k[i] matches GetBarData(i) and draw and
        /// info code can index both with the same number.
        /// </summary>
        private List<double> list_k = new List<double>();

        public override void TC_SetComponent(string param)
        {
            Brush upColor = Brushes.White;
            Brush dnColor = Brushes.Red;
            Brush parColor = Brushes.Green;

            // The parameter must have at least five comma-separated fields in the order
            // TC_GetParameter writes them: up, down and par colours, bar type, then mode. With
            // fewer fields it is ignored.
            if (param != "")
            {
                var arr = param.Split(',');
                if (arr.Length > 4)
                {
                    var brushConverter = new BrushConverter();
                    // If a field fails to convert, the fields before it keep their new values and
                    // the rest keep their old ones, and the error is only logged.
                    try
                    {
                        upColor = (Brush)brushConverter.ConvertFromString(arr[0]);
                        dnColor = (Brush)brushConverter.ConvertFromString(arr[1]);
                        parColor = (Brush)brushConverter.ConvertFromString(arr[2]);
                        if (m_ktype.Value < 0)
                            m_ktype.Value = int.Parse(arr[3]);
                        m_Voltype = int.Parse(arr[4]);
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(
                        LogStatus.LOG_DEBUG,
                        this,
                        ex.StackTrace);
                    }

                }
            }

            if (m_Voltype == 1)
            {
                infoItem2.text_title.Text = GetResource("InfoItem.k11", "UnchVolume").ToString();
                // UnchVolume values are shown with no decimal places.
                DecimalCnt = 0;
            }
            else if (m_Voltype == 2)
            {
                infoItem2.text_title.Text = GetResource("InfoItem.k12", "OI").ToString();
                TC_TechName = "P/C OI";
            }
            else if (m_Voltype == 3)
            {
                infoItem2.text_title.Text = GetResource("InfoItem.k13", "Volume").ToString();
                TC_TechName = "P/C Volume";
            }

            infoItem2.SetPathColorBinding(drawPath1);

            // With no bar type from the parameter, m_oldtype is used, which is 0 unless a draw has
            // already changed it, so a new instance draws filled columns.
            if (m_ktype.Value < 0)
                m_ktype.Value = m_oldtype;

            SetGlobalBinding(drawPathPar, Path.StrokeProperty, GlobalSettingKey.ChartParColor);
            SetGlobalBinding(drawPathUp, Path.StrokeProperty, GlobalSettingKey.ChartUpColor);
            SetGlobalBinding(drawPathDn, Path.StrokeProperty, GlobalSettingKey.ChartDnColor);

            // Bar type 0 fills the columns with the same global colours as their outlines; any
            // other type leaves them transparent, so only the outlines show.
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

        public override string TC_GetParameter()
        {
            // Writes the five fields in the order TC_SetComponent reads them, so the string can be
            // fed back to restore the component.
            return string.Format(
                "{0},{1},{2},{3},{4}",
                drawPathPar.Stroke,
                drawPathUp.Stroke,
                drawPathDn.Stroke,
                m_ktype.Value,
                m_Voltype);
        }

        //저장된 정보를 기반으로 분석 프로세스를 통해 차트에 그리기위한 수치로 변화
        public override void TC_SetTechData(bool refreshData)
        {
            //기준 데이터 등록
            if (TotalBarCount == 0) return;

            // The series is rebuilt only on request; when refreshData is false, only the view
            // range below is recomputed from the existing list_k.
            if (refreshData)
            {
                list_k.Clear();

                for (var i = 0; i < TotalBarCount; i++)
                {
                    if (i < 0) continue;
                    switch (m_Voltype)
                    {
                        case 1:
                            list_k.Add(GetBarData(i).UnchVolume);
                            break;
                        case 2:
                            // A bar with CallOI of 0 gets 0 instead of a division by zero. For
                            // example, PutOI 150 and CallOI 100 give 0.5, while PutOI 80 and
                            // CallOI 100 give −0.2.
                            if (GetBarData(i).CallOI > 0)
                                list_k.Add((double)GetBarData(i).PutOI / GetBarData(i).CallOI - 1);
                            else
                                list_k.Add(0);
                            break;
                        case 3:
                            if (GetBarData(i).CallVol > 0)
                                list_k.Add((double)GetBarData(i).PutVol / GetBarData(i).CallVol - 1);
                            else
                                list_k.Add(0);
                            break;
                    }
                }
            }

            // Both limits start at 0, so the range always includes zero: the maximum is never
            // negative, and in modes 2 and 3 the minimum is never positive.
            TC_viewMax = 0;
            TC_viewMin = 0;

            if (list_k.Count > ViewBarIndex)
            {
                // The scan covers bars ViewBarIndex to ViewBarIndex + ViewBarCount − 1. For
                // example, index 100 and count 50 cover bars 100 to 149, cut short at the end of
                // the data.
                var end = ViewBarCount + ViewBarIndex;

                for (var i = ViewBarIndex; i < TotalBarCount && i < end; i++)
                {
                    if (i < 0 || i >= list_k.Count) continue;
                    if (TC_viewMax < list_k[i])
                        TC_viewMax = list_k[i];
                }

                // Mode 1 keeps a minimum of 0, since its columns only grow up from the baseline.
                // The ratio modes also need the lowest negative value.
                if (m_Voltype != 1)
                {
                    for (var i = ViewBarIndex; i < TotalBarCount && i < end; i++)
                    {
                        if (i < 0 || i >= list_k.Count) continue;
                        if (TC_viewMin > list_k[i])
                            TC_viewMin = list_k[i];
                    }

                    if (TC_viewMin > 0) TC_viewMin = 0;
                }
            }
        }

        //분석 데이터를 실제 차트에 그림
        public override void TC_DrawTech()
        {
            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();

            // When both limits are 0, every visible value is 0 and there is no scale to draw
            // against, so the figures just cleared stay empty.
            if (TC_viewMax == 0 && TC_viewMin == 0) return;
            m_count = ViewBarCount;
            if (m_count == 0) return;
            // The geometries were cleared just above, so DrawData is told not to clear them again.
            DrawData(false);
        }

        //차트뷰를 초기화
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            myPathGeometryPar.Clear();
            myPathGeometryUp.Clear();
            myPathGeometryDn.Clear();
        }

        /// <summary>
        /// Callers other than TC_DrawTech use the default and get a full clear and redraw of the
        /// visible bars.
        /// </summary>
        private void DrawData(bool clearView = true)
        {
            if (clearView)
            {
                myPathGeometryPar.Clear();
                myPathGeometryUp.Clear();
                myPathGeometryDn.Clear();
            }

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

            // A value is multiplied by UnitHeight to get its height in pixels.
            var canvasHeight = UnitHeight;

            if (Tech_Canvas.ActualHeight <= 0 || canvasHeight <= 0)
                return;

            var height = Tech_Canvas.Height; //캔버스 높이

            var min = Math.Abs(TC_scaleMax);

            // Each column is the bar slot minus a gap on both sides, with a floor of 0.5. For
            // example, BarWidth 6 and BarGap 1 give 4, while BarWidth 1 and BarGap 1 would give −1
            // and are clamped to 0.5.
            var columnWidth = BarWidth - (2 * BarGap);
            if (columnWidth < 0.5)
                columnWidth = 0.5;

            var vol = new double();
            // i is the slot on screen, which sets the x position BarWidth * i, and idx is the bar
            // number in the data. The loop stops at the first idx with no bar or no list_k entry.
            int idx = ViewBarIndex;
            for (var i = 0; i < m_count; i++)
            {
                if (idx < 0 || idx > TotalBarCount - 1 || idx >= list_k.Count)
                    break;

                var kData = GetBarData(idx);
                vol = list_k[idx];

                if (m_Voltype == 1)
                {
                    // Bars with zero volume draw nothing in mode 1. Non-zero volumes stand on the
                    // canvas bottom, coloured by whether the bar closed above, below or at its
                    // open.
                    if (vol > 0)
                    {
                        if (kData.Open == kData.Close)
                        {
                            myPathGeometryPar.Figures.Add(creatVolume(
                                columnWidth, canvasHeight * vol, BarWidth * i, height));
                        }
                        else if (kData.Open < kData.Close)
                        {
                            myPathGeometryUp.Figures.Add(creatVolume(
                                columnWidth, canvasHeight * vol, BarWidth * i, height));
                        }
                        else if (kData.Open > kData.Close)
                        {
                            myPathGeometryDn.Figures.Add(creatVolume(
                                columnWidth, canvasHeight * vol, BarWidth * i, height));
                        }
                    }
                }
                else
                {
                    // In the ratio modes the baseline for zero sits at UnitHeight * TC_scaleMax.
                    // Positive values rise above it on the up path, negative ones drop below it on
                    // the down path, and zero draws a flat figure on the par path.
                    if (vol == 0)    //가격 및, 오브젝트 모두 변화 없이 동일한 경우
                    {
                        myPathGeometryPar.Figures.Add(creatColumnar(
                            columnWidth, canvasHeight * TC_scaleMax, BarWidth * i, canvasHeight * vol));
                    }
                    else if (0 < vol)
                    {
                        myPathGeometryUp.Figures.Add(creatColumnar(
                            columnWidth, canvasHeight * TC_scaleMax, BarWidth * i, canvasHeight * vol));
                    }
                    else if (0 > vol)
                    {
                        myPathGeometryDn.Figures.Add(creatColumnar(
                            columnWidth, canvasHeight * TC_scaleMax, BarWidth * i, canvasHeight * vol));
                    }
                }

                idx++;
            }
        }

        /// <summary>
        /// Draws the top edge at dy − height. The sides and bottom are added only when the column
        /// is taller than one pixel, so very small volumes still show as a horizontal line.
        /// </summary>
        private PathFigure creatVolume(double width, double height, double dx, double dy)
        {
            var pfigure = new PathFigure();
            pfigure.StartPoint = new System.Windows.Point(dx, dy - height);
            pfigure.Segments.Add(new LineSegment(new System.Windows.Point(dx + width, dy - height), true));

            if (height > 1)
            {
                pfigure.Segments.Add(new LineSegment(new System.Windows.Point(dx + width, dy), true));
                pfigure.Segments.Add(new LineSegment(new System.Windows.Point(dx, dy), true));
                pfigure.IsClosed = true;
            }
            return pfigure;
        }

        /// <summary>
        /// Starts at the baseline dh and moves to the value's level without a stroke, so the left
        /// edge is not stroked. It then strokes the top and right edges and closes back along the
        /// baseline. A negative dy places the column below the baseline.
        /// </summary>
        private PathFigure creatColumnar(double dwidth, double dh, double dx, double dy)
        {
            var pfigure = new PathFigure();
            pfigure.StartPoint = new System.Windows.Point(dx, dh);
            pfigure.Segments.Add(new LineSegment(new System.Windows.Point(dx, dh - dy), false));
            pfigure.Segments.Add(new LineSegment(new System.Windows.Point(dx + dwidth, dh - dy), true));
            pfigure.Segments.Add(new LineSegment(new System.Windows.Point(dx + dwidth, dh), true));
            pfigure.IsClosed = true;
            return pfigure;
        }

        public override void TC_SetRealTimeData(bool isAdd = false)
        {
            if (TotalBarCount == 0) return;
            var data = GetLastBarData();

            switch (m_Voltype)
            {
                case 1:
                    // isAdd means a new bar has opened and gets a new entry; otherwise the forming
                    // last bar's entry is overwritten.
                    if (isAdd)
                        list_k.Add(data.UnchVolume);
                    else if (list_k.Count > 0)
                        list_k[list_k.Count - 1] = data.UnchVolume;
                    break;
                case 2:
                    // With a CallOI of 0, a new bar gets 0, but an update leaves the last entry as
                    // it was.
                    if (data.CallOI > 0)
                    {
                        if (isAdd)
                            list_k.Add((double)data.PutOI / data.CallOI - 1);
                        else if (list_k.Count > 0)
                            list_k[list_k.Count - 1] = (double)data.PutOI / data.CallOI - 1;
                    }
                    else if (isAdd) list_k.Add(0);
                    break;
                case 3:
                    if (data.CallVol > 0)
                    {
                        if (isAdd) list_k.Add((double)data.PutVol / data.CallVol - 1);
                        else if (list_k.Count > 0) list_k[list_k.Count - 1] = (double)data.PutVol / data.CallVol - 1;
                    }
                    else if (isAdd) list_k.Add(0);
                    break;
            }
            // Only the maximum is widened for the live value; the minimum waits for the next
            // TC_SetTechData.
            if (list_k.Count > 0 && TC_viewMax < list_k.Last())
                TC_viewMax = list_k.Last();
        }

        public override void TC_RedrawLastBar()
        {
            // Skips the redraw until the canvas has children and there is at least one bar, then
            // redraws all visible bars, not only the last.
            if (Tech_Canvas.Children.Count < 1 || TotalBarCount < 1) return;
            DrawData();
        }

        /// <summary>
        /// The combo box edits m_ktype directly, and the new fill mode is applied on the next
        /// DrawData.
        /// </summary>
        public override List<ParamControl> TC_ShowSettingItem()
        {
            //환경 설정 창에 노출될 항목 정의
            return new List<ParamControl>()
            {
                SettingBindingBrush(GlobalSettingKey.ChartUpColor, GetResource("TechLine.Volume.k01", "Color").ToString()),
                SettingBindingBrush(GlobalSettingKey.ChartDnColor, GetResource("TechLine.Volume.k02","Color").ToString()),
                SettingBindingBrush(GlobalSettingKey.ChartParColor, GetResource("TechLine.Volume.k03", "Color").ToString()),
                SettingBindingComboBox(m_ktype, GetResource("TechLine.KBar.k01", "BarType").ToString(),
                    GetResource("TechLine.Volume.k06", " " /*차트타입*/).ToString())
            };
        }

        public override List<InfoItem> TC_GetInfoItemList()
        {
            return new List<InfoItem>() { infoItem2 };
        }

        public override void TC_ShowInfo(int idx)
        {
            //unchVol인 경우 양봉 음봉에 따라 색상이 변하도록 처리.
            //volume 인 경우 균형 price-unchange, 균형상태가 아닌 경우 increase, decrease에 따라 색상이 변하도록 처리
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }

            // The index must be inside both the bar data and list_k, since list_k can be shorter,
            // for example before the first TC_SetTechData.
            if (idx < TotalBarCount && idx >= 0 && idx < list_k.Count)
            {
                infoItem2.C0 = TransValueFormat(list_k[idx]);
                SetInfoitemColor(idx);
            }
            else
            {
                clearInfo();
            }
        }

        private void clearInfo()
        {
            infoItem2.C0 = "";

            // The date text is cleared only while the control takes hit testing.
            if (IsHitTestVisible)
                setDateInfo("", "");
        }

        /// <summary>
        /// drawPath1 was given to infoItem2.SetPathColorBinding in TC_SetComponent, so binding its
        /// stroke to a global colour is how the info entry gets the same colour as the bar's
        /// column.
        /// </summary>
        private void SetInfoitemColor(int idx)
        {
            var kData = GetBarData(idx);

            if (m_Voltype == 1)
            {
                if (kData.Open > kData.Close)
                {
                    SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartDnColor);
                    return;
                }
                else if (kData.Open < kData.Close)
                {
                    SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartUpColor);
                    return;
                }

                SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartParColor);
                return;
            }

            // The ratio modes colour by sign, as DrawData does: 0 is par, above 0 is up, below 0
            // is down.
            var val = list_k[idx];
            if (val == 0)    //가격 및, 오브젝트 모두 변화 없이 동일한 경우
            {
                SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartParColor);
            }
            else if (0 < val)
            {
                SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartUpColor);
            }
            else if (0 > val)
            {
                SetGlobalBinding(drawPath1, Path.StrokeProperty, GlobalSettingKey.ChartDnColor);
            }
        }
    }
}
