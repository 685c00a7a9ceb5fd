/*
 * Edits the UDP state server settings on a copy. Init keeps the original object, and Reset binds a
 * clone of its bytes as DataContext. Back throws away edits by cloning again, and Apply copies the
 * bytes back into the original. Init must be called before the other methods, because they all use
 * the stored original.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Сервер состояний (UDP): включение и порт
    /// </summary>
    public partial class UdpServerSettingsCtrl : UserControl, IServerCtrl
    {
        private UDPServerSettings _old;
        private UDPServerSettings _temp;

        public UdpServerSettingsCtrl()
        {
            InitializeComponent();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as UDPServerSettings;
            Reset();
        }

        private void Reset()
        {
            // Cloning the byte array keeps edits away from the original until Apply copies them.
            _temp = new UDPServerSettings((byte[])_old.Data.Clone());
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
            // включение задает порт по умолчанию, нулевой порт выключает сервер
            if (e.TargetObject == cbEnabled)
                tbPort.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            else
                cbEnabled.GetBindingExpression(ToggleButton.IsCheckedProperty).UpdateTarget();
            // Changed is raised after every source update, once the other control has been
            // refreshed to show the value the settings object derived.
            if (Changed != null) Changed();
        }
    }
}
