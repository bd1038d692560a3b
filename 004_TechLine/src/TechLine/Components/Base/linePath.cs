/*
 * A user-drawn line on a chart row, anchored by bar index and price so it can be redrawn after
 * scrolling, rescaling or reloading data. creatCustLine snaps the press point to a bar centre and
 * records the start price, date and time. mouseMove snaps the cursor and lets the BaseDrawLine
 * drag the shape, and finishDraw records the end. reDrawPath and RestorePath map indices and
 * prices back to pixels using the parent's bar width, view index and scale, and re-find bar
 * indices from the stored dates and times whenever the full data list changes length. The shape
 * comes from a BaseDrawLine chosen by m_lineType, which RestorePath can load by reflection;
 * saveStatus writes the state as one comma-separated line.
 */
using System;
using System.Linq;

using System.Windows.Shapes;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using TechLine.DrawLine;
using TechLine.Controller;
using System.Reflection;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 自訂線類別
    /// </summary>
    public class linePath
    {
        //that line file name
        public string m_stkid;
        /// <summary>
        /// Taken from the parent control's ToString() and written out by saveStatus.
        /// </summary>
        public string m_name;

        /// <summary>
        /// 自訂線類別
        /// </summary>
        public int m_type = 0;

        /// <summary>
        /// 自訂線樣式
        /// </summary>
        public int m_lineType;

        public int m_lineWidth;

        /// <summary>
        /// 副圖值
        /// </summary>
        public int m_row;

        /// <summary>
        /// 開始
        /// </summary>
        public int m_stIndex;

        /// <summary>
        /// 結束
        /// </summary>
        public int m_endIndex;
        /// <summary>
        /// Prices at the two ends, derived from the pixel Y and the row's scale at the moment of
        /// drawing.
        /// </summary>
        public double m_stPrice;
        public double m_endPrice;
        /// <summary>
        /// Pixel offset of each point within its bar. The start offset is computed after snapping,
        /// so it equals BarWidth / 2; the end offset uses the raw press X.
        /// </summary>
        public double m_offsetX1;
        public double m_offsetX2;

        /// <summary>
        /// 寬
        /// </summary>
        public double m_width;

        /// <summary>
        /// 高
        /// </summary>
        public double m_height;

        /// <summary>
        /// 最高
        /// </summary>
        public double m_max;
        public double m_min;
        /// <summary>
        /// Diagonal of the primary screen, passed to the drawing class as a length; for example
        /// 1920 by 1080 gives about 2203.
        /// </summary>
        public double m_length;
        /// <summary>
        /// Date and time of the start and end bars; the indices are looked up again from these
        /// after the data list changes.
        /// </summary>
        public string StartTime { get; set; }
        public int StartDate { get; set; }
        public string EndTime { get; set; }
        public int EndDate { get; set; }

        /// <summary>
        /// 主技術圖
        /// </summary>
        private BaseControl m_parent;

        public BaseControl TC_parent
        {
            get
            {
                return m_parent;
            }
        }

        /// <summary>
        /// 開始點
        /// </summary>
        public Point startPoint;

        /// <summary>
        /// 結束點
        /// </summary>
        public Point endPoint;

        public SolidColorBrush m_lineColor;

        /// <summary>
        /// path
        /// </summary>
        public Path drawPath;

        private BaseDrawLine drawLine;

        public TechLine.Controller.MultiMainControl mainCtrl;
        /// <summary>
        /// Static, so it is fetched once and shared by every line. A Transparent value means the
        /// user chose no colour, and the parent's DrawLineColor is used instead.
        /// </summary>
        static BaseProperty<Brush> m_darwLine;

        /// <summary>
        /// Data count at the last index lookup. It starts at 0, so the first redraw against a
        /// non-empty list always searches.
        /// </summary>
        private int Allidx;

        public Brush Stroke
        {
            get
            {
                return drawPath.Stroke;
            }
            set
            {
                drawPath.Stroke = value;
            }
        }

        public double StrokeThickness
        {
            get
            {
                return drawPath.StrokeThickness;
            }
            set
            {
                drawPath.StrokeThickness = value;
            }
        }

        public linePath(BaseControl bctrl, MultiMainControl main)
        {
            m_parent = bctrl;

            this.m_name = bctrl.ToString();
            this.mainCtrl = main;

            if (m_darwLine == null)
            {
                m_darwLine = mainCtrl.TC_getGlobalBinding(GlobalSettingType.BrushProperty, GlobalSettingKey.DrawLineColor.ToString(), "Transparent") as BaseProperty<System.Windows.Media.Brush>;
            }

            drawPath = new Path();
            if (m_darwLine.Value != Brushes.Transparent)//如果使用者有指定顔色才是主顔色
            {
                drawPath.Stroke = m_darwLine.Value;
            }
            else
            {
                drawPath.Stroke = bctrl.DrawLineColor;
            }
            drawPath.StrokeThickness = bctrl.DrawLineWidth;

            m_lineType = bctrl.DrawLineType;
            // Size and scale are captured here; reDrawPath refreshes them from the parent on every
            // call.
            m_width = bctrl.Tech_Canvas.Width;
            m_height = bctrl.Tech_Canvas.Height;
            m_length = Math.Sqrt(Math.Pow(SystemParameters.PrimaryScreenWidth, 2) + Math.Pow(SystemParameters.PrimaryScreenHeight, 2));
            m_max = bctrl.TC_scaleMax;
            m_min = bctrl.TC_scaleMin;
            m_stkid = mainCtrl.TC_Symbol;
            m_type = bctrl.TimeType;
            m_row = bctrl.TC_row;
        }

        public bool RestorePath()
        {
            Point point1 = new Point();
            Point point2 = new Point();
            int idx = -1;
            // The search stops only when both indices are nonzero. A match at index 0, or no
            // match, leaves that index at 0.
            if (Allidx != mainCtrl.TC_DataList_All.Count())
            {
                m_stIndex = 0;
                m_endIndex = 0;
                Allidx = mainCtrl.TC_DataList_All.Count();
                foreach (KData a in mainCtrl.TC_DataList_All)
                {
                    idx++;
                    if (a.Date == StartDate && a.Time == StartTime)
                    {
                        m_stIndex = idx;
                    }
                    if (a.Date == EndDate && a.Time == EndTime)
                    {
                        m_endIndex = idx;
                    }
                    if (m_stIndex != 0 && m_endIndex != 0)
                        break;
                }
            }

            // Bar centre: for example, index 105, view index 100 and bar width 8 give 5 * 8 + 4 =
            // 44.
            point1.X = (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
            point2.X = (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2; ;

            // Higher prices map to smaller Y: for example, height 400, scale 110 to 90 and price
            // 100 give 20 * 10 = 200.
            point1.Y = (double)(m_height / (m_max - m_min) * (m_max - m_stPrice));
            point2.Y = (double)(m_height / (m_max - m_min) * (m_max - m_endPrice));

            // The controller's mapLine table is filled lazily on first need.
            if (mainCtrl.mapLine.Count == 0)
            {
                mainCtrl.GetmapLine();
            }

            if (this.mainCtrl.TC_DrawLineClass(m_lineType) == null)
            {
                if (mainCtrl.mapLine.ContainsKey(m_lineType))
                {
                    // The mapLine value is a dotted type name. Its first segment is loaded as the
                    // assembly, and the rejoined full string is the type name, so "A.B.C" loads
                    // assembly "A" and type "A.B.C".
                    string[] d = mainCtrl.mapLine[m_lineType].Split('.');
                    Assembly myDLL = Assembly.Load(d[0]);
                    Type myType = null;
                    string tmpName = d[0];
                    for (int i = 1; i < d.Length; i++)
                    {
                        tmpName += "." + d[i];
                    }
                    myType = myDLL.GetType(tmpName);
                    if (myType == null)
                    {
                        return false;
                    }
                    BaseDrawLine myDrawLine = Activator.CreateInstance(myType) as BaseDrawLine;

                    if (myDrawLine != null)
                    {
                        this.mainCtrl.TC_AddLineClass(m_lineType, myDrawLine);
                    }

                    this.mainCtrl.TC_DrawLineWidth = 2;
                }
            }

            // An identity transform discards any transform left by an earlier drag.
            MatrixTransform mt = new MatrixTransform();
            mt.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            drawPath.RenderTransform = mt;

            drawLine = m_parent.GetDrawLineClass(m_lineType);

            if (drawLine == null)
            {
                if (m_parent.TC_row != 0 || mainCtrl.TC_OrderCtrl == null)//目前主圖暂時只有這畫線功能
                {
                    return false;
                }

                if (drawLine == null)
                {
                    return false;
                }
            }

            PathGeometry tmpPathGem = new PathGeometry();

            // The figures are built at the start point, and reDrawPath then positions the shape
            // from both stored anchors.
            tmpPathGem.Figures = this.drawLine.TC_createCustLine(point1, m_width, m_height, m_length);

            this.drawPath.Data = tmpPathGem;
            this.reDrawPath();

            // The line is registered with the controller only after a successful restore; every
            // false return above leaves it unregistered.
            mainCtrl.TC_AddCustomLine(this);

            return true;
        }

        public bool SaveFileLine()
        {
            return true;
        }

        /// <summary>
        /// 開始製作路徑
        /// </summary>
        /// <param name="stPoint">開始點</param>
        /// <returns>是否製作成功</returns>
        public bool creatCustLine(Point stPoint)
        {
            // With no bars there is nothing to anchor to, so no line is started.
            if (mainCtrl.TC_DataList_All == null || mainCtrl.TC_DataList_All.Count == 0)
            {
                return false;
            }

            this.startPoint = stPoint;
            // Inverse of the Y mapping: for example, height 400, scale 110 to 90 and Y 100 give
            // 110 - 0.05 * 100 = 105.
            m_stPrice = m_max - (m_max - m_min) / m_height * this.startPoint.Y;
            // The bar under X is clamped to the last bar, then X is moved to that bar's centre.
            m_stIndex = (int)(startPoint.X / m_parent.BarWidth) + m_parent.ViewBarIndex;

            if (m_stIndex >= mainCtrl.TC_DataList_All.Count)
            {
                m_stIndex = mainCtrl.TC_DataList_All.Count - 1;
            }

            startPoint.X = (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
            m_offsetX1 = startPoint.X - (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth;
            StartDate = mainCtrl.TC_DataList_All[m_stIndex].Date;
            StartTime = mainCtrl.TC_DataList_All[m_stIndex].Time;

            MatrixTransform mt = new MatrixTransform();
            mt.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            drawPath.RenderTransform = mt;

            drawLine = m_parent.GetDrawLineClass(m_lineType);

            if (drawLine == null)
            {
                if (m_parent.TC_row != 0 || mainCtrl.TC_OrderCtrl == null)//目前主圖暂時只有這畫線功能
                {
                    return false;
                }

                if (drawLine == null)
                {
                    return false;
                }
            }

            PathGeometry tmpPathGem = new PathGeometry();
            tmpPathGem.Figures = this.drawLine.TC_createCustLine(this.startPoint, m_width, m_height, m_length);

            this.drawPath.Data = tmpPathGem;

            // Only line type 7 gets the handlers that change the cursor and remove the line on
            // click.
            if (m_lineType == 7)
            {
                this.drawPath.MouseEnter += new MouseEventHandler(drawPath_MouseEnter);
                this.drawPath.MouseLeftButtonUp += new MouseButtonEventHandler(drawPath_MouseLeftButtonUp);
            }

            return true;
        }

        void drawPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mainCtrl.TC_DrawCursorType == -9)
            {
                // With cursor type -9 a click removes the line from the controller and drops its
                // references. drawPath_MouseEnter then exits on the null mainCtrl, but mouseMove
                // or reDrawPath would throw.
                mainCtrl.TC_RemoveDrawLine(this);
                mainCtrl = null;
                drawPath = null;
                m_parent = null;
                drawLine = null;
            }
        }

        void drawPath_MouseEnter(object sender, MouseEventArgs e)
        {
            if (mainCtrl == null)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if (mainCtrl.TC_DrawCursorType == -9)
                {
                    // The cursor is built from the Eraser.cur image inside a 25 by 25 grid, with
                    // hotspot 0,0.
                    Image img = new Image();
                    img.Source = I4Framework.Func.GetBitmapImage(this, "Eraser.cur", true, true);
                    img.Width = 25;
                    img.Height = 25;
                    Grid grid = new Grid()
                    {
                        Children = { img }
                    };
                    drawPath.Cursor = I4Framework.Utilities.CursorHelper.CreateCursor(grid, 0, 0, 96, 96);
                }
            }
        }

        public void mouseMove(Point mPoint)
        {
            // Before creatCustLine succeeds drawLine is null, so moves are ignored.
            if (drawLine != null)
            {
                int endIndex = (int)(mPoint.X / m_parent.BarWidth) + m_parent.ViewBarIndex;

                if (endIndex >= mainCtrl.TC_DataList_All.Count)
                {
                    endIndex = mainCtrl.TC_DataList_All.Count - 1;
                }

                // Only X is snapped to the bar centre; Y is passed through to TC_dragMove
                // unchanged.
                mPoint.X = (endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;

                drawLine.TC_dragMove(mPoint, drawPath, this);
            }
        }

        public void finishDraw(Point ePoint)
        {
            this.endPoint = ePoint;
            m_endPrice = m_max - (m_max - m_min) / m_height * this.endPoint.Y;
            m_endIndex = (int)(endPoint.X / m_parent.BarWidth) + m_parent.ViewBarIndex;
            // The offset uses the raw end index, so it is computed before the clamp below changes
            // m_endIndex.
            m_offsetX2 = endPoint.X - (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth;

            if (m_endIndex >= mainCtrl.TC_DataList_All.Count)
            {
                m_endIndex = mainCtrl.TC_DataList_All.Count - 1;
            }
            EndDate = mainCtrl.TC_DataList_All[m_endIndex].Date;
            EndTime = mainCtrl.TC_DataList_All[m_endIndex].Time;
        }

        public void reDrawPath()
        {
            // Reads the parent's current canvas size and scale so that zoom or rescale changes
            // since the last draw are applied.
            m_width = m_parent.Tech_Canvas.Width;
            m_height = m_parent.Tech_Canvas.Height;
            m_max = m_parent.TC_scaleMax;
            m_min = m_parent.TC_scaleMin;

            int idx = -1;
            if (Allidx != mainCtrl.TC_DataList_All.Count())
            {
                m_stIndex = 0;
                m_endIndex = 0;
                Allidx = mainCtrl.TC_DataList_All.Count();
                foreach (KData a in mainCtrl.TC_DataList_All)
                {
                    idx++;
                    if (a.Date == StartDate && a.Time == StartTime)
                    {
                        m_stIndex = idx;
                    }
                    if (a.Date == EndDate && a.Time == EndTime)
                    {
                        m_endIndex = idx;
                    }
                    if (m_stIndex != 0 && m_endIndex != 0)
                        break;
                }
            }

            Point stPoint = new Point();
            Point ePoint = new Point();
            
            stPoint.X = (m_stIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;
            ePoint.X = (m_endIndex - m_parent.ViewBarIndex) * m_parent.BarWidth + m_parent.BarWidth / 2;

            stPoint.Y = (double)(m_height / (m_max - m_min) * (m_max - m_stPrice));
            ePoint.Y = (double)(m_height / (m_max - m_min) * (m_max - m_endPrice));

            if (drawLine != null)
            {
                // Passes the previous startPoint as well as the new points. startPoint is updated
                // only afterwards, so the drawing class sees the position from the prior draw.
                drawLine.TC_reDrawPath(drawPath, this.startPoint, stPoint, ePoint, m_width, m_height, m_length);
            }

            this.startPoint = stPoint;
        }

        public string saveStatus()
        {
            // Seventeen fields in a fixed order: row, type, start X and Y, start price, start
            // offset, end price, end offset, both indices, stroke, thickness, name, then the start
            // and end dates and times. Stroke is written through its ToString.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16}",
                m_row, m_lineType, startPoint.X, startPoint.Y, m_stPrice, m_offsetX1, m_endPrice, m_offsetX2,
                m_stIndex, m_endIndex, drawPath.Stroke, drawPath.StrokeThickness, 
                m_name, StartDate, StartTime, EndDate, EndTime);
        }
    }
}
