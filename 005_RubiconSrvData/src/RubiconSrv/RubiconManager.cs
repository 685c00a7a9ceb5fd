/*
 * Maps a device firmware base version and a kind of limit to a maximum count or size, and gives
 * each limit a Russian display name. It also formats a line comparing a current value with its
 * limit. Every per-kind wrapper delegates to GetMax, so all limits live in one switch.
 */
using HW_BASE_VERSION = RubiconSrv.Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION;

namespace RubiconSrv.Links
{
    /// <summary>
    /// Ограничения конфигурации по версии прибора.
    /// Значения выведены из форматов файлов (диапазоны идентификаторов, размер u16), паспортные значения не подтверждены
    /// </summary>
    public static class RubiconManager
    {
        public enum Condition
        {
            AREA,
            CFG,
            FILE,
            KA,
            NET,
            NODE,
            USER,
            AU,
            INSTRUCTION
        }

        public static int GetMax(HW_BASE_VERSION version, Condition condition)
        {
            // Only PPKE9 counts as version 4 here. For it AREA is 0x5FFE-0x4001+1 = 8190, and for
            // other versions it is 0x4FFE-0x4001+1 = 4094, both ranges counted inclusively.
            bool v4 = version == HW_BASE_VERSION.PPKE9;
            switch (condition)
            {
                case Condition.AREA: return v4 ? 0x5FFE - 0x4001 + 1 : 0x4FFE - 0x4001 + 1;
                case Condition.CFG: return int.MaxValue; // форматом не ограничен
                case Condition.FILE: return ushort.MaxValue;
                case Condition.KA:
                case Condition.NET: return 0x0FFF;
                case Condition.NODE:
                case Condition.USER: return ushort.MaxValue;
                // адресные шлейфы ППК (адреса 1..255 на каждом из двух) и скрипты пишутся не для всех версий (RubiconLink.GetConfigurationFiles)
                case Condition.AU: return (version == HW_BASE_VERSION.PPKE9 || version == HW_BASE_VERSION.PPKTEBOX) ? 0 : 2 * 255;
                // PPK allows no script instructions (0), and every other version is bounded only
                // by int.MaxValue.
                case Condition.INSTRUCTION: return version == HW_BASE_VERSION.PPK ? 0 : int.MaxValue;
                // A kind not listed in the switch gets 0, so any positive current value compared
                // against it is reported as an excess.
                default: return 0;
            }
        }

        public static int GetMaxCfgSize(HW_BASE_VERSION version) { return GetMax(version, Condition.CFG); }
        public static int GetMaxNetDeviceCount(HW_BASE_VERSION version) { return GetMax(version, Condition.NET); }
        public static int GetMaxKa2DeviceCount(HW_BASE_VERSION version) { return GetMax(version, Condition.KA); }
        public static int GetMaxAreaCount(HW_BASE_VERSION version) { return GetMax(version, Condition.AREA); }
        public static int GetMaxFileCount(HW_BASE_VERSION version) { return GetMax(version, Condition.FILE); }
        public static int GetMaxNodeCount(HW_BASE_VERSION version) { return GetMax(version, Condition.NODE); }
        public static int GetMaxUserCount(HW_BASE_VERSION version) { return GetMax(version, Condition.USER); }

        /// <summary>
        /// Returns the Russian label used in reports; a kind that is not listed falls back to its
        /// enum name.
        /// </summary>
        public static string GetConditionName(Condition condition)
        {
            switch (condition)
            {
                case Condition.AREA: return "Количество областей";
                case Condition.CFG: return "Размер конфигурации";
                case Condition.FILE: return "Количество файлов";
                case Condition.KA: return "Количество КА2";
                case Condition.NET: return "Количество сетевых устройств";
                case Condition.NODE: return "Количество ТСО";
                case Condition.USER: return "Количество пользователей";
                case Condition.AU: return "Количество адресных устройств";
                case Condition.INSTRUCTION: return "Количество инструкций скриптов";
                default: return condition.ToString();
            }
        }

        /// <summary>
        /// Picks the format by comparing current with required: within the limit it shows both
        /// numbers, otherwise it also names the version through ConvertHwVersionToString. For
        /// example, AREA with current 5000 and required 4094 produces the excess form.
        /// </summary>
        public static string GetConvertConditionDescription(Condition condition, HW_BASE_VERSION version, int current, int required)
        {
            if (current <= required)
                return string.Format("{0}: {1} (допустимо {2})", GetConditionName(condition), current, required);
            return string.Format("{0}: {1}, для {2} допустимо не более {3}", GetConditionName(condition), current,
                RubiconLink.FirmwareVersion.ConvertHwVersionToString(version), required);
        }
    }
}
