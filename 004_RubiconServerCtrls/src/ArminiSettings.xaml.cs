using System.Windows.Data;
using System.Windows.Controls;
using RubiconSrv.Data;
using System;
using System.Windows.Markup;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для ArminiSettings.xaml
  /// </summary>
  public partial class ArminiSettings : UserControl
  {
    public ArminiSettings()
    {
      InitializeComponent();
      cbWire1.ItemsSource = WireSettings.PresetsWithoutOff;
      cbWire2.ItemsSource = WireSettings.PresetsWithOff;
    }
  }

  public class ArminiDescriptionConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is Int32)
      {
        int val = (int)value;
        if (parameter == null)
        {
          if (val != -1 && WireSettings.PresetsWithOffDescription.Length > val)
            return WireSettings.PresetsWithOffDescription[val];
        }
        else if (parameter.ToString() == "ibutton")
        {
          if (val != -1 && WireSettings.PresetsWithOffDescription.Length > val)
            return WireSettings.PresetsWithOffWithIButtonDescription[val];
        }
      }
      return null; 
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
