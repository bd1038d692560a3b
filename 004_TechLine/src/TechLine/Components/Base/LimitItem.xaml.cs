/*
 * A marker control for a limit value. LimitType.MIN gets green text and the "position_b.png"
 * image, and any other type gets red text and "position_t.png". Two copies of the image let
 * drawRighArrow and drawLeftArrow show one side or the other and push the panel out by a negative
 * margin of 8 plus the text width. m_iDirect remembers the current side, so repeated calls do
 * nothing, and the SizeChanged handler reapplies the margin when the text width changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using I4Framework;

namespace TechLine.Components.Base
{
    /// <summary>
    /// 現價Control
    /// </summary>
    public partial class LimitItem : UserControl
    {
        /// <summary>
        /// LastPrice的方向
        /// </summary>
        private int m_iDirect;

        /// <summary>
        /// Text width when the margin was last set; the size handler compares against it to skip
        /// redundant updates.
        /// </summary>
        private double m_dOldWidth;

        public Path drawRArrow = new Path();

        public Path drawLArrow = new Path();

        public LimitItem(int itype)
        {
            InitializeComponent();

            this.m_dOldWidth = text_value.ActualWidth;
            this.SizeChanged += new SizeChangedEventHandler(LimitItem_SizeChanged);

            if (itype == LimitType.MIN)
            {
                this.text_value.Foreground = Brushes.Green;
                Limit_Img.Source = Func.GetBitmapImage(this, "position_b.png", true, true);
                Limit_Img2.Source = Func.GetBitmapImage(this, "position_b.png", true, true);
            }
            else
            {
                this.text_value.Foreground = Brushes.Red;
                Limit_Img.Source = Func.GetBitmapImage(this, "position_t.png", true, true);
                Limit_Img2.Source = Func.GetBitmapImage(this, "position_t.png", true, true);
            }            
        }
        
        /// <summary>
        /// While m_iDirect is still 0 (neither arrow method called), only the cached width is
        /// updated.
        /// </summary>
        void LimitItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_dOldWidth == text_value.ActualWidth)
            {
                return;
            }
            m_dOldWidth = text_value.ActualWidth;
            if (m_iDirect == 1)
            {
                Limit_Img.Visibility = Visibility.Visible;
                Limit_Img2.Visibility = Visibility.Collapsed;

                // For example, text 40 px wide gives a right margin of -48, so the panel extends
                // past the control by the text plus 8 px.
                panel.Margin = new Thickness(0, 0, -8 - text_value.ActualWidth, 0);
            }
            else if (m_iDirect == 2)
            {
                Limit_Img.Visibility = Visibility.Collapsed;
                Limit_Img2.Visibility = Visibility.Visible;

                panel.Margin = new Thickness(-8 - text_value.ActualWidth, 0, 0, 0);
            }
        }

        /// <summary>
        /// 製作箭頭
        /// </summary>
        private void creatArrow()
        {
            drawRighArrow();
        }

        /// <summary>
        /// 方向向右, 箭頭向右
        /// </summary>
        public void drawRighArrow()
        {
            // Returning early when already on this side avoids resetting visibility and margin on
            // every call.
            if (m_iDirect == 1)
            {
                return;
            }
            Limit_Img.Visibility = Visibility.Visible;
            Limit_Img2.Visibility = Visibility.Collapsed;

            panel.Margin = new Thickness(0, 0, -8 - text_value.ActualWidth, 0);

            m_iDirect = 1;
        }

        /// <summary>
        /// 方向向右, 箭頭向左
        /// </summary>
        public void drawLeftArrow()
        {
            if (m_iDirect == 2)
            {
                return;
            }
            Limit_Img.Visibility = Visibility.Collapsed;
            Limit_Img2.Visibility = Visibility.Visible;

            panel.Margin = new Thickness(-8 - text_value.ActualWidth, 0, 0, 0);            

            m_iDirect = 2;
        }                
    }
}
