/*
 * Drawing toolbar that binds to a chart container through setMainControl, adds extra drawing-tool
 * buttons from the container's line list, and forwards color, width, clear and reverse actions to
 * it. Tool buttons act as mutually exclusive toggles: a click selects the line type on the
 * container, broadcasts it on the TC_DrawType group, and loads the drawing class by reflection
 * when the container has none for that type. A message on that group unchecks all toggles. The
 * handlers dereference drawControl, so setMainControl must run before any button, width or color
 * event.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using TechLine;
using TechLine.Controller;
using TechLine.DrawLine;
using I4Framework;
using Xceed.Wpf.Toolkit;


namespace TechApp
{
    public partial class DrawControl : UserControl
    {
        /// <summary>
        /// The same container object under two interfaces; setMainControl casts it to both and to
        /// MultiMainControl to read the default color.
        /// </summary>
        public MainControlInterface mainControl;
        public DrawControlInterface drawControl;
        public int m_type=0;
        private DataTable tbline;
        /// <summary>
        /// Tool buttons in order: btn_drawLine1 first, then those added by AddDrawButton; its count
        /// is the insert position in drawPanel.
        /// </summary>
        List<ToggleButton> drawBtnList = new List<ToggleButton>();
        List<string> LineList = new List<string>();
        /// <summary>
        /// Maps a line type id to a dotted class name whose first segment is taken as the assembly
        /// name when the class is first created.
        /// </summary>
        Dictionary<int, string> mapLine = new Dictionary<int, string>();
        /// <summary>
        /// Hooks btn_drawLine1, the color picker and the reverse and clear buttons; the
        /// container-dependent setup waits for setMainControl.
        /// </summary>
        public DrawControl()
        {
            InitializeComponent();

            drawBtnList.Add(btn_drawLine1);

            foreach (ToggleButton btn in drawBtnList)
            {
                btn.Click += new RoutedEventHandler(btn_drawLine_Click);
            }
            colorPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(colorPicker_SelectedColorChanged);
            colorPicker.AvailableColors = TempColors.GetAvailableColorList();
            colorPicker.StandardColors = TempColors.GetStandardColorList();

            btn_drawLineReverse.Click += new RoutedEventHandler(btn_drawLineReverse_Click);
            btn_drawLineClear.Click += new RoutedEventHandler(btn_drawLineClear_Click);
        }


        public void setMainControl(object mainCtrl)
        {
            try
            {
                mainControl = mainCtrl as MainControlInterface;
                drawControl = mainCtrl as DrawControlInterface;
                // Default drawing color from row 0 of the global settings; a missing value or
                // non-SolidColorBrush throws and is caught below.
                colorPicker.SelectedColor = ((SolidColorBrush)(mainCtrl as MultiMainControl).TC_GlobalSetDB.Rows[0][TechLine.Components.GlobalSettingKey.DrawLineColor.ToString()]).Color;
                drawControl.TC_DrawLineColor = new SolidColorBrush(colorPicker.SelectedColor);

                Func.RegisterMessage(this, drawControl.TC_DrawType);
                LineList = drawControl.TC_LoadLineList();
                // Only entries with exactly four ';' fields are used: id, image file, class name
                // and tooltip resource key.
                for (int iList = 0; iList < LineList.Count; iList++)
                {
                    string[] sValue = LineList[iList].Split(';');
                    if (sValue.Length == 4)
                    {
                        AddDrawButton(sValue);
                    }
                }

                // Five rows holding widths 1 to 5; an empty Binding binds ItemsSource to this
                // DataContext, and SelectedIndex 0 selects width 1.
                tbline = new DataTable("DRAWSET");
                tbline.Columns.Add("WIDTH", typeof(int));
                tbline.DefaultView.AllowDelete = false;
                tbline.DefaultView.AllowEdit = false;
                tbline.DefaultView.AllowNew = false;
                tbline.DefaultView.ApplyDefaultSort = false;
                for (int i = 0; i < 5; i++)
                {   
                    tbline.Rows.Add(i);
                    tbline.Rows[i]["WIDTH"] = (i + 1).ToString();
                }
                cboLine.DataContext = tbline;
                Binding binding = new Binding();
                this.cboLine.SetBinding(ItemsControl.ItemsSourceProperty, binding);
                cboLine.SelectedIndex = 0;
                cboLine.Style = Func.GetResource("TechApp.LineComboBox",null) as Style;
                
            }
            catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FATAL, this, ex.StackTrace);
            }
        }


        /// <summary>
        /// Unregisters before nulling drawControl, whose TC_DrawType names the group.
        /// </summary>
        public void TC_Clear()
        {
            Func.UnRegisterMessage(this, drawControl.TC_DrawType);
            mainControl = null;
            drawControl = null;
            drawBtnList.Clear();
        }
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            string strGroup = Group as string;
            if (strGroup == drawControl.TC_DrawType)
            {
                foreach (ToggleButton btn in drawBtnList)
                    btn.IsChecked = false;
            }
        }
        #region dll...
        /// <summary>
        /// Inserts the button after the existing tool buttons. Only an id above 0 gets a Tag, click
        /// handler and map entry; otherwise the button is added but does nothing. A duplicate id
        /// makes Dictionary.Add throw, which setMainControl catches, ending the remaining entries.
        /// </summary>
        private void AddDrawButton(string[] content)
        {

            ToggleButton btn = new ToggleButton();
            btn.Width = 24;
            btn.Height = 24;
            drawPanel.Children.Insert(drawBtnList.Count, btn);
            drawBtnList.Add(btn);
            int idx = int.Parse(content[0]);
            if (idx > 0)
            {
                btn.Tag = idx;
                Image m_Img = new Image();
                // Uses the image only when the file exists under the Images folder; otherwise the
                // file name is shown as text.
                if (File.Exists(Prop.AppDictionariesAPath + "Images\\" + content[1]))
                    m_Img.Source = Func.GetBitmapImage(this, content[1], true, true);
                if (m_Img.Source != null)
                    btn.Content = m_Img;
                else
                    btn.Content = content[1];

                btn.ToolTip = (Func.GetResource(content[3], null)).ToString();
                btn.Click += new RoutedEventHandler(btn_drawLine_Click);
                mapLine.Add(idx, content[2]);
            }
        }
        /// <summary>
        /// Returns null when isel is not below the button count.
        /// </summary>
        public ToggleButton TC_getDrawButton(int isel)
        {
            if (drawBtnList.Count > isel)
                return drawBtnList[isel];
            return null;
        }
        #endregion

        #region 划线相关...

        private void btn_drawLineClear_Click(object sender, RoutedEventArgs e)
        {
            if (drawControl.TC_DrawLineControl != null)
            {
                drawControl.TC_drawLineClear();
            }
        }

        private void btn_drawLineReverse_Click(object sender, RoutedEventArgs e)
        {
            if (drawControl.TC_DrawLineControl != null)
            {
                drawControl.TC_drawLineReverse();
            }

            // Black color together with width 9 toggles the container's isActiveDebug flag.
            if (drawControl.TC_DrawLineColor.Color == Brushes.Black.Color && drawControl.TC_DrawLineWidth == 9)
            {
                mainControl.isActiveDebug = !mainControl.isActiveDebug;
            }
        }

        private void cboLine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 to 4 maps to widths 1 to 5.
            drawControl.TC_DrawLineWidth = cboLine.SelectedIndex + 1;
        }

        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            drawControl.TC_DrawLineColor = new SolidColorBrush(colorPicker.SelectedColor);
        }

        /// <summary>
        /// Tag must parse as an integer. All toggles are unchecked before the clicked one is
        /// checked, and the type is broadcast so other listeners uncheck theirs.
        /// </summary>
        private void btn_drawLine_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton r_btn = sender as ToggleButton;
            int iLine = int.Parse(r_btn.Tag.ToString());
            foreach (ToggleButton btnTmp in drawBtnList)
            {
                btnTmp.IsChecked = false;
            }
            drawControl.TC_DrawLineType = iLine;
            r_btn.IsChecked = true;
            Func.SendMessage(this, I4Framework.Define.MessageType.Normal, iLine, drawControl.TC_DrawType);

            // A class is created only once per type; later clicks reuse the registered one.
            // Example: "A.B.C" loads assembly "A" and looks up type "A.B.C". An unknown type
            // returns silently, and a type that is not a BaseDrawLine registers nothing.
            if (drawControl.TC_DrawLineClass(iLine) == null)
            {

                if (mapLine.ContainsKey(iLine))
                {

                    string[] sValue = mapLine[iLine].Split('.');
                    Assembly ass = Assembly.Load(sValue[0]);
                    Type t = null;
                    string m_cName = sValue[0];
                    for (int i = 1; i < sValue.Length; i++)
                    {
                        m_cName += "." + sValue[i];
                    }
                    t = ass.GetType(m_cName);
                    if (t == null)
                        return;
                    BaseDrawLine bdl = Activator.CreateInstance(t) as BaseDrawLine;
                    if (bdl != null)
                        drawControl.TC_AddLineClass(iLine, bdl);
                }
            }
        }
        #endregion
    }
}
