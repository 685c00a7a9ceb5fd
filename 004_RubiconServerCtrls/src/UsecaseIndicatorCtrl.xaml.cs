/*
 * Edits byte 0 of a use-case parameter array with five checkboxes, and hosts a
 * UsecaseUnivOutputsCtrl on the same array. Bit 0 is shown as is, while bits 1–4 are shown
 * inverted, so their boxes are checked when the bit is clear. Each checkbox handler writes its bit
 * straight into the array. Both those edits and the child control's changes are reported through
 * this control's Changed event, and callers read the result from UCAddParam.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;


namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для UsecaseIndicatorCtrl.xaml
    /// </summary>
    public partial class UsecaseIndicatorCtrl : UserControl, IUsecaseCtrl
    {
        /// <summary>
        /// Shared with the child control, so both edit one array.
        /// </summary>
        private byte[] m_UCAddParam;
        /// <summary>
        /// Set while Init loads the boxes, so the handlers do not raise Changed.
        /// </summary>
        private bool m_IsInit;

        public UsecaseIndicatorCtrl(byte[] ucAddParams)
        {
            InitializeComponent();
            // Arrays of three or more bytes are kept; a shorter or null array is replaced by four
            // zero bytes, leaving the caller's array unused.
            if ((ucAddParams == null) || (ucAddParams.Length < 3))
                ucAddParams = new byte[4];

            m_UCAddParam = ucAddParams;
            // Passing the same array lets the child write its own bytes into the result.
            var ctrl = new UsecaseUnivOutputsCtrl(m_UCAddParam);
            // Child edits are re-raised with this control as the sender.
            ctrl.Changed += new EventHandler(ctrl_Changed);
            ctnCtrl.Content = ctrl;
            Init();
        }

        void Init()
        {
            
            m_IsInit = true;
            cbAudible.IsChecked = ConfigObject.GetBit(m_UCAddParam[0], 0);
            // Inverted: a byte of 0x02 has bit 1 set, so cbLogOn starts unchecked.
            cbLogOn.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 1);
            cbLogOff.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 2);
            cbLogFault.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 3);
            cbFixFault.IsChecked = !ConfigObject.GetBit(m_UCAddParam[0], 4);
            m_IsInit = false;
        }

        void ctrl_Changed(object sender, EventArgs e)
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        #region IUsecaseCtrl Members

        public byte[] UCAddParam
        {
            get { return m_UCAddParam; }
        }

        public event EventHandler Changed;

        #endregion
 

        private void cbAudible_Checked(object sender, RoutedEventArgs e)
        {
            // Returns before writing, so loading leaves bit 0 untouched.
            if (m_IsInit)
                return;
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 0, (sender as CheckBox).IsChecked.Value);

            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbLogOn_Checked(object sender, RoutedEventArgs e)
        {
          
            // Writes the inverse of the box, so unchecking cbLogOn on 0x00 sets bit 1 and gives
            // 0x02. During Init this writes back the same bit that was read, so only Changed is
            // skipped.
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 1, !((sender as CheckBox).IsChecked.Value));
            if (false == m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbLogOff_Checked(object sender, RoutedEventArgs e)
        {
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 2, !((sender as CheckBox).IsChecked.Value));
            if (false == m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbLogFault_Checked(object sender, RoutedEventArgs e)
        {
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 3, !((sender as CheckBox).IsChecked.Value));
            if (false == m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }

        private void cbFixFault_Checked(object sender, RoutedEventArgs e)
        {
            m_UCAddParam[0] = ConfigObject.SetBit(m_UCAddParam[0], 4, !((sender as CheckBox).IsChecked.Value));
            if (false == m_IsInit && Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
