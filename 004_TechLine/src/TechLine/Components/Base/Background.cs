/*
 * Draws the dotted grid behind one chart row and keeps its value scale in step. TC_SetComponent
 * must run first: it joins the shared dotted Path to its geometry and binds its colour. Each
 * TC_DrawTech call rebuilds the grid segments through drawGridLine. When the control's size has
 * changed, it re-clips the canvas so lines reach into the header and bottom margins. It then
 * passes the current max and min to the scale interface through DrawScale, which redraws the scale
 * only when the range or size differs from the last call.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 背景格線組件
    /// </summary>
    public class Background : BaseControl
    {
        /// <summary>
        /// One Path, figure and geometry are reused for every redraw; drawGridLine empties the
        /// figure and re-adds the path each time.
        /// </summary>
        System.Windows.Shapes.Path drawDotPath = new System.Windows.Shapes.Path();
        private PathFigure dotPathFigure = new PathFigure();
        PathGeometry dotPathGeometry = new PathGeometry();

        /// <summary>
        /// 初始化
        /// </summary>
        public Background()
            : base()
        {
            // Seeded with opposite extremes: the max starts at the smallest double and the min at
            // the largest.
            TC_viewMax = double.MinValue;//最大值
            TC_viewMin = double.MaxValue;//最小值
            Tech_Canvas.IsHitTestVisible = false;//游標不會產生任何動作
            
            // Renders the grid through a bitmap cache at scale 1, without ClearType and snapped to
            // device pixels.
            BitmapCache bc = new BitmapCache(1);
            bc.EnableClearType = false;
            bc.SnapsToDevicePixels = true;

            CacheMode = bc;
        }

        /// <summary>
        /// 設定組件，只會被呼叫一次；可用來檢查資料庫的設定做特殊處理，例如：指定某指標不使用MainControl的顯示組件
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            // Dash pattern 1,5 in stroke-thickness units: a one-unit dash and a five-unit gap give
            // the dotted look.
            System.Windows.Media.DoubleCollection dc = new System.Windows.Media.DoubleCollection();
            dc.Add(1);
            dc.Add(5);
            drawDotPath.StrokeDashArray = dc;
            dotPathGeometry.Figures.Add(dotPathFigure);
            drawDotPath.Data = dotPathGeometry;
            TC_mainCtrl.TC_SetGlobalBinding(drawDotPath, System.Windows.Shapes.Shape.StrokeProperty, GlobalSettingKey.GridLineColor);
            TC_ScaleInterface.TC_Decimal = DecimalCnt;
        }

        /// <summary>
        /// 設定技術資料使用前會呼叫
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
        }

        /// <summary>
        /// 畫出技術圖
        /// </summary>
        public override void TC_DrawTech()
        {
            // The grid is redrawn before the range checks, so lines still appear when the scale
            // range is unusable and nothing else is updated.
            drawGridLine();
            if ((TC_scaleMax == 0 && TC_scaleMin == 0) || TC_scaleMax < TC_scaleMin)
                return;
            // A zero-sized canvas zeroes the stored size, so the next real size always counts as a
            // change and the clip is rebuilt.
            if (Tech_Canvas.Width == 0 && Tech_Canvas.Height == 0)
            {
                old_width = 0;
                old_height = 0;
                return;
            }
            bool isChange = false;
            // The clip and isChange are refreshed only when the scale has divisions and the actual
            // size differs from the stored one.
            if (TC_ScaleInterface.TC_ScaleCount != 0)
            {
                if (old_height != this.ActualHeight ||
                    old_width != this.ActualWidth)
                {
                    old_height = this.ActualHeight;
                    old_width = this.ActualWidth;
                    isChange = true;
                    Size size;
                    System.Windows.Media.RectangleGeometry r;
                    {
                        size = new Size(this.ActualWidth, this.ActualHeight);
                        size.Height += TC_mainCtrl.TC_ShiftHeader + TC_mainCtrl.TC_ShiftBottom;
                        r = new RectangleGeometry(new Rect(new Point(0, (-1) * TC_mainCtrl.TC_ShiftBottom), size));
                    }
                    if (Tech_Canvas != null)
                    {
                        // The clip spans the height plus header and bottom margins, starting above
                        // the top: height 200, header 10 and bottom 20 run from y -10 to y 220.
                        size = new Size(this.ActualWidth, this.ActualHeight);
                        size.Height += TC_mainCtrl.TC_ShiftBottom + TC_mainCtrl.TC_ShiftHeader;
                        r = new RectangleGeometry(new Rect(new Point(0, (-1) * TC_mainCtrl.TC_ShiftHeader), size));
                        Tech_Canvas.Clip = r;
                    }
                }
            }
            //根據TC_scaleMax跟TC_scaleMin產生刻度
            DrawScale(TC_scaleMax, TC_scaleMin, isChange);
        }

        /// <summary>
        /// 畫格線
        /// </summary>
        public void drawGridLine()
        {
            Tech_Canvas.Children.Clear();
            dotPathFigure.Segments.Clear();
            // With no height the path is not re-added, so no grid shows.
            if (Tech_Canvas.ActualHeight <= 0)
                return;
            dotPathFigure.StartPoint = new Point(0, 1);
            if (TC_Container != ContainerType.trend || TC_mainCtrl.TC_isNormalType)
            {
                // Horizontal lines split the height into TC_ScaleCount - 1 equal bands: height 300
                // with 4 divisions puts lines at 0, 100, 200 and 300.
                double interval = Tech_Canvas.Height / (TC_ScaleInterface.TC_ScaleCount - 1);

                for (int i = 0; i < TC_ScaleInterface.TC_ScaleCount; i++)
                {
                    // Each line is an unstroked move to its left end and a stroked segment to the
                    // right edge, so all lines share one figure without joining.
                    dotPathFigure.Segments.Add(new LineSegment(new Point(0, interval * i), false));
                    dotPathFigure.Segments.Add(new LineSegment(new Point(Tech_Canvas.ActualWidth, interval * i), true));
                }

            }

            // Vertical lines sit at each x from the main control and run from just inside the
            // header margin through the bottom margin, which the clip leaves visible.
            double nowY = Tech_Canvas.ActualHeight + TC_mainCtrl.TC_ShiftBottom;
            double nowTopY = (-TC_mainCtrl.TC_ShiftHeader) + 1;
            foreach (var v in TC_mainCtrl.TC_GetXPosList)
            {
                dotPathFigure.Segments.Add(new LineSegment(new Point(v, nowTopY), false));
                dotPathFigure.Segments.Add(new LineSegment(new Point(v, nowY), true));
            }

            Tech_Canvas.Children.Add(drawDotPath);

        }
        /// <summary>
        /// 通知background最大值跟最小值是多少，來產生刻度
        /// </summary>
        private void DrawScale(double max, double min, bool isChange)
        {

            if (TC_ScaleInterface.TC_Decimal != DecimalCnt)
                TC_ScaleInterface.TC_Decimal = DecimalCnt;

            // A new range forces a scale redraw even at the same size; an unchanged range and size
            // skip TC_DrawScale.
            if (max != TC_scaleOldMax || min != TC_scaleOldMin)
            {
                TC_scaleOldMax = max;
                TC_scaleOldMin = min;
                isChange = true;
            }
            if (isChange)
            {
                if (max == 0 && min == 0)//固定值則使用最開始的設定來使用
                    TC_ScaleInterface.TC_DrawScale(TC_scaleMax, TC_scaleMin, TC_ScaleInterface.TC_ScaleCount);
                else
                    TC_ScaleInterface.TC_DrawScale(max, min, TC_ScaleInterface.TC_ScaleCount);
            }
        }

        /// <summary>
        /// Last actual size used for the clip; zero forces a rebuild on the next draw.
        /// </summary>
        double old_width;
        double old_height;

        /// <summary>
        /// 當清除畫面前的通知
        /// </summary>
        public override void TC_ClearView()
        {
            base.TC_ClearView();
            // Resets this row's range in the main control to opposite extremes and forgets the
            // size, so the next draw rebuilds clip and scale.
            TC_mainCtrl.TC_SetScaleMax(TC_row, double.MinValue);
            TC_mainCtrl.TC_SetScaleMin(TC_row, double.MaxValue);
            old_width = 0;
            old_height = 0;
            Tech_Canvas.Children.Clear();
            dotPathFigure.Segments.Clear();
        }

        /// <summary>
        /// 組件不使用時，land此組件會呼叫此函式來解決記憶體洩漏
        /// </summary>
        public override void TC_Close()
        {
            // Drops the shared drawing objects; no draw or clear call may follow, since those
            // dereference these fields.
            base.TC_Close();
            dotPathFigure.Segments.Clear();
            drawDotPath = null;
            dotPathFigure = null;
            dotPathGeometry = null;
        }
    }
}
