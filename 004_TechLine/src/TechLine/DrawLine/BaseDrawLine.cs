using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    /// <summary>
    /// 畫線類別基底 (LineList.txt 以反射建立)
    /// </summary>
    public abstract class BaseDrawLine
    {
        protected double m_width, m_height, m_length;

        /// <summary>
        /// Subclasses build the starting figures from a start point; the drag and redraw methods
        /// then edit the Path built from them.
        /// </summary>
        public abstract PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length);
        public abstract void TC_dragMove(Point movePoint, Path drawPath, linePath line);
        public abstract void TC_reDrawPath(Path drawPath, Point oldStPoint, Point StPoint, Point EndPoint, double width, double height, double length);
    }
}
