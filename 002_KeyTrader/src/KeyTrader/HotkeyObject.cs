/*
 * Holds one bindable hotkey entry: its identifiers, section, key and modifier. It keeps the
 * display strings KeyDisplay and Modifier in step with the key, modifier and hotkey type. Each
 * setter returns early when the value is unchanged, so repeating an assignment raises no
 * PropertyChanged. Changing Hotkey refreshes KeyDisplay, while changing ModifierKey or Hotkey_Type
 * runs HotkeyTypeChanged, which may overwrite the modifier according to the type. Both
 * constructors create the shared converters first, because HotkeyTypeChanged and KeyChanged use
 * them.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Input;
using KeyTrader.Defines;

namespace KeyTrader
{
    public class HotkeyObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Local Private Variables
        /// <summary>
        /// Shared by every instance and created by whichever constructor runs first; KeyChanged and
        /// HotkeyTypeChanged rely on them being non-null.
        /// </summary>
        protected static KeyConverter keyConverter;
        protected static ModifierKeysConverter modConverter;
        #endregion

        #region Properties
        private string _HotkeyID;
        private string _HotkeyName;
        private string _SectionID;
        private string _SectionName;

        private Key _Hotkey;
        private string _KeyDisplay;
        private ModifierKeys _ModifierKey;
        private string _Modifier;
        private HotkeyType _HotkeyType;

        public string HotkeyID { get { return _HotkeyID; } set { if (_HotkeyID == value) return; _HotkeyID = value; Notify("HotkeyID"); } }
        public string HotkeyName { get { return _HotkeyName; } set { if (_HotkeyName == value) return; _HotkeyName = value; Notify("HotkeyName"); } }
        public string SectionID { get { return _SectionID; } set { if (_SectionID == value) return; _SectionID = value; Notify("SectionID"); } }
        public string SectionName { get { return _SectionName; } set { if (_SectionName == value) return; _SectionName = value; Notify("SectionName"); } }
        public Key Hotkey
        { 
            get { return _Hotkey; }
            set
            { 
                if (_Hotkey == value) return;
                _Hotkey = value;

                // KeyDisplay is recomputed before Hotkey's own notification, so listeners see both
                // values already updated.
                KeyChanged();
                Notify("Hotkey");
            }
        }
        public string KeyDisplay { get { return _KeyDisplay; } set { if (_KeyDisplay == value) return; _KeyDisplay = value; Notify("KeyDisplay"); } }
        public string Modifier { get { return _Modifier; } set { if (_Modifier == value) return; _Modifier = value; Notify("Modifier"); } }
        public ModifierKeys ModifierKey
        {
            get { return _ModifierKey; }
            set {
                if (_ModifierKey == value) return;
                _ModifierKey = value;

                // The setter raises no notification itself; HotkeyTypeChanged notifies both
                // Modifier and ModifierKey. On a SystemHotkey or FunctionHotkey row it also
                // replaces the assigned value: setting Alt on a SystemHotkey leaves ModifierKey as
                // None.
                HotkeyTypeChanged();
            }
        }
        public HotkeyType Hotkey_Type 
        {
            get { return _HotkeyType; }
            set {
                if (_HotkeyType == value) return;
                _HotkeyType = value;

                HotkeyTypeChanged();
                Notify("Hotkey_Type");
            }
        }

        /// <summary>
        /// Excluded from XML serialization, so it is not stored with the other properties.
        /// </summary>
        [XmlIgnore]
        public string RowTitle { get; set; }

        #endregion //Properties

        #region Constructor
        public HotkeyObject()
        {
            if (keyConverter == null)
                keyConverter = new KeyConverter();

            if (modConverter == null)
                modConverter = new ModifierKeysConverter();

            _HotkeyID = string.Empty;
            _HotkeyName = string.Empty;
            _SectionID = string.Empty;
            _SectionName = string.Empty;
            _Hotkey = Key.None;
            _KeyDisplay = string.Empty;
            _HotkeyType = HotkeyType.SystemHotkey;

            // Derives the modifier from the SystemHotkey default, giving ModifierKeys.None and an
            // empty Modifier.
            HotkeyTypeChanged();
        }
        public HotkeyObject(string hotkeyID, string hotkeyName, string sectionID, string sectionName, Key hotkey, ModifierKeys modKey, HotkeyType hotkeyType)
        {
            if (keyConverter == null)
                keyConverter = new KeyConverter();

            if (modConverter == null)
                modConverter = new ModifierKeysConverter();

            _HotkeyID = hotkeyID;
            _HotkeyName = hotkeyName;
            _SectionID = sectionID;
            _SectionName = sectionName;
            _Hotkey = hotkey;            
            // Fields are written directly, so no notifications fire during construction, and
            // KeyDisplay is computed here because the Hotkey setter's KeyChanged call is bypassed.
            _KeyDisplay = keyConverter.ConvertToString(hotkey);
            _ModifierKey = modKey;
            _HotkeyType = hotkeyType;

            HotkeyTypeChanged();
        }
        #endregion //Constructor

        #region Event Handler
        /// <summary>
        /// Applies each type's modifier rule. SystemHotkey has none, and FunctionHotkey is always
        /// Alt, so Modifier becomes "Alt+". CustomHotkey keeps the assigned modifier, so
        /// Control|Shift gives the converter's text followed by "+". Any other type clears the
        /// modifier.
        /// </summary>
        private void HotkeyTypeChanged()
        {
            if (_HotkeyType == HotkeyType.SystemHotkey)
            {
                _ModifierKey = ModifierKeys.None;
                _Modifier = string.Empty;
            }
            else if (_HotkeyType == HotkeyType.FunctionHotkey)
            {
                _ModifierKey = ModifierKeys.Alt;
                _Modifier = _ModifierKey.ToString() + "+";
            }
            else if (_HotkeyType == HotkeyType.CustomHotkey)
            {
                // With no modifier the text is empty, so only the key is displayed.
                _Modifier = (_ModifierKey != ModifierKeys.None) ?
                        modConverter.ConvertToString(_ModifierKey) + "+" :
                        _Modifier = string.Empty;
            }
            else
            {
                _ModifierKey = ModifierKeys.None;
                _Modifier = string.Empty;
            }
            Notify("Modifier");
            Notify("ModifierKey");
        }
        private void KeyChanged()
        {
            // Uses the converter's text for the key; Key.F5 becomes "F5".
            _KeyDisplay = keyConverter.ConvertToString(_Hotkey);
            Notify("KeyDisplay");
        }
        #endregion //Event Handler
    }
}
