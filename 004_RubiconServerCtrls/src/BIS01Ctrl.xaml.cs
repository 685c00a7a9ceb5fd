using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// БИС-01: общие параметры устройства и яркость
    /// </summary>
    public partial class BIS01Ctrl : UserControl, IServerCtrl
    {
        private BIS01 _old;
        private BIS01 _temp;

        public BIS01Ctrl()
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
            _old = obj as BIS01;
            hardwareCtrl.Init(_old, isCreateNew);
            Reset();
        }

        private void Reset()
        {
            _temp = new BIS01(_old.Line);
            ConfigObject.CopyArray(_old.Data, _temp.Data);
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
            hardwareCtrl.Back();
        }

        public void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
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
    }
}
