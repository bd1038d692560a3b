/*
 * Hotkey configuration model. HotkeySetting holds sections, each section holds hotkeys, and
 * IHotkeyHost lets a view receive its section and updates. TabHeaderData builds a tab caption that
 * shows the bound key only while hotkeys are active.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace KeyTrader
{
    public interface IHotkeyHost
    {
        string HostID { get; }
        HotkeySection HostHotkeySection { get; set; }
        void HotkeyLoaded();
        void HotkeyUpdate(HotkeyObject data);
    }

    public class HotkeySetting
    {
        /// <summary>
        /// New settings and sections start active or visible, and with empty, non-null lists.
        /// </summary>
        public bool Activate { get; set; } = true;
        public ObservableCollection<HotkeySection> SectionList { get; set; } = new ObservableCollection<HotkeySection>();
    }

    public class HotkeySection
    {
        public string SectionID { get; set; }
        public string SectionName { get; set; }
        public bool Visible { get; set; } = true;
        public ObservableCollection<HotkeyObject> HotkeyList { get; set; } = new ObservableCollection<HotkeyObject>();

        public HotkeySection() { }
        public HotkeySection(string sectionID, string sectionName, bool visible)
        {
            SectionID = sectionID;
            SectionName = sectionName;
            Visible = visible;
        }
    }

    public class TabHeaderData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string _TabKeyName;
        private bool _Activate = true;

        public string TabID { get; private set; }
        public string Header { get; private set; }
        public string TabKeyName { get { return _TabKeyName; } set { _TabKeyName = value; Notify(); } }
        public bool Activate { get { return _Activate; } set { _Activate = value; Notify(); } }
        /// <summary>
        /// Example: header "Order" with key "F2" while active gives "Order(F2)"; when inactive or
        /// with no key it gives "Order".
        /// </summary>
        public string TabHeader { get { return (Activate && !string.IsNullOrEmpty(TabKeyName)) ? string.Format("{0}({1})", Header, TabKeyName) : Header; } }

        public TabHeaderData(string tabID, string header, string keyName)
        {
            TabID = tabID;
            Header = header;
            _TabKeyName = keyName;
            // The tab starts active when MainControl.hotkeySetting is null. The backing fields are
            // set directly, so construction raises no event.
            _Activate = MainControl.hotkeySetting == null || MainControl.hotkeySetting.Activate;
        }

        private void Notify()
        {
            // Only TabHeader is announced, because both setters change that derived caption.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("TabHeader"));
        }
    }
}
