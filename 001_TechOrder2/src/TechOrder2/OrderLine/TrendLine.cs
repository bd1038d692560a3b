namespace TechOrder2.OrderLine
{
    /// <summary>
    /// 趨勢下單線: 拖曳左半/右半移動左端/右端, 以右端價格下單
    /// </summary>
    public class TrendLine : OrderLine
    {
        protected override void movePrice(double x, double price)
        {
            // A drag on the left half of the canvas moves the left end; a drag on the right half
            // moves the right end.
            if (x < m_tech.Tech_Canvas.ActualWidth / 2)
                m_price2 = price;
            else
                m_price = price;
        }
    }
}
