/*
 * Value converter that turns a StyleToggleButton into the matching Style resource, looked up by
 * key through Func.GetResource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using I4Framework;

namespace KeyTraderControls.Converter
{
	class ToggleButtonStyleConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// The value must be a boxed StyleToggleButton. Unknown members fall back to the
			// default style, and a resource that is not a Style gives null.
			StyleToggleButton style = (StyleToggleButton)value;
			switch(style)
			{
				case StyleToggleButton.Default:
					return Func.GetResource("ToggleButtonDefault", null) as Style;
					
				case StyleToggleButton.RedStatic:
					return Func.GetResource("ToggleButtonRedStatic", null) as Style;
				
				case StyleToggleButton.GreenStatic:
					return Func.GetResource("ToggleButtonGreenStatic", null) as Style;
				
				default:
					return Func.GetResource("ToggleButtonDefault", null) as Style;
			}
		}
		
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
