using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// ППО-01: только общие параметры устройства
    /// </summary>
    public partial class PPO01Ctrl : UserControl, IServerCtrl
    {
        private PPO _old;
        private PPO _temp;

        public PPO01Ctrl()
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
            _old = obj as PPO;
            hardwareCtrl.Init(_old, isCreateNew);
            Reset();
        }

        private void Reset()
        {
            _temp = new PPO(_old.Line);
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
    }
}
