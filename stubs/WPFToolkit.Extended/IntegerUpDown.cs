// Stands in for the Xceed Extended WPF Toolkit's IntegerUpDown (WPFToolkit.Extended): a text box with spin buttons holding an int? Value that steps within Minimum..Maximum.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : ButtonSpinner
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerUpDown)d).OnValueChanged((int?)e.OldValue, (int?)e.NewValue)));
        readonly TextBox box = new TextBox();

        public IntegerUpDown()
        {
            Content = box;
            box.TextChanged += (s, e) => SetCurrentValue(ValueProperty, Parse(box.Text));
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;
        public int? Value { get => (int?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        /// <summary>
        /// Plain properties in this stub, so they cannot be bound or styled, unlike the toolkit,
        /// where Minimum and Maximum are dependency properties.
        /// </summary>
        public int Minimum { get; set; } = int.MinValue;
        public int Maximum { get; set; } = int.MaxValue;
        public string Text { get => box.Text; set => box.Text = value; }

        static int? Parse(string text) => int.TryParse(text, out int v) ? v : (int?)null;

        void OnValueChanged(int? oldValue, int? newValue)
        {
            if (Parse(box.Text) != newValue) box.Text = newValue?.ToString();
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(oldValue, newValue));
        }

        /// <summary>
        /// Steps by a fixed 1 in this stub, unlike the toolkit, which steps by its Increment
        /// property.
        /// </summary>
        protected override void OnSpin(SpinDirection direction) =>
            SetCurrentValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, (Value ?? 0) + (direction == SpinDirection.Increase ? 1 : -1))));
    }
}
