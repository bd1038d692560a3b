/*
 * Maps prices between m_min and m_max onto the vertical pixel range of an inner item canvas, and
 * places tag controls on it: the last-value tag tItem, a pointer-following info tag infoItem, and
 * any other tags handed in, with order tags also tracked apart. TC_DrawScale has to run first to
 * set the range. Until then the drawing and lookup methods return early, because both bounds are
 * zero. A y offset becomes a price by m_max - dy * (m_max - m_min) / m_height, and a price becomes
 * a y offset by the reverse formula. Text formatting and theme colours come from mainCtrl, which
 * must be set before the info tag is first styled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Controller;
using TCoreAPI;

namespace TechLine.Components.Base
{
    public partial class BaseScale : Canvas, ScaleInterface
    {
        /// <summary>
        /// Tag that shows the latest value passed to TC_DrawItem; it is taken off and put back on
        /// Item_Canvas on every call.
        /// </summary>
        public TagItem tItem = new TagItem(0);
        /// <summary>
        /// Tag that follows the pointer through DrawInfo; its text is also what TC_OrderPrice
        /// returns.
        /// </summary>
        public TagItem infoItem = new TagItem(1);

        /// <summary>
        /// Upper bound of the visible range, set by TC_DrawScale; with m_min, both zero means no
        /// range yet, and m_min above m_max makes the drawing methods return early.
        /// </summary>
        public double m_max;

        public double m_min;

        /// <summary>
        /// Every tag added through TC_PutTagItem with a non-zero type; orderList holds the subset
        /// added with type 1, other than the two built-in tags.
        /// </summary>
        private List<UserControl> TagList = new List<UserControl>();
        private List<TagItem> orderList = new List<TagItem>();

        public int line_type = 0;
        public int TC_Container = ContainerType.kline;
        /// <summary>
        /// Pixel height used for every conversion; kept current by SizeChanged and refreshed by
        /// TC_DrawScale.
        /// </summary>
        public double m_height = 0;

        /// <summary>
        /// Numeric value last parsed by TC_DrawItem, fraction strings included.
        /// </summary>
        protected double m_oldItemVal = 0;
        /// <summary>
        /// Set once tItem has had its one-time layout; after that the path bindings below are
        /// skipped.
        /// </summary>
        private bool isIniTag = false;

        /// <summary>
        /// Set once CreatInfoItem has styled infoItem, so styling and theme bindings are applied
        /// only once.
        /// </summary>
        private bool isIniInfo = false;

        public MultiMainControl mainCtrl { get; set; }       

        public bool TC_IsOnlyOne{ 
            get{ 
                return true;    
            }
        }
        public int TC_row { get; set; }
        public int TC_Decimal { get; set; }

        /// <summary>
        /// Reads back whatever DrawInfo last wrote to the info tag.
        /// </summary>
        public string TC_OrderPrice
        {
            get
            {
                return infoItem.text_value.Text;
            }
        }

        public Canvas TC_ItemCanva {
            get { 
                return Item_Canvas; 
            }
        }

        public double TC_Max
        {
            get { return m_max; }
        }

        public double TC_Min
        {
            get { return m_min; }
        }

        /// <summary>
        /// The base scale reports zero; subclasses can override it.
        /// </summary>
        public virtual int TC_ScaleCount
        {
            get { return 0; }
        }

        public BaseScale()
        {
            InitializeComponent();
            // Makes the item canvas follow this control's size, so tag widths taken from its
            // ActualWidth match the scale.
            setCanvasBinding(Item_Canvas);
            SizeChanged += new SizeChangedEventHandler(BaseScale_SizeChanged);
        }

        void BaseScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_height = e.NewSize.Height;
        }

        /// <summary>
        /// Binds the canvas's Width and Height to this control's ActualWidth and ActualHeight, so
        /// it resizes with the scale without code in the size handler.
        /// </summary>
        public void setCanvasBinding(Canvas cv)
        {
            Binding cv_max = new Binding(Canvas.ActualWidthProperty.Name);
            cv_max.Source = this;
            cv.SetBinding(Canvas.WidthProperty, cv_max);
            Binding cv_min = new Binding(Canvas.ActualHeightProperty.Name);
            cv_min.Source = this;
            cv.SetBinding(Canvas.HeightProperty, cv_min);
        }

        public virtual void TC_Close()
        {
            mainCtrl = null;
        }

        /// <summary>
        /// Removes every child, built-in tags included, and forgets order tags; the one-time flags
        /// stay set, so tags are not restyled when added again.
        /// </summary>
        public virtual void TC_ClearView()
        {
            Item_Canvas.Children.Clear();
            orderList.Clear();
        }

        public virtual void TC_SetComponent(int type, string param)
        {
        }

        #region virtual method

        /// <summary>
        /// Stores the range and takes the current height; count is not used here and is left to
        /// subclasses.
        /// </summary>
        public virtual void TC_DrawScale(double max, double min, int count)
        {
            m_max = max;
            m_min = min;
            m_height = ActualHeight;
        }

        /// <summary>
        /// Positions tItem at the height of param["value"], optionally coloured by param["color"].
        /// Nothing is drawn when the range is unset or inverted, the key is missing or the value is
        /// empty, but the tag has already been taken off, so those cases hide it.
        /// </summary>
        public virtual void TC_DrawItem(Dictionary<string, string> param)
        {
            if (Item_Canvas.Children.Contains(tItem))
            {
                Item_Canvas.Children.Remove(tItem);
            }
            if (m_max == 0 && m_min == 0)
            {
                return;
            }
            if (m_min > m_max)
            {
                return;
            }
            if (!param.ContainsKey("value"))
            {
                return;
            }
            string value = param["value"];
            double dval = 0;
            if (!string.IsNullOrEmpty(value))
            {
                tItem.text_value.Text = value;
                double.TryParse(value, out dval);
                // Fraction strings such as "12 3/4" are parsed by hand: iBlank 2 and iDot 4 give
                // the whole part "12", then 3/4 is added, giving 12.75. With no space, as in
                // "3/4", the whole part is empty, dval stays 0 and the result is 0.75. A slash at
                // index 0 skips this branch.
                if (value.IndexOf("/") > 0)
                {
                    int iBlank = value.IndexOf(" ");
                    int iDot = value.IndexOf("/");
                    double.TryParse(value.Substring(0, Math.Max(iBlank, 0)), out dval);
                    if (iDot > iBlank)
                    {
                        dval += double.Parse(value.Substring(iBlank + 1, iDot - iBlank - 1))
                            / double.Parse(value.Substring(iDot + 1));
                    }
                }
                m_oldItemVal = dval;
                // With max 110, min 100, height 200 and value 105, dy is 20 * 5 = 100; the tag top
                // goes 7 px higher so its middle sits on the value.
                double dy = m_height / (m_max - m_min) * (m_max - dval);
                Canvas.SetTop(tItem, dy - 7);
                // The one-time layout waits until the canvas has a real width, so tag widths are
                // not taken from zero.
                if (!isIniTag && Item_Canvas.ActualWidth > 5)
                {
                    Canvas.SetLeft(tItem, 1);
                    Canvas.SetZIndex(tItem, 1);
                    tItem.Bvalue.CornerRadius = new CornerRadius(0);
                    
                    if (param.ContainsKey("color"))
                    {
                        tItem.text_value.Foreground = Brushes.White;
                    }
                    // Trend containers get a fixed-width tag; others only cap the width.
                    if (TC_Container == ContainerType.trend)
                    {
                        tItem.Width = Item_Canvas.ActualWidth - 5;
                    }
                    else
                    {
                        tItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                    }
                    isIniTag = true;
                }
                if (param.ContainsKey("color"))
                {
                    string cvalue = param["color"];
                    if(!string.IsNullOrEmpty(cvalue))
                    {
                        // Colour strings go through BrushConverter, so a named colour or #RRGGBB
                        // both work.
                        tItem.Bvalue.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(cvalue);
                    }
                }
                Item_Canvas.Children.Add(tItem);
            }
        }

        /// <summary>
        /// Type 0 removes the item from the canvas and from both lists; any other type adds it and
        /// caps its width to the canvas. Taking it off the canvas first keeps it from being added
        /// twice.
        /// </summary>
        public virtual void TC_PutTagItem(UserControl item, int type = 1)
        {
            if (Item_Canvas.Children.Contains(item))
            {
                Item_Canvas.Children.Remove(item);
            }
            if (type == 0)
            {
                TagList.Remove(item);
                // The exact-type check means only plain TagItem instances are taken out of
                // orderList.
                if (item.GetType() == Type.GetType("TechLine.Components.Base.TagItem"))
                {
                    TagItem titem = item as TagItem;
                    orderList.Remove(titem);
                }
            }
            else
            {
                if (Item_Canvas.ActualWidth > 2)
                {
                    item.MaxWidth = Item_Canvas.ActualWidth - 2;
                }
                Item_Canvas.Children.Add(item);
                TagList.Add(item);
                if (type == 1 && item != infoItem && item != tItem)
                {
                    TagItem titem = item as TagItem;
                    orderList.Add(titem);
                }
            }
        }

        public void removeInfoItem()
        {
            Item_Canvas.Children.Remove(infoItem);
        }

        /// <summary>
        /// Styles infoItem once: left-aligned above tItem (z-index 9 against 1), with its
        /// background bound to the chart font colour and its text to the chart background, so it
        /// shows inverted colours. Needs mainCtrl set.
        /// </summary>
        void CreatInfoItem()
        {
            if (!isIniInfo)
            {
                Canvas.SetLeft(infoItem, 1);
                Canvas.SetZIndex(infoItem, 9);
                if (TC_Container == ContainerType.trend)
                {
                    infoItem.Bvalue.CornerRadius = new CornerRadius(0);
                    infoItem.Width = Item_Canvas.ActualWidth - 5;
                }
                else
                {
                    infoItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                }
                mainCtrl.TC_SetGlobalBinding(infoItem.Bvalue, Panel.BackgroundProperty, GlobalSettingKey.ChartFontColor, null);
                // In a trend container that is not the normal type, the text is plain white
                // instead of theme-bound.
                if (mainCtrl.TC_ContainerType != ContainerType.trend || mainCtrl.TC_isNormalType)
                {
                    mainCtrl.TC_SetGlobalBinding(infoItem.text_value, TextBlock.ForegroundProperty, GlobalSettingKey.ChartBackground, null);
                }
                else
                {
                    infoItem.text_value.Foreground = Brushes.White;
                }
                isIniInfo = true;
            }
        }

        /// <summary>
        /// Styling runs even when the range is unset; only adding the tag waits for a valid range.
        /// </summary>
        public void addInfoItem()
        {
            CreatInfoItem();
            if (m_max == 0 && m_min == 0)
            {
                return;
            }
            if (m_min > m_max)
            {
                return;
            }
            Item_Canvas.Children.Add(infoItem);
        }

        public virtual void DrawInfo(double dy, TagItem titem = null, bool isOrder = false)
        {
            string tvalue = "";
            DrawInfo(dy, ref tvalue, titem, isOrder);
        }

        /// <summary>
        /// Writes a value into titem (infoItem when null) and moves it to dy; a negative dy hides
        /// it. A non-blank titemvalue is shown as given, otherwise the value comes from dy. The tag
        /// is only placed here, never added to the canvas.
        /// </summary>
        public virtual void DrawInfo(double dy, ref string titemvalue, TagItem titem = null, bool isOrder = false)
        {
            if (titem == null)
            {
                CreatInfoItem();
                titem = infoItem;
            }
            if (m_max == 0 && m_min == 0)
            {
                return;
            }
            if (m_min > m_max)
            {
                return;
            }
            if (dy < 0)
            {
                if (Item_Canvas.Children.Contains(titem))
                {
                    Item_Canvas.Children.Remove(titem);
                }
                return;
            }
            if (string.IsNullOrWhiteSpace(titemvalue))
            {

                // Pixels to price, the reverse of TC_DrawItem: with max 110, min 100, height 200,
                // dy 50 gives 110 - 2.5 = 107.5.
                double dval = m_max - dy * (m_max - m_min) / m_height;
                if (line_type == 0)
                {
                    // For line_type 0 the value is scaled by 10^10 and truncated to long before
                    // formatting; the info tag and order tags then also go through TC_TickValue.
                    titem.text_value.Text = mainCtrl.TC_ValueFormat((long)(dval * 10000000000));
                    if (titem == infoItem | isOrder) //order value && 鼠标位置 不需要补0
                    {
                        titem.text_value.Text = mainCtrl.TC_TickValue(titem.text_value.Text);
                    }
                }
                else
                {
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(dval, line_type, 0);
                }
            }
            else
            {
                titem.text_value.Text = titemvalue;
            }
            Canvas.SetTop(titem, dy - 7);
        }

        /// <summary>
        /// Same mapping as TC_DrawItem without range checks: m_max gives 0 and m_min gives
        /// m_height.
        /// </summary>
        public double GetOnlyYcoordinate(double ClosePrice)
        {
            return (m_max - ClosePrice) / (m_max - m_min) * m_height;
        }

        /// <summary>
        /// Snaps a pointer at dy to a candle's open or close price. Returns NaN when the range is
        /// invalid, dy is negative or nothing matches; context gets the matched price as text.
        /// </summary>
        public virtual double GetYcoordinate(double dy, double OpenPrice, double ClosePrice, ref string context)
        {
            if (m_max == 0 && m_min == 0)
            {
                return double.NaN;
            }
            if (m_min > m_max)
            {
                return double.NaN;
            }
            if (dy < 0)
            {
                return double.NaN;
            }

            double maxYPrice = OpenPrice >= ClosePrice ? OpenPrice : ClosePrice;
            double minYPrice = OpenPrice >= ClosePrice ? ClosePrice : OpenPrice;

            double dy_price = m_max - dy * (m_max - m_min) / m_height;//当前坐标的点位置
            // The price span of five pixels: with a range of 10 and a height of 200 it is 0.25.
            double csmall = 5 * (m_max - m_min) / m_height; //5米小于5个像素的价位差

            // An exact hit fills context but returns NaN, so the caller keeps its own y.
            if (dy_price == maxYPrice || dy_price == minYPrice)
            {
                context = dy_price.ToString();
                return double.NaN;
            }

            // Within five pixels of the upper price, on either side, snaps to it: dy 100 is price
            // 105, and an open of 105.2 lies within 0.25, giving y 96 and context "105.2". The
            // upper end is checked first, so it wins when both ends are near.
            if ((dy_price < maxYPrice && dy_price + csmall >= maxYPrice) || (dy_price > maxYPrice && dy_price - csmall <= maxYPrice))
            {
                context = maxYPrice.ToString();
                return (m_max - maxYPrice) / (m_max - m_min) * m_height;
            }
            if ((dy_price < minYPrice && dy_price + csmall >= minYPrice) || (dy_price > minYPrice && dy_price - csmall <= minYPrice))
            {
                context = minYPrice.ToString();
                return (m_max - minYPrice) / (m_max - m_min) * m_height;
            }
            // Inside the body but near neither end, snaps to the open price, whichever end that
            // is.
            if (dy_price < maxYPrice && dy_price > minYPrice)
            {
                context = OpenPrice.ToString();
                return (m_max - OpenPrice) / (m_max - m_min) * m_height;
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns "0" for an unset or inverted range or a negative dy; otherwise the price at dy,
        /// scaled by 10^10 and formatted with TC_Decimal.
        /// </summary>
        public string TC_getScaleValue(double dy)
        {
            if (m_max == 0 && m_min == 0)
            {
                return "0";
            }
            if (m_min > m_max)
            {
                return "0";
            }
            if (dy < 0)
            {
                return "0";
            }

            double dval = m_max - dy * (m_max - m_min) / m_height;
            dval *= 10000000000;

            return mainCtrl.TC_ValueFormat(dval, line_type, TC_Decimal);
        }

        #endregion

        #region 绑定标签颜色

        /// <summary>
        /// Binds tItem's background to the path's Stroke so the tag matches the line colour;
        /// skipped once tItem has had its one-time layout.
        /// </summary>
        public void SetPathColorBinding(Path dPath)
        {
            if (isIniTag)
            {
                return;
            }
            Binding cv_max = new Binding("Stroke");
            cv_max.Source = dPath;
            tItem.Bvalue.SetBinding(Border.BackgroundProperty, cv_max);
        }

        #endregion

        #region 绑定标签值

        /// <summary>
        /// Binds tItem's text to the path's Tag, only before the one-time layout; a later
        /// TC_DrawItem sets Text directly, which replaces the binding.
        /// </summary>
        public void SetPathTagBinding(Path dPath)
        {
            if (isIniTag)
            {
                return;
            }
            Binding cv_max = new Binding("Tag");
            cv_max.Source = dPath;
            tItem.text_value.SetBinding(TextBlock.TextProperty, cv_max);
        }

        #endregion
    }
}
