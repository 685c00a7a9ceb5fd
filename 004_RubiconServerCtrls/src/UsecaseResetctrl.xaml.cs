/*
 * Edits two independent on/off options in the first byte of a use-case parameter array through the
 * check boxes cbSoundOff and cbReset, with each box written back to its own flag. Init loads the
 * boxes with m_IsInit set, so loading raises no Changed; later edits raise Changed, and the owner
 * reads the array through UCAddParam.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Interaction logic for UsecaseResetCtrl.xaml
    /// </summary>
    public partial class UsecaseResetCtrl : UserControl, IUsecaseCtrl
    {
        private Byte[] m_UCAddParam;
        private Boolean m_IsInit;

        public UsecaseResetCtrl(byte[] ucAddParams)
        {
            InitializeComponent();
            // Arrays that are null or shorter than 3 bytes are replaced by four zero bytes.
            // Otherwise the caller's array itself is edited in place.
            if (ucAddParams == null || ucAddParams.Length < 3)
                ucAddParams = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            this.m_UCAddParam = ucAddParams;
            Init();
        }
        private void Init()
        {
            m_IsInit = true;
            this.cbSoundOff.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 0);
            this.cbReset.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 1);
            m_IsInit = false;
        }

        public byte[] UCAddParam
        {
            get { return this.m_UCAddParam; }
        }

        public event EventHandler Changed;

        private void cbSoundOff_Checked(object sender, RoutedEventArgs e)
        {
            // Flag index 0 mirrors cbSoundOff and index 1 mirrors cbReset, matching the indexes
            // Init reads them from.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 0,
                (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
            if (!m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbReset_Checked(object sender, RoutedEventArgs e)
        {
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 1,
                (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
            if (!m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
