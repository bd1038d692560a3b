/*
 * Holds one bindable title/value row with an integer color code, which starts at 0. Each setter
 * raises PropertyChanged only when the new value differs, so bound views update on real changes
 * only. RowTitle always reads as empty and ignores assignments.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace KeyTrader.Trade
{
    public class VerticalQuoteData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached. Callers pass the property name that
        /// bindings listen on.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private string _Title;
        private string _Value;
        private int _Color;

        public VerticalQuoteData(string title, string value)
        {
            _Title = title;
            _Value = value;
            _Color = 0;
        }

        public string RowTitle
        {
            // Binding to RowTitle always yields an empty string. Writes are discarded and raise no
            // notification.
            get { return ""; }
            set { }
        }

        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title == value)
                    return;

                _Title = value;
                Notify("Title");
            }
        }
        public string Value
        {
            get { return _Value; }
            set
            {
                if (_Value == value)
                    return;

                _Value = value;
                Notify("Value");
            }
        }

        public int Color
        {
            get { return _Color; }
            set
            {
                // The equality check avoids redundant notifications when the same color code is
                // assigned repeatedly.
                if (_Color == value)
                    return;

                _Color = value;
                Notify("Color");
            }
        }

    }
}
