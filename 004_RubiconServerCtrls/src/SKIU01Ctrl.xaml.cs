/*
 * Edits an SKIU01 device on top of HardwareEditorCtrl. After the base reset, the relays are loaded
 * from the working copy's bytes into a list shown in the grid. On Apply they are saved into those
 * bytes before the base copies them, and the original then reloads its relays from its new data.
 */
using System.Linq;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// СКИУ-01: общие параметры устройства и реле
    /// </summary>
    public partial class SKIU01Ctrl : HardwareEditorCtrl
    {
        public SKIU01Ctrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new SKIU01(line);
        }

        protected override void Reset()
        {
            base.Reset();
            (_temp as SKIU01).LoadRelays();
            // ToList gives the grid a list of the relay entries at this moment.
            dgRelays.ItemsSource = (_temp as SKIU01).SKIURelays.ToList();
        }

        public override void Apply()
        {
            (_temp as SKIU01).SaveRelays();
            // SaveRelays must run before base.Apply, or the grid edits would not be in the copied
            // bytes.
            base.Apply();
            (_old as SKIU01).LoadRelays();
        }

        // номер реле в заголовке строки
        private void dgRelays_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
    }
}
