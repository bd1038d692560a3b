using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    /// <summary>
    /// 手繪線 (type 7)
    /// </summary>
    class DrawPath : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            myPathFigureCollection.Add(new PathFigure() { StartPoint = startPoint });
            return myPathFigureCollection;
        }

        /// <summary>
        /// Each drag step adds one straight segment to the first figure, so the stroke keeps every
        /// sampled point.
        /// </summary>
        public override void TC_dragMove(Point movePoint, Path drawPath, linePath line)
        {
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(movePoint, true));
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            PathFigure figure = ((PathGeometry)drawPath.Data).Figures[0];
            // With no segments, only the two end points were restored, so the stroke becomes one
            // straight line.
            if (figure.Segments.Count == 0)//還原時只有起訖點
            {
                figure.StartPoint = StPoint;
                figure.Segments.Add(new LineSegment(EndPoint, true));
                return;
            }
            // A stroke with segments is not rebuilt. It is shifted by the start point's offset:
            // moving from (10,5) to (15,5) adds 5 to X. RenderTransform must be a MatrixTransform.
            Matrix drawMatrix = ((MatrixTransform)drawPath.RenderTransform).Matrix;
            drawMatrix.Translate(StPoint.X - oldStPoint.X, StPoint.Y - oldStPoint.Y);
            ((MatrixTransform)drawPath.RenderTransform).Matrix = drawMatrix;
        }
    }
}
