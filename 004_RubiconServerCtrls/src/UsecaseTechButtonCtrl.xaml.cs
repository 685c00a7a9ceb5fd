/*
 * Shows bit 0 of byte 0 of a four-byte use-case parameter array as the cbToggle checkbox. Toggles
 * are written straight back into that array, and Changed is raised for edits made after loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;


namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для UsecaseTechButtonCtrl.xaml
    /// </summary>
    public partial class UsecaseTechButtonCtrl : UserControl, IUsecaseCtrl
    {
        private byte[] m_UCAddParam;
        private bool m_IsInit;

        public UsecaseTechButtonCtrl(byte[] ucAddParams)
        {
            InitializeComponent();
            // Only an array of exactly four bytes is used; any other length, or null, is replaced
            // by four zero bytes, so callers must read UCAddParam.
            if ((ucAddParams == null) || (ucAddParams.Length != 4))
                ucAddParams = new byte[4];

            m_UCAddParam = ucAddParams;
            Init();
        }

        #region IUsecaseCtrl Members

        public byte[] UCAddParam
        {
            get { return m_UCAddParam; }
        }

        public event EventHandler Changed;

        #endregion

        void Init()
        {
            m_IsInit = true;
            cbToggle.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 0);
            m_IsInit = false;
        }

        private void cbToggle_Checked(object sender, RoutedEventArgs e)
        {
            // During Init this rewrites the bit just read, leaving the byte unchanged, and
            // m_IsInit suppresses Changed.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 0, (sender as CheckBox).IsChecked.Value);
            if (false == m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
