/*
 * Draws a line through a start point and rotates it to point toward a second point. The geometry
 * itself stays horizontal, 2 * m_length wide and centred on the start. Both dragging and redrawing
 * set the direction only through a rotation matrix applied as the path's RenderTransform.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    class TrendLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_length = length;
            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            PathFigure drawPathFigure = new PathFigure();
            drawPathFigure.StartPoint = startPoint;
            // The segments go left by length and then right by length, so the start point is the
            // midpoint of the line.
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y), true));
            drawPathFigure.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y), true));
            myPathFigureCollection.Add(drawPathFigure);
            return myPathFigureCollection;
        }

        public override void TC_dragMove(Point movePoint, Path drawPath, linePath line)
        {
            Point startPoint = ((PathGeometry)drawPath.Data).Figures[0].StartPoint;
            // Atan2 gives the angle in radians: with the pointer 10 right of and 10 below the
            // start, it returns π/4, which RotateAt receives as 45 degrees.
            double angle = Math.Atan2(movePoint.Y - startPoint.Y, movePoint.X - startPoint.X);
            Matrix drawMatrix = new Matrix(1, 0, 0, 1, 0, 0);
            drawMatrix.RotateAt(angle * 180 / Math.PI, startPoint.X, startPoint.Y);
            ((MatrixTransform)drawPath.RenderTransform).Matrix = drawMatrix;
        }

        public override void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length)
        {
            // A fresh identity MatrixTransform is installed so the rotation below is not combined
            // with an earlier one, and so later drag casts find a MatrixTransform.
            MatrixTransform myMatrixTransform = new MatrixTransform();
            myMatrixTransform.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            drawPath.RenderTransform = myMatrixTransform;
            ((PathGeometry)drawPath.Data).Figures[0].StartPoint = StPoint;
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Clear();
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(new Point(StPoint.X - m_length, StPoint.Y), true));
            ((PathGeometry)drawPath.Data).Figures[0].Segments.Add(new LineSegment(new Point(StPoint.X + m_length, StPoint.Y), true));
            double angle = Math.Atan2(EndPoint.Y - StPoint.Y, EndPoint.X - StPoint.X);
            Matrix drawMatrix = new Matrix(1, 0, 0, 1, 0, 0);
            drawMatrix.RotateAt(angle * 180 / Math.PI, StPoint.X, StPoint.Y);
            ((MatrixTransform)drawPath.RenderTransform).Matrix = drawMatrix;
        }
    }
}
