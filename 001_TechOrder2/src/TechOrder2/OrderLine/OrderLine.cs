using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechOrder2.OrderLine
{
    /// <summary>
    /// 下單線: 主圖上的價格線, 可拖曳; 下單模式點擊時以線上價格開啟下單視窗
    /// </summary>
    public class OrderLine : BaseLineClass
    {
        /// <summary>
        /// Y1 and Y2 hold the left and right ends. X1 stays 0, so the line always spans the canvas
        /// width.
        /// </summary>
        Line line = new Line { StrokeThickness = 2 };
        TextBlock txt_price = new TextBlock { FontSize = 11 };
        protected double m_price, m_price2;   //右端, 左端價格
        bool isDragging;

        public OrderLine()
        {
            Content = new Canvas { Children = { line, txt_price } };
            // The cursor signals what a click will do: a hand when it opens the order popup, a
            // vertical resize cursor when it drags.
            MouseEnter += (s, e) => Cursor = mainCtrl.TC_OrderCtrl.TC_isOrderOn ? Cursors.Hand : Cursors.SizeNS;
            PreviewMouseLeftButtonDown += (s, e) =>
            {
                // Dragging starts only outside order mode and when the draw cursor type is not -9.
                // isDragging is true only if the mouse capture succeeds, so moves outside the line
                // still reach this control.
                if (!mainCtrl.TC_OrderCtrl.TC_isOrderOn && mainCtrl.TC_DrawCursorType != -9)
                    isDragging = Mouse.Capture(this);
            };
            PreviewMouseMove += (s, e) =>
            {
                if (!isDragging) return;
                var p = e.GetPosition(m_tech.Tech_Canvas);
                movePrice(p.X, m_tech.GetValueFromHeight(p.Y));
                TC_DrawLine();
            };
            PreviewMouseLeftButtonUp += (s, e) =>
            {
                // Capture is released on every button-up. A button-up that ends a drag never opens
                // the popup or closes the line.
                Mouse.Capture(null);
                if (isDragging)
                    isDragging = false;
                else if (mainCtrl.TC_OrderCtrl.TC_isOrderOn)
                {
                    // The popup reads the line and its price, so both must be set before it is
                    // shown. The order price is always the right-end price.
                    OrderContainer container = (OrderContainer)mainCtrl.TC_OrderContainer;
                    container.m_LineCtrl = this;
                    container.m_LinePrice = m_price;
                    container.TC_VisibleOrderPopup(true);
                }
                else if (mainCtrl.TC_DrawCursorType == -9)
                    TC_Close();
            };
        }

        /// <summary>
        /// By default both ends move together, so the line stays horizontal.
        /// </summary>
        protected virtual void movePrice(double x, double price)
        {
            m_price = m_price2 = price;
        }

        public override void setComponent(BaseControl techcontrol, MultiMainControl control, Brush color)
        {
            base.setComponent(techcontrol, control, color);
            line.Stroke = txt_price.Foreground = color ?? Brushes.Gold;
            long now = mainCtrl.TC_OrderContainer.TC_NowPrice;
            // NowPrice is scaled by 1e10, e.g. 1234500000000 becomes 123.45. When it is zero or
            // less, the line starts at mid-height of the canvas.
            m_price = m_price2 = now > 0 ? now / 1e10 : m_tech.GetValueFromHeight(m_tech.Tech_Canvas.ActualHeight / 2);
            // The line is always placed on the first tech container's canvas.
            mainCtrl.TC_GetTechContainer(0).foundation.Tech_Canvas.Children.Add(this);
            TC_DrawLine();
        }

        public override void TC_DrawLine()
        {
            double w = m_tech.Tech_Canvas.ActualWidth;
            line.X2 = w;
            line.Y1 = getY(m_price2);
            line.Y2 = getY(m_price);
            txt_price.Text = mainCtrl.TC_ValueFormat(m_price, 2, 4);
            // The label sits 60 px from the right edge and 15 px above the right end.
            Canvas.SetLeft(txt_price, w - 60);
            Canvas.SetTop(txt_price, line.Y2 - 15);
        }

        double getY(double price)
        {
            // Linear map with scaleMax at y = 0 and scaleMin at the bottom. For example, max 110,
            // min 90, height 200 and price 105 give y = 50. The scale range must not be zero.
            return (m_tech.TC_scaleMax - price) * m_tech.Tech_Canvas.ActualHeight / (m_tech.TC_scaleMax - m_tech.TC_scaleMin);
        }
    }
}
