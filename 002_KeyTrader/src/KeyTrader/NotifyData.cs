/*
 * Base for bindable models that keep property values in a dictionary keyed by property name, with
 * CallerMemberName supplying the key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace KeyTrader
{
    public class NotifyData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        protected T Get<T>([CallerMemberName] string name = null)
        {
            object v;
            // Unset properties read as default(T): null, 0 or false. A stored value of another
            // type throws on the cast.
            return values.TryGetValue(name, out v) ? (T)v : default(T);
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            values[name] = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
