// Stands in for the WPF Toolkit's AutoCompleteBox and its event types (System.Windows.Controls.Input.Toolkit): a text box that raises Populating on every Text change (typed or set from code; picking an item stays quiet) and shows ItemsSource in a drop-down, opened by itself only for typed text.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public enum AutoCompleteFilterMode { None }
    public class PopulatingEventArgs : RoutedEventArgs { }
    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs { }
    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    public class AutoCompleteBox : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox),
            new PropertyMetadata((d, e) => ((AutoCompleteBox)d).list.ItemsSource = (IEnumerable)e.NewValue));
        readonly TextBox box = new TextBox();
        readonly ListBox list = new ListBox { MaxHeight = 300 };
        readonly Popup popup;
        bool quiet, fromCode, typed;

        public AutoCompleteBox()
        {
            Focusable = false;
            popup = new Popup { Child = list, PlacementTarget = box, StaysOpen = false };
            Content = new Grid { Children = { box, popup } };
            box.TextChanged += (s, e) => { if (quiet) return; typed = !fromCode; SelectedItem = null; Populating?.Invoke(this, new PopulatingEventArgs()); };
            box.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, list.SelectedIndex + (e.Key == Key.Down ? 1 : -1)));
                    if (list.SelectedItem != null) list.ScrollIntoView(list.SelectedItem);
                    IsDropDownOpen = list.HasItems;
                    e.Handled = true;
                }
                else if (e.Key == Key.Enter && IsDropDownOpen && list.SelectedItem != null) Commit();
                else if (e.Key == Key.Escape) IsDropDownOpen = false;
            };
            list.MouseLeftButtonUp += (s, e) => { if (ItemsControl.ContainerFromElement(list, (DependencyObject)e.OriginalSource) is ListBoxItem) Commit(); };
            ((INotifyCollectionChanged)list.Items).CollectionChanged += (s, e) => IsDropDownOpen = list.HasItems && typed && box.IsKeyboardFocused;
            popup.Closed += (s, e) =>
            {
                // In this stub, DropDownClosing is raised only after the popup has already closed,
                // and its args carry no Cancel. Unlike the toolkit's AutoCompleteBox, a handler
                // here cannot keep the drop-down open.
                DropDownClosing?.Invoke(this, new RoutedPropertyChangingEventArgs<bool>());
                DropDownClosed?.Invoke(this, new RoutedPropertyChangedEventArgs<bool>(true, false));
            };
        }

        public event PopulatingEventHandler Populating;
        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing;
        public event RoutedPropertyChangedEventHandler<bool> DropDownClosed;
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => list.ItemTemplate; set => list.ItemTemplate = value; }
        public string ValueMemberPath { get; set; }
        /// <summary>
        /// This stub stores FilterMode but never applies it, so ItemsSource is shown unfiltered.
        /// The toolkit's AutoCompleteBox filters the items by the typed text unless FilterMode is
        /// None.
        /// </summary>
        public AutoCompleteFilterMode FilterMode { get; set; }
        public object SelectedItem { get; set; }
        public bool IsDropDownOpen { get => popup.IsOpen; set => popup.IsOpen = value; }
        public string Text { get => box.Text; set { fromCode = true; box.Text = value; fromCode = false; } }
        public new bool Focus() => box.Focus();

        void Commit()
        {
            SelectedItem = list.SelectedItem;
            var path = ValueMemberPath == null ? null : SelectedItem.GetType().GetProperty(ValueMemberPath);
            quiet = true;
            box.Text = (path == null ? SelectedItem : path.GetValue(SelectedItem))?.ToString();
            quiet = false;
            box.CaretIndex = box.Text.Length;
            IsDropDownOpen = false;
        }
    }
}
