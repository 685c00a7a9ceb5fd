/*
 * Parses a reply that holds a sequence byte, a count byte and that many fixed-size RequestedStatus
 * records starting at offset 2.
 */
using System;

namespace RubiconSrv.Data
{
    class RequestedStatusReply
    {
        public byte Sequence { get; private set; }
        public byte Num { get; private set; }
        public RequestedStatus[] Statuses { get; private set; }

        public RequestedStatusReply(byte[] data)
        {
            GetFieldsByData(data);
        }

        void GetFieldsByData(byte[] data)
        {
            // Null or empty data leaves Statuses null; a single byte gives a count of 0 and an
            // empty array.
            if (data == null || data.Length == 0)
                return;

            if (data.Length > 0)
                Sequence = data[0];

            if (data.Length > 1)
                Num = data[1];

            Statuses = new RequestedStatus[Num];
            int pos = 2;
            for (int i = 0; i < Num; i++)
            {
                byte[] statusData = new byte[RequestedStatus.STATUSLENGTH];
                // A truncated reply stops the loop and leaves the remaining entries null, so a
                // count of 3 with 34 bytes fills only two records.
                if (data.Length - pos < statusData.Length)
                    break;

                Array.Copy(data, pos, statusData, 0, statusData.Length);
                Statuses[i] = new RequestedStatus(statusData);
                pos += RequestedStatus.STATUSLENGTH;
            } 
        }
    }
}
