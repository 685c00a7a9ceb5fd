/*
 * Edits three on/off options kept in the first byte of a use-case parameter array. It shows them
 * as the check boxes cbToRecov, cbResetTimer and cbDontStart, and writes each box back to its own
 * flag when it changes. The handlers also keep the options consistent: the cbDontStart flag
 * excludes the other two, and the cbResetTimer flag pulls the cbToRecov flag on with it. Init
 * copies the flags onto the boxes with m_IsInit set, so loading raises no Changed. Later edits
 * raise Changed, and the owner reads the edited array back through UCAddParam.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Interaction logic for UsecaseCancelCtrl.xaml
    /// </summary>
    public partial class UsecaseCancelCtrl : UserControl, IUsecaseCtrl
    {
        private Byte[] m_UCAddParam;
        private Boolean m_IsInit;

        public UsecaseCancelCtrl(byte[] ucAddParams)
        {
            InitializeComponent();
            // A null array or one shorter than 3 bytes is replaced by four zero bytes, so every
            // option starts cleared. Any other array stays the caller's own object, so edits here
            // change it in place.
            if (ucAddParams == null || ucAddParams.Length < 3)
                ucAddParams = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            this.m_UCAddParam = ucAddParams;
            Init();
        }
        private void Init()
        {
            m_IsInit = true;
            this.cbToRecov.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 0);
            this.cbResetTimer.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 1);
            this.cbDontStart.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 2);
            m_IsInit = false;
        }

        public byte[] UCAddParam
        {
            get { return this.m_UCAddParam; }
        }

        public event EventHandler Changed;

        private void cbArm_Checked(object sender, RoutedEventArgs e)
        {
            // Index 0 is the flag that Init reads into cbToRecov. Switching it on clears
            // cbDontStart, and switching it off clears cbResetTimer, because the reset-timer
            // option is only kept together with this one.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 0,
                (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
            if ((sender as System.Windows.Controls.CheckBox).IsChecked.Value)
            {
                cbDontStart.IsChecked = false;
            }
            else
            {
                cbResetTimer.IsChecked = false;
            }
            if (!m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbDisAlarm_Checked(object sender, RoutedEventArgs e)
        {
            // Index 1 is the cbResetTimer flag. Switching it on also forces cbToRecov on and
            // cbDontStart off, while switching it off leaves the other boxes alone.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 1,
                (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
            if ((sender as System.Windows.Controls.CheckBox).IsChecked.Value)
            {
                cbToRecov.IsChecked = true;
                cbDontStart.IsChecked = false;
            }
            if (!m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbDontStart_Checked(object sender, RoutedEventArgs e)
        {
            // Index 2 is the cbDontStart flag. Switching it on clears both other boxes, while
            // switching it off changes nothing else.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 2,
               (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
            if ((sender as System.Windows.Controls.CheckBox).IsChecked.Value)
            {
                cbToRecov.IsChecked = false;
                cbResetTimer.IsChecked = false;
            }
            if (!m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
