using System.Collections.ObjectModel;
using RubiconSrv.Data;

namespace RubiconCfg
{
    /// <summary>
    /// Поиск адресных устройств на адресной линии: линия, контроллер линии и найденные устройства
    /// </summary>
    public class FindElement
    {
        public FindElement()
        {
            AUs = new ObservableCollection<SNIDElement>();
        }

        /// <summary>Номер адресной линии</summary>
        public byte Wire { get; set; }

        /// <summary>Контроллер адресной линии (ППК или КА2)</summary>
        public HardwareID HID { get; set; }

        /// <summary>Сетевой номер контроллера (0 - ППК)</summary>
        public ushort ND { get; set; }

        /// <summary>Найденные адресные устройства</summary>
        public ObservableCollection<SNIDElement> AUs { get; private set; }
    }

    /// <summary>
    /// Найденное адресное устройство
    /// </summary>
    public class SNIDElement
    {
        public ConfigObject.SNID snid { get; set; }

        public ushort TcoVersion { get; set; }

        /// <summary>Серийный номер устройства (без типа)</summary>
        public uint SN
        {
            get { return WireSettings.getSerialNumber(snid.SerialNumber); }
        }
    }
}
