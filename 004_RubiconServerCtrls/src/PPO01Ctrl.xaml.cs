/*
 * Editor for a PPO-01 device that has only the common fields. NewHardware supplies the PPO
 * instance for the shared HardwareEditorCtrl logic.
 */
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// ППО-01: только общие параметры устройства
    /// </summary>
    public partial class PPO01Ctrl : HardwareEditorCtrl
    {
        public PPO01Ctrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new PPO(line);
        }
    }
}
