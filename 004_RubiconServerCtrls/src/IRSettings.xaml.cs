using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для IRSettings.xaml
    /// </summary>
    public partial class IRSettings : UserControl
    {
        public IRSettings()
        {
            InitializeComponent();

            cbMkz.ItemsSource = WireSettings.PresetsMkz;
            // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
            DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
        }

        /// <summary>
        /// Настраиваемое устройство шлейфа
        /// </summary>
        WireSettings.SNElement Element
        {
            // Null when DataContext is not an SNElement; MkzMode requires an element to be set.
            get { return DataContext as WireSettings.SNElement; }
        }

        public byte MkzMode
        {
            get { return Element.AW2_Device.ir_t.MkzMode; }
            // The device settings are a struct, so change a copy and assign it back, or the new
            // mode is lost.
            set { var d = Element.AW2_Device; d.ir_t.MkzMode = value; Element.AW2_Device = d; }
        }
    }
}
