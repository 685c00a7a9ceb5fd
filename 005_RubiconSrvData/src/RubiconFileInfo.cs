/*
 * Holds one 8-byte entry of the device's file list. The byte constructor reads four consecutive
 * u16 fields at offsets 0, 2, 4 and 6 in BitConverter byte order and passes them to the value
 * constructor. The properties cannot be changed from outside the class.
 */
using System;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Запись списка файлов: [ID u16][Version u16][Size u16][CRC16 u16]
    /// </summary>
    public class RubiconFileInfo
    {
        public RubiconFileInfo(ushort id, ushort version, ushort size, ushort crc)
        {
            ID = id;
            Version = version;
            Size = size;
            CRC16 = crc;
        }

        public RubiconFileInfo(byte[] data)
            : this(BitConverter.ToUInt16(data, 0), BitConverter.ToUInt16(data, 2), BitConverter.ToUInt16(data, 4), BitConverter.ToUInt16(data, 6))
        {
        }

        public ushort ID { get; private set; }
        public ushort Version { get; private set; }
        public ushort Size { get; private set; }
        public ushort CRC16 { get; private set; }
    }
}
