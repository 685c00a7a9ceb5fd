using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Data;
using System;

namespace RubiconServerCtrls
{
	public partial class ISMSettings : UserControl
	{
		public ISMSettings()
		{
			this.InitializeComponent();

            cbWire1.ItemsSource = WireSettings.PresetsWithoutOffWithIButton;
            cbWire2.ItemsSource = WireSettings.PresetsWithUser;
            cbMkz.ItemsSource = WireSettings.PresetsMkz;
        }
	}

    public class MkzDescriptionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;

                if (parameter == null && index != -1 && WireSettings.PresetsMkzDescription.Length > index)
                    return WireSettings.PresetsMkzDescription[index];
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class ISMDescriptionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;

                if (parameter == null)
                {
                    if (index != -1 && WireSettings.PresetsWithUserDescription.Length > index)
                        return WireSettings.PresetsWithUserDescription[index];
                }
                else
                    if (parameter.ToString() == "ibutton")
                    {
                        if (index != -1 && WireSettings.PresetsWithOffWithIButtonDescription.Length > index)
                            return WireSettings.PresetsWithOffWithIButtonDescription[index];
                    }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
