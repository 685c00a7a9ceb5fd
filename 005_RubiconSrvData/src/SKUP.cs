/*
 * Models a two-byte device record after the Hardware header: a time byte, then a byte whose low
 * four bits switch outputs 1 to 4, all edited in place in Data.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class SKUP : Hardware
    {
        public const ushort Version = 1;
        public const int DATALENGTH = 2;

        public SKUP(int line)
            : base(HARDWARETYPE.HT_SKUP01_DEVICE, Hardware.GetDataLen(line, DATALENGTH), line) { }
        public SKUP(byte[] data, ushort handler)
            : base(data, handler) { }

        public byte Time
        {
            get { return this.Data[HeaderSize]; }
            set { this.Data[HeaderSize] = value; }
        }

        public bool Output1
        {
            get { return (this.Data[HeaderSize + 1] & 0x01) > 0; }
            // Each output setter either ORs its bit in or ANDs with the complement mask; for
            // example, 0xFE clears bit 0 only, so the other outputs keep their state.
            set { if (value) this.Data[HeaderSize + 1] |= 0x01; else this.Data[HeaderSize + 1] &= 0xFE; }
        }

        public bool Output2
        {
            get { return (this.Data[HeaderSize + 1] & 0x02) > 0; }
            set { if (value) this.Data[HeaderSize + 1] |= 0x02; else this.Data[HeaderSize + 1] &= 0xFD; }
        }

        public bool Output3
        {
            get { return (this.Data[HeaderSize + 1] & 0x04) > 0; }
            set { if (value) this.Data[HeaderSize + 1] |= 0x04; else this.Data[HeaderSize + 1] &= 0xFB; }
        }

        public bool Output4
        {
            get { return (this.Data[HeaderSize + 1] & 0x08) > 0; }
            set { if (value) this.Data[HeaderSize + 1] |= 0x08; else this.Data[HeaderSize + 1] &= 0xF7; }
        }

        /// <summary>
        /// After the base defaults, Time becomes 3 and all four outputs are set, leaving the low
        /// nibble of the flags byte at 0x0F.
        /// </summary>
        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);

            this.Time = 3;

            this.Output1 = true;
            this.Output2 = true;
            this.Output3 = true;
            this.Output4 = true;
        }

        public override HARDWARETYPE HWType
        {
            get
            {
                return HARDWARETYPE.HT_SKUP01_DEVICE;
            }
        }
    }
}
