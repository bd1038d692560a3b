/*
 * Shows the latest real-time quote fields in text blocks, binding their text to the main control's
 * real-time data object and their foreground colors to entries in the global settings object.
 * setMainControl must run before TC_RealTimeData, because both the bindings and the color lookups
 * read mainControl. Each TC_RealTimeData call recolors high, low and close by comparing them with
 * the open price, and recolors the change text by the sign of its parsed value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Animation;
using TechLine.Controller;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechApp
{
    /// <summary>
    /// RealTimeInfo.xaml 的互動邏輯
    /// </summary>
    public partial class RealTimeInfo : UserControl, RealTimeInterface
    {
        MultiMainControl mainControl;

        /// <summary>
        /// Characters trimmed from both ends of the change text so that only the number is left for
        /// parsing.
        /// </summary>
        static char[] updownsymbol = new char[] { ' ', '▲', '▼' };
        public RealTimeInfo()
        {
            InitializeComponent();

        }

        public void setMainControl(MultiMainControl mainCtrl)
        {
            this.mainControl = mainCtrl;
            // Foreground colors follow global settings, so a change to a setting recolors these
            // blocks; the title uses its own color key.
            mainControl.TC_SetGlobalBinding(txtSymbol, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(txtDate, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(txtTime, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(txtOpen, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(txtVolume, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(txtTitle, TextBlock.ForegroundProperty, GlobalSettingKey.TitleColor);
            mainControl.TC_SetGlobalBinding(txtChange, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            mainControl.TC_SetGlobalBinding(txtQTY, TextBlock.ForegroundProperty, GlobalSettingKey.ChartFontColor);
            // Converted fields receive mainControl as the converter parameter (see TextBinding);
            // date, time and symbol below show the raw bound value.
            TextBinding(txtOpen, "OPEN", new ValueToPriceConverter());
            TextBinding(txtHigh, "HIGH", new ValueToPriceConverter());
            TextBinding(txtLow, "LOW", new ValueToPriceConverter());
            TextBinding(txtClose, "CLOSE", new ValueToPriceConverter());
            TextBinding(txtVolume, "VOLUME", new ValueToStringConverter());
            TextBinding(txtChange, "UPDOWN", new ValueToUPDOWNConverter());
            TextBinding(txtQTY, "QTY", new ValueToStringConverter());
            TextBinding(txtDate, "DATE");
            TextBinding(txtTime, "TIME");
            TextBinding(txtSymbol, "SYMBOL");
        }

        public void TC_Close()
        {
            this.mainControl = null;
        }

        private void TextBinding(TextBlock tb, string strName, IValueConverter conver = null)
        {
            // The data context is set on each block so that the binding path (a field name such as
            // "OPEN") resolves against the real-time data object.
            tb.DataContext = mainControl.TC_RealTimeDB;
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding(strName);
            if (conver != null)
            {
                binding.Converter = conver;
                binding.ConverterParameter = this.mainControl;
            }
            tb.SetBinding(TextBlock.TextProperty, binding);
        }

        private void TextColorBinding(TextBlock tb, String strName, IValueConverter conver = null)
        {
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding(strName);
            // Unlike TextBinding, the source is set directly on the global settings object, and
            // the path is the name of a setting key.
            binding.Source = mainControl.TC_GlobalSetDB;
            if (conver != null)
            {
                binding.Converter = conver;
            }
            tb.SetBinding(TextBlock.ForegroundProperty, binding);
        }
        public void TC_RealTimeData(KData kd)
        {
            // The open price is the reference for each block: above it uses the up color, below it
            // the down color, and equal uses the normal font color.
            SetItemColor(txtHigh, kd.Open, kd.High);
            SetItemColor(txtLow, kd.Open, kd.Low);
            SetItemColor(txtClose, kd.Open, kd.Close);
            // For example, "▲0.5" trims to "0.5"; a bare "-" is treated as zero so that the parse
            // below succeeds.
            String strchange = txtChange.Text.Trim(updownsymbol);
            if (strchange == "-")
            {
                strchange = "0";
            }
            // Scaling by 1e8 into a long keeps the sign of small fractions when comparing with
            // zero: 0.5 becomes 50000000 and gets the up color, and -0.25 gets the down color.
            SetItemColor(txtChange, 0, Convert.ToInt64(Convert.ToDouble(strchange) * 100000000));
        }

        private void SetItemColor(TextBlock tb, long open, long val)
        {
            if (val > open)
            {
                TextColorBinding(tb, GlobalSettingKey.ChartUpColor.ToString());
            }
            else if (val < open)
            {
                TextColorBinding(tb, GlobalSettingKey.ChartDnColor.ToString());
            }
            else
            {
                TextColorBinding(tb, GlobalSettingKey.ChartFontColor.ToString());
            }
        }
    }
}
