/*
 * Shows the shared MainControl.hotkeyList in a DataGrid grouped by section and lets the user
 * reassign the selected row's key by pressing it. The window-level PreviewKeyDown handles closing
 * and row navigation when no modifier is held. Other keys go through per-type checks into
 * UpdateHotkey, which swaps away any clash within the section and reports each changed entry to
 * MainControl. Closing only hides the window and saves through MainControl.SaveHotkeyData, so the
 * same instance can be shown again.
 */
using KeyTrader.Defines;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace KeyTrader
{
    /// <summary>
    /// Interaction logic for HotkeySettingWindow.xaml
    /// </summary>
    public partial class HotkeySettingWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        public bool ActivateHotkey
        {
            get { return _ActivateHotkey; }
            set
            {
                if (value == _ActivateHotkey) return;
                _ActivateHotkey = value;
                // Only the setter reaches MainControl; the Loaded handler writes the field
                // directly, so the initial value is not pushed back.
                MainControl.OnHotkeyActivateChanged(_ActivateHotkey);

                Notify("ActivateHotkey");
            }
        }
        private bool _ActivateHotkey = false;

        public HotkeySettingWindow()
        {
            InitializeComponent();

            // Requires Application.Current.MainWindow to exist before this window is constructed.
            Owner = Application.Current.MainWindow;
            Icon = Application.Current.MainWindow.Icon;

            if (MainControl.hotkeyList == null)
                MainControl.hotkeyList = new ObservableCollection<HotkeyObject>();
            // The view wraps the shared collection itself, so entries added or changed through
            // MainControl appear in the grid, grouped by SectionName.
            ListCollectionView view = new ListCollectionView(MainControl.hotkeyList);
            myDataGrid.ItemsSource = view;
            view.GroupDescriptions.Add(new PropertyGroupDescription("SectionName"));
            myDataGrid.UpdateLayout();

            if (MainControl.keyConverter == null)
                MainControl.keyConverter = new KeyConverter();

            Loaded += HotkeySettingWindow_Loaded;
            PreviewKeyDown += HotkeySettingWindow_PreviewKeyDown;
            Closing += HotkeySettingWindow_Closing;

            myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
        }

        private void HotkeySettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // With no hotkeySetting loaded, hotkeys count as active. Notify is needed because the
            // field bypasses the setter.
            _ActivateHotkey = (MainControl.hotkeySetting==null) ? true : MainControl.hotkeySetting.Activate;

            Notify("ActivateHotkey");
        }

        private void HotkeySettingWindow_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            // Cancelling the close and hiding instead keeps the window and its grid for reuse; the
            // data is saved on every close.
            e.Cancel = true;

            MainControl.SaveHotkeyData();

            if (MainControl.m_TabSelected != null)
                MainControl.m_TabSelected.SetFocus();
        }

        #region Hotkey PreviewKeyDown
        //Invalid Keys: Return, Escape, Tab, CapLock, NumLock, Pause, PrintScreen
		private static List<Key> _InvalidKeys = new List<Key> { Key.Return, Key.Escape, Key.Tab, Key.Capital, Key.NumLock, Key.Pause, Key.Snapshot };

        private void HotkeySettingWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return, Escape, Up and Down act as window commands only when no modifier is held;
            // with a modifier, Up or Down can instead be assigned to a CustomHotkey row.
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                if (e.Key == Key.Return || e.Key == Key.Escape)
                {
                    Hide();

                    MainControl.SaveHotkeyData();

                    if (MainControl.m_TabSelected != null)
                        MainControl.m_TabSelected.SetFocus();

                    e.Handled = true;
                    return;
                }

                if (e.Key == Key.Up)
                {
                    myDataGrid_Navigate(-1);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.Down)
                {
                    myDataGrid_Navigate(1);
                    e.Handled = true;
                    return;
                }
            }

            // Without a selected row the key is left unhandled.
            HotkeyObject data = myDataGrid.SelectedItem as HotkeyObject;
            if (data == null) return;

            try
            {
                // Keys pressed with Alt arrive as Key.System with the real key in SystemKey; F10
                // is reported the same way, so it is taken from SystemKey too.
                Key hotkey = (e.Key == Key.System) ? e.SystemKey : e.Key;
                if(e.SystemKey ==  Key.F10) hotkey = e.SystemKey;

                // A modifier key on its own returns without marking the event handled, so the user
                // can hold it before pressing the main key.
                if (hotkey == Key.LeftAlt || hotkey == Key.LeftCtrl || hotkey == Key.LeftShift ||
                    hotkey == Key.RightAlt || hotkey == Key.RightCtrl || hotkey == Key.RightShift)
                {
                    return;
                }

                // Each type accepts only its own keys. SystemHotkey takes F1–F12 with no modifier,
                // and FunctionHotkey takes A–Z paired with Alt whatever is held. CustomHotkey
                // takes any key outside _InvalidKeys with the modifiers held at that moment, so
                // Ctrl+Shift+K gives Control|Shift and K. The range tests rely on F1–F12 and A–Z
                // being consecutive in the Key enum.
                if (data.Hotkey_Type == KeyTrader.Defines.HotkeyType.SystemHotkey)
                {
                    if (hotkey >= Key.F1 && hotkey <= Key.F12)
                    {
                        UpdateHotkey(data, ModifierKeys.None, hotkey);
                    }
                }
                else if (data.Hotkey_Type == KeyTrader.Defines.HotkeyType.FunctionHotkey)
                {
                    if (hotkey >= Key.A && hotkey <= Key.Z)
                    {
                        UpdateHotkey(data, ModifierKeys.Alt, hotkey);
                    }
                }
                else if (data.Hotkey_Type == KeyTrader.Defines.HotkeyType.CustomHotkey)
                {
                    if (_InvalidKeys.Contains(hotkey)) return;
                    UpdateHotkey(data, Keyboard.Modifiers, hotkey);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // Every key reaching here is marked handled, even one the row's type rejected.
            e.Handled = true;
        }
        private void myDataGrid_Navigate(int updown)
        {
            if (MainControl.hotkeyList.Count <= 0) return;
            try
            {
                //마지막으로 선택된 줄을 찾는다.
                int selectedIndex = myDataGrid.SelectedIndex < 0 ? 0 : myDataGrid.SelectedIndex;

                //새로 선택된 줄번호를 찾는다
                int newIndex = selectedIndex + updown;
                // Clamps to the first and last row. With no selection, Down selects index 1 and Up
                // stays on 0.
                if (newIndex < 0)
                    newIndex = 0;
                if (newIndex >= myDataGrid.Items.Count)
                    newIndex = myDataGrid.Items.Count - 1;                    
                myDataGrid.SelectedIndex = newIndex;
                                
                // The layout is refreshed before ScrollIntoView so it scrolls to the newly
                // selected row.
                myDataGrid.UpdateLayout();
                if (myDataGrid.SelectedItem != null)
                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void UpdateHotkey(HotkeyObject data, ModifierKeys modifier, Key newKey)
        {
            if (data == null) return;
            try
            {
                // HotkeyID is expected as section and item joined by a dot. The part before the
                // first dot picks the section in MainControl.hotkeySetting, and an ID with no dot
                // is ignored.
                string[] toks = data.HotkeyID.Split('.');
                if (toks.Length < 2) return;
                string sectionID = toks[0];

                HotkeySection section = MainControl.hotkeySetting.SectionList.FirstOrDefault(s => s.SectionID == sectionID);
                if (section != null)
                {
                    //혹시라도 중복된 단축키를 찾는단계
                    HotkeyObject dupHotkey = section.HotkeyList.FirstOrDefault(t => t.Hotkey == newKey && t.ModifierKey == modifier);
                    // A clash within the section is resolved by swapping, so the other entry takes
                    // this row's current key and modifier. If row A holds F2 and row B holds F5,
                    // assigning F5 to A leaves B with F2. This must run before data is updated, or
                    // B would receive the new key.
                    if (dupHotkey != null)
                    {
                        dupHotkey.Hotkey = data.Hotkey;
                        dupHotkey.ModifierKey = data.ModifierKey;

                        MainControl.OnHotkeyUpdate(dupHotkey);
                    }

                    string keyDescription = MainControl.keyConverter.ConvertToString(newKey);
                    List<HotkeyObject> myList =
                        (from s in MainControl.hotkeyList
                         where s.HotkeyID == data.HotkeyID
                         select s) as List<HotkeyObject>;

                    if (myList != null)
                    {
                        foreach (HotkeyObject obj in myList)
                        {
                            obj.Hotkey = newKey;
                            obj.ModifierKey = modifier;
                        }
                    }

                    // Setting Hotkey refreshes KeyDisplay, and setting ModifierKey reapplies the
                    // row type's modifier rule, so a FunctionHotkey stays on Alt.
                    data.Hotkey = newKey;
                    data.ModifierKey = modifier;

                    MainControl.OnHotkeyUpdate(data);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion //Hotkey PreviewKeyDown



        #region DataGrid Events
        /// <summary>
        /// Handles keys typed into a cell's edit box. SystemHotkey rows take F1–F12, and rows of
        /// every other type take A–Z paired with Alt. CancelEdit then leaves edit mode so the box's
        /// text is not committed, and marking each key handled keeps typed characters out of it.
        /// </summary>
        private void HotkeyEditBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            HotkeyObject data = myDataGrid.SelectedItem as HotkeyObject;
            if (data == null) return;
            
            try
            {
                Key hotkey = (e.Key == Key.System) ? e.SystemKey : e.Key;
                if (e.SystemKey == Key.F10) hotkey = e.SystemKey;

                if (data.Hotkey_Type == KeyTrader.Defines.HotkeyType.SystemHotkey)
                {
                    if (hotkey >= Key.F1 && hotkey <= Key.F12)
                    {
                        UpdateHotkey(data, ModifierKeys.None, hotkey);
                        myDataGrid.CancelEdit();
                    }
                }
                else
                {
                    if (hotkey >= Key.A && hotkey <= Key.Z)
                    {
                        UpdateHotkey(data, ModifierKeys.Alt, hotkey);
                        myDataGrid.CancelEdit();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            e.Handled = true;
        }
        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Finds the DataGridCell under the click; a click outside any cell is ignored.
                DataGridCell cell = I4Framework.Utilities.TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid));
                if (cell == null) return;

                HotkeyObject data = cell.DataContext as HotkeyObject;
                // A single click on an editable cell selects its row and enters edit mode at once.
                // The event stays unhandled, so the grid still processes the click.
                if (cell.Column.IsReadOnly == false)
                {
                    myDataGrid.SelectedItem = cell.DataContext;
                    cell.IsEditing = true;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(default(I4Framework.Define.LogStatus), this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion //DataGrid Events
    }
}
