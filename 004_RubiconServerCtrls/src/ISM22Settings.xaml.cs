/*
 * Presents the on/off settings of two relays, held in the ism22_t part of a loop device's
 * AW2_Device, as byte properties for the panel's bindings. Setters use the same copy, change and
 * assign-back steps as Ar5Settings, so the element receives the whole edited value.
 */
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
	public partial class ISM22Settings : UserControl
	{
		public ISM22Settings()
		{
			InitializeComponent();
			// DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
			DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
		}

		/// <summary>
		/// Настраиваемое устройство шлейфа
		/// </summary>
		WireSettings.SNElement Element
		{
			// Null when DataContext is not an SNElement, in which case every relay property throws
			// when a binding reads it.
			get { return DataContext as WireSettings.SNElement; }
		}

		public byte Relay1On
		{
			get { return Element.AW2_Device.ism22_t.Relay1On; }
			set { var d = Element.AW2_Device; d.ism22_t.Relay1On = value; Element.AW2_Device = d; }
		}

		public byte Relay1Off
		{
			get { return Element.AW2_Device.ism22_t.Relay1Off; }
			set { var d = Element.AW2_Device; d.ism22_t.Relay1Off = value; Element.AW2_Device = d; }
		}

		public byte Relay2On
		{
			get { return Element.AW2_Device.ism22_t.Relay2On; }
			set { var d = Element.AW2_Device; d.ism22_t.Relay2On = value; Element.AW2_Device = d; }
		}

		public byte Relay2Off
		{
			get { return Element.AW2_Device.ism22_t.Relay2Off; }
			set { var d = Element.AW2_Device; d.ism22_t.Relay2Off = value; Element.AW2_Device = d; }
		}
	}
}
