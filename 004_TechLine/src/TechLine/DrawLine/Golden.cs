/*
 * Draws a set of horizontal level lines: one base line plus six lines placed above and below it at
 * fixed fractions of a dragged height. TC_createCustLine builds all seven figures flat on the
 * start Y, with the base figure appended last. TC_dragMove then spreads the first six by the
 * pointer's vertical distance from that base. TC_reDrawPath repositions the base and the levels
 * from a stored start point and end point. Both later methods rely on the figure order and count
 * set up at creation, and on the m_width and m_length stored there.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class Golden : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;
            m_length = length;
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathFigure stDrawPathFigure = new PathFigure();
            stDrawPathFigure.StartPoint = new Point(m_width * -1, startPoint.Y);
            stDrawPathFigure.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));
            // The six level figures are added first, so they occupy indexes 0 to 5; their vertical
            // positions are only assigned later, from a height.
            for (int i = 0; i < 6; i++)
            {
                PathFigure drawPathFigure = new PathFigure();
                drawPathFigure.StartPoint = new Point(m_width * -1, startPoint.Y);
                drawPathFigure.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));
                myPathFigureCollection.Add(drawPathFigure);
            }
            // The base figure goes last, at index 6, which is where TC_dragMove reads the
            // reference Y and where TC_reDrawPath rewrites it.
            myPathFigureCollection.Add(stDrawPathFigure);
            return myPathFigureCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, linePath line)
        {
            Point startPoint = ((PathGeometry)drawPath.Data).Figures.Last().StartPoint;
            PathFigureCollection myPathFigureCollection = ((PathGeometry)drawPath.Data).Figures;
            // Offsets scale from the signed distance: for a height of 100 the six levels sit at
            // +38.2, +61.8, +100, -38.2, -61.8 and -100 from the base Y.
            double height = movePoint.Y - startPoint.Y, rankHeight = 0;
            // Count - 1 leaves out the last figure, so the base line is not moved while dragging.
            for (int i = 0; i < myPathFigureCollection.Count - 1; i++)
            {
                switch (i)
                {
                    case 0:
                        rankHeight = height * 0.382;
                        break;
                    case 1:
                        rankHeight = height * 0.618;
                        break;
                    case 2:
                        rankHeight = height;
                        break;
                    case 3:
                        rankHeight = height * -0.382;
                        break;
                    case 4:
                        rankHeight = height * -0.618;
                        break;
                    case 5:
                        rankHeight = -height;
                        break;
                    default:
                        break;
                }
                myPathFigureCollection[i].Segments.Clear();
                // The X of the start is kept, so each level keeps its left end and moves only
                // vertically.
                myPathFigureCollection[i].StartPoint = new Point(myPathFigureCollection[i].StartPoint.X, startPoint.Y + rankHeight);
                myPathFigureCollection[i].Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y + rankHeight), true));
            }
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            m_width = width;
            PathFigureCollection myPathFigureCollection = ((PathGeometry)drawPath.Data).Figures;
            myPathFigureCollection[6].Segments.Clear();
            myPathFigureCollection[6].StartPoint = new Point(m_width * -1, StPoint.Y);
            // The right end uses the m_length stored by TC_createCustLine instead of the length
            // argument, so redrawn lines extend to that stored value rather than to 2 * width.
            myPathFigureCollection[6].Segments.Add(new LineSegment(new Point(m_length, StPoint.Y), true));

            double lineHeight = EndPoint.Y - StPoint.Y, rankHeight = 0;
            for (int i = 0; i < myPathFigureCollection.Count - 1; i++)
            {
                switch (i)
                {
                    case 0:
                        rankHeight = lineHeight * 0.382;
                        break;
                    case 1:
                        rankHeight = lineHeight * 0.618;
                        break;
                    case 2:
                        rankHeight = lineHeight;
                        break;
                    case 3:
                        rankHeight = lineHeight * -0.382;
                        break;
                    case 4:
                        rankHeight = lineHeight * -0.618;
                        break;
                    case 5:
                        rankHeight = -lineHeight;
                        break;
                    default:
                        break;
                }
                myPathFigureCollection[i].Segments.Clear();
                myPathFigureCollection[i].StartPoint = new Point(myPathFigureCollection[i].StartPoint.X, StPoint.Y + rankHeight);
                myPathFigureCollection[i].Segments.Add(new LineSegment(new Point(m_length, StPoint.Y + rankHeight), true));
            }
        }
    }
}
