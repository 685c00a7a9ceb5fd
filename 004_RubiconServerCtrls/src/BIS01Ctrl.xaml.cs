/*
 * Editor for a BIS-01 device. The shared HardwareEditorCtrl logic edits a copy, and NewHardware
 * supplies the BIS01 instance that receives the copied bytes.
 */
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// БИС-01: общие параметры устройства и яркость
    /// </summary>
    public partial class BIS01Ctrl : HardwareEditorCtrl
    {
        public BIS01Ctrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new BIS01(line);
        }
    }
}
