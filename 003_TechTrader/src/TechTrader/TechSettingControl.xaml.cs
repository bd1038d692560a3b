/*
 * A WPF settings panel for chart appearance: nine color pickers, a K-bar offset spinner, a K-bar
 * type combo box and two check boxes. The constructor fills the pickers' palettes and the combo's
 * items and hooks every change handler; loadValue must then be called with a TechControl to
 * capture its chart and controller and, on the first call that finds a chart, bind the controls to
 * global settings. Until a chart has been captured, the handlers do nothing. Once it has, each
 * change is stored as a "prefix:value" string through SetAppCommonProperty, and the K-bar controls
 * also redraw the chart and broadcast "TopicForKBarSetting". The three default buttons ask for
 * confirmation and then write stored defaults back into the controls.
 */
namespace TechTrader
{
    /// <summary>
    /// TechSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechSettingControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Chart taken from the TechControl on each loadValue call; while it is null every handler
        /// below skips its work, so changes made before a chart exists are neither drawn nor
        /// persisted.
        /// </summary>
        private TechLine.Components.Base.BaseControl techline;
        /// <summary>
        /// Controller that owns the K-bar offset, view range and drawing; the offset handler and
        /// the K-bar handlers call into it to redraw.
        /// </summary>
        private TechLine.Controller.MultiMainControl mainCtrl;
        /// <summary>
        /// Becomes true only after a call to loadValue that found a chart, so the bindings are set
        /// up once; a call made while the chart is still null leaves it false, and a later call can
        /// still do the setup.
        /// </summary>
        private bool isInit = false;

        /// <summary>
        /// Reassigns techline and mainCtrl on every call, but seeds the spinner and creates the
        /// global bindings only on the first call that has a chart, so repeated calls do not stack
        /// duplicate bindings.
        /// </summary>
        public void loadValue(TechControl obj)
        {
            this.techline = obj.GetMainKBarChart();
            this.mainCtrl = obj.GetMainCtrl;

            if ((this.isInit == false) && (this.techline != null))
            {
                this.isInit = true;

                // The spinner is seeded before its maximum is set; its ValueChanged handler then
                // finds the value equal to TC_KbarOffset and returns without redrawing.
                this.txt_kbar.Value = this.mainCtrl.TC_KbarOffset;
                // For example, if TC_defaultViews is 120, the spinner can range up to 119.
                this.txt_kbar.Maximum = (this.mainCtrl.TC_defaultViews - 1); // 商品類別無法決定DefaultViews可由畫面捲動，因此Max要以商品類別資料為主

                // Each color picker's SelectedColor is tied to one global setting key through a
                // BrushToColorValueConverter, so the picker and the chart read the same value.
                this.mainCtrl.TC_SetGlobalBinding(this.upColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.ChartUpColor,  new TechLine.Components.Base.BrushToColorValueConverter()); 
                this.mainCtrl.TC_SetGlobalBinding(this.dnColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.ChartDnColor, new TechLine.Components.Base.BrushToColorValueConverter());
                this.mainCtrl.TC_SetGlobalBinding(this.parColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.ChartParColor, new TechLine.Components.Base.BrushToColorValueConverter());

                this.mainCtrl.TC_SetGlobalBinding(this.ChartBackground, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.ChartBackground, new TechLine.Components.Base.BrushToColorValueConverter());
                this.mainCtrl.TC_SetGlobalBinding(this.ChartFontColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.ChartFontColor, new TechLine.Components.Base.BrushToColorValueConverter());
                this.mainCtrl.TC_SetGlobalBinding(this.ChartTitleColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.TitleColor, new TechLine.Components.Base.BrushToColorValueConverter());
                this.mainCtrl.TC_SetGlobalBinding(this.ChartBorderColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.ChartBorderColor, new TechLine.Components.Base.BrushToColorValueConverter());
                this.mainCtrl.TC_SetGlobalBinding(this.GridLineColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.GridLineColor, new TechLine.Components.Base.BrushToColorValueConverter());

                this.mainCtrl.TC_SetGlobalBinding(this.CrossLineColor, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty, TechLine.Components.GlobalSettingKey.CrossLineColor, new TechLine.Components.Base.BrushToColorValueConverter());

                // The combo's selected index and the check boxes' IsChecked map onto their keys
                // directly, so these bindings pass no converter.
                this.mainCtrl.TC_SetGlobalBinding(this.cbo_kType, System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, TechLine.Components.GlobalSettingKey.KbarType, null);
                this.mainCtrl.TC_SetGlobalBinding(this.chk_MinMax, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, TechLine.Components.GlobalSettingKey.KbarMinMax, null);
                this.mainCtrl.TC_SetGlobalBinding(this.chk_LastPrice, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, TechLine.Components.GlobalSettingKey.KbarLastPrice, null);
               
            }
        }

        /// <summary>
        /// Persists only the two check boxes, in the same "3:0" or "3:1" form their click handlers
        /// write. IsChecked.Value is read, so each box is expected to be checked or unchecked,
        /// never null.
        /// </summary>
        public void saveValue()
        {
            string strValue = string.Format("{0}:{1}", 3, (this.chk_MinMax.IsChecked.Value ? 1 : 0)); //chk_MinMax
            I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.KbarMinMax.ToString(), strValue);

            strValue = string.Format("{0}:{1}", 3, (this.chk_LastPrice.IsChecked.Value ? 1 : 0)); //chk_LastPrice
            I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.KbarLastPrice.ToString(), strValue);

            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "TechSetting-saveValue-End");
        }
        
        /// <summary>
        /// InitializeComponent runs first because the named pickers, spinner, combo and check boxes
        /// exist only after it. Handlers are attached here, before loadValue, and rely on the
        /// techline guard until a chart is captured.
        /// </summary>
        public TechSettingControl()
        {
            this.InitializeComponent();
            this.upColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.upColor_SelectedColorChanged);
            // Every picker is given its own call's result for the same two palette lists, so all
            // nine offer the same choices.
            this.upColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.upColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.dnColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.dnColor_SelectedColorChanged);
            this.dnColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.dnColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.parColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.parColor_SelectedColorChanged);
            this.parColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.parColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.ChartBackground.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.ChartBackground_SelectedColorChanged);
            this.ChartBackground.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.ChartBackground.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.ChartFontColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.ChartFontColor_SelectedColorChanged);
            this.ChartFontColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.ChartFontColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.ChartBorderColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.ChartBorderColor_SelectedColorChanged);
            this.ChartBorderColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.ChartBorderColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.GridLineColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.GridLineColor_SelectedColorChanged);
            this.GridLineColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.GridLineColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.CrossLineColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.CrossLineColor_SelectedColorChanged);
            this.CrossLineColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.CrossLineColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            this.ChartTitleColor.SelectedColorChanged += new System.Windows.RoutedPropertyChangedEventHandler<System.Windows.Media.Color>(this.ChartTitleColor_SelectedColorChanged);
            this.ChartTitleColor.AvailableColors = TechLine.TempColors.GetAvailableColorList();
            this.ChartTitleColor.StandardColors = TechLine.TempColors.GetStandardColorList();

            // ValueChanged is hooked here, so the value seeded in loadValue also passes through
            // txt_kbar_ValueChanged.
            this.txt_kbar.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.txt_kbar_ValueChanged);

            // The resource text is split on both ':' and ',', and every piece becomes one item in
            // order; for a text "a:b,c" the items are a, b and c. An item's position is the index
            // later stored and bound for KbarType.
            foreach (string key in I4Framework.Func.GetResource("TechLine.KBar.k02", "").ToString().Split(new char[] { ':', ',' }))
            {
                this.cbo_kType.Items.Add(key);
            }

            this.cbo_kType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbo_kType_SelectionChanged);

            this.chk_MinMax.Click += new System.Windows.RoutedEventHandler(this.chk_MinMax_Click);

            this.chk_LastPrice.Click += new System.Windows.RoutedEventHandler(this.chk_LastPrice_Click);
        }

        /// <summary>
        /// Persists the cross-line color as "4:" followed by the picker's color text, the form
        /// shared by all the color handlers below. The chart picks up the color through the binding
        /// made in loadValue, so this handler does not redraw.
        /// </summary>
        private void CrossLineColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.CrossLineColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.CrossLineColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Applies a new K-bar offset to the chart. Returns early when the spinner is cleared (no
        /// value) or when the value already equals the controller's offset, which avoids a needless
        /// redraw.
        /// </summary>
        private void txt_kbar_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (!this.txt_kbar.Value.HasValue)
            {
                return;
            }

            if (this.mainCtrl.TC_KbarOffset == this.txt_kbar.Value.Value)
            {
                return;
            }

            if (this.techline != null)
            {
                // Order matters: the offset is set first, the view's max and min are recomputed
                // from it, the data is refreshed, and only then is the chart drawn and the change
                // broadcast to listeners of "TopicForKBarSetting".
                this.mainCtrl.TC_KbarOffset = this.txt_kbar.Value.Value;
                this.mainCtrl.GetViewMaxMin();
                this.mainCtrl.SetTechData(false);
                this.mainCtrl.DrawTechs(false, false);
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ObjectArgs, this.mainCtrl, "TopicForKBarSetting");
                // Unlike the other settings, the offset is stored as a plain number with no
                // "prefix:" part, which is also how btn_default2 parses its default with
                // int.Parse.
                I4Framework.Func.SetAppCommonProperty("KbarOffset", this.txt_kbar.Value.Value.ToString());
            }
        }

        /// <summary>
        /// Redraws and broadcasts only while the panel is visible, but the "3:0" or "3:1" value is
        /// stored even when it is hidden.
        /// </summary>
        private void chk_LastPrice_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.techline != null)
            {
                if (this.IsVisible)
                {
                    this.mainCtrl.DrawTechs(false, false);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ObjectArgs, this.mainCtrl, "TopicForKBarSetting");
                }

                string strValue = string.Format("{0}:{1}", 3, (this.chk_LastPrice.IsChecked.Value ? 1 : 0)); //chk_LastPrice
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.KbarLastPrice.ToString(), strValue);
            }
        }

        /// <summary>
        /// Same pattern as chk_LastPrice_Click, for the min/max setting: redraw and broadcast only
        /// while visible, store the value in every case once a chart exists.
        /// </summary>
        private void chk_MinMax_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.techline != null)
            {
                if (this.IsVisible)
                {
                    this.mainCtrl.DrawTechs(false, false);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ObjectArgs, this.mainCtrl, "TopicForKBarSetting");
                }

                string strValue = string.Format("{0}:{1}", 3, (this.chk_MinMax.IsChecked.Value ? 1 : 0));
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.KbarMinMax.ToString(), strValue);
            }
        }

        /// <summary>
        /// Differs from the check box handlers by passing true as the first DrawTechs argument. It
        /// stores the selection as "1:" plus the index, so clearing the selection stores "1:-1".
        /// </summary>
        private void cbo_kType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.techline != null)
            {
                if (this.IsVisible)
                {
                    this.mainCtrl.DrawTechs(true, false);
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.ObjectArgs, this.mainCtrl, "TopicForKBarSetting");
                }

                string strValue = string.Format("{0}:{1}", 1, this.cbo_kType.SelectedIndex);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.KbarType.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the title color as "4:" plus the picker's color text; like every color handler
        /// it does nothing until loadValue has captured a chart.
        /// </summary>
        private void ChartTitleColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.ChartTitleColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.TitleColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the grid line color in the same "4:" form under the GridLineColor key.
        /// </summary>
        private void GridLineColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.GridLineColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.GridLineColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the chart border color in the same "4:" form under the ChartBorderColor key.
        /// </summary>
        private void ChartBorderColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.ChartBorderColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.ChartBorderColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the chart font color in the same "4:" form under the ChartFontColor key.
        /// </summary>
        private void ChartFontColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.ChartFontColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.ChartFontColor.ToString(), strValue);

            }
        }

        /// <summary>
        /// Persists the chart background color in the same "4:" form under the ChartBackground key.
        /// </summary>
        private void ChartBackground_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.ChartBackground.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.ChartBackground.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the flat-line color in the same "4:" form under the ChartParColor key.
        /// </summary>
        private void parColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.parColor.SelectedColorText); // 平線
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.ChartParColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the down color in the same "4:" form under the ChartDnColor key.
        /// </summary>
        private void dnColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.dnColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.ChartDnColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Persists the up color in the same "4:" form under the ChartUpColor key.
        /// </summary>
        private void upColor_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (this.techline != null)
            {
                string strValue = string.Format("{0}:{1}", 4, this.upColor.SelectedColorText);
                I4Framework.Func.SetAppCommonProperty(TechLine.Components.GlobalSettingKey.ChartUpColor.ToString(), strValue);
            }
        }

        /// <summary>
        /// Reads a default entry as a colon-separated list of nine color strings, in this fixed
        /// order: up, down, flat, background, font, border, title, grid line, cross line. The list
        /// is assigned to the pickers by position.
        /// </summary>
        private void setDefaultColr(string strKey)
        {
            try
            {
                // With an empty or short entry, the first index past the end throws. That
                // exception, or a color string that ConvertFromString cannot parse, is caught and
                // logged, and any pickers already assigned keep their new colors.
                string[] colorData = I4Framework.Func.GetAppCommonDefaultProperty(strKey, "").ToString().Split(new char[] { ':' });

                this.upColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[0]);
                this.dnColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[1]);
                this.parColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[2]);
                this.ChartBackground.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[3]);
                this.ChartFontColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[4]);
                this.ChartBorderColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[5]);
                this.ChartTitleColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[6]);
                this.GridLineColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[7]);
                this.CrossLineColor.SelectedColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(colorData[8]);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows an OK/Cancel confirmation and applies the "LightColor" default set unless the user
        /// cancels.
        /// </summary>
        private void btn_default1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(I4Framework.Func.GetResource("TechTrader.k52", null).ToString(), I4Framework.Func.GetResource("TechTrader.k51", null).ToString(), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }
            setDefaultColr("LightColor");
        }

        /// <summary>
        /// After confirmation, restores the K-bar offset, the two check boxes and the K-bar type
        /// from their stored defaults. Because each step runs in order inside one try, a failure
        /// partway leaves the earlier controls already changed.
        /// </summary>
        private void btn_default2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(I4Framework.Func.GetResource("TechTrader.k53", null).ToString(), I4Framework.Func.GetResource("TechTrader.k51", null).ToString(), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }
           
            try
            {
                // A missing offset default falls back to "0"; a non-numeric one makes int.Parse
                // throw, which is caught below before any check box is touched.
                this.txt_kbar.Value = int.Parse(I4Framework.Func.GetAppCommonDefaultProperty("KbarOffset", "0").ToString());

                // Defaults are expected in "prefix:value" form, so element 1 is the value. For
                // example, "3:1" checks the box and "3:0" clears it, while an empty default has no
                // element 1 and throws.
                string defaultValue = I4Framework.Func.GetAppCommonDefaultProperty(TechLine.Components.GlobalSettingKey.KbarMinMax.ToString(), "").ToString().Split(new char[] { ':' })[1];
                if (defaultValue == "1")
                {
                    // Setting IsChecked in code does not raise Click, so chk_MinMax_Click neither
                    // redraws nor stores the value here.
                    this.chk_MinMax.IsChecked = true;
                }
                else
                {
                    this.chk_MinMax.IsChecked = false;
                }

                defaultValue = I4Framework.Func.GetAppCommonDefaultProperty(TechLine.Components.GlobalSettingKey.KbarLastPrice.ToString(), "").ToString().Split(new char[] { ':' })[1];
                if (defaultValue == "1")
                {
                    this.chk_LastPrice.IsChecked = true;
                }
                else
                {
                    this.chk_LastPrice.IsChecked = false;
                }

                defaultValue = I4Framework.Func.GetAppCommonDefaultProperty(TechLine.Components.GlobalSettingKey.KbarType.ToString(), "").ToString().Split(new char[] { ':' })[1];
                // Assigning a different SelectedIndex raises SelectionChanged, so
                // cbo_kType_SelectionChanged redraws and stores the restored type when a chart
                // exists.
                this.cbo_kType.SelectedIndex = int.Parse(defaultValue);
            }
            catch (System.Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Shows the confirmation with a different title resource than the first button and applies
        /// the "DeepColor" default set unless the user cancels.
        /// </summary>
        private void btn_default3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(I4Framework.Func.GetResource("TechTrader.k52", null).ToString(), I4Framework.Func.GetResource("TechTrader.k57", null).ToString(), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
            {
                return;
            }

            setDefaultColr("DeepColor");
        }
    }
}
