// Stands in for the Xceed Extended WPF Toolkit's ButtonSpinner, SpinEventArgs and SpinDirection (WPFToolkit.Extended): content beside up/down buttons that raise Spin.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection { Decrease, Increase }

    public class SpinEventArgs : EventArgs
    {
        public SpinEventArgs(SpinDirection direction) { Direction = direction; }
        public SpinDirection Direction { get; }
    }

    public class ButtonSpinner : ContentControl
    {
        static readonly ControlTemplate Look = (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate TargetType='ContentControl' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><DockPanel>" +
            "<UniformGrid DockPanel.Dock='Right' Rows='2'><RepeatButton Tag='+' Content='▲' FontSize='7' Padding='3,0'/><RepeatButton Content='▼' FontSize='7' Padding='3,0'/></UniformGrid>" +
            "<ContentPresenter/></DockPanel></ControlTemplate>");

        public event EventHandler<SpinEventArgs> Spin;

        public ButtonSpinner()
        {
            Template = Look;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (!(e.OriginalSource is RepeatButton b) || b.TemplatedParent != this) return;
                // Raises Spin on every button click, unlike the toolkit, which also checks
                // AllowSpin and ValidSpinDirection.
                OnSpin(b.Tag != null ? SpinDirection.Increase : SpinDirection.Decrease);
                e.Handled = true;
            }));
        }

        protected virtual void OnSpin(SpinDirection direction) => Spin?.Invoke(this, new SpinEventArgs(direction));
    }
}
