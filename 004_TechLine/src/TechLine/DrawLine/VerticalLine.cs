/*
 * Draws a vertical line at a point's X, and rebuilds the whole geometry whenever it is dragged or
 * redrawn instead of transforming it.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class VerticalLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_height = height;
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathFigure drawPathFigure = new PathFigure();
            drawPathFigure.StartPoint = startPoint;
            // From the start point the figure goes up to Y 0 and then down to Y = height, so it
            // spans 0 to the passed height whatever the start Y is.
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X, 0), true));
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X, height), true));
            myPathFigureCollection.Add(drawPathFigure);
            return myPathFigureCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, linePath line)
        {
            PathGeometry myPathGeometry = new PathGeometry();
            drawPath.Data = myPathGeometry;
            // Width and height come from the linePath, so the new line uses that object's stored
            // size while its X follows the pointer.
            myPathGeometry.Figures = TC_createCustLine(movePoint, line.m_width, line.m_height, m_length);
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            PathGeometry myPathGeometry = new PathGeometry();
            drawPath.Data = myPathGeometry;
            myPathGeometry.Figures = TC_createCustLine(StPoint, width, height, length);
        }
    }
}
