/*
 * Drives a settings panel for the chart's grid line colour. The constructor fills the colour
 * picker's palettes and wires the checkbox and the colour-change event. Both handlers do nothing
 * until loadValue has found a main bar at index 0. The first call to loadValue that finds one
 * binds the picker's SelectedColor to the global GridLineColor setting. Unchecking stores the
 * current colour and shows Transparent, and checking restores the stored colour. Every colour
 * change is also written as an app-common property.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechApp
{
    /// <summary>
    /// TechSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechSettingControl : UserControl
    {
        private BaseControl techline = null;
        private TechLine.Controller.MultiMainControl mainCtrl = null;
        private bool isInit = false;
        /// <summary>
        /// Colour from before the last uncheck, put back into the picker when the box is checked
        /// again.
        /// </summary>
        private Color m_GridLine;

        public TechSettingControl()
        {
            InitializeComponent();
            GridLineColor.DisplayColorAndName = true;
            GridLineColor.SelectedColorChanged += GridLineColor_SelectedColorChanged;
            GridLineColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            GridLineColor.StandardColors = TechLine.TempColors.GetStandardColorList();
            chk_GridLine.Click += chk_GridLine_Click;
        }

        void chk_GridLine_Click(object sender, RoutedEventArgs e)
        {
            if (techline != null)
            {
                if (chk_GridLine.IsChecked.Value)
                {
                    GridLineColor.IsEnabled = true;
                    // Setting SelectedColor raises SelectedColorChanged, so restoring the colour
                    // also writes the setting again.
                    GridLineColor.SelectedColor = m_GridLine;
                }
                else
                {
                    m_GridLine = GridLineColor.SelectedColor;
                    // Transparent also goes through SelectedColorChanged, so the stored setting
                    // becomes transparent while the box is unchecked.
                    GridLineColor.SelectedColor = System.Windows.Media.Colors.Transparent;
                    GridLineColor.IsEnabled = false;
                }
            }
        }

        void GridLineColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (techline != null)
            {
                // The stored value is the prefix 4, a colon, then the picker's colour text.
                string strValue = string.Format("{0}:{1}", 4, GridLineColor.SelectedColorText);
                Func.SetAppCommonProperty(GlobalSettingKey.GridLineColor.ToString(), strValue, false);
            }
        }

        public void loadValue(TechLine.Controller.MultiMainControl obj)
        {
            // A null result here keeps both event handlers inactive.
            techline = obj.TC_GetMainKBar(0);
            mainCtrl = obj;
            // The global binding is made only once; later calls only refresh techline and
            // mainCtrl.
            if (!isInit && techline != null)
            {
                isInit = true;

                mainCtrl.TC_SetGlobalBinding(GridLineColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, GlobalSettingKey.GridLineColor, new BrushToColorValueConverter());
            }
        }


    }
}
