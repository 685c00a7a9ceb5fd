using System;
using System.Windows.Data;
using System.Windows;
using RubiconVisualObject;

namespace RubiconCfg
{
	public class GridWidthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return new GridLength((double)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ((GridLength)value).Value;
		}
	}

	public class StateToStarVisibleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{                     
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
			if ((value is OBJECTSTATE) && (((OBJECTSTATE)value) == OBJECTSTATE.OS_NOTSAVED))
				return FontWeights.Bold;
			return FontWeights.Normal;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
