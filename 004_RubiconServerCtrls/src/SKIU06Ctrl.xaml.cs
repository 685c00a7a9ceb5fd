using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// СКИУ-06: общие параметры устройства и 6 реле.
    /// Данные как у СКИУ-02: по 2 байта (High, Low) на реле, затем байт флагов на реле
    /// </summary>
    public partial class SKIU06Ctrl : UserControl, IServerCtrl
    {
        private SKIU06 _old;
        private SKIU06 _temp;
        private List<SKIU02.SKIURelayConfig> _relays;

        public SKIU06Ctrl()
        {
            InitializeComponent();
            hardwareCtrl.Changed += Ctrl_Changed;
            hardwareCtrl.BadData += Ctrl_BadData;
            colStateConnLost.ItemsSource = SKIU02Ctrl.StatesConnLost;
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
            _old = obj as SKIU06;
            hardwareCtrl.Init(_old, isCreateNew);
            Reset();
        }

        private void Reset()
        {
            _temp = new SKIU06(_old.Line);
            ConfigObject.CopyArray(_old.Data, _temp.Data);
            _relays = new List<SKIU02.SKIURelayConfig>();
            for (int i = 0; i < SKIU06.SKIU_RELAYS_MAX_NUM; i++)
            {
                byte flags = _temp.Data[_temp.HeaderSize + SKIU06.SKIU_RELAYS_MAX_NUM * 2 + i];
                _relays.Add(new SKIU02.SKIURelayConfig()
                {
                    High = _temp.Data[_temp.HeaderSize + i * 2],
                    Low = _temp.Data[_temp.HeaderSize + i * 2 + 1],
                    StateConnLost = ConfigObject.GetBits(flags, 0, 2),
                    ShortControl = !ConfigObject.GetBit(flags, 2),
                    BreakControl = !ConfigObject.GetBit(flags, 3)
                });
            }
            DataContext = _temp;
            dgRelays.ItemsSource = _relays;
        }

        public void Back()
        {
            Reset();
            hardwareCtrl.Back();
        }

        public void Apply()
        {
            for (int i = 0; i < _relays.Count; i++)
            {
                int f = _temp.HeaderSize + SKIU06.SKIU_RELAYS_MAX_NUM * 2 + i;
                _temp.Data[_temp.HeaderSize + i * 2] = _relays[i].High;
                _temp.Data[_temp.HeaderSize + i * 2 + 1] = _relays[i].Low;
                _temp.Data[f] = ConfigObject.SetBits(_temp.Data[f], 0, _relays[i].StateConnLost, 2);
                _temp.Data[f] = ConfigObject.SetBit(_temp.Data[f], 2, !_relays[i].ShortControl);
                _temp.Data[f] = ConfigObject.SetBit(_temp.Data[f], 3, !_relays[i].BreakControl);
            }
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

        // номер реле в заголовке строки
        private void dgRelays_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
    }
}
