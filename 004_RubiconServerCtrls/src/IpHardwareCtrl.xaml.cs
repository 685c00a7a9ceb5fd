/*
 * Edits an IP device through a copy that is made from a clone of the source bytes and bound as
 * DataContext. The type label is set in code from the copy's hardware ID on each Reset. Binding
 * updates raise Changed, and this control has no validation handler, so it never raises BadData.
 * Apply copies the bytes back, and Back rebuilds the copy.
 */
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// IP-устройство: тип и серийный номер
    /// </summary>
    public partial class IpHardwareCtrl : UserControl, IServerCtrl
    {
        private IpHardware _old;
        private IpHardware _temp;

        public IpHardwareCtrl()
        {
            InitializeComponent();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as IpHardware;
            Reset();
        }

        private void Reset()
        {
            _temp = new IpHardware((byte[])_old.Data.Clone());
            tbType.Text = RubiconLink.ConvertHartdwareTypeToString(_temp.Hid.HardwareType);
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
        }

        public void UnInit()
        {
            DataContext = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null) Changed();
        }
    }
}
