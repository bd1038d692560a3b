/*
 * Draws a draggable horizontal price line on a chart canvas, with an upper and a lower line at
 * equal distance from it and two inner lines on each side at 0.382 and 0.618 of that distance,
 * each labelled with its price. setComponent must run first: it sets the chart references, places
 * the control and adds it to tech container 0's canvas. Entering a rectangle picks the drag mode,
 * a press captures the pointer and records start points, a move shifts the whole line or changes
 * the spread, and a release ends the drag. When order mode is on, a click passes the line's price
 * to the order container; in cursor mode -9 a click closes the line.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TechLine.Components.Base;
using TC = TechLine.Controller;
using I4Framework;

namespace TechOrder2.OrderLine
{
    /// <summary>
    /// GoldenLine.xaml 的互動邏輯
    /// </summary>
    public partial class GoldenLine : BaseLineClass
    {
        OrderContainer m_OrderContainer;

        /// <summary>
        /// Vertical translation built up from finished move drags; TC_DrawLine resets it to zero
        /// when it sets the control's position directly.
        /// </summary>
        Point endPoint = new Point(0.0, 0.0);
        /// <summary>
        /// movePoint is the press position and stPoint the center line position (0.5 below the
        /// control's top), both in m_tech coordinates.
        /// </summary>
        Point movePoint, stPoint;
        /// <summary>
        /// Label height; SetText subtracts it from each line offset so each label sits just above
        /// its line.
        /// </summary>
        double txtH = 15.0;
        double m_price;
        bool isDragging, isOrder;
        double m_oldH, m_oldW;
        double m_golden = 0.382;  //分線比例，可換成其他數字  
        /// <summary>
        /// Drag mode set when the pointer enters a rectangle: 0 moves the whole line, 1 changes the
        /// spread, -1 allows no drag.
        /// </summary>
        int itype = -1;
        int stIndex;
        Cursor m_cursor;

        public GoldenLine()
        {
            InitializeComponent();

            //init transform
            MatrixTransform trans = new MatrixTransform();
            // Identity MatrixTransforms are set here because later code casts RenderTransform to
            // MatrixTransform and replaces its Matrix; any other transform type would make those
            // casts throw.
            trans.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            this.RenderTransform = trans;
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            MatrixTransform DnTrans = new MatrixTransform();
            DnTrans.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            DnLine.RenderTransform = DnTrans;

            MatrixTransform UpTrans = new MatrixTransform();
            UpTrans.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
            UpLine.RenderTransform = UpTrans;

            txt_price.Height = txtH;

            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GoldenLine_PreviewMouseLeftButtonDown);
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(GoldenLine_PreviewMouseLeftButtonUp);
            this.PreviewMouseMove += new MouseEventHandler(GoldenLine_PreviewMouseMove);
            this.MouseEnter += new MouseEventHandler(GoldenLine_MouseEnter);
        }
        #region event
        void GoldenLine_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Drags only while the left button is held, outside order mode and cursor mode -9, and
            // only after a rectangle enter has set itype.
            if (e.LeftButton != MouseButtonState.Pressed || isOrder || itype < 0 || mainCtrl.TC_DrawCursorType == -9)
                return;
            var p = e.GetPosition(m_tech);
            // v points from the current pointer to the press point, so v.Y is negative when
            // dragging down.
            Vector v = movePoint - p;
            if (isDragging)
            {
                // Movements of one pixel or less in both directions are ignored.
                if ((Math.Abs(v.Y) > 1.0) || (Math.Abs(v.X) > 1.0))
                {
                    if (itype == 0)
                    {
                        Matrix matrix = new Matrix(1, 0, 0, 1, 0, 0);
                        // The offset is the earlier drags' total plus this drag's movement; with
                        // endPoint.Y 20, a press at 100 and the pointer at 130, v.Y is -30 and the
                        // translation is 50.
                        matrix.Translate(0, endPoint.Y - v.Y);
                        ((MatrixTransform)this.RenderTransform).Matrix = matrix;
                        // The price comes from the center line shifted by the same amount; SetText
                        // also gets the shift, because stPoint still holds the position from the
                        // press.
                        m_price = m_tech.GetValueFromHeight(stPoint.Y - v.Y);
                        txt_price.Text = mainCtrl.TC_ValueFormat(m_price, 2, 4);
                        SetText(-v.Y);
                    }
                    else
                    {
                        // d is the press point's distance from the center line, positive below it.
                        // The new spread equals the pointer's signed distance from the center
                        // toward the side that was pressed: center 100, press 140 and pointer 150
                        // give v.Y -10 and a spread of 50.
                        double d = (movePoint.Y - stPoint.Y);
                        if (d > 0)
                            SetYDistance(d - v.Y);
                        else
                            SetYDistance(Math.Abs(d) + v.Y);
                    }
                }
            }
        }
        void GoldenLine_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            if (isDragging == true)
            {
                isDragging = false;
                if (itype == 0)
                {
                    var p = e.GetPosition(m_tech);
                    // Folds this drag's movement into endPoint so the next move drag starts where
                    // this one ended.
                    Vector v = p - movePoint;
                    endPoint.Offset(v.X, v.Y);
                }
                // A new rectangle enter is needed before the next drag.
                itype = -1;
                return;
            }
            if (mainCtrl.TC_OrderCtrl.TC_isOrderOn)
            {
                m_OrderContainer.m_LineCtrl = this;
                // The price passed on is parsed back from the label text, so it is the value as
                // displayed.
                m_OrderContainer.m_LinePrice = double.Parse(txt_price.Text);            
                mainCtrl.TC_OrderContainer.TC_VisibleOrderPopup(true);
            }
            else if (mainCtrl.TC_DrawCursorType == -9)
            {
                this.TC_Close();
            }
        }

        void GoldenLine_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Order mode is read at press time; mouse move uses this copy.
            isOrder = mainCtrl.TC_OrderCtrl.TC_isOrderOn;
            if (!isOrder && mainCtrl.TC_DrawCursorType != -9)
            {
                Mouse.Capture((UIElement)sender);
                movePoint = e.GetPosition(m_tech);
                isDragging = true;
                // Records where the center line is at the press; mouse move measures price and
                // spread from this point.
                stPoint = this.TranslatePoint(new Point(0.0, 0.5), m_tech);
            }
        }
        #endregion
        #region Function
        public override void setComponent(BaseControl techcontrol, TC.MultiMainControl control, System.Windows.Media.Brush color)
        {
            base.setComponent(techcontrol, control, color);
            m_OrderContainer = ((OrderContainer)mainCtrl.TC_OrderContainer);
            m_oldH = m_tech.ActualHeight;
            m_oldW = m_tech.ActualWidth;
            // The control spans the chart width and is anchored to the canvas's right edge.
            this.Width = m_tech.ActualWidth;
            this.Tag = m_tech.TC_row;
            DrawLine.Fill = color;
            Canvas.SetRight(this, 0.0);

            double y = m_tech.ActualHeight / 6.0;  //初始化高度
            // A positive current price is divided by 10^10 before use; otherwise the line starts a
            // sixth of the chart height from the top.
            if (mainCtrl.TC_OrderContainer.TC_NowPrice > 0)
            {                
                setPrice(mainCtrl.TC_OrderContainer.TC_NowPrice / 10000000000.0);
            }else{
                m_price = m_tech.GetValueFromHeight(y + 0.5);
                stPoint = new Point(0, y + 0.5);
                Canvas.SetTop(this, y);
            }
            txt_price.Text = mainCtrl.TC_ValueFormat(m_price, 2, 4);
            // The first spread is a sixth of the chart height, e.g. 60 pixels on a 360-pixel
            // chart.
            SetYDistance(y);
            isOrder = mainCtrl.TC_OrderCtrl.TC_isOrderOn;
            // TC_Close removes the control from this same canvas.
            mainCtrl.TC_GetTechContainer(0).foundation.Tech_Canvas.Children.Add(this);
        }
        /// <summary>
        /// Repositions the line after a scale change and hides it while its price lies outside the
        /// row's scale range.
        /// </summary>
        public override void TC_DrawLine()
        {
            int indexMax = mainCtrl.TC_ViewBarIndex;
            double max = mainCtrl.TC_GetScaleMax(m_tech.TC_row);
            double min = mainCtrl.TC_GetScaleMin(m_tech.TC_row);
            if ((m_price > max) || (m_price < min))
                this.Visibility = Visibility.Hidden;
            else
            {
                // Linear map with max at the top and min at the bottom: height 300, min 100, max
                // 200 and price 150 give y 150.
                double y = m_tech.Tech_Canvas.ActualHeight - (m_tech.Tech_Canvas.ActualHeight / (max - min)) * (m_price - min);
                // An infinite y, as when max equals min and the price differs from min, leaves the
                // position unchanged.
                if (double.IsInfinity(y) == false)
                {
                    this.Visibility = Visibility.Visible;
                    Canvas.SetTop(this, y);
                    // Canvas.Top now holds the full position, so the drag translation and endPoint
                    // go back to zero.
                    Matrix matrix = new Matrix(1, 0, 0, 1, 0, 0);
                    ((MatrixTransform)this.RenderTransform).Matrix = matrix;
                    endPoint = new Point(0.0, 0.0);
                }
            }
            this.Width = m_tech.ActualWidth;
        }
        /// <summary>
        /// After this call mainCtrl is null, which DrawLine_MouseLeave checks before use.
        /// </summary>
        public override void TC_Close()
        {
            mainCtrl.TC_GetTechContainer(0).foundation.Tech_Canvas.Children.Remove(this);
            mainCtrl = null;
            m_tech = null;
            m_OrderContainer = null;
        }
        /// <summary>
        /// Places the center line at a given price using the same mapping as TC_DrawLine; the label
        /// shows the raw number, not TC_ValueFormat output.
        /// </summary>
        public void setPrice(double d_price)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "setPrice:" + d_price);
            m_price = d_price;
            double _min = mainCtrl.TC_GetScaleMin(m_tech.TC_row);
            double _max = mainCtrl.TC_GetScaleMax(m_tech.TC_row);
            double y = m_tech.Tech_Canvas.ActualHeight - (m_tech.Tech_Canvas.ActualHeight / (_max - _min)) * (d_price - _min);
            // On an infinite y only m_price changes, and an error is logged.
            if (double.IsInfinity(y) == false)
            {
                Canvas.SetTop(this, y);
                txt_price.Text = d_price.ToString();
                stPoint = new Point(0, y + 0.5);
            }
            else
                Func.SystemLogger(Define.LogStatus.ERROR, this, "setPrice:" + d_price);
        }
        /// <summary>
        /// 設定與起始線距離
        /// </summary>
        /// <param name="dy"></param>
        void SetYDistance(double dy)
        {
            // The Up and Down lines move dy away from the center in opposite directions; a
            // negative dy swaps their sides.
            Matrix matrix = new Matrix(1, 0, 0, 1, 0, 0);
            matrix.Translate(0, -dy);
            ((MatrixTransform)UpLine.RenderTransform).Matrix = matrix;
            matrix = new Matrix(1, 0, 0, 1, 0, 0);
            matrix.Translate(0, dy);
            ((MatrixTransform)DnLine.RenderTransform).Matrix = matrix;

            // The inner lines sit at 0.618 and 0.382 of dy; with dy 100, D1 is at 61.8, D2 at
            // 38.2, U1 at -61.8 and U2 at -38.2.
            double d1 = 1 - m_golden;
            D1Line.Y1 = dy * d1;
            D1Line.Y2 = D1Line.Y1;
            D2Line.Y1 = dy * (m_golden);
            D2Line.Y2 = D2Line.Y1;
            U1Line.Y1 = dy * (-d1);
            U1Line.Y2 = U1Line.Y1;
            U2Line.Y1 = dy * (-m_golden);
            U2Line.Y2 = U2Line.Y1;

            SetText();
        }
        void SetText(double dy = 0.0)
        {
            // dy is the current shift of a move drag, added because stPoint still holds the press
            // position; line offsets are measured from the center line.
            double offsetY, y, price;
            MatrixTransform trans = ((MatrixTransform)UpLine.RenderTransform);
            Matrix matrix = trans.Matrix;
            // The Up line's offset from the center plus one; the margin subtracts txtH so the
            // label sits above the line.
            offsetY = matrix.OffsetY + 1;
            txt_uprice.Margin = new Thickness(0, offsetY - txtH, 2, 0);
            price = m_tech.GetValueFromHeight(stPoint.Y + offsetY + dy);
            txt_uprice.Text = mainCtrl.TC_ValueFormat(price, 2, 4);
            // Difference between the Up line's price and the center price.
            txt_diffprice.Text = mainCtrl.TC_ValueFormat(price - m_price, 2, 4);
            txt_u1price.Margin = new Thickness(0, U1Line.Y1 - txtH, 2, 0);
            price = m_tech.GetValueFromHeight(stPoint.Y + (U1Line.Y1) + dy);
            txt_u1price.Text = mainCtrl.TC_ValueFormat(price, 2, 4);
            txt_u2price.Margin = new Thickness(0, U2Line.Y1 - txtH, 2, 0);
            price = m_tech.GetValueFromHeight(stPoint.Y + (U2Line.Y1) + dy);
            txt_u2price.Text = mainCtrl.TC_ValueFormat(price, 2, 4);

            // The lower lines are labelled the same way, using DnLine's translation.
            trans = ((MatrixTransform)DnLine.RenderTransform);
            matrix = trans.Matrix;
            offsetY = matrix.OffsetY + 1;
            txt_dprice.Margin = new Thickness(0, offsetY - txtH, 2, 0);
            price = m_tech.GetValueFromHeight(stPoint.Y + offsetY + dy);
            txt_dprice.Text = mainCtrl.TC_ValueFormat(price, 2, 4);
            txt_d1price.Margin = new Thickness(0, D1Line.Y1 - txtH, 2, 0);
            price = m_tech.GetValueFromHeight(stPoint.Y + D1Line.Y1 + dy);
            txt_d1price.Text = mainCtrl.TC_ValueFormat(price, 2, 4);
            txt_d2price.Margin = new Thickness(0, D2Line.Y1 - txtH, 2, 0);
            price = m_tech.GetValueFromHeight(stPoint.Y + D2Line.Y1 + dy);
            txt_d2price.Text = mainCtrl.TC_ValueFormat(price, 2, 4);
        }
        #endregion
        #region Event

        void DrawLine_MouseLeave(object sender, MouseEventArgs e)
        {
            // This handler can fire after TC_Close has cleared mainCtrl.
            if (this.mainCtrl == null)
                return;
            // itype is kept while the button is held, so a drag continues after the pointer leaves
            // the rectangle.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                itype = -1;
                ((Rectangle)sender).Cursor = m_cursor;
                // Restores the saved cursor and sends ShowCrossLine with the group name.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.CALLEE_CON, "ShowCrossLine", mainCtrl.TC_GroupName);
            }
        }
        /// <summary>
        /// Sets the whole control's cursor in order mode, or passes Eraser.cur to SetCustomCur in
        /// cursor mode -9; other modes leave the cursor unchanged.
        /// </summary>
        void GoldenLine_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                if (mainCtrl.TC_OrderCtrl.TC_isOrderOn)
                {
                    this.Cursor = Cursors.Hand;
                }
                else if (mainCtrl.TC_DrawCursorType == -9)
                {
                    SetCustomCur("Eraser.cur");
                }
            }
        }
        /// <summary>
        /// Picks the drag mode from the rectangle entered: DrawLine moves the whole line, and any
        /// other rectangle changes the spread.
        /// </summary>
        void DrawLine_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                if (mainCtrl.TC_OrderCtrl.TC_isOrderOn == false && mainCtrl.TC_DrawCursorType != -9)
                {
                    // Saves the cursor so mouse leave can restore it.
                    m_cursor = ((Rectangle)sender).Cursor;
                    Rectangle rr = sender as Rectangle;
                    if (rr != null)
                    {
                        if (rr.Equals(DrawLine))
                        {
                            itype = 0;
                            ((Rectangle)sender).Cursor = Cursors.ScrollAll;
                        }
                        else
                        {
                            itype = 1;
                            ((Rectangle)sender).Cursor = Cursors.ScrollNS;
                        }
                    }
                }
                else
                {
                    ((Rectangle)sender).Cursor = null;
                }
                // Sent on every enter with the button up, in all modes; mouse leave sends
                // ShowCrossLine to undo it.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.CALLEE_CON, "HideCrossLine", mainCtrl.TC_GroupName);
            }
        }
        #endregion
    }
}
