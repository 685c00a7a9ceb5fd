/*
 * Models a time zone as a number, a display name and a list of day-type intervals, serialized to
 * the device layout and back through Data. The getter rebuilds the bytes from Number and
 * TimeIntervals on every read, and the setter replaces both. Name is kept outside Data.
 */
using System;
using System.Collections.Generic;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Временная зона (файлы 0x6201-0x6210): [номер][количество интервалов][интервалы по 5 байт]
    /// </summary>
    public class TimeZone : ConfigObject
    {
        /// <summary>
        /// Интервал: [тип дня][час начала][минута начала][час конца][минута конца]
        /// </summary>
        public class TimeInterval
        {
            public const int DATALENGTH = 5;

            public TimeInterval()
            {
                DayType = Calendar.DAYTYPE.WORKDAY;
                From = TimeSpan.Zero;
                To = new TimeSpan(23, 59, 0);
            }

            public TimeInterval(byte[] data, int index)
            {
                // Bytes 1 and 2 are the start hour and minute, and bytes 3 and 4 are the end hour
                // and minute; seconds are always zero.
                DayType = (Calendar.DAYTYPE)data[index];
                From = new TimeSpan(data[index + 1], data[index + 2], 0);
                To = new TimeSpan(data[index + 3], data[index + 4], 0);
            }

            public Calendar.DAYTYPE DayType { get; set; }
            public TimeSpan From { get; set; }
            public TimeSpan To { get; set; }

            /// <summary>
            /// Only the Hours and Minutes components are written, so seconds are lost on a round
            /// trip.
            /// </summary>
            public void CopyTo(byte[] data, int index)
            {
                data[index] = (byte)DayType;
                data[index + 1] = (byte)From.Hours;
                data[index + 2] = (byte)From.Minutes;
                data[index + 3] = (byte)To.Hours;
                data[index + 4] = (byte)To.Minutes;
            }

            public override string ToString()
            {
                // Any day type other than WORKDAY is shown as a day off.
                return string.Format("{0} {1:hh\\:mm}-{2:hh\\:mm}", DayType == Calendar.DAYTYPE.WORKDAY ? "Рабочий" : "Выходной", From, To);
            }
        }

        public TimeZone()
        {
        }

        public TimeZone(byte[] data)
        {
            Data = data;
        }

        public TimeZone(byte number)
        {
            Number = number;
            Name = "Временная зона " + number;
        }

        /// <summary>
        /// TimeIntervals must be non-null before Data is read, because the getter uses its Count.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            TimeIntervals = new List<TimeInterval>();
        }

        public byte Number { get; set; }

        public string Name { get; set; }

        public List<TimeInterval> TimeIntervals { get; set; }

        /// <summary>
        /// Данные собираются из номера и списка интервалов
        /// </summary>
        public override byte[] Data
        {
            get
            {
                // The size is 2 header bytes plus 5 per interval; for example, two intervals give
                // 12 bytes, and the second interval starts at offset 7.
                byte[] res = new byte[2 + TimeIntervals.Count * TimeInterval.DATALENGTH];
                res[0] = Number;
                res[1] = (byte)TimeIntervals.Count;
                for (int i = 0; i < TimeIntervals.Count; i++)
                    TimeIntervals[i].CopyTo(res, 2 + i * TimeInterval.DATALENGTH);
                return res;
            }
            set
            {
                Number = value[0];
                TimeIntervals = new List<TimeInterval>();
                // Stops at the declared count, or as soon as a whole 5-byte interval no longer
                // fits. A truncated buffer therefore drops the partial tail instead of throwing.
                for (int i = 0; i < value[1] && 2 + (i + 1) * TimeInterval.DATALENGTH <= value.Length; i++)
                    TimeIntervals.Add(new TimeInterval(value, 2 + i * TimeInterval.DATALENGTH));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
