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

            cbWire1.ItemsSource = WireSettings.PresetsWithoutOff;
            cbWire2.ItemsSource = WireSettings.PresetsWithUser;
        }
    }
}
