using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// СКИУ-01: общие параметры устройства и реле
    /// </summary>
    public partial class SKIU01Ctrl : UserControl, IServerCtrl
    {
        private SKIU01 _old;
        private SKIU01 _temp;

        public SKIU01Ctrl()
        {
            InitializeComponent();
            hardwareCtrl.Changed += Ctrl_Changed;
            hardwareCtrl.BadData += Ctrl_BadData;
        }

        private void Ctrl_BadData()
        {
            if (BadData != null) BadData();
        }

        private void Ctrl_Changed()
        {
            if (Changed != null) Changed();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as SKIU01;
            hardwareCtrl.Init(_old, isCreateNew);
            Reset();
        }

        private void Reset()
        {
            _temp = new SKIU01(_old.Line);
            ConfigObject.CopyArray(_old.Data, _temp.Data);
            _temp.LoadRelays();
            DataContext = _temp;
            dgRelays.ItemsSource = _temp.SKIURelays.ToList();
        }

        public void Back()
        {
            Reset();
            hardwareCtrl.Back();
        }

        public void Apply()
        {
            _temp.SaveRelays();
            ConfigObject.CopyArray(_temp.Data, _old.Data);
            _old.LoadRelays();
            hardwareCtrl.Apply();
        }

        public void UnInit()
        {
            hardwareCtrl.UnInit();
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null) Changed();
        }

        // номер реле в заголовке строки
        private void dgRelays_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
    }
}
