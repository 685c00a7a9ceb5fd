using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Markup;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для IRSSettings.xaml
  /// </summary>
  public partial class IRSSettings : UserControl
  {
    public IRSSettings()
    {
      InitializeComponent();
      cbPreset.ItemsSource = System.Linq.Enumerable.Range(0, 16); // предустановка - 4 бита
      // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
      DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
    }

    /// <summary>
    /// Настраиваемое устройство шлейфа
    /// </summary>
    WireSettings.SNElement Element
    {
      // Null unless DataContext is an SNElement. Preset and LedOff need it set.
      get { return DataContext as WireSettings.SNElement; }
    }

    public byte Preset
    {
      get { return Element.AW2_Device.irs_t.Preset; }
      // Written back as a whole struct. cbPreset offers only 0 to 15, matching the 4-bit preset.
      set { var d = Element.AW2_Device; d.irs_t.Preset = value; Element.AW2_Device = d; }
    }

    public bool LedOff
    {
      get { return Element.AW2_Device.irs_t.LedOff; }
      set { var d = Element.AW2_Device; d.irs_t.LedOff = value; Element.AW2_Device = d; }
    }
  }
}
