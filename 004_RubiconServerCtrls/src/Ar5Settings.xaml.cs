using System.Windows.Controls;

namespace RubiconServerCtrls
{
	public partial class Ar5Settings : UserControl
	{
		public Ar5Settings()
		{
			InitializeComponent();

			cbWire1.ItemsSource = RubiconSrv.Data.WireSettings.PresetsWithoutOff;
			cbWire2.ItemsSource = RubiconSrv.Data.WireSettings.PresetsWithoutOff;
			cbWire4.ItemsSource = RubiconSrv.Data.WireSettings.PresetsWithoutOff;
			cbWire5.ItemsSource = RubiconSrv.Data.WireSettings.PresetsWithoutOffWithIButton;
			cbWire3.ItemsSource = RubiconSrv.Data.WireSettings.PresetsActiveWire;
			cbMkz.ItemsSource = RubiconSrv.Data.WireSettings.PresetsMkz;
		}
	}
}
