/*
 * Edits two preset bytes of an Armini loop device and shows preset descriptions. ArminiSettings
 * wraps the SNElement in its DataContext with Preset1 and Preset2 properties that its own panel
 * binds to, and each setter writes the change back into the element's AW2_Device value.
 * ArminiDescriptionConverter turns a preset index into its description text.
 */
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
      // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
      DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
    }

    /// <summary>
    /// Настраиваемое устройство шлейфа
    /// </summary>
    WireSettings.SNElement Element
    {
      get { return DataContext as WireSettings.SNElement; }
    }

    public byte Preset1
    {
      get { return Element.AW2_Device.armini.Preset1; }
      // Copies the device value to a local, changes the field and assigns the whole value back, so
      // the change reaches Element when AW2_Device is a value type; using it while DataContext is
      // not an SNElement throws.
      set { var d = Element.AW2_Device; d.armini.Preset1 = value; Element.AW2_Device = d; }
    }

    public byte Preset2
    {
      get { return Element.AW2_Device.armini.Preset2; }
      set { var d = Element.AW2_Device; d.armini.Preset2 = value; Element.AW2_Device = d; }
    }
  }

  public class ArminiDescriptionConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is Int32)
      {
        int val = (int)value;
        // Example: 2 with no parameter gives entry 2 of the with-off descriptions; -1, a non-int
        // value, a too large index or any other parameter gives null.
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
