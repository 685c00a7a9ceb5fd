/*
 * Presents the AR5 settings of a loop device (the SNElement in DataContext) as byte properties
 * that the panel binds to. The constructor fills the preset combo boxes. Whenever DataContext
 * changes, the panel's context is reset to this control, so every binding re-reads its property
 * from the new element. Each setter reads AW2_Device into a local, changes one field of its ar5
 * part and assigns the whole value back to the element.
 */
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
			// Loop 5 alone uses PresetsWithoutOffWithIButton and loop 3 PresetsActiveWire; loops
			// 1, 2 and 4 share PresetsWithoutOff.
			cbWire5.ItemsSource = RubiconSrv.Data.WireSettings.PresetsWithoutOffWithIButton;
			cbWire3.ItemsSource = RubiconSrv.Data.WireSettings.PresetsActiveWire;
			cbMkz.ItemsSource = RubiconSrv.Data.WireSettings.PresetsMkz;

			// DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
			DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
		}

		/// <summary>
		/// Настраиваемое устройство шлейфа
		/// </summary>
		RubiconSrv.Data.WireSettings.SNElement Element
		{
			// Yields null when DataContext is absent or not an SNElement, and then every property
			// below throws on access.
			get { return DataContext as RubiconSrv.Data.WireSettings.SNElement; }
		}

		public byte Preset1
		{
			get { return Element.AW2_Device.ar5.Preset1; }
			// The assignment back stores the change when AW2_Device is a struct, as the comment
			// above on the settings says.
			set { var d = Element.AW2_Device; d.ar5.Preset1 = value; Element.AW2_Device = d; }
		}

		public byte Preset2
		{
			get { return Element.AW2_Device.ar5.Preset2; }
			set { var d = Element.AW2_Device; d.ar5.Preset2 = value; Element.AW2_Device = d; }
		}

		public byte Preset3
		{
			get { return Element.AW2_Device.ar5.Preset3; }
			set { var d = Element.AW2_Device; d.ar5.Preset3 = value; Element.AW2_Device = d; }
		}

		public byte Preset4
		{
			get { return Element.AW2_Device.ar5.Preset4; }
			set { var d = Element.AW2_Device; d.ar5.Preset4 = value; Element.AW2_Device = d; }
		}

		public byte Preset5
		{
			get { return Element.AW2_Device.ar5.Preset5; }
			set { var d = Element.AW2_Device; d.ar5.Preset5 = value; Element.AW2_Device = d; }
		}

		public byte MkzMode
		{
			get { return Element.AW2_Device.ar5.MkzMode; }
			set { var d = Element.AW2_Device; d.ar5.MkzMode = value; Element.AW2_Device = d; }
		}
	}
}
