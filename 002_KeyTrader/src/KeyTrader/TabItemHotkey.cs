/*
 * Gives each tab a keyboard shortcut. On load, the tab parses its Tag into page, key and hotkey,
 * shows the hotkey in its header, and records itself in MainControl's shared hotkey map and header
 * list. When a KeyTrader_SystemKeyPressed message carries this tab's hotkey, or the tab is
 * clicked, or SetFocus is called, the tab becomes MainControl.m_TabSelected. Its UserControl
 * content is then focused and told so by a message whose group name includes the content's hash
 * code. Hotkey messages can match only after Loaded has run, because tabKey and the map entry are
 * set there.
 */
namespace KeyTrader
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Diagnostics;
    using I4Framework;
    using static I4Framework.Define;
    using System.Windows.Input;
    using System.Linq;

    public class TabItemHotkey : TabItem
    {
        private string tabKey = "";
        private string tabPage = "";
        private string tabHeader = "";
        private string tabHotkey = "";

        static TabItemHotkey()
        {
            // Makes WPF look up the default style under this type instead of TabItem.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabItemHotkey), new FrameworkPropertyMetadata(typeof(TabItemHotkey)));
        }
        public TabItemHotkey()
        {
            this.Loaded += new RoutedEventHandler(this.TabItemHotkey_Loaded);
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TabItemHotkey_PreviewMouseLeftButtonDown);
            // Subscribes to system key messages, which OnFrameworkMessageEx handles.
            Func.RegisterMessage(this, "KeyTrader_SystemKeyPressed", false);
        }

        private void TabItemHotkey_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                bool initFocus = false;
                // Tag holds up to four comma-separated fields, e.g. "Main,3,F2,InitFocus" gives
                // page "Main", key "3", hotkey "F2" and initial focus. With one field, the whole
                // Tag stays the key. A null Tag throws, and the exception is logged.
                this.tabKey = this.Tag as string; // PageName,TabIndex
                string[] s = this.tabKey.Split(',');
                if (s.Length >= 1)
                    this.tabPage = s[0]; // PageName
                if (s.Length >= 2)
                    this.tabKey = s[1]; // TabIndex
                if (s.Length >= 3)
                    this.tabHotkey = s[2]; // F1, F2, F3 ...
                if (s.Length >= 4 && s[3] == "InitFocus")
                    initFocus = true;
                // A hotkey saved in MainControl.hotkeyList for this key replaces the hotkey from
                // Tag.
                HotkeyObject savedHotkey = MainControl.hotkeyList.FirstOrDefault((t) => { return t.HotkeyID == this.tabKey; });
                if (savedHotkey != null)
                    this.tabHotkey = savedHotkey.KeyDisplay;

                this.tabHeader = this.Header == null ? "" : this.Header as string;
                // For example, header "Orders" with hotkey "F2" becomes "Orders(F2)". The binding
                // below then sets the header from TabHeaderData instead.
                if (this.tabHotkey != "")
                    this.Header = string.Format("{0}({1})", tabHeader, tabHotkey);

                // The map holds one hotkey per key, so a later tab with the same key overwrites
                // this entry.
                MainControl.mapTabHotkeys[this.tabKey] = this.tabHotkey;
                var headerData = new TabHeaderData(tabKey, tabHeader, tabHotkey);
                MainControl.tabHeaders.Add(headerData);

                var binding = new Binding("TabHeader");
                binding.Source = headerData;
                this.SetBinding(TabItemHotkey.HeaderProperty, binding);

                // Only a tab marked InitFocus takes focus and becomes the selected tab at load.
                if (initFocus == true)
                {
                    this.Focus();
                    MainControl.m_TabSelected = this;

                    var uc = this.Content as UserControl;
                    if (uc != null)
                        Func.SendMessage(this, MessageType.Data, uc, "KeyTrader_Focus" + uc.GetHashCode());
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void SetFocus()
        {
            try
            {
                this.Focus();
                MainControl.m_TabSelected = this;

                var uc = this.Content as UserControl;
                if (uc != null)
                {
                    // The group name carries the content's hash code, so only a listener
                    // registered under that exact name is told about the focus change.
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, uc);
                    Func.SendMessage(this, MessageType.Data, uc, "KeyTrader_Focus" + uc.GetHashCode());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "KeyTrader_SystemKeyPressed")
            {
                try
                {
                    string key = "";
                    // Message text such as "x:F2" yields the key "F2"; text without a colon gives
                    // an empty key. A null or non-string MsgData throws, and the exception is
                    // logged.
                    string[] s = (MsgData == null ? "" : MsgData as string).Split(':');
                    if (s.Length >= 2)
                        key = s[1];

                    // A tab that is already selected, or whose key is still empty, ignores the key
                    // press.
                    if (MainControl.m_TabSelected != this && this.tabKey != "" && MainControl.mapTabHotkeys[this.tabKey] == key)
                    {
                        try
                        {
                            this.Focus();
                            MainControl.m_TabSelected = this;

                            var uc = this.Content as UserControl;
                            if (uc != null)
                            {
                                FocusManager.SetFocusedElement(Application.Current.MainWindow, uc);
                                Func.SendMessage(this, MessageType.Data, uc, "KeyTrader_Focus" + uc.GetHashCode());
                            }

                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        private void TabItemHotkey_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked tab is recorded as selected whether or not focus moves below.
                MainControl.m_TabSelected = this;

                var uc = this.Content as UserControl;
                Point location = e.GetPosition(uc);
                // Clicks inside the content leave focus wherever WPF places it.
                if (location.X <= 0 || location.Y <= 0)  //若點在tab頁區象，X或Y<=0,則UI焦點由目前的物件移至此uc物件
                {
                    if (uc != null)
                    {
                        FocusManager.SetFocusedElement(Application.Current.MainWindow, uc);
                        Func.SendMessage(this, MessageType.Data, uc, "KeyTrader_Focus" + uc.GetHashCode());
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
