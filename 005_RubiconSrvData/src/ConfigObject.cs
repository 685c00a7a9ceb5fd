/*
 * Base for configuration objects that keep their content as a raw byte array in device layout. A
 * derived class either passes in an existing array or lets the base allocate DataLength bytes and
 * fill defaults through the overridable SetDefaultProperties. It also supplies the CP-1251 device
 * encoding and bit, array and 16-bit helpers for fields inside such arrays. SNID and NDID are
 * views that read and write identifier fields in place.
 */
using System;
using System.Text;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Базовый объект конфигурации: данные объекта в формате прибора
    /// </summary>
    public class ConfigObject
    {
        /// <summary>
        /// Кодировка строк прибора (CP-1251)
        /// </summary>
        public static readonly Encoding DeviceEncoding;

        static ConfigObject()
        {
            // On .NET Core code page 1251 is only available after this provider is registered;
            // without it GetEncoding(1251) throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            DeviceEncoding = Encoding.GetEncoding(1251);
        }

        private byte[] m_ObjData;

        public ConfigObject()
        {
            // DataLength and SetDefaultProperties are virtual calls made from the constructor, so
            // a derived override runs before the derived constructor body and must not rely on
            // fields that body sets.
            m_ObjData = new byte[DataLength];
            SetDefaultProperties();
        }

        public ConfigObject(byte[] data)
        {
            // The array is kept by reference and no defaults are applied, so changes through this
            // object show up in the caller's array.
            m_ObjData = data;
        }

        public ConfigObject(uint datalen, int line)
        {
            m_ObjData = new byte[datalen];
            // Allocates exactly datalen bytes, independent of DataLength, before the line-specific
            // defaults run.
            SetDefaultProperties(line);
        }

        public virtual byte[] Data
        {
            get { return m_ObjData; }
            set { m_ObjData = value; }
        }

        protected virtual int DataLength
        {
            get { return 0; }
        }

        protected virtual CONFIGTYPE ConfigType
        {
            get { return 0; }
        }

        protected virtual void SetDefaultProperties() { }

        protected virtual void SetDefaultProperties(int line) { }

        protected virtual void SetDefaultProperties(ushort version) { }

        public virtual RubiconLink Rubicon { get; set; }

        #region Работа с битами и массивами
        public static bool GetBit(byte b, int bit)
        {
            return (b & (1 << bit)) != 0;
        }

        public static byte SetBit(byte b, int bit, bool value)
        {
            // Example: SetBit(0x04, 0, true) gives 0x05, and SetBit(0x05, 2, false) gives 0x01.
            return value ? (byte)(b | (1 << bit)) : (byte)(b & ~(1 << bit));
        }

        public static byte GetBits(byte b, int start, int count)
        {
            // Example: GetBits(0xB4, 2, 3) shifts to 0x2D and masks with 7, giving 5.
            return (byte)((b >> start) & ((1 << count) - 1));
        }

        public static byte SetBits(byte b, int start, byte value, int count)
        {
            // Example: SetBits(0xFF, 2, 2, 3) builds mask 0x1C, clears those bits to get 0xE3 and
            // ORs in 0x08, giving 0xEB; bits of value beyond count are cut off by the mask.
            int mask = ((1 << count) - 1) << start;
            return (byte)((b & ~mask) | ((value << start) & mask));
        }

        public static void CopyArray(byte[] src, byte[] dst)
        {
            CopyArray(src, dst, 0, 0);
        }

        public static void CopyArray(byte[] src, byte[] dst, int srcIndex, int dstIndex)
        {
            // Copies only as many bytes as fit in both arrays: a 10-byte source from index 2 into
            // a 4-byte destination at index 1 copies min(8, 3) = 3 bytes.
            CopyArray(src, dst, srcIndex, dstIndex, Math.Min(src.Length - srcIndex, dst.Length - dstIndex));
        }

        public static void CopyArray(byte[] src, byte[] dst, int srcIndex, int dstIndex, int length)
        {
            Array.Copy(src, srcIndex, dst, dstIndex, length);
        }

        public static ushort GetUshort(byte[] data, int index)
        {
            // BitConverter uses the machine's byte order, which is little-endian on common
            // platforms.
            return BitConverter.ToUInt16(data, index);
        }

        public static void SetUshort(byte[] data, int index, ushort value)
        {
            BitConverter.GetBytes(value).CopyTo(data, index);
        }
        #endregion

        /// <summary>
        /// Идентификатор объекта: серийный номер (ComplexID устройства) и ID, 6 байт
        /// </summary>
        public class SNID
        {
            public const int LENGTH = 6;
            public readonly byte[] Data;
            public readonly int m_Index;

            /// <summary>
            /// Wraps the caller's array at index without copying, so setting SerialNumber or ID
            /// writes into that array.
            /// </summary>
            public SNID(byte[] data, int index)
            {
                Data = data;
                m_Index = index;
            }

            public SNID(uint serialNumber, ushort id)
                : this(new byte[LENGTH], 0)
            {
                SerialNumber = serialNumber;
                ID = id;
            }

            public uint SerialNumber
            {
                get { return BitConverter.ToUInt32(Data, m_Index); }
                set { BitConverter.GetBytes(value).CopyTo(Data, m_Index); }
            }

            public ushort ID
            {
                get { return BitConverter.ToUInt16(Data, m_Index + 4); }
                set { BitConverter.GetBytes(value).CopyTo(Data, m_Index + 4); }
            }

            public override string ToString()
            {
                // The serial number is decoded as a HardwareID, so its top byte gives the device
                // type text and bytes 1 and 2 give the serial, followed by the ID in lowercase
                // hex.
                return new HardwareID(SerialNumber).ToString() + " / 0x" + ID.ToString("x");
            }
        }

        /// <summary>
        /// Идентификатор объекта: номер узла (ND) и ID, 4 байта
        /// </summary>
        public class NDID
        {
            public const int LENGTH = 4;
            public readonly byte[] Data;
            public readonly int m_Index;

            /// <summary>
            /// The same in-place view as SNID, with a 2-byte node number before a 2-byte ID.
            /// </summary>
            public NDID(byte[] data, int index)
            {
                Data = data;
                m_Index = index;
            }

            public NDID(ushort nd, ushort id)
                : this(new byte[LENGTH], 0)
            {
                ND = nd;
                ID = id;
            }

            public ushort ND
            {
                get { return BitConverter.ToUInt16(Data, m_Index); }
                set { BitConverter.GetBytes(value).CopyTo(Data, m_Index); }
            }

            public ushort ID
            {
                get { return BitConverter.ToUInt16(Data, m_Index + 2); }
                set { BitConverter.GetBytes(value).CopyTo(Data, m_Index + 2); }
            }
        }
    }
}
