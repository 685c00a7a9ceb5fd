/*
 * Splits a log record into a 4-byte event index and the LogEvent encoded in the remaining bytes.
 */
using System;

namespace RubiconSrv.Data
{
    public class LogEventRecord
    {
        public LogEventRecord(byte[] data, bool woSnid)
        {
            WithoutSnid = woSnid;
            // Null or fewer than four bytes leaves EventIndex 0 and Event null; exactly four bytes
            // give an empty LogEvent.
            if (data == null || data.Length < 4)
                return;

            EventIndex = BitConverter.ToInt32(data, 0);

            byte[] eventData = new byte[data.Length - 4];

            Array.Copy(data, 4, eventData, 0, eventData.Length);

            Event = new LogEvent(eventData, WithoutSnid);
        }

        public bool WithoutSnid { get; private set; }
        public Int32 EventIndex { get; private set; }
        public LogEvent Event { get; private set; }
    }
}
