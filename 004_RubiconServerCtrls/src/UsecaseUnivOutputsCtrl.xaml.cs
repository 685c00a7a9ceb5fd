/*
 * Edits a use case's extra parameter bytes as check boxes. Bits 0 to 7 of byte 1 and bits 0 to 4
 * of byte 2 each map to one box. Init copies the bits into the boxes while m_IsInit mutes the
 * Checked handler. Checked writes a toggled box's bit back into the same array and raises Changed.
 * UCAddParam returns that array, which is the caller's own array when it was long enough.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SrvData = RubiconSrv.Data;

namespace RubiconServerCtrls
{
	public partial class UsecaseUnivOutputsCtrl : UserControl, IUsecaseCtrl
	{
		public UsecaseUnivOutputsCtrl(byte[] ucAddParams)
		{
			InitializeComponent();

			// Indices 1 and 2 are read, so a null array or one shorter than 3 becomes four zero
			// bytes; a 3-byte array is kept.
			if (ucAddParams == null || ucAddParams.Length < 3)
				ucAddParams = new byte[] { 0, 0, 0, 0 };

			m_UCAddParam = ucAddParams;

			Init();
		}

		private byte[] m_UCAddParam;

		private void Init()
		{
			// Setting IsChecked here would otherwise run Checked, writing bits back and raising
			// Changed during loading.
			m_IsInit = true;

			cbFire.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 0);
			cbAttention.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 1);
			cbAlarm.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 2);
			cbDisArming.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 3);
			cbArming.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 4);
			cbTrouble.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 5);
			cbNotReady.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 6);
			cbArmed.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[1], 7);

			cbEvac.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[2], 0);
			cbStart.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[2], 1);
			cbPassed.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[2], 2);
			cbTech.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[2], 3);
			cbBurglary.IsChecked = SrvData.ConfigObject.GetBit(m_UCAddParam[2], 4);

			m_IsInit = false;
		}

		public byte[] UCAddParam { get { return m_UCAddParam; } }

		bool m_IsInit;

		public event EventHandler Changed;

		/// <summary>
		/// Reads IsChecked.Value, so one handler serves both ticking and clearing a box. A sender
		/// whose name is not in the switch keeps bitIdx at -1 and changes nothing.
		/// </summary>
		private void Checked(object sender, RoutedEventArgs e)
		{
			if (m_IsInit)
				return;

			int byteIdx = 1;
			int bitIdx = -1;

			switch ((sender as FrameworkElement).Name)
			{
				case "cbFire": bitIdx = 0; break;
				case "cbAttention": bitIdx = 1; break;
				case "cbAlarm": bitIdx = 2; break;
				case "cbDisArming": bitIdx = 3; break;
				case "cbArming": bitIdx = 4; break;
				case "cbTrouble": bitIdx = 5; break;
				case "cbNotReady": bitIdx = 6; break;
				case "cbArmed": bitIdx = 7; break;

				// Byte 2 boxes use the same bit positions that Init reads for them, e.g. cbTech is
				// byte 2, bit 3.
				case "cbEvac": byteIdx = 2; bitIdx = 0; break;
				case "cbStart": byteIdx = 2; bitIdx = 1; break;
				case "cbPassed": byteIdx = 2; bitIdx = 2; break;
				case "cbTech": byteIdx = 2; bitIdx = 3; break;
				case "cbBurglary": byteIdx = 2; bitIdx = 4; break;
			}

			if (bitIdx != -1)
			{
				m_UCAddParam[byteIdx] = SrvData.ConfigObject.SetBit(m_UCAddParam[byteIdx], bitIdx, (sender as CheckBox).IsChecked.Value);

				if (Changed != null)
					Changed(this, EventArgs.Empty);
			}
		}
	}
}
