/*
 * Parses one 16-byte status record: area SNID, object SNID, two status bytes and a 16-bit error
 * code. A missing SNID becomes SNID(0, 0) and stops parsing, which leaves Status null. A short
 * status becomes all-zero bits, and a short code leaves Code at 0.
 */
using System;

namespace RubiconSrv.Data
{
    public class RequestedStatus
    {
        /// <summary>
        /// Two 6-byte SNIDs, 2 status bytes and 2 code bytes make 16, which is also the stride
        /// RequestedStatusReply uses.
        /// </summary>
        public static readonly int STATUSLENGTH = (12 + ExtendedStatus.STATUSLENGTH + sizeof(UInt16));

        public Data.ConfigObject.SNID AreaSNID { get; private set; }
        public Data.ConfigObject.SNID ObjSNID { get; private set; }
        public ExtendedStatus Status { get; private set; }
        public UInt16 Code { get; private set; }
        public ERRORCODE ErrorCode { get; private set; }
        public string Name = null;

        public RequestedStatus(byte[] data)
        {
            GetFieldsByData(data);
        }

        void GetFieldsByData(byte[] data)
        {
            // data must not be null, because Length is read without a check.
            if (data.Length >= 6)               // SNID
                AreaSNID = new Data.ConfigObject.SNID(data, 0);
            else
            {
                AreaSNID = new Data.ConfigObject.SNID(0, 0);
                return;
            }

            if (data.Length >= 6 + 6)           // SNID
                ObjSNID = new Data.ConfigObject.SNID(data, 6);
            else
            {
                ObjSNID = new Data.ConfigObject.SNID(0, 0);
                return;
            }

            // Once both SNIDs are present, missing status bytes give a zeroed status rather than
            // null.
            if (data.Length >= 12 + ExtendedStatus.STATUSLENGTH)
            {
                byte[] extData = new byte[ExtendedStatus.STATUSLENGTH];
                Array.Copy(data, 12, extData, 0, extData.Length);
                Status = new ExtendedStatus(extData);
            }
            else
                Status = new ExtendedStatus(new byte[2]);

            if (data.Length >= 12 + ExtendedStatus.STATUSLENGTH + 2)
            {
                try
                {
                    Code = BitConverter.ToUInt16(data, 12 + ExtendedStatus.STATUSLENGTH);
                    // The same value is kept both raw and as an ERRORCODE.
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
            return ObjSNID.ToString();
        }
    }
}
