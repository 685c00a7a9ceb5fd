/*
 * Device type codes, stored in the top byte of a ComplexID and in byte 3 of a HardwareID; the
 * values run consecutively from 0x20 to 0x35.
 */
namespace RubiconSrv.Data
{
    /// <summary>
    /// Тип устройства (старший байт ComplexID). Подтверждены HT_PPK и HT_KA2, остальные значения условные
    /// </summary>
    public enum HARDWARETYPE : byte
    {
        HT_PC = 0x20,
        HT_SKASH = 0x21,
        HT_PPK = 0x22,
        HT_BISR = 0x23,
        HT_KA2 = 0x24,
        HT_BIS01 = 0x25,
        HT_KD2 = 0x26,
        HT_SKIU01 = 0x27,
        HT_SKIU02 = 0x28,
        HT_SKIU06 = 0x29,
        HT_PPD01_DEVICE = 0x2A,
        HT_PUO3_DEVICE = 0x2B,
        HT_PUO3R_DEVICE = 0x2C,
        HT_SKSHS01_DEVICE = 0x2D,
        HT_SKSHS02_DEVICE = 0x2E,
        HT_SKSHS04_DEVICE = 0x2F,
        HT_SKSHS16_DEVICE = 0x30,
        HT_TI_DEVICE = 0x31,
        HT_RK_DEVICE = 0x32,
        /// <summary>
        /// An alias with the same value as HT_RK_DEVICE, so turning 0x32 into text may give either
        /// name.
        /// </summary>
        HT_RK = HT_RK_DEVICE,
        HT_PPO01_DEVICE = 0x33,
        HT_SKUP01_DEVICE = 0x34,
        HT_IBP_DEVICE = 0x35
    }
}
