/*
 * Shows one entry at a time from a list of display/value pairs on a toggle button and cycles
 * through them. AddData fills dataList. Arrow keys, the arrow elements and clicks on the button
 * call MoveLeft or MoveRight, which skip hidden entries and wrap around. SelectedIndex,
 * SelectedValue and SelectedItem describe one selection. Setting any of them writes the other two
 * and the button's DataContext, and raises SelectionChanged when an entry is found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;
using I4Framework;

namespace KeyTraderControls
{
	/// <summary>
	/// Interaction logic for CycleBox.xaml
	/// </summary>
	public partial class CycleBox : UserControl
	{
		private ObservableCollection<CycleBoxData> dataList;

		public CycleBox()
		{
			this.InitializeComponent();
			
			this.dataList = new ObservableCollection<CycleBoxData>();
			this.Loaded += new RoutedEventHandler(CycleBox_Loaded);
			this.PreviewKeyDown += new KeyEventHandler(CycleBox_PreviewKeyDown);
			
			this.LeftArrow.MouseLeftButtonUp += new MouseButtonEventHandler(LeftArrow_MouseLeftButtonUp);
			this.RightArrow.MouseLeftButtonUp += new MouseButtonEventHandler(RightArrow_MouseLeftButtonUp);
			
			this.ButtonContent.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ButtonContent_PreviewMouseLeftButtonDown);
			this.ButtonContent.GotFocus += new RoutedEventHandler(ButtonContent_GotFocus);
			this.ButtonContent.LostFocus += new RoutedEventHandler(ButtonContent_LostFocus);
			this.ButtonContent.PreviewKeyDown += new KeyEventHandler(ButtonContent_PreviewKeyDown);
		}
		
		private void CycleBox_Loaded(Object sender, RoutedEventArgs e)
		{
		}
		
		/// <summary>
		/// Only arrow keys pressed with no modifier held move the selection. This is a tunneling
		/// handler on the control, so it runs before ButtonContent's own PreviewKeyDown.
		/// </summary>
		private void CycleBox_PreviewKeyDown(Object sender, KeyEventArgs e)
		{
			if (Keyboard.Modifiers.Equals(ModifierKeys.None) == true)
			{
				if (e.Key == Key.Left)
				{
					this.MoveLeft();
				}
				else if (e.Key == Key.Right)
				{
					this.MoveRight();
				}
			}
		}
		
		private void LeftArrow_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
		{
			FocusManager.SetFocusedElement(Application.Current.MainWindow, this.ButtonContent);
			this.MoveLeft();
		}
		
		private void RightArrow_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
		{
			FocusManager.SetFocusedElement(Application.Current.MainWindow, this.ButtonContent);
			this.MoveRight();
		}
		
		private void ButtonContent_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			FocusManager.SetFocusedElement(Application.Current.MainWindow, this.ButtonContent);
			this.ButtonContent.IsChecked = true;
			
			this.MoveRight();
			
			// Marking the preview press handled also marks the bubbling MouseLeftButtonDown. The
			// toggle button's own click handling therefore does not run and cannot flip IsChecked
			// back off.
			e.Handled = true;
		}
		
		private void ButtonContent_LostFocus(Object sender, RoutedEventArgs e)
		{
			this.ButtonContent.IsChecked = false;
		}
		
		private void ButtonContent_GotFocus(Object sender, RoutedEventArgs e)
		{
			this.ButtonContent.IsChecked = true;
		}
		
		private void ButtonContent_PreviewKeyDown(Object sender, KeyEventArgs e)
		{
			// By now the control's PreviewKeyDown has already acted on Left and Right. Marking all
			// four arrows handled stops them from being processed further.
			if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
			{
				e.Handled = true;
			}
		}
		
		public void AddData(string display, string value, StyleToggleButton style = StyleToggleButton.Default, bool visible = true)
		{
			// Only an empty display string is skipped. Duplicates are allowed, and lookups by
			// display or value return the first match.
			if(display != "")
			{
				this.dataList.Add(new CycleBoxData(display, value, style, visible));
			}
		}
		
		public void RemoveData(string display, string value)
		{
			
		}
		
		public void RemoveAllData()
		{
			this.dataList.Clear();
			// Setting -1 through the property also clears SelectedValue and SelectedItem, and it
			// raises no SelectionChanged.
			this.SelectedIndex = -1;
		}
		
		public CycleBoxData GetData(string display, string value)
		{
			CycleBoxData result = null;
			
			// Display takes priority: GetData("A", "B") ignores "B", GetData("", "B") searches by
			// value, and two empty arguments give null.
			if(display != "")
			{
				result = this.dataList.FirstOrDefault(T => T.Display == display);
			}
			else if(value != "")
			{
				result = this.dataList.FirstOrDefault(T => T.Value == value);
			}
			
			return result;
		}
		
		public CycleBoxData GetData(int index)
		{
			if(index >= 0 && index < this.dataList.Count)
			{
				return this.dataList[index];
			}
			
			return null;
		}
		
		/// <summary>
		/// Walks backwards, wrapping to the end, until it reaches a visible entry. For example,
		/// with four entries, SelectedIndex 0 and entry 3 hidden, the target -1 wraps to 3, which
		/// is hidden, so 2 is selected. There are at most Count tries, so an empty list or a list
		/// with every entry hidden leaves the selection as it was.
		/// </summary>
		public void MoveLeft()
		{
			int targetIndex = this.SelectedIndex - 1;
			for(int i = 0; i < this.dataList.Count; i++)
			{
				if(targetIndex < 0)
				{
					targetIndex = this.dataList.Count - 1;
				}
				
				if(this.dataList[targetIndex].Visible == true)
				{
					this.SelectedIndex = targetIndex;
					break;
				}
				else
				{
					targetIndex--;
				}
			}
		}
		
		/// <summary>
		/// Mirrors MoveLeft going forward, and starts at 0 when nothing is selected (-1). If the
		/// current entry is the only visible one, the walk comes back round to it and selects it
		/// again, which raises SelectionChanged once more.
		/// </summary>
		public void MoveRight()
		{
			int targetIndex = this.SelectedIndex + 1;
			for(int i = 0; i < this.dataList.Count; i++)
			{
				if(targetIndex >= this.dataList.Count)
				{
					targetIndex = 0;
				}
				
				if(this.dataList[targetIndex].Visible == true)
				{
					this.SelectedIndex = targetIndex;
					break;
				}
				else
				{
					targetIndex++;
				}
			}
		}
		
		#region Public members
		
		#region Event
		
		public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CycleBox));
		public event RoutedEventHandler SelectionChanged
		{
			add
			{
				this.AddHandler(SelectionChangedEvent, value);
			}
			remove
			{
				this.RemoveHandler(SelectionChangedEvent, value);
			}
		}
		
		private void RaiseSelectionChangedEvent()
		{
			// RaiseSelectionChangedEvent call from SelectedIndex, SelectedValue, SelectedItem
			
			this.RaiseEvent(new RoutedEventArgs(CycleBox.SelectionChangedEvent));
		}
		
		#endregion Event
		
		#region Dependency Property
		
		public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(CycleBox),
		                                                                                              new FrameworkPropertyMetadata(-1));
		/// <summary>
		/// The three selection setters update each other through SetValue rather than through the
		/// CLR properties, so none of them re-enters another setter.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return (int)this.GetValue(CycleBox.SelectedIndexProperty);
			}
			set
			{
				this.SetValue(CycleBox.SelectedIndexProperty, value);
				// The value is stored before the range check. An out-of-range index therefore
				// stays as given while the value and item are cleared; the button's DataContext
				// keeps its last entry and no event is raised.
				if(value >= 0 && value < this.dataList.Count)
				{
					this.ButtonContent.DataContext = this.dataList[value];
					this.SetValue(CycleBox.SelectedValueProperty, this.dataList[value].Value);
					this.SetValue(CycleBox.SelectedItemProperty, this.dataList[value]);
					
					this.RaiseSelectionChangedEvent();
				}
				else
				{
					this.SetValue(CycleBox.SelectedValueProperty, string.Empty);
					this.SetValue(CycleBox.SelectedItemProperty, null);
				}
			}
		}
		
		public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(string), typeof(CycleBox),
		                                                                                              new FrameworkPropertyMetadata(string.Empty));
		public string SelectedValue
		{
			get
			{
				return (string)this.GetValue(CycleBox.SelectedValueProperty);
			}
			set
			{
				this.SetValue(CycleBox.SelectedValueProperty, value);
				
				// Matches the first entry with an equal Value. When none matches, the given string
				// stays in SelectedValue while the index becomes -1 and the item and DataContext
				// become null, with no event raised.
				CycleBoxData result = this.dataList.FirstOrDefault(T => T.Value == value);
				this.SetValue(CycleBox.SelectedItemProperty, result);
				this.ButtonContent.DataContext = result;
				
				if(result == null)
				{
					this.SetValue(CycleBox.SelectedIndexProperty, -1);
				}
				else
				{
					this.SetValue(CycleBox.SelectedIndexProperty, this.dataList.IndexOf(result));
					
					this.RaiseSelectionChangedEvent();
				}
			}
		}
		
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(CycleBoxData), typeof(CycleBox),
		                                                                                              new FrameworkPropertyMetadata(null));
		public CycleBoxData SelectedItem
		{
			get
			{
				return (CycleBoxData)this.GetValue(CycleBox.SelectedItemProperty);
			}
			set
			{
				// CycleBoxData does not override Equals, so only an instance that is already in
				// the list is accepted. Any other object, and null, clears the selection.
				if(this.dataList.IndexOf(value) < 0)
				{
					value = null;
				}
				
				this.SetValue(CycleBox.SelectedItemProperty, value);
				this.ButtonContent.DataContext = value;
				
				if(value == null)
				{
					this.SetValue(CycleBox.SelectedIndexProperty, -1);
					this.SetValue(CycleBox.SelectedValueProperty, string.Empty);
				}
				else
				{
					this.SetValue(CycleBox.SelectedIndexProperty, this.dataList.IndexOf(value));
					this.SetValue(CycleBox.SelectedValueProperty, value.Value ?? string.Empty);
					
					this.RaiseSelectionChangedEvent();
				}
			}
		}
		
		#endregion Dependency Property
		
		#endregion Public members
	}
	
	#region extra define
	
	public enum SpinDirection
	{
		Decrease,
		Increase
	}
	
	public enum StyleToggleButton
	{
		Default,
		RedStatic,
		GreenStatic
	}
	
	/// <summary>
	/// Its setters raise no change notifications. A Visible change takes effect at the next
	/// MoveLeft or MoveRight, while bindings already showing the entry are not refreshed.
	/// </summary>
	public class CycleBoxData
	{
		private string _Display;
		private string _Value;
		private StyleToggleButton _ToggleButtonStyle;
		private bool _Visible;
		
		public CycleBoxData(string display, string value, StyleToggleButton style = StyleToggleButton.Default, bool visible = true)
		{
			this._Display = display;
			this._Value = value;
			this._ToggleButtonStyle = style;
			this._Visible = visible;
		}
		
		public string Display
		{
			get
			{
				return this._Display;
			}
			set
			{
				if(this._Display == value)
					return;
				
				this._Display = value;
			}
		}
		
		public string Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				if(this._Value == value)
					return;
				
				this._Value = value;
			}
		}
		
		public StyleToggleButton ToggleButtonStyle
		{
			get
			{
				return this._ToggleButtonStyle;
			}
			set
			{
				if(this._ToggleButtonStyle == value)
					return;
				
				this._ToggleButtonStyle = value;
			}
		}
		
		public bool Visible
		{
			get
			{
				return this._Visible;
			}
			set
			{
				if(this._Visible == value)
					return;
				
				this._Visible = value;
			}
		}
	}
	
	#endregion extra define
}
