/*
 * Lists address-device type codes as byte values read from the top byte of a serial number. Codes
 * 1 to 20 are consecutive, with 0x50 and 0xFF set apart.
 */
namespace RubiconSrv.Data
{
    /// <summary>
    /// Тип адресного устройства (старший байт серийного номера). Значения условные
    /// </summary>
    public enum SIS_ADDR : byte
    {
        /// <summary>
        /// NONE and TYPE_RESERVERD share the value 0, so Enum.ToString on 0 may return either name.
        /// </summary>
        SIS_ADDR_NONE = 0,
        TYPE_RESERVERD = 0,
        SIS_ADDR_MKZ = 1,
        SIS_ADDR_ADPI = 2,
        SIS_ADDR_AOPI = 3,
        SIS_ADDR_A2DPI = 4,
        SIS_ADDR_AVI = 5,
        SIS_ADDR_A2RPI = 6,
        SIS_ADDR_ARMINI = 7,
        SIS_ADDR_ISM1 = 8,
        SIS_ADDR_ISM2 = 9,
        SIS_ADDR_ISM4 = 10,
        SIS_ADDR_ISM5 = 11,
        SIS_ADDR_A2ISM2 = 12,
        SIS_ADDR_AR5 = 13,
        SIS_ADDR_IRS = 14,
        SIS_ADDR_OSZ = 15,
        SIS_ADDR_MPT = 16,
        SIS_ADDR_ISM220 = 17,
        SIS_ADDR_AMK = 18,
        SIS_ADDR_ATI = 19,
        SIS_ADDR_AR1 = 20,
        TYPE_VIRTUAL_050 = 0x50,
        SIS_ADDR_NOT_EXIST = 0xFF
    }
}
