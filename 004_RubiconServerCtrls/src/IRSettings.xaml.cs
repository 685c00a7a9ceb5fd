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
        }
    }
}
