/*
 * Holds one change-notifying Visibility flag, Show, for a view to bind to. It starts collapsed.
 */
using System.ComponentModel;
using System.Windows;

namespace KeyTrader.Trade
{
    public class PosSearch : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Raises PropertyChanged only when the value changes. Writing the public _Show field
        /// directly raises nothing.
        /// </summary>
        public Visibility Show
        {
            get { return _Show; }
            set
            {
                if (_Show == value)
                    return;
                _Show = value;
                this.Notify("Show");
            }
        }
        public Visibility _Show = Visibility.Collapsed;

    }
}
