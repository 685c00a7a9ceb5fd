/*
 * A device reached over RS-232 that keeps its RS232Settings.ArcherConfig and passes the given
 * serial through the inherited SerialNumber. It reports HT_PPK as HWType, and
 * Hardware.GetSystemTCOs matches this class by type to build its built-in objects.
 */
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class ArcherRrop : Hardware
    {
        /// <summary>
        /// Object IDs read by GetSystemTCOs: one base ID plus 16-entry global and local section
        /// ranges.
        /// </summary>
        public enum IDS
        {
            RROP = 0xE000,

            FIRST_GLOBALSECTION = 0xE040,
            LAST_GLOBALSECTION = 0xE04F,

            FIRST_LOCALSECTION = 0xE080,
            LAST_LOCALSECTION = 0xE08F
        }

        public const byte RROP_ID = 0xE0;
        public ArcherRrop( RS232Settings.ArcherConfig config, ushort ppkSerial)
        {
            ArcherConfig = config;
            SerialNumber = ppkSerial;
        }

        public RS232Settings.ArcherConfig ArcherConfig{ get; private set; }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_PPK; }
        }

        public override string ToString()
        {
            return string.Format("РРОП (RS-232)");
        }
    }
}
