using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// СКШС-16: общие параметры устройства и типы шлейфов 1-16
    /// </summary>
    public partial class SKSHS16Ctrl : HardwareEditorCtrl
    {
        public SKSHS16Ctrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        protected override Hardware NewHardware(int line)
        {
            return new SKSHS16(line);
        }
    }
}
