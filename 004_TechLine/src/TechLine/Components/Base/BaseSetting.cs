/*
 * Builds a settings panel for one indicator from a list of ParamControl descriptions. Each entry
 * gets a label and, depending on its type code, a color picker, combo box, check box or integer
 * spinner bound to the entry's binding. Edits flow back to m_techline: color changes call
 * TC_ColorChanged, and other edits recompute the data and redraw when the chart requires it.
 * CreateItems can be called again, because it first detaches handlers and bindings from the
 * previous editors. In message-box mode, the OK button sets isOK and closes Owner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace TechLine.Components.Base
{
    public partial class BaseSetting : UserControl
    {
        /// <summary>
        /// Read in Loaded, so it must be set before the control loads for the OK button to stay
        /// visible.
        /// </summary>
        public bool isMsgBox = false;

        public Window Owner = null;

        /// <summary>
        /// Set by OK or Enter; callers read it after Owner closes.
        /// </summary>
        public bool isOK = false;

        /// <summary>
        /// Receives every edit, so it must be set before any editor fires.
        /// </summary>
        public BaseControl m_techline;


        /// <summary>
        /// Parameter descriptions of the current panel, rebuilt on each CreateItems call.
        /// </summary>
        private List<ParamControl> controlList = new List<ParamControl>();

        /// <summary>
        /// Labels and editors added by the last CreateItems, so they can be removed without
        /// touching the grid's other children.
        /// </summary>
        private List<UIElement> itemElements = new List<UIElement>();

        /// <summary>
        /// Detaches handlers and clears bindings so that removed editors stop pushing values into
        /// old binding sources or calling ReDraw.
        /// </summary>
        private void RemoveItemElements()
        {
            foreach (UIElement el in itemElements)
            {
                Main_Grid.Children.Remove(el);
                if (el is ColorPicker) ((ColorPicker)el).SelectedColorChanged -= crPicker_SelectedColorChanged;
                else if (el is ComboBox) ((ComboBox)el).SelectionChanged -= cbo_SelectionChanged;
                else if (el is CheckBox) ((CheckBox)el).Click -= chkbox_Click;
                else if (el is IntegerUpDown) ((IntegerUpDown)el).ValueChanged -= iud_ValueChanged;
                BindingOperations.ClearAllBindings(el);
            }
            itemElements.Clear();
        }

        public BaseSetting()
        {
            InitializeComponent();
            btn_cancel.Visibility = System.Windows.Visibility.Collapsed;
        }

        void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReDraw();
        }

        void BaseSetting_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isMsgBox)
            {
                btn_ok.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        void chkbox_Click(object sender, RoutedEventArgs e)
        {
            ReDraw();
        }

        void iud_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ReDraw();
        }

        void crPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            m_techline.TC_ColorChanged();
        }

        /// <summary>
        /// Recomputes the indicator data, then redraws only if IsReDrawChart reports that the chart
        /// needs it.
        /// </summary>
        private void ReDraw()
        {
            m_techline.TC_SetTechData(true);
            if (m_techline.IsReDrawChart())
            {
                m_techline.TC_DrawTech();
            }
        }

        /// <summary>
        /// Drops all grid rows after the first, then inserts one auto-height row per parameter at
        /// index i, ahead of the kept row. The children count is recorded first so only elements
        /// added here are tracked for the next rebuild.
        /// </summary>
        public void CreateItems(List<ParamControl> paramList)
        {
            controlList.Clear();
            RemoveItemElements();
            if (Main_Grid.RowDefinitions.Count > 1)
            {
                Main_Grid.RowDefinitions.RemoveRange(1, Main_Grid.RowDefinitions.Count - 1);
            }
            int firstNew = Main_Grid.Children.Count;
            for (int i = 0; i < paramList.Count; i++)
            {
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                Main_Grid.RowDefinitions.Insert(i, rd);
                TextBlock lblText = new TextBlock();
                lblText.Text = paramList[i].Title;
                lblText.VerticalAlignment = VerticalAlignment.Center;
                lblText.Margin = new Thickness(0, 3, 10, 3);
                Grid.SetRow(lblText, i);
                Grid.SetColumn(lblText, 0);
                Main_Grid.Children.Add(lblText);


                Thickness tkness = new Thickness(0, 3, 0, 3);
                // Type 2 is a color picker, 3 a combo box, 4 a check box, and 5 and 6 are integer
                // spinners; any other type gets only a label.
                if (paramList[i].type == 2)
                {
                    ColorPicker crPicker = new ColorPicker();
                    crPicker.Margin = tkness;
                    crPicker.DisplayColorAndName = true;
                    crPicker.Height = 25;
                    crPicker.AvailableColors = TempColors.GetAvailableColorList();
                    crPicker.StandardColors = TempColors.GetStandardColorList();
                    crPicker.SetBinding(ColorPicker.SelectedColorProperty, paramList[i].bindObj);
                    crPicker.SelectedColorChanged += crPicker_SelectedColorChanged;
                    Grid.SetRow(crPicker, i);
                    Grid.SetColumn(crPicker, 1);
                    Main_Grid.Children.Add(crPicker);
                }
                else if (paramList[i].type == 3)
                {
                    ComboBox cbo_lineType = new ComboBox();
                    cbo_lineType.Margin = tkness;
                    // Both ':' and ',' separate items, so "a:b,c" yields the three entries a, b
                    // and c; the binding targets SelectedIndex, so the bound value is the item's
                    // position.
                    string[] comboarr = paramList[i].comboList.Split(new char[] { ':', ',' });
                    foreach (var item in comboarr)
                    {
                        cbo_lineType.Items.Add(item);
                    }
                    cbo_lineType.SetBinding(ComboBox.SelectedIndexProperty, paramList[i].bindObj);
                    cbo_lineType.SelectionChanged += cbo_SelectionChanged;
                    Grid.SetRow(cbo_lineType, i);
                    Grid.SetColumn(cbo_lineType, 1);
                    Main_Grid.Children.Add(cbo_lineType);
                }
                else if (paramList[i].type == 4)
                {
                    CheckBox cb_isshow = new CheckBox();
                    cb_isshow.Margin = tkness;
                    cb_isshow.VerticalAlignment = VerticalAlignment.Center;
                    cb_isshow.SetBinding(CheckBox.IsCheckedProperty, paramList[i].bindObj);
                    cb_isshow.Tag = paramList[i];
                    cb_isshow.Click += chkbox_Click;
                    Grid.SetRow(cb_isshow, i);
                    Grid.SetColumn(cb_isshow, 1);
                    Main_Grid.Children.Add(cb_isshow);
                }
                else if (paramList[i].type == 5)
                {
                    IntegerUpDown iud = new IntegerUpDown();
                    iud.Margin = tkness;
                    // Type 5 always has a lower bound of 1; type 6 takes its lower bound from
                    // bindValMin.
                    iud.Minimum = 1;
                    iud.Maximum = paramList[i].bindValMax;
                    iud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, paramList[i].bindObj);
                    iud.Tag = paramList[i];
                    iud.ValueChanged += iud_ValueChanged;
                    Grid.SetRow(iud, i);
                    Grid.SetColumn(iud, 1);
                    Main_Grid.Children.Add(iud);
                }
                else if (paramList[i].type == 6)
                {
                    IntegerUpDown iud = new IntegerUpDown();
                    iud.Margin = tkness;
                    iud.Minimum = paramList[i].bindValMin;
                    iud.Maximum = paramList[i].bindValMax;
                    iud.SetBinding(Xceed.Wpf.Toolkit.IntegerUpDown.ValueProperty, paramList[i].bindObj);
                    iud.Tag = paramList[i];
                    iud.ValueChanged += iud_ValueChanged;
                    Grid.SetRow(iud, i);
                    Grid.SetColumn(iud, 1);
                    Main_Grid.Children.Add(iud);
                }
                controlList.Add(paramList[i]);
            }
            for (int k = firstNew; k < Main_Grid.Children.Count; k++)
            {
                itemElements.Add(Main_Grid.Children[k]);
            }
            // Places the result group at row index count + 1, below the parameter rows.
            Grid.SetRow(group_result, paramList.Count + 1);
        }

        /// <summary>
        /// Enter acts like the OK button.
        /// </summary>
        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btn_ok_Click(null, null);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            isOK = true;
            if (Owner != null)
            {
                Owner.Close();
            }
        }
    }
}
