/*
 * Counterpart of RequestedStatus that uses 4-byte NDIDs for area and node. It parses a 12-byte
 * record of area, node, status and error code, stopping at the first field that does not fit, as
 * RequestedStatus does.
 */
using System;

namespace RubiconSrv.Data
{
    public class RequestedStatusV4
    {
        /// <summary>
        /// Two 4-byte NDIDs, 2 status bytes and 2 code bytes make 12.
        /// </summary>
        public static readonly int STATUSLENGTH = (8 + ExtendedStatus.STATUSLENGTH + sizeof(UInt16));

        public Data.ConfigObject.NDID Area { get; private set; }
        public Data.ConfigObject.NDID Node { get; private set; }
        public ExtendedStatus Status { get; private set; }
        public UInt16 Code { get; private set; }
        public ERRORCODE ErrorCode { get; private set; }
        public string Name = null;

        public RequestedStatusV4(byte[] data)
        {
            GetFieldsByData(data);
        }

        void GetFieldsByData(byte[] data)
        {
            // data must not be null. A missing area or node becomes NDID(0, 0) and parsing stops,
            // so Status stays null.
            if (data.Length >= 4) // NDID
                this.Area = new Data.ConfigObject.NDID(data, 0);
            else
            {
                this.Area = new Data.ConfigObject.NDID(0, 0);
                return;
            }

            if (data.Length >= 4 + 4)           // NDID
                Node = new Data.ConfigObject.NDID(data, 4);
            else
            {
                Node = new Data.ConfigObject.NDID(0, 0);
                return;
            }

            // Once both NDIDs are present, missing status bytes give a zeroed status instead of
            // null.
            if (data.Length >= 8 + ExtendedStatus.STATUSLENGTH)
            {
                byte[] extData = new byte[ExtendedStatus.STATUSLENGTH];
                Array.Copy(data, 8, extData, 0, extData.Length);
                Status = new ExtendedStatus(extData);
            }
            else
                Status = new ExtendedStatus(new byte[2]);

            // Code needs bytes 10-11; without them Code is 0 and ErrorCode keeps its default.
            if (data.Length >= 8 + ExtendedStatus.STATUSLENGTH + 2)
            {
                try
                {
                    Code = BitConverter.ToUInt16(data, 8 + ExtendedStatus.STATUSLENGTH);
                    ErrorCode = (ERRORCODE)Code;
                }
                catch
                {
                    Code = 0;
                    ErrorCode = ERRORCODE.CODE_NOT_USED;
                }

            }


        }

        public override string ToString()
        {
            // The text comes from the node only, not the area.
            return Node.ToString();
        }
    }
}
