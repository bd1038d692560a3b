// Stands in for the Xceed Extended WPF Toolkit's ColorPicker, ColorItem and ColorCanvas (WPFToolkit.Extended): a drop-down of the given colour lists and a palette.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color color, string name) { Color = color; Name = name; }
        public Color Color { get; }
        public string Name { get; }
    }

    /// <summary>
    /// This stub derives from ComboBox and lists the colours as its own items. The toolkit's
    /// ColorPicker is a separate control with its own drop-down of colour palettes.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => (d as ColorPicker)?.OnSelectedColorChanged((Color)e.OldValue, (Color)e.NewValue)));
        static readonly DataTemplate Swatch = Item(false), Named = Item(true);
        ObservableCollection<ColorItem> available, standard;

        public ColorPicker()
        {
            ItemTemplate = Swatch;
            SelectionChanged += (s, e) => { if (SelectedItem is ColorItem c) SetCurrentValue(SelectedColorProperty, c.Color); };
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged;
        public Color SelectedColor { get => (Color)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
        public string SelectedColorText => SelectedColor.ToString();
        public bool DisplayColorAndName { get => ItemTemplate == Named; set => ItemTemplate = value ? Named : Swatch; }
        public ObservableCollection<ColorItem> AvailableColors { get => available; set { available = value; Fill(); } }
        public ObservableCollection<ColorItem> StandardColors { get => standard; set { standard = value; Fill(); } }

        static DataTemplate Item(bool name) => (DataTemplate)XamlReader.Parse(
            "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><StackPanel Orientation='Horizontal'>" +
            "<Border Width='14' Height='14' BorderBrush='Gray' BorderThickness='1'><Border.Background><SolidColorBrush Color='{Binding Color}'/></Border.Background></Border>" +
            (name ? "<TextBlock Text='{Binding Name}' Margin='4,0'/>" : "") + "</StackPanel></DataTemplate>");

        void Fill()
        {
            ItemsSource = new[] { standard, available }.Where(l => l != null).SelectMany(l => l).ToList();
            Select(SelectedColor);
        }

        void Select(Color color) => SelectedItem = Items.OfType<ColorItem>().FirstOrDefault(c => c.Color == color);

        void OnSelectedColorChanged(Color oldColor, Color newColor)
        {
            Select(newColor);
            SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor));
        }
    }

    // A palette of the named colours; a click picks one.
    public class ColorCanvas : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = ColorPicker.SelectedColorProperty.AddOwner(typeof(ColorCanvas));

        /// <summary>
        /// This stub offers only the named colours of Colors as buttons. The toolkit's ColorCanvas
        /// also picks any colour through its spectrum, sliders and hex text.
        /// </summary>
        public ColorCanvas()
        {
            var palette = new WrapPanel { Width = 216 };
            foreach (var p in typeof(Colors).GetProperties())
            {
                var color = (Color)p.GetValue(null);
                var swatch = new Button { Width = 18, Height = 18, Background = new SolidColorBrush(color), ToolTip = p.Name };
                swatch.Click += (s, e) => SelectedColor = color;
                palette.Children.Add(swatch);
            }
            Content = palette;
        }

        public Color SelectedColor { get => (Color)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
    }
}
