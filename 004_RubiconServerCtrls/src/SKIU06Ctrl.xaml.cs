/*
 * Edits an SKIU06 device by decoding its relay settings straight from the working copy's bytes.
 * Reset builds one SKIU02.SKIURelayConfig per relay and binds the list to the grid. Apply encodes
 * the list back into those bytes before base.Apply copies them into the original.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// СКИУ-06: общие параметры устройства и 6 реле.
    /// Данные как у СКИУ-02: по 2 байта (High, Low) на реле, затем байт флагов на реле
    /// </summary>
    public partial class SKIU06Ctrl : HardwareEditorCtrl
    {
        private List<SKIU02.SKIURelayConfig> _relays;

        public SKIU06Ctrl()
        {
            InitializeComponent();
            colStateConnLost.ItemsSource = SKIU02Ctrl.StatesConnLost;
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new SKIU06(line);
        }

        protected override void Reset()
        {
            base.Reset();
            _relays = new List<SKIU02.SKIURelayConfig>();
            for (int i = 0; i < SKIU06.SKIU_RELAYS_MAX_NUM; i++)
            {
                // After the header come High and Low for every relay, then one flag byte per
                // relay: relay i has its pair at HeaderSize + 2i and HeaderSize + 2i + 1, and its
                // flags at HeaderSize + 2·SKIU_RELAYS_MAX_NUM + i.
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
            dgRelays.ItemsSource = _relays;
        }

        public override void Apply()
        {
            for (int i = 0; i < _relays.Count; i++)
            {
                int f = _temp.HeaderSize + SKIU06.SKIU_RELAYS_MAX_NUM * 2 + i;
                _temp.Data[_temp.HeaderSize + i * 2] = _relays[i].High;
                _temp.Data[_temp.HeaderSize + i * 2 + 1] = _relays[i].Low;
                // Encoding mirrors Reset: the state goes into bits 0-1, and an unchecked control
                // option is stored as a set bit.
                _temp.Data[f] = ConfigObject.SetBits(_temp.Data[f], 0, _relays[i].StateConnLost, 2);
                _temp.Data[f] = ConfigObject.SetBit(_temp.Data[f], 2, !_relays[i].ShortControl);
                _temp.Data[f] = ConfigObject.SetBit(_temp.Data[f], 3, !_relays[i].BreakControl);
            }
            // The relay bytes are written into _temp first, so base.Apply copies them together
            // with the common parameters.
            base.Apply();
        }

        // номер реле в заголовке строки
        private void dgRelays_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so rows are numbered from 1.
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
    }
}
