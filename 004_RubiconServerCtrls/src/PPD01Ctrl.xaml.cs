using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// ППД-01: общие параметры устройства, яркость и запуск пожаротушения
    /// </summary>
    public partial class PPD01Ctrl : HardwareEditorCtrl
    {
        public PPD01Ctrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new PPD(line);
        }
    }
}
