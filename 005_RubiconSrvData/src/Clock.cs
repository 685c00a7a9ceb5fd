/*
 * Converts between DateTime and the device's 4-byte clock value, a count of seconds since the
 * start of 2000, stored in Data with BitConverter byte order. Each year counts 365 days plus one
 * extra day for every elapsed year divisible by 4 from 2000 on, so years 2000, 2004 and so on are
 * treated as leap years. PackTime and UnpackTime are meant to invert each other: 2001-01-01
 * 00:00:00 packs to 31622400 seconds (366 days), and unpacking that value returns the same date.
 */
using System;

namespace RubiconSrv.Data
{
    public class Clock : ConfigObject
    {
        public const int DATALENGTH = 4;
        // Для расчета сколько секунд в минутах, часах, днях, годах
        internal const ulong SECONDS_IN_MIN = 60;
        internal const ulong SECONDS_IN_HOUR = 3600;
        internal const ulong SECONDS_IN_DAY = 86400;
        internal const ulong SECONDS_IN_YEAR = 31536000;

        public enum Cmd
        {
            PCCLOCKCMD_GET = 1,
            PCCLOCKCMD_SET = 2,
            PCCLOCKCMD_SYNCRO = 3
        }

        /// <summary>
        /// The FirstDayOfEachMonth tables give the 1-based day of the year on which each month
        /// starts, in common and leap years.
        /// </summary>
        internal static uint[] DaysInMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        internal static uint[] DaysInMonthInLeapYear = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        internal static uint[] FirstDayOfEachMonth = { 1, 32, 60, 91, 121, 152, 182, 213, 244, 274, 305, 335 };
        internal static uint[] FirstDayOfEachMonthInLeapYear = { 1, 32, 61, 92, 122, 153, 183, 214, 245, 275, 306, 336 };

        public Clock(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Создает новый объект Clock
        /// </summary>
        public Clock()
        {
        }

        /// <summary>
        /// Получает время в формате DateTime
        /// </summary>
        public DateTime Time
        {
            get
            {
                // Reads the first 4 bytes of Data, so Data must hold at least 4 bytes.
                return UnpackTime(BitConverter.ToUInt32(this.Data, 0));
            }
            set
            {
                uint tm = PackTime(value);
                this.Data = BitConverter.GetBytes(tm);
            }
        }

        /// <summary>
        /// Распаковывает время с формата слиткового устройства в формат DateTime
        /// </summary>
        /// <param name="packtm">Упакованное время в формате слиткового устройства</param>
        /// <returns>Время в формате DateTime</returns>
        internal static DateTime UnpackTime(ulong packtm)
        {
            // The local names do not match their contents: hours carries the year offset from
            // 2000, cyc the month, seconds the hour, minutes the minute and millenary the second.
            uint yd;
            byte bits, millenary = 0, hours = 0, minutes = 0, seconds = 0, month = 0, day = 0;
            int cyc = 0, i;


            hours = (byte)(packtm / Clock.SECONDS_IN_YEAR); //Проверка значимости
            if (hours != 0)
            {
                // The first estimate ignores leap days, so the year is recomputed after removing
                // one day per leap year elapsed before it. For 31536000 (day 366 of 2000) the
                // estimate of 1 drops to 0, and the value stays in 2000.
                hours = Convert.ToByte((packtm - (((ulong)(hours - 1) / 4 + 1) * Clock.SECONDS_IN_DAY)) / Clock.SECONDS_IN_YEAR);
                if (hours != 0)
                {
                    packtm -= (hours * Clock.SECONDS_IN_YEAR + (((ulong)(hours - 1) / 4 + 1) * Clock.SECONDS_IN_DAY));
                }
            }

            yd = (uint)(packtm / Clock.SECONDS_IN_DAY + 1);
            // A year offset that is a multiple of 4 selects the leap-year table, so the 31536000
            // example gives day 366 and therefore December 31.
            bits = (byte)(hours & 3);

            if (bits != 0)
            {
                for (i = 0; i < 12; i++)
                {
                    // Keeps the last month whose first day is not after yd, because the tables are
                    // ascending.
                    if (yd >= Clock.FirstDayOfEachMonth[i])
                        cyc = (byte)i;
                }

                packtm -= (Clock.FirstDayOfEachMonth[cyc] - 1) * Clock.SECONDS_IN_DAY;
            }

            else
            {
                for (i = 0; i < 12; i++)
                {
                    if (yd >= Clock.FirstDayOfEachMonthInLeapYear[i])
                        cyc = (byte)i;
                }

                packtm -= (Clock.FirstDayOfEachMonthInLeapYear[cyc] - 1) * Clock.SECONDS_IN_DAY;
            }

            // Converts the 0-based table index into a 1-based month for DateTime.
            cyc++;

            day = (byte)(packtm / Clock.SECONDS_IN_DAY + 1);
            packtm %= Clock.SECONDS_IN_DAY;
            seconds = (byte)(packtm / Clock.SECONDS_IN_HOUR);
            packtm %= Clock.SECONDS_IN_HOUR;
            minutes = (byte)(packtm / Clock.SECONDS_IN_MIN);
            millenary =  (byte)(packtm % Clock.SECONDS_IN_MIN);

            DateTime dateTime = new DateTime(hours + 2000, cyc, day, seconds, minutes, millenary);
            return dateTime;
        }

        /// <summary>
        /// Упаковывает time в формат времени слиткового устройства
        /// </summary>
        /// <param name="tm">Время в формате DateTime</param>
        /// <returns>Время в формате слиткового устройства</returns>
        public static uint PackTime(DateTime tm)
        {
            ulong time = 0;

            if (tm.Year - 2000 != 0)
            {
                // (y - 1) / 4 + 1 counts the leap years from 2000 up to year 2000+y-1. For
                // example, 2005 gives y = 5 and 4 / 4 + 1 = 2, for 2000 and 2004.
                time = (ulong)((ulong)((byte)(tm.Year - 2000)) * Clock.SECONDS_IN_YEAR + ((ulong)(tm.Year - 2000 - 1) / 4 + 1) * Clock.SECONDS_IN_DAY);
            }

            time += (ulong)((Clock.FirstDayOfEachMonth[tm.Month - 1] - 1) * Clock.SECONDS_IN_DAY);
            // The month offset comes from the common-year table, so in a leap year one day is
            // added for months after February.
            if ((tm.Year - 2000 & 3) == 0)
            {
                if (tm.Month > 2)
                    time += Clock.SECONDS_IN_DAY;
            }

            time += (ulong)(tm.Day - 1) * Clock.SECONDS_IN_DAY;
            time += ((ulong)((byte)tm.Hour * Clock.SECONDS_IN_HOUR) + (ulong)((byte)tm.Minute * Clock.SECONDS_IN_MIN) + (byte)tm.Second);

            return (uint)time;
        }

        /// <summary>
        /// Возвращает размер данных, подлежащих записи в слитковое устройство
        /// </summary>
        protected override int DataLength
        {
            get
            {
                return DATALENGTH;
            }
        }

        /// <summary>
        /// Возвращает тип конфигурационного объекта
        /// </summary>
        protected override CONFIGTYPE ConfigType
        {
            get
            {
                return CONFIGTYPE.CONFIGTYPE_SYSTEMCLOCK;
            }
        }
    }
}
