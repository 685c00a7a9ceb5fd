/*
 * Shows four logging flags from byte 0 of an output's extra parameters as checkboxes, where a
 * checked box means the bit is clear. A missing array, or one shorter than 3 bytes, is replaced by
 * 4 zero bytes, so all the boxes start checked. Each change writes straight into the array
 * returned by UCAddParam and raises Changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Параметры выхода (байт 0 дополнительных параметров; биты как у индикатора, установленный бит - "не регистрировать")
    /// </summary>
    public partial class UsecaseOutputsCtrl : UserControl, IUsecaseCtrl
    {
        private byte[] m_UCAddParam;
        private bool m_IsInit;

        public UsecaseOutputsCtrl(byte[] ucAddParams)
        {
            InitializeComponent();
            // Any array of 3 or more bytes is used as it is, so the caller's own array is changed
            // in place.
            if ((ucAddParams == null) || (ucAddParams.Length < 3))
                ucAddParams = new byte[4];

            m_UCAddParam = ucAddParams;
            Init();
        }

        void Init()
        {
            // While m_IsInit is set, the Checked handler returns at once, so setting the first
            // states writes nothing back and raises no Changed.
            m_IsInit = true;
            cbLogOn.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 1);
            cbLogOff.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 2);
            cbLogFault.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 3);
            cbFixFault.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 4);
            m_IsInit = false;
        }

        public byte[] UCAddParam
        {
            get { return m_UCAddParam; }
        }

        public event EventHandler Changed;

        private void Checked(object sender, RoutedEventArgs e)
        {
            if (m_IsInit)
                return;

            int bitIdx = -1;
            if (sender == cbLogOn) bitIdx = 1;
            else if (sender == cbLogOff) bitIdx = 2;
            else if (sender == cbLogFault) bitIdx = 3;
            else if (sender == cbFixFault) bitIdx = 4;

            // The bit stores the opposite of the box: unchecking cbLogOff, for example, sets bit 2
            // of byte 0.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], bitIdx, !(sender as CheckBox).IsChecked.Value);

            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
