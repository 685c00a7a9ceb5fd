/*
 * Value converters for WPF bindings. One maps a double to a grid row or column size and back, two
 * turn an object's save state into a visibility or a font weight, and one picks the background
 * brush of an event-log row from its color type. Only the grid converter supports ConvertBack; the
 * others throw if a binding tries to write back.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using static RubiconCfg.RubiconVisualObject;

namespace RubiconCfg
{
	public class GridWidthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed double, or the cast throws. The result is a pixel length,
			// so 250.0 becomes a 250-pixel width.
			return new GridLength((double)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Returns only the number, so a star length such as 2* comes back as 2.
			return ((GridLength)value).Value;
		}
	}

	public class StateToStarVisibleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{                     
			// Visible only for OS_SAVED; null, any other state or a value of another type
			// collapses the element.
			if ((value is OBJECTSTATE) && (((OBJECTSTATE)value) == OBJECTSTATE.OS_SAVED))
				return Visibility.Visible;
			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}


	public class StateToFontWightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Bold only for OS_NOTSAVED; every other value, null included, gives normal weight.
			if ((value is OBJECTSTATE) && (((OBJECTSTATE)value) == OBJECTSTATE.OS_NOTSAVED))
				return FontWeights.Bold;
			return FontWeights.Normal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Цвет строки журнала событий (RubiconEventObject.Background)
	/// </summary>
	public class ColorTypeToBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unboxing through (uint) needs the value boxed as exactly uint, so a boxed int throws
			// InvalidCastException. Color types not listed fall through to white.
			switch ((RubiconEventObject.COLORTYPE)(uint)value)
			{
				case RubiconEventObject.COLORTYPE.COLOR_FIRE: return Brushes.OrangeRed;
				case RubiconEventObject.COLORTYPE.COLOR_ALARM: return Brushes.LightCoral;
				case RubiconEventObject.COLORTYPE.COLOR_NOT_READY: return Brushes.LightGoldenrodYellow;
				case RubiconEventObject.COLORTYPE.COLOR_FAULT: return Brushes.Yellow;
				case RubiconEventObject.COLORTYPE.COLOR_BYPASS: return Brushes.LightGray;
				case RubiconEventObject.COLORTYPE.COLOR_ON: return Brushes.LightSkyBlue;
				case RubiconEventObject.COLORTYPE.COLOR_TECH: return Brushes.Plum;
				case RubiconEventObject.COLORTYPE.COLOR_ARMED: return Brushes.LightGreen;
				case RubiconEventObject.COLORTYPE.COLOR_COMMAND: return Brushes.WhiteSmoke;
			}
			return Brushes.White;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
