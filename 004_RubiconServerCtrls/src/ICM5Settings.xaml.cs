/*
 * Edits the settings of an ICM5 loop device held in the ism5_t part of an SNElement's AW2_Device.
 * The control exposes two presets and eight bMode24 flags as properties that its own panel binds
 * to, and each setter writes the changed device value back to the element. Two checkbox handlers
 * make the mode24_0, mode12_v and mode24_1 boxes mutually exclusive. They also check another box
 * when the user clears the last checked one.
 */
using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows;
using System.Windows.Markup;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для ISM5Settings.xaml
  /// </summary>
  public partial class ICM5Settings : UserControl
  {
    public ICM5Settings()
    {
      InitializeComponent();
      // Wire 1 offers presets without an off entry but with iButton ones, and wire 2 offers the
      // user preset list.
      cbWire1.ItemsSource = WireSettings.PresetsWithoutOffWithIButton;
      cbWire2.ItemsSource = WireSettings.PresetsWithUser;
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
      get { return Element.AW2_Device.ism5_t.Preset1; }
      set { var d = Element.AW2_Device; d.ism5_t.Preset1 = value; Element.AW2_Device = d; }
    }

    public byte Preset2
    {
      get { return Element.AW2_Device.ism5_t.Preset2; }
      set { var d = Element.AW2_Device; d.ism5_t.Preset2 = value; Element.AW2_Device = d; }
    }

    /// <summary>
    /// Like the other bMode24 flags, this changes a copy of the whole device value and reassigns
    /// AW2_Device on the element, so each toggle replaces the stored value.
    /// </summary>
    public bool bMode24_24
    {
      get { return Element.AW2_Device.ism5_t.bMode24_24; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_24 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_12
    {
      get { return Element.AW2_Device.ism5_t.bMode24_12; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_12 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_1
    {
      get { return Element.AW2_Device.ism5_t.bMode24_1; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_1 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_2
    {
      get { return Element.AW2_Device.ism5_t.bMode24_2; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_2 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_3
    {
      get { return Element.AW2_Device.ism5_t.bMode24_3; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_3 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_4
    {
      get { return Element.AW2_Device.ism5_t.bMode24_4; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_4 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_5
    {
      get { return Element.AW2_Device.ism5_t.bMode24_5; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_5 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_6
    {
      get { return Element.AW2_Device.ism5_t.bMode24_6; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_6 = value; Element.AW2_Device = d; }
    }

    public bool bMode24_7
    {
      get { return Element.AW2_Device.ism5_t.bMode24_7; }
      set { var d = Element.AW2_Device; d.ism5_t.bMode24_7 = value; Element.AW2_Device = d; }
    }

    /// <summary>
    /// Handles a box being cleared: if that leaves none of the three checked, another one is
    /// checked. Example: clearing mode24_0 with mode12_v clear checks mode24_1, and clearing
    /// mode24_1 with both others clear checks mode24_0.
    /// </summary>
    private void unchChecked(object sender, RoutedEventArgs e)
    {
      if ((sender as CheckBox) == mode24_0)
      {
        if (mode12_v.IsChecked == false)
          mode24_1.IsChecked = true;
      }
      else if ((sender as CheckBox) == mode12_v)
      {
        if (mode24_0.IsChecked == false)
          mode24_1.IsChecked = true;
      }
      else if ((sender as CheckBox) == mode24_1)
      {
        if (mode24_0.IsChecked == false && mode12_v.IsChecked == false)
        {
          mode24_0.IsChecked = true;
          mode12_v.IsChecked = false;
        } 
      }
    }

    /// <summary>
    /// Handles a box being checked by clearing the other two, so the three behave like radio
    /// buttons.
    /// </summary>
    private void chChecked(object sender, RoutedEventArgs e)
    {
      if ((sender as CheckBox) == mode24_0)
      {
        mode12_v.IsChecked = mode24_1.IsChecked = false;
      }
      else if ((sender as CheckBox) == mode12_v)
      {
        mode24_0.IsChecked = mode24_1.IsChecked = false;
      }
      else if ((sender as CheckBox) == mode24_1)
      {
        // mode24_1 is tested again because the handler may run when it is not checked, and in that
        // case mode24_0 becomes the fallback.
        if (mode24_1.IsChecked == true)
          mode24_0.IsChecked = mode12_v.IsChecked = false;
        else
        {
          mode24_0.IsChecked = true;
          mode12_v.IsChecked = false;
        }
      }
    }    
  }
}
