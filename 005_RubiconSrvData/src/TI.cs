/*
 * Settings record for the HT_TI_DEVICE hardware type, laid out in the 34 bytes after the shared
 * header. Each property reads or writes a fixed offset from HeaderSize directly in the Data array,
 * and the two nested classes are bit views over single flag bytes, created on first access.
 * Several setters check ranges or formats and throw ArgumentException, and SetDefaultProperties
 * fills a new record through those same setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace RubiconSrv.Data
{
    public class TI : Hardware
    {
        public new const ushort Version = 1;
        public new const int DATALENGTH = 34;
        /// <summary>
        /// Bit view over one byte of a shared array; its setters write straight into that array, so
        /// the owning TI sees each change.
        /// </summary>
        public class FilterFlagsClass
        {
            private byte[] m_Data;
            private int m_Start;

            public FilterFlagsClass(byte[] data, int start)
            {
                m_Data = data;
                m_Start = start;
            }
            public bool Fire2
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 0); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 0, value); }
            }
            public bool Fire1
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 1); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 1, value); }
            }
            public bool Alarm
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 2); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 2, value); }
            }
            public bool Burglary
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 3); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 3, value); }
            }
            public bool Silent
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 4); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 4, value); }
            }
            public bool Fault
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 5); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 5, value); }
            }
            public bool Armed
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 6); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 6, value); }
            }
            public bool Bypass
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 7); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 7, value); }
            }
        }
        /// <summary>
        /// Bit view over the mode byte, of which bits 0 and 1 are used.
        /// </summary>
        public class CidModeClass
        {
            private byte[] m_Data;
            private int m_Start;

            public CidModeClass(byte[] data, int start)
            {
                m_Data = data;
                m_Start = start;
            }
            public bool IsPulse
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 0); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 0, value); }
            }
            public bool NoHandShake
            {
                get { return ConfigObject.GetBit(m_Data[m_Start], 1); }
                set { m_Data[m_Start] = ConfigObject.SetBit(m_Data[m_Start], 1, value); }
            }
        }
        /// <summary>
        /// Creates a new record for the given line, sized by GetDataLen from DATALENGTH.
        /// </summary>
        public TI(int line) : base(HARDWARETYPE.HT_TI_DEVICE, GetDataLen(line, DATALENGTH), line) { }

        /// <summary>
        /// Wraps existing bytes, with the handler id supplied by the caller.
        /// </summary>
        public TI(byte[] data, ushort handler) : base(data, handler) { }

        protected override void SetDefaultProperties(int line)
        {
            // The base defaults come first. The values below then go through the range-checked
            // setters, and 512 and 10 fall inside their ranges, so nothing throws.
            base.SetDefaultProperties(line);
            FilterFlags.Fire2 = true;
            FilterFlags.Fire1 = true;
            FilterFlags.Alarm = true;
            FilterFlags.Burglary = true;
            FilterFlags.Silent = true;
            FilterFlags.Fault = true;
            FilterFlags.Armed = true;
            FilterFlags.Bypass = true;
            CidMode.IsPulse = false;
            Cnt2Val = 8;
            AdclimitMin = 512;
            CntLimit = 10;
            Delay2Dial = 1;
            // Both phone numbers start from the same 8-byte BCD pattern.
            PhoneNumber1 = UserDB.FromBcd(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA });
            PhoneNumber2 = UserDB.FromBcd(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA });
        }

        public override HARDWARETYPE HWType { get { return HARDWARETYPE.HT_TI_DEVICE; } }

        /// <summary>
        /// Bytes 0-1 after the header, in BitConverter byte order.
        /// </summary>
        public UInt16 AccessLevel
        {
            get { return BitConverter.ToUInt16(Data, HeaderSize); }
            set { ConfigObject.CopyArray(BitConverter.GetBytes(value), Data, 0, HeaderSize, 2); }
        }

        private FilterFlagsClass m_FilterFlags;
        public FilterFlagsClass FilterFlags
        {
            // The flags are at header+2; the view is cached and keeps the array it was built with.
            get { if (m_FilterFlags == null) m_FilterFlags = new FilterFlagsClass(Data, HeaderSize + 2); return m_FilterFlags; }
        }
        public byte Cnt2Val
        {
            get { return Data[HeaderSize + 4]; }
            set { Data[HeaderSize + 4] = value; }
        }
        public UInt16 AdclimitMin
        {
            get { return BitConverter.ToUInt16(Data, HeaderSize + 5); }
            // Accepts 1 to 32767 and stores the value as two bytes at header+5.
            set { if (value > 32767 || value < 1) throw new ArgumentException("Диапазон допустимых значений от 1 до 32767"); ConfigObject.CopyArray(BitConverter.GetBytes(value), Data, 0, HeaderSize + 5, 2); }
        }
        private CidModeClass m_CidMode;
        public CidModeClass CidMode
        {
            // The mode byte is at header+7.
            get { if (m_CidMode == null) m_CidMode = new CidModeClass(Data, HeaderSize + 7); return m_CidMode; }
        }
        public byte CntLimit
        {
            get { return Data[HeaderSize + 8]; }
            // Accepts 3 to 15; any other value throws before anything is written.
            set { if (value > 15 || value < 3) throw new ArgumentException("Диапазон допустимых значений от 3 до 15"); Data[HeaderSize + 8] = value; }
        }
        public byte Delay2Dial
        {
            get { return Data[HeaderSize + 9]; }
            set { Data[HeaderSize + 9] = value; }
        }
        /// <summary>
        /// Eight BCD bytes from header+12 to header+19.
        /// </summary>
        public UInt64 PhoneNumber1
        {
            get { var t = new byte[8]; ConfigObject.CopyArray(Data, t, HeaderSize + 12, 0); return UserDB.FromBcd(t); }
            set { UserDB.ToBcd(value).CopyTo(Data, HeaderSize + 12); }
        }
        /// <summary>
        /// Eight BCD bytes from header+22 to header+29.
        /// </summary>
        public UInt64 PhoneNumber2
        {
            get { var t = new byte[8]; ConfigObject.CopyArray(Data, t, HeaderSize + 22, 0); return UserDB.FromBcd(t); }
            set { UserDB.ToBcd(value).CopyTo(Data, HeaderSize + 22); }
        }
        public string Acct
        {
            // Two bytes at header+32 and header+33, high byte first, shown as uppercase hex, so
            // 0x1B, 0x2F give "1B2F".
            get { return ((UInt16)((Data[HeaderSize + 32] << 8) | Data[HeaderSize + 33])).ToString("x").ToUpper();}
            // Input must be plain hex digits, with no 0x prefix and no more than FFFF, and may not
            // contain the digit A in either case. "1B2F" stores 0x1B, 0x2F, while "1A" is
            // rejected.
            set { UInt16 n; if (!UInt16.TryParse(value.ToLower(), NumberStyles.AllowHexSpecifier, null, out n)) throw new ArgumentException("Значение имеет неверный формат. Введите число в шестнадцатеричном формате."); if (value.ToLower().Contains('a')) throw new ArgumentException("Формат числа не поддерживает символ 'A'"); Data[HeaderSize + 32] = (byte)((UInt16)n >> 8); Data[HeaderSize + 33] = (byte)(UInt16)n; }
        }
    }
}
