/*
 * Reads and writes a 4-byte device identifier in place, inside a caller's array or in its own
 * array when built from a type and serial. ComplexID recombines the two fields into a number, and
 * Data returns a separate copy.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Идентификатор устройства, 4 байта: [0x00][серийный номер u16][тип]
    /// </summary>
    public class HardwareID
    {
        public const int LENGTH = 4;
        private readonly byte[] m_Data;
        private readonly int m_Index;

        public HardwareID(HARDWARETYPE type, ushort serial)
            : this(new byte[LENGTH], 0)
        {
            HardwareType = type;
            SerialNumber = serial;
        }

        /// <summary>
        /// BitConverter puts the highest byte of complexID at index 3 on little-endian machines, so
        /// 0x22003900 reads back as type 0x22 and serial 0x0039.
        /// </summary>
        public HardwareID(uint complexID)
            : this(BitConverter.GetBytes(complexID), 0)
        {
        }

        public HardwareID(byte[] data)
            : this(data, 0)
        {
        }

        public HardwareID(byte[] data, int index)
        {
            m_Data = data;
            m_Index = index;
        }

        public HARDWARETYPE HardwareType
        {
            get { return (HARDWARETYPE)m_Data[m_Index + 3]; }
            set { m_Data[m_Index + 3] = (byte)value; }
        }

        public ushort SerialNumber
        {
            get { return BitConverter.ToUInt16(m_Data, m_Index + 1); }
            set { BitConverter.GetBytes(value).CopyTo(m_Data, m_Index + 1); }
        }

        public uint ComplexID
        {
            // Byte 0 is not used: type 0x22 with serial 57 (0x0039) gives 0x22003900.
            get { return (uint)HardwareType << 24 | (uint)SerialNumber << 8; }
        }

        public byte[] Data
        {
            get
            {
                byte[] res = new byte[LENGTH];
                // Returns a copy, so changing the result leaves the identifier unchanged.
                Array.Copy(m_Data, m_Index, res, 0, LENGTH);
                return res;
            }
        }

        public override string ToString()
        {
            return RubiconLink.ConvertHartdwareTypeToString(HardwareType) + " " + SerialNumber;
        }
    }
}
