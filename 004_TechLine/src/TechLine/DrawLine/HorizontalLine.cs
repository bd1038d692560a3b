/*
 * Draws a horizontal line through a point; a drag moves the whole line with a render translation,
 * and a redraw rebuilds it at a new point.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class HorizontalLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathFigure drawPathFigure = new PathFigure();
            drawPathFigure.StartPoint = startPoint;
            // The figure runs from the start point left to X - 2 * width and then right to X + 2 *
            // width, so for a width of 50 it covers X - 100 to X + 100.
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X + m_width * -2, startPoint.Y), true));
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X + m_width * 2, startPoint.Y), true));
            myPathFigureCollection.Add(drawPathFigure);
            return myPathFigureCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, linePath line)
        {
            Point startPoint = ((PathGeometry)drawPath.Data).Figures[0].StartPoint;
            // The offset is measured from the untransformed figure start, so each call sets an
            // absolute translation rather than adding to the previous one; RenderTransform must
            // already be a MatrixTransform for the cast.
            Matrix drawMatrix = new Matrix(1, 0, 0, 1, movePoint.X - startPoint.X, movePoint.Y - startPoint.Y);
            ((MatrixTransform)drawPath.RenderTransform).Matrix = drawMatrix;
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            PathGeometry myPathGeometry = new PathGeometry();
            drawPath.Data = myPathGeometry;
            myPathGeometry.Figures = TC_createCustLine(StPoint, width, height, length);
        }
    }
}
