/*
 * Wraps one indicator's info row in a chart: hovering highlights the border and swaps the button
 * style, and clicking opens that indicator's settings in a popup shared by every instance. The
 * close button removes the indicator from the parent container's charts, scales, info panel and
 * main control. When the setting popup closes, the instance that opened it resets its look and
 * caches its data. The constructor subscribes the handlers and TC_Clear detaches them, so TC_Clear
 * must run once the row is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using I4Framework;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;

namespace TechLine.Container
{
    /// <summary>
    /// InfoItemContainer.xaml 的互動邏輯
    /// </summary>
    public partial class InfoItemContainer : UserControl
    {
        /// <summary>
        /// Static, so every row shares one popup; opening settings for another row replaces the
        /// content through changeContent.
        /// </summary>
        private static myPopup m_Popup = new myPopup();
        private TechLineContainer container;

        public BaseControl m_techline;
        public bool showCloseButton = true;
        private bool showSetting = false;
        /// <summary>
        /// Chart border colour read from the global settings with "Black" as the default; used for
        /// both the hover border and the setting panel border.
        /// </summary>
        private BaseProperty<Brush> m_bordBrush;

        public InfoItemContainer(UserControl parent, BaseControl techline)
        {
            InitializeComponent();
            MouseEnter += new MouseEventHandler(TechLineLabel_MouseEnter);
            MouseLeave += new MouseEventHandler(TechLineLabel_MouseLeave);
            btn_close.Click += new RoutedEventHandler(btn_close_Click);
            MouseLeftButtonUp += new MouseButtonEventHandler(Setting_Click);

            container = parent as TechLineContainer;
            m_techline = techline;
            m_bordBrush = m_techline.GetGlobalProperty(GlobalSettingType.BrushProperty, GlobalSettingKey.ChartBorderColor, "Black") as BaseProperty<Brush>;
            // Every instance subscribes to the shared popup's Closed event, so all handlers run on
            // each close and showSetting decides which one reacts.
            m_Popup.Closed += new EventHandler(m_Popup_Closed);
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Only the row whose settings were open (showSetting true) restores its close-button style
        /// and transparent border, then caches its data under its Tag text, so Tag must be set.
        /// </summary>
        void m_Popup_Closed(object sender, EventArgs e)
        {
            if (showSetting)
            {
                showSetting = false;
                if (btn_close.IsHitTestVisible)
                    btn_close.Style = Func.GetResource("InfoSettingButton", null) as Style;
                line_border.BorderBrush = Brushes.Transparent;
                m_techline.TC_CacheData(Tag.ToString());
            }
        }

        public void TC_Clear()
        {
            // New delegates built from the same method and target compare equal, so these removals
            // detach the handlers added in the constructor.
            MouseEnter -= new MouseEventHandler(TechLineLabel_MouseEnter);
            MouseLeave -= new MouseEventHandler(TechLineLabel_MouseLeave);
            btn_close.Click -= new RoutedEventHandler(btn_close_Click);
            MouseLeftButtonUp -= new MouseButtonEventHandler(Setting_Click);
            m_Popup.Closed -= new EventHandler(m_Popup_Closed);
            container = null;
            m_techline = null;
        }

        /// <summary>
        /// itype 1 adds the item unless it is already present, which prevents duplicates; any other
        /// value removes it, and removing an absent item does nothing.
        /// </summary>
        public void setInfoItem(InfoItem item, int itype)
        {
            if (itype == 1)
            {
                if (item_panel.Children.IndexOf(item) == -1)
                    item_panel.Children.Add(item);
            }
            else
            {
                item_panel.Children.Remove(item);
            }
        }

        private void Setting_Click(object sender, MouseButtonEventArgs e)
        {
            container.techList.IndexOf(this);
            if (m_techline != null)
            {
                // Set before the popup opens so that m_Popup_Closed and the mouse-leave handler
                // know this row owns the open settings.
                showSetting = true;
                List<ParamControl> ctrls = m_techline.TC_ShowSettingItem();
                // A null list means the indicator has no inline items, so its own setting window
                // is shown instead of the popup.
                if (ctrls == null)
                {
                    m_techline.TC_ShowSettingWindow();
                    return;
                }
                BaseSetting baseSetting = new BaseSetting();
                baseSetting.m_techline = m_techline;
                baseSetting.border.BorderBrush = m_bordBrush.Value;
                baseSetting.CreateItems(ctrls);
                m_Popup.PlacementTarget = (UIElement)container.techcontrol;
                // m_type acts as a marker: it starts at -1 in myPopup, so placement is set to
                // Center once and skipped on later opens.
                if (m_Popup.m_type != 1)
                {
                    m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                    m_Popup.m_type = 1;
                }
                m_Popup.changeContent(baseSetting);
                m_Popup.IsOpen = true;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // TC_Clear nulls container, so a click after the row is closed returns here.
                if (container == null)
                {
                    return;
                }
                // The row is read before any removal because TC_SetRowViewLimit needs it below.
                int row = Grid.GetRow(container);
                container.techList.RemoveAt(container.techList.IndexOf(this));
                Button button = sender as Button;
                // The button's Tag carries the indicator's BaseControl; it is cleared afterwards
                // so the same control is not removed twice.
                if (button.Tag != null)
                {
                    TechLine.Components.Base.BaseControl baseControl = button.Tag as BaseControl;
                    if (baseControl != null)
                    {
                        container.Charts.Children.Remove(baseControl);
                        container.stackPanel_infoitem.Children.Remove(this);
                        container.mainControl.TC_RemoveComponent(baseControl);
                        Func.UnRegisterMessage(baseControl, container.mainControl.TC_GroupName);
                        // The scale canvas lives in either the left or the right scale panel,
                        // depending on which side the container uses.
                        if (!container.m_isLeftScale)
                            container.Scales_R.Children.Remove((Canvas)baseControl.TC_ScaleInterface);
                        else
                            container.Scales_L.Children.Remove((Canvas)baseControl.TC_ScaleInterface);
                        baseControl.TC_Close();
                    }
                    button.Tag = null;
                }

                // With more than two children left, the remaining charts get their row view limit
                // restored and pending view changes redrawn; otherwise both base views are cleared
                // and the placeholder label is shown.
                if (container.Charts.Children.Count > 2)
                {
                    container.mainControl.TC_SetRowViewLimit(row, true);
                    if (container.mainControl.TC_changeViews > 0)
                    {
                        container.mainControl.TC_DrawChangeViews();
                    }
                }
                else
                {
                    container.foundation.TC_ClearView();
                    container.background.TC_ClearView();
                    container.lblInfo.Visibility = Visibility.Visible;
                }

                // Detaches this row's handlers and references last, after the container has been
                // used.
                TC_Clear();
            }
            catch (Exception ex) { Func.SystemLogger(Define.LogStatus.DEBUG, this, ex.StackTrace); }

        }

        private void TechLineLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (btn_close.IsHitTestVisible)
                btn_close.Style = Func.GetResource("InfoSettingButton", null) as Style;
            // While settings are open the highlight stays, so the row remains marked until the
            // popup closes.
            if (!showSetting)
                line_border.BorderBrush = Brushes.Transparent;
        }

        private void TechLineLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            line_border.BorderBrush = m_bordBrush.Value;
            if (btn_close.IsHitTestVisible)
                btn_close.Style = Func.GetResource("InfoCloseButton", null) as Style;
        }
    }
}
