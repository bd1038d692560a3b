/*
 * Hosts a chart workspace around one TechLine MultiMainControl. The constructor picks the starting
 * symbol from its argument or from the DefaultSymbol app property, splitting "code:name", and
 * wires the key, mouse and button handlers. The first Loaded event creates the controller,
 * connects rtControl, techControl, commandCtrl and scrollCtrl to it, adds the time scale,
 * registers the controller's message topics and restores the saved custom settings.
 * OnFrameworkMessageEx then keeps the symbol, the view count and the add-button state in step with
 * those messages. Most handlers dereference mainControl, so they rely on Loaded having run. When
 * the main window closes, old status files are deleted and each TechLineContainer saves its state.
 */
using I4Framework;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TechLine.Components;
using TechLine.Container;
using Xceed.Wpf.Toolkit;

namespace TechApp
{
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// If set before Loaded, the mouse-up hook goes on this window instead of the main window,
        /// and it becomes the controller's owner window.
        /// </summary>
        public Window parentWindow = null;

        /// <summary>
        /// One popup is reused for every opening of the settings panel.
        /// </summary>
        myPopup m_Popup = new myPopup();

        private TechLine.Controller.MultiMainControl mainControl = null;
        private TechSettingControl m_setting = null;

        /// <summary>
        /// Number of bars in view, taken from the last DataCount message and capped at the total.
        /// </summary>
        public int m_views = 0;

        public string m_symbol = "";
        private string m_symbolName = "";
        /// <summary>
        /// Set on first Loaded from Tag, or "TechApp.custom"; it is the prefix of the status files
        /// removed in SaveAppStatus.
        /// </summary>
        public string customFileName = "";
        /// <summary>
        /// Last totals received in a DataCount message.
        /// </summary>
        private int totalCount = 0, viewCount = 0;

        public UserControl2()
        {
            creatComponent("");
        }

        public UserControl2(string symbol)
        {
            creatComponent(symbol);
        }

        /// <summary>
        /// 建立控制項
        /// </summary>
        private void creatComponent(string symbol)
        {
            InitializeComponent();

            if (symbol != "")
            {
                m_symbol = symbol;
            }
            else
            {
                m_symbol = Func.GetAppProperty("DefaultSymbol", "").ToString();
            }

            // A colon anywhere after the first character splits the value; for example, "X:Y"
            // gives code "X" and name "Y", while ":Y" is kept whole.
            if (m_symbol.IndexOf(":") > 0)
            {
                string[] array = m_symbol.Split(new char[]{
                    ':'
                });
                if (array.Length > 1)
                {
                    m_symbol = array[0];
                    m_symbolName = array[1];
                }
                else
                {
                    m_symbol = "";
                }
            }

            // This switches the whole process to software rendering, not just this control.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

            Func.RegisterMessage(this, "I4_ChangeSymbol");
            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            // Prop.MainWindow must exist when the control is constructed, because the save on
            // close is hooked here.
            Prop.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

            MouseUp += new MouseButtonEventHandler(UserControl2_MouseUp);
            KeyDown += new KeyEventHandler(UserControl_KeyDown);
            // The preview handler catches Up and Down during tunnelling, before child controls
            // such as the symbol box can use them.
            PreviewKeyDown += new KeyEventHandler(UserControl2_PreviewKeyDown);

            btn_Shift.Click += new RoutedEventHandler(btn_Shift_Click);
        }

        void UserControl2_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere returns focus to the symbol box, so typing goes there.
            commandCtrl.text_symbol.Focus();
        }

        void UserControl2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Up)
            {
                // Up adds -10 and Down adds +10 to TC_KeyRL, and then the key is marked handled.
                mainControl.TC_KeyRL.Add(-10);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Down)
            {
                mainControl.TC_KeyRL.Add(10);
                e.Handled = true;
            }
        }

        void btn_Shift_Click(object sender, RoutedEventArgs e)
        {
            // 檢查型態
            if (grid_Type.Visibility == Visibility.Collapsed)
            {
                grid_Type.Visibility = Visibility.Visible;
                // The button style flips together with the panel's visibility, so it always
                // matches the current state.
                btn_Shift.Style = Func.GetResource("SplitterButtonHidden2") as Style;
            }
            else
            {
                grid_Type.Visibility = Visibility.Collapsed;
                btn_Shift.Style = Func.GetResource("SplitterButtonShow2") as Style;
            }
        }

        void btn_add_Click(object sender, RoutedEventArgs e)
        {
            techControl.addRow(false);
            // Rows are capped at 11; a "DeleteRow" status message enables the button again.
            if (techControl.grid.RowDefinitions.Count >= 11)
            {
                btn_add.IsEnabled = false;
            }
        }

        void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 只有游標穿越時，才送訊息重新計算
            if (mainControl.TC_DrawLineType >= 0)
            {
                // An empty payload is sent on the controller's range-change topic, and a negative
                // TC_DrawLineType skips it.
                Func.SendMessage(this, I4Framework.Define.MessageType.Req, "", mainControl.TC_changeRangeMsgID);
            }
        }

        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If an earlier Closing handler cancelled the close, nothing is saved.
            if (e.Cancel)
                return;

            SaveAppStatus();
        }

        public void SaveAppStatus()
        {
            // 先清除舊檔案
            DirectoryInfo path = new DirectoryInfo(Prop.AppUsersPath);

            // The "?" wildcard stands for one character; for example, a prefix of "TechApp.custom"
            // matches "TechApp.custom1Tech.txt", and StartsWith checks the prefix again.
            FileInfo[] oldfiles = path.GetFiles(customFileName + "?Tech.txt");
            foreach (FileInfo file in oldfiles)
            {
                if (file.Name.StartsWith(customFileName))
                    file.Delete(); //刪除
            }


            // This runs after the deletion, so the containers write into a folder already cleared
            // of the old matching files.
            foreach (UIElement element in techControl.grid.Children)
            {
                TechLineContainer l = element as TechLineContainer;
                if (l != null)
                    l.SaveStatus("");
            }
        }

        public void GetData(int views, string symbol, bool isReturn = true, string symbolName = "")
        {
            Stopwatch sw = new Stopwatch();
            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_DEBUG, this, "GetData 訂閱資料-start:" + symbol);
            sw.Start();

            // Only the changeSymbol call below is timed; views and isReturn take no part.
            m_symbol = symbol;
            m_symbolName = symbolName;
            commandCtrl.changeSymbol(m_symbol, m_symbolName);

            sw.Stop();
            TimeSpan ts = sw.Elapsed;
            // Elapsed time is shown as mm:ss.cc; for example, 1.234 s gives "00:01.23".
            string sTotalTime = string.Format("{0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_DEBUG, this, "GetData 訂閱資料-end:" + sTotalTime);
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group is matched as a string against this control's registered topics, which
                // come from the controller for all but I4_ChangeSymbol.
                string group = Group as string;

                // TechApp自己的訊息
                if (group == mainControl.TC_ChangeSlider)
                {
                    string strPara = MsgData.ToString();
                    // The payload is "DataCount:total:view"; for example, "DataCount:500:120" sets
                    // m_views to 120, and "DataCount:80:120" sets it to 80.
                    if (strPara.StartsWith("DataCount"))
                    {
                        String[] Values = strPara.Split(':');
                        totalCount = int.Parse(Values[1]);
                        viewCount = int.Parse(Values[2]);

                        // A total of zero leaves m_views unchanged.
                        if (totalCount == 0)
                            return;

                        if (m_views != viewCount)
                        {
                            if (totalCount > viewCount)
                            {
                                m_views = viewCount;
                            }
                            else
                            {
                                m_views = totalCount;
                            }
                        }

                    }
                }
                else if (group == "I4_ChangeSymbol")
                {
                    TCoreAPI.DataObject pSymbol = MsgData as TCoreAPI.DataObject;

                    // While the command control is locked, symbol broadcasts from elsewhere are
                    // ignored.
                    if (commandCtrl.m_isLock)
                        return;

                    // A broadcast of the symbol already shown does not trigger another change.
                    if (pSymbol != null && m_symbol != pSymbol.Symbol)
                    {
                        m_symbolName = pSymbol.SecurityName;
                        m_symbol = pSymbol.Symbol;
                        commandCtrl.changeSymbol(m_symbol, m_symbolName);
                    }
                }
                else if (group == mainControl.TC_StatusChange)
                {
                    string strPara = MsgData.ToString();
                    if (strPara.StartsWith("DeleteRow"))
                    {
                        // After a row is deleted, the count is below the cap again, so adding is
                        // allowed.
                        if (!btn_add.IsEnabled)
                            btn_add.IsEnabled = true;
                    }
                    else if (strPara.StartsWith("FinishChangeSymbol"))
                    {
                        // The name is read back from the controller once it finishes the symbol
                        // change.
                        m_symbolName = mainControl.TC_SymbolName;
                    }
                }
                else if (group == mainControl.TC_OrderBox_FindSymbol)
                {
                    // The payload is a two-element array of code and name.
                    string[] strings = MsgData as string[];
                    m_symbol = strings[0];
                    m_symbolName = strings[1];
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a bad DataCount number or a message before Loaded, is
                // logged and swallowed.
                Func.SystemLogger(I4Framework.Define.LogStatus.LOG_ERROR, this, e.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_DEBUG, this, "UerControl2_Loaded-start");

            // The null check makes this setup run once; later Loaded events only redo the
            // add-button check and the focus.
            if (this.mainControl == null)
            {
                if (this.Tag != null)
                {
                    customFileName = this.Tag.ToString();
                }
                else
                {
                    customFileName = "TechApp.custom";
                }

                if (parentWindow == null)
                {
                    // The mouse-up hook goes on the window that hosts the control, and it triggers
                    // the range recalculation.
                    Prop.MainWindow.MouseLeftButtonUp += new MouseButtonEventHandler(Window_MouseLeftButtonUp);
                }
                else
                {
                    parentWindow.MouseLeftButtonUp += new MouseButtonEventHandler(Window_MouseLeftButtonUp);
                }

                this.mainControl = new TechLine.Controller.MultiMainControl("SolviTec");

                mainControl.Name = "UserControl2";
                mainControl.m_Name = mainControl.Name;
                mainControl.TC_OwnerWindow = parentWindow;
                // The controller gets the file prefix that SaveAppStatus also uses to delete old
                // status files.
                mainControl.TC_customFileName = customFileName;

                this.rtControl.setMainControl(mainControl);
                mainControl.TC_AddRTcontrol(rtControl);

                this.techControl.setMainControl(mainControl, 0);
                this.commandCtrl.setMainControl(mainControl);

                if (m_symbol != "")
                {
                    commandCtrl.changeSymbol(m_symbol, m_symbolName);
                }
                else
                {
                    // With no symbol from the constructor or the property, this fixed symbol is
                    // shown.
                    commandCtrl.changeSymbol("TC.F.TWF.FITX.HOT", "FITX HOT");
                }
                this.scrollCtrl.setMainControl(mainControl);


                // 增加比例尺
                Style s = Func.GetResource("TimeLine.Canvas") as Style;
                mainControl.AddTimeScale(this.main_grid, s, 3);

                // These topics are registered only after the controller exists, because their
                // names come from it; earlier messages on them are not received.
                Func.RegisterMessage(this, mainControl.TC_OrderBox_FindSymbol);

                // 記錄是否換商品
                Func.RegisterMessage(this, mainControl.TC_ChangeSlider);
                Func.RegisterMessage(this, mainControl.TC_StatusChange);

                // Saved settings are restored after every child control is connected to the
                // controller.
                mainControl.RestoreCustSetting();

            }

            // Restored rows may already reach the 11-row cap.
            if (this.techControl.grid.RowDefinitions.Count >= 11)
            {
                btn_add.IsEnabled = false;
            }

            commandCtrl.text_symbol.Focus();
            Func.SystemLogger(I4Framework.Define.LogStatus.LOG_DEBUG, this, "UerControl2_Loaded-end");
        }

        void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Plus or Up adds -10, minus or Down adds +10, Left adds 1 and Right adds -1 to
            // TC_KeyRL.
            if (e.Key == System.Windows.Input.Key.Add || e.Key == System.Windows.Input.Key.OemPlus || e.Key == System.Windows.Input.Key.Up)
            {
                mainControl.TC_KeyRL.Add(-10);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Subtract || e.Key == System.Windows.Input.Key.OemMinus || e.Key == System.Windows.Input.Key.Down)
            {
                mainControl.TC_KeyRL.Add(10);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Left)
            {
                mainControl.TC_KeyRL.Add(1);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                mainControl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 按下設定鈕，開啟設定控制視窗
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The settings control is created and loaded once; later clicks reuse it without
            // calling loadValue again.
            if (m_setting == null)
            {
                m_setting = new TechSettingControl();
                m_setting.loadValue(mainControl);
            }
            m_Popup.PlacementTarget = this;
            m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            m_Popup.m_type = 1;
            m_Popup.changeContent(m_setting);
            m_Popup.IsOpen = true;
        }
    }
}
