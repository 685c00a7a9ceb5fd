/*
 * Turns raw reply byte arrays from a device into typed fields and builds byte arrays for file read
 * and write requests. Reply types parse their bytes in the constructor, reading each field only if
 * the array is long enough; fields it can't reach keep their defaults. Request structs pack their
 * properties into an 8-byte header through the CommonData getter. File transfer requests and
 * replies share the same header layout: a 16-bit FILEIDS value, two more bytes, then a 32-bit
 * address.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static RubiconSrv.Data.ConfigObject;
namespace RubiconSrv.Data
{
    internal class RequestedStatusReplyV4
    {
        public RequestedStatusReplyV4(byte[] data)
        {
            GetFieldsByData(data);
        }

        public byte Sequence { get; private set; }
        public byte Num { get; private set; }
        public RequestedStatusV4[] Statuses { get; private set; }
        
        /// <summary>
        /// Layout: byte 0 is Sequence, byte 1 is Num, then Num records of
        /// RequestedStatusV4.STATUSLENGTH bytes each. For null or empty input Statuses stays null;
        /// with a single byte Num is 0 and Statuses is an empty array.
        /// </summary>
        private void GetFieldsByData(byte[] data)
        {
            if (data == null || data.Length == 0) 
            {
                return;
            }
            if (data.Length > 0)
            {
                Sequence = data[0];
            }
            if (data.Length > 1)
            {
                Num = data[1];
            }

            Statuses = new RequestedStatusV4[Num];
            
            int pos = 2;
            for (int i = 0; i < Num; i++)
            {
                byte[] tmp = new byte[RequestedStatusV4.STATUSLENGTH];
                // If fewer bytes remain than one record needs, parsing stops and the rest of
                // Statuses stays null. For example, Num 3 with room for only two records leaves
                // Statuses[2] null.
                if ( data.Length - pos < tmp.Length )
                {
                    break;
                }
                Array.Copy(data, pos, tmp, 0, tmp.Length);
                Statuses[i] = new RequestedStatusV4(tmp);
                pos += RequestedStatusV4.STATUSLENGTH;
            }
        }
    }
    public class SerialsReply
    {
        public byte Num;
        public List<SNID> serials;
        public byte[] Data;

        /// <summary>
        /// Data keeps its own copy of the input, and SNIDs are read from that copy.
        /// </summary>
        public SerialsReply(byte[] data)
        {
            if (data == null || data.Length < 1)
            {
                return;
            }
            Data = new byte[data.Length] ;
            data.CopyTo(Data, 0);
            Num = Data[0];
            serials = new List<SNID>();
            // The number of SNIDs comes from the data length, not from Num: entries start at
            // offsets 1, 7, 13 and so on. For example, 13 bytes give SNIDs at offsets 1 and 7.
            for (int i = 1; i < Data.Length; i += 6)
            {
                SNID id = new SNID(Data, i);
                serials.Add(id);
            }
        }
    }
    
    #region file transfer

    public struct FileWriteRequest
    {
        public FILEIDS ID { get; set; }
        public Boolean EOF { get; set; }
        public byte Length { get; set; }
        public UInt32 AddrWrite { get; set; }
        public Byte[] Data { get; set; }

        public byte[] CommonData
        {
            get
            {
                // An 8-byte header plus the payload, so a 10-byte Data gives an 18-byte array.
                byte[] arr = new byte[8 + (Data == null ? 0 : Data.Length)];

                BitConverter.GetBytes((UInt16) ID).CopyTo(arr, 0);
                BitConverter.GetBytes(EOF).CopyTo(arr, 2);
                // Length is written as two bytes at offset 3, but AddrWrite at offset 4 then
                // overwrites the second of them. Only the first byte of Length is left in the
                // header.
                BitConverter.GetBytes((Int16)Length).CopyTo(arr, 3);
                BitConverter.GetBytes(AddrWrite).CopyTo(arr, 4);
                if (Data != null)
                {
                    Array.Copy(Data, 0, arr, 8, Data.Length);
                }

                return arr;
            }
        }

    }
    public struct FileWriteReply
    {
        public FILEIDS ID;
        private UInt16 rzrv;
        public UInt32 AddrNextWrite;

        public FileWriteReply(byte[] data)
        {
            rzrv = 0;
            ID = 0;
            AddrNextWrite = 0;
            // Each field is read only when the array reaches past its end, so a short reply leaves
            // the later fields at zero.
            if (data.Length >= sizeof(UInt16))
            {
                ID = (FILEIDS) BitConverter.ToUInt16(data, 0);
            }
            if (data.Length >= sizeof(UInt16) + sizeof(UInt16))
            {
                rzrv = BitConverter.ToUInt16(data, sizeof(UInt16));
            }
            if (data.Length >= sizeof(UInt16) + sizeof(UInt16) + sizeof(Int32))
            {
                AddrNextWrite = BitConverter.ToUInt32(data, sizeof(UInt16) + sizeof(UInt16));
            }
        }
    }

    public struct FileReadRequest
    {
        public FILEIDS ID { get; set; }
        private Byte rzrv;
        public Byte Length { get; set; }
        public UInt32 AddrRead { get; set; }

        public byte[] CommonData
        {
            get
            {
                byte[] arr = new byte[8];

                BitConverter.GetBytes((UInt16)ID).CopyTo(arr, 0);
                // rzrv is never assigned, so offset 2 holds the struct's default of zero.
                arr[2] = rzrv;
                arr[3] = Length;
                BitConverter.GetBytes(AddrRead).CopyTo(arr, 4);

                return arr;
            }
        }


    }
    public struct FileReadReply
    {
        public FILEIDS ID;
        private Byte rzrv;
        public Byte Length;
        public UInt32 AddrNextRead;
        public Byte[] Data;

        public FileReadReply(byte[] data)
        {
            rzrv = 0;
            ID = 0;
            Length = 0;
            AddrNextRead = 0;
            Data = null;
            if (data.Length >= sizeof(UInt16))
            {
                ID = (FILEIDS) BitConverter.ToUInt16(data, 0);
            }
            if (data.Length >= sizeof(UInt16) + sizeof(Byte))
            {
                rzrv = data[sizeof(UInt16)];
            }
            if (data.Length >= sizeof(UInt16) + sizeof(Byte) + sizeof(Byte) )
            {
                Length = data[sizeof(UInt16) + sizeof(Byte)];
            }
            if (data.Length >= sizeof(UInt16) + sizeof(Byte) + sizeof(Byte) + sizeof(Int32))
            {
                AddrNextRead = BitConverter.ToUInt32(data, sizeof(UInt16) + sizeof(Byte) + sizeof(Byte));
            }
            // The payload is copied only when the array is exactly the 8-byte header plus Length
            // bytes; any other size leaves Data null. For example, Length 16 needs exactly 24
            // bytes.
            if (data.Length == sizeof(UInt16) + sizeof(Byte) + sizeof(Byte) + sizeof(Int32) + Length)
            {
                Data = new byte[Length];
                Array.Copy(data, sizeof(UInt16) + sizeof(Byte) + sizeof(Byte) + sizeof(Int32), Data, 0, Length);
            }
        }
    }

    #endregion

}
