/*
 * Editor for a BIS/BIU device. HardwareEditorCtrl does the editing, and NewHardware supplies the
 * BISR instance that receives the copied bytes.
 */
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// БИС/БИУ: общие параметры устройства и яркость
    /// </summary>
    public partial class BISRCtrl : HardwareEditorCtrl
    {
        public BISRCtrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new BISR(line);
        }
    }
}
