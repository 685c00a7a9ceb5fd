/*
 * Shows the ISM220 settings of the wire element set as DataContext as four properties that the
 * inner panel binds to. Whenever DataContext changes, panel.DataContext is cleared and then set
 * back to this control, so its bindings re-read the properties for the new element; assigning the
 * same value twice would not refresh them.
 */
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для ISM220Settings.xaml
    /// </summary>
    public partial class ISM220Settings : UserControl
    {
        public ISM220Settings()
        {
            InitializeComponent();

            // Wire 1 and wire 2 take their choices from different preset lists.
            cbWire1.ItemsSource = WireSettings.PresetsWithoutOff;
            cbWire2.ItemsSource = WireSettings.PresetsWithUser;
            // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
            DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
        }

        /// <summary>
        /// Настраиваемое устройство шлейфа
        /// </summary>
        WireSettings.SNElement Element
        {
            // Returns null when DataContext is of any other type.
            get { return DataContext as WireSettings.SNElement; }
        }

        public byte Preset1
        {
            get { return Element.AW2_Device.ism220_t.Preset1; }
            // Changing ism220_t on the getter's result would change only a copy, so the whole
            // device is read, edited and written back through Element.
            set { var d = Element.AW2_Device; d.ism220_t.Preset1 = value; Element.AW2_Device = d; }
        }

        public byte Preset2
        {
            get { return Element.AW2_Device.ism220_t.Preset2; }
            set { var d = Element.AW2_Device; d.ism220_t.Preset2 = value; Element.AW2_Device = d; }
        }

        public int Time1
        {
            get { return Element.AW2_Device.ism220_t.Time1; }
            set { var d = Element.AW2_Device; d.ism220_t.Time1 = value; Element.AW2_Device = d; }
        }

        public int Time2
        {
            get { return Element.AW2_Device.ism220_t.Time2; }
            set { var d = Element.AW2_Device; d.ism220_t.Time2 = value; Element.AW2_Device = d; }
        }
    }
}
