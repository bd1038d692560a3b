/*
 * A numeric text entry with spin controls. The inner TextBox accepts only digits, points and minus
 * signs, and the buttons or the mouse wheel raise the bubbling Spin routed event with a
 * SpinDirection. A handler that marks Spin handled stops the control's own DoSpin from running.
 * Text is kept in step in both directions: typing pushes the box's text into the Text dependency
 * property, and a property change writes back into the box only when the two differ, which stops
 * the exchange from looping.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace KeyTraderControls
{
	/// <summary>
	/// Interaction logic for CycleTextBox.xaml
	/// </summary>
	public partial class CycleTextBox : UserControl
	{
		// Routed event definition & standard properties
	
		/// <summary>
		/// Spin event (raised when the value is incremented or decremented either via the buttons, or the mouse wheel)
		/// </summary>
		public static readonly RoutedEvent SpinEvent = EventManager.RegisterRoutedEvent("Spin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CycleTextBox));
	
		/// <summary>
		/// Maximum value
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(Double), typeof(CycleTextBox),
		                                                                                         new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
	
		/// <summary>
		/// Minimum value
		/// </summary>
		public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(Double), typeof(CycleTextBox),
		                                                                                         new FrameworkPropertyMetadata(Double.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
	
		/// <summary>
		/// Step value
		/// </summary>
		public static readonly DependencyProperty StepValueProperty = DependencyProperty.Register("StepValue", typeof(Double), typeof(CycleTextBox),
		                                                                                          new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		
		/// <summary>
		/// Textual content
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CycleTextBox),
		                                                                                     new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnTextChanged)));
		
		/// <summary>
		/// Advanced input flag
		/// </summary>
		public static readonly DependencyProperty IsAdvancedInputProperty = DependencyProperty.Register("IsAdvancedInput", typeof(bool), typeof(CycleTextBox),
		                                                                                                new FrameworkPropertyMetadata(false));
		
		/// <summary>
		/// Copies of MinValue and MaxValue, filled only by their CLR setters. While a copy is null,
		/// the Text setter applies no bound on that side.
		/// </summary>
		private double? _MinValue;
		private double? _MaxValue;
		private bool _IsAdvancedInput = false;
		private bool _NormalInput;
		
		/// <summary>
		/// Checks characters, not number format. "12a" is rejected because "a" matches, while
		/// "1-.2" and an empty string both pass.
		/// </summary>
		public static bool onlyNumeric(string text)
		{
			Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
			return !regex.IsMatch(text);
		}
		
		public CycleTextBox()
		{
			InitializeComponent();

			this.Decrease.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Decrease_PreviewMouseLeftButtonDown);
			this.Increase.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Increase_PreviewMouseLeftButtonDown);
			this.DecreaseRepeat.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DecreaseRepeat_PreviewMouseLeftButtonDown);
			this.IncreaseRepeat.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(IncreaseRepeat_PreviewMouseLeftButtonDown);
			this.TextContent.GotFocus += new RoutedEventHandler(TextContent_GotFocus);
			
			this.TextContent.PreviewTextInput += new TextCompositionEventHandler(TextContent_PreviewTextInput);
			this.TextContent.TextChanged += new TextChangedEventHandler(TextContent_TextChanged);
			this.PreviewKeyDown += new KeyEventHandler(CycleTextBox_PreviewKeyDown);
			this.PreviewMouseWheel += new MouseWheelEventHandler(CycleTextBox_PreviewMouseWheel);
		}
		
		/// <summary>
		/// The sign of Delta picks the direction, and a zero Delta does nothing. Each wheel event
		/// spins one step, whatever its size.
		/// </summary>
		private void CycleTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			this.TextContent.Focus();
			
			if(e.Delta > 0)
				this.RaiseSpinEvent(SpinDirection.Increase);
			else if(e.Delta < 0)
				this.RaiseSpinEvent(SpinDirection.Decrease);
		}
		
		private void CycleTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
		}
		
		/// <summary>
		/// Puts the caret at the end, then selects everything so that typing replaces the whole
		/// value.
		/// </summary>
		private void TextContent_GotFocus(object sender, RoutedEventArgs e)
		{
			this.TextContent.CaretIndex = this.TextContent.Text.Length;
			this.TextContent.SelectAll();
		}
		
		/// <summary>
		/// Writing through SetValue skips the Text setter, so typed text is not range checked.
		/// OnTextChanged then finds both sides equal and leaves the box alone.
		/// </summary>
		private void TextContent_TextChanged(object sender, TextChangedEventArgs e)
		{
			// typed text reaches the Text property and its bindings
			this.SetValue(CycleTextBox.TextProperty, this.TextContent.Text);
		}
		
		private void TextContent_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			Trace.WriteLine("[TextContent_PreviewTextInput] Input=" + e.Text);
			
			// Setting Handled rejects the composition, so any characters other than digits, '.'
			// and '-' never reach the box.
			e.Handled = !CycleTextBox.onlyNumeric(e.Text);
		}

		private void Increase_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.TextContent.Focus();
			this.RaiseSpinEvent(SpinDirection.Increase);
		}

		private void Decrease_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.TextContent.Focus();
			this.RaiseSpinEvent(SpinDirection.Decrease);
		}
		
		private void IncreaseRepeat_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.TextContent.Focus();
			this.RaiseSpinEvent(SpinDirection.Increase);
		}

		private void DecreaseRepeat_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.TextContent.Focus();
			this.RaiseSpinEvent(SpinDirection.Decrease);
		}
		
		private void DoSpin(SpinDirection direction)
		{
		}
		
		#region Public members
		
		#region Event
		
		/// <summary>
		/// Event raised when the value is incremented or decremented
		/// </summary>
		public event RoutedEventHandler Spin
		{
			add
			{
				this.AddHandler(SpinEvent, value);
			}
			remove
			{
				this.RemoveHandler(SpinEvent, value);
			}
		}
		
		/// <summary>
		/// The direction goes in as the event's source argument. Handlers on this control and its
		/// ancestors run first, and DoSpin runs only when none of them sets Handled.
		/// </summary>
		private void RaiseSpinEvent(SpinDirection direction)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(CycleTextBox.SpinEvent, direction);
			this.RaiseEvent(newEventArgs);
			
			if(!newEventArgs.Handled)
			{
				this.DoSpin(direction);
			}
		}
		
		#endregion Event
		
		#region Dependency Property
		
		/// <summary>
		/// Setting MaxValue here also arms the upper bound in the Text setter. Values that reach
		/// the property by binding or style skip this setter and leave the bound unarmed.
		/// </summary>
		public double MaxValue
		{
			get
			{
				return (double)this.GetValue(CycleTextBox.MaxValueProperty);
			}
			set
			{
				this.SetValue(CycleTextBox.MaxValueProperty, value);
				this._MaxValue = value;
			}
		}
		
		public double MinValue
		{
			get
			{
				return (double)this.GetValue(CycleTextBox.MinValueProperty);
			}
			set
			{
				this.SetValue(CycleTextBox.MinValueProperty, value);
				this._MinValue = value;
			}
		}
		
		public double StepValue
		{
			get
			{
				return (double)this.GetValue(CycleTextBox.StepValueProperty);
			}
			set
			{
				this.SetValue(CycleTextBox.StepValueProperty, value);
			}
		}
		
		public string Text
		{
			get
			{
				return this.TextContent.Text;
			}
			set
			{
				if(this._MinValue != null)
				{
					if(Convert.ToDouble(value) < this._MinValue)
					{
						return;
					}
				}
				
				if(this._MaxValue != null)
				{
					if(Convert.ToDouble(value) > this._MaxValue)
					{
						return;
					}
				}
				
				SetValue(TextProperty, value);
			}
		}
		
		/// <summary>
		/// Writes the new text into the box only when it differs, which avoids needless caret
		/// resets and a loop with TextChanged. It then moves the caret to the end.
		/// </summary>
		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(d is CycleTextBox)
			{
				CycleTextBox target = d as CycleTextBox;
				if(target != null)
				{
					if(target.TextContent.Text != (e.NewValue as string))
					{
						target.TextContent.Text = e.NewValue as string;
						target.TextContent.CaretIndex = target.TextContent.Text.Length;
					}
				}
			}
		}
		
		/// <summary>
		/// The value is kept both in a field and in the dependency property, and the getter reads
		/// the field.
		/// </summary>
		public bool IsAdvancedInput
		{
			get
			{
				return this._IsAdvancedInput;
			}
			set
			{
				this._IsAdvancedInput = value;
				SetValue(IsAdvancedInputProperty, value);
			}
		}
		
		#endregion Dependency Property
		
		#endregion Public members
	}
}
