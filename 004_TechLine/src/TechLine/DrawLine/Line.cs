/*
 * Draws a straight segment between two points: it starts with zero length at the click point, its
 * end follows the pointer during a drag, and a redraw sets both ends explicitly.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class Line : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathFigure drawPathFigure = new PathFigure();
            drawPathFigure.StartPoint = startPoint;
            // The segment ends where it starts, which gives a zero-length line until TC_dragMove
            // replaces the segment.
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));
            myPathFigureCollection.Add(drawPathFigure);
            return myPathFigureCollection;
        }

        /// <summary>
        /// Only the segment end is swapped for the pointer position; the figure's StartPoint stays
        /// anchored.
        /// </summary>
        public override void TC_dragMove(Point movePoint, Path drawPath, linePath line)
        {
            ((PathGeometry)drawPath.Data).Figures.ElementAt(0).Segments[0] = new LineSegment(movePoint, true);
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            ((PathGeometry)drawPath.Data).Figures.ElementAt(0).Segments.Clear();
            ((PathGeometry)drawPath.Data).Figures.ElementAt(0).StartPoint = StPoint;
            ((PathGeometry)drawPath.Data).Figures.ElementAt(0).Segments.Add(new LineSegment(EndPoint, true));
        }
    }
}
