/*
 * Edits an SKIU02 device on top of HardwareEditorCtrl, in the same way as SKIU01Ctrl. Relays are
 * loaded from the working copy after the base reset and saved back before base.Apply, after which
 * the original reloads its relays. It also offers the connection-lost state values to a grid
 * column.
 */
using System.Linq;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// СКИУ-02: общие параметры устройства и реле
    /// </summary>
    public partial class SKIU02Ctrl : HardwareEditorCtrl
    {
        public SKIU02Ctrl()
        {
            InitializeComponent();
            colStateConnLost.ItemsSource = StatesConnLost;
            InitHardwareCtrl(hardwareCtrl);
        }

        /// <summary>
        /// Значения состояния реле при потере связи (2 бита)
        /// </summary>
        internal static readonly byte[] StatesConnLost = { 0, 1, 2, 3 };

        protected override Hardware NewHardware(int line)
        {
            return new SKIU02(line);
        }

        protected override void Reset()
        {
            base.Reset();
            (_temp as SKIU02).LoadRelays();
            dgRelays.ItemsSource = (_temp as SKIU02).SKIURelays.ToList();
        }

        public override void Apply()
        {
            (_temp as SKIU02).SaveRelays();
            // SaveRelays must run first, so the bytes that base.Apply copies already hold the grid
            // edits.
            base.Apply();
            (_old as SKIU02).LoadRelays();
        }

        // номер реле в заголовке строки
        private void dgRelays_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first relay row is labelled "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
    }
}
