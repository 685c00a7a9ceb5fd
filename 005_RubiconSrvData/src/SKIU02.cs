/*
 * Models a record for four relays packed into twelve bytes after the Hardware header, and wraps it
 * as a data file. The first eight bytes hold a High/Low pair per relay, and the last four hold one
 * flags byte per relay. SKIURelays is an object copy of those bytes: LoadRelays fills it from Data
 * and SaveRelays writes it back. Edits to the objects reach Data only through SaveRelays, because
 * SKIU02File reads Data directly.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class SKIU02 : Hardware
    {
        public const ushort Version = 1;
        public const int SKIU_RELAYS_MAX_NUM = 4;

        /// <summary>
        /// A new relay has High 255 and Low 0, and its three flag fields start at 0 and false.
        /// </summary>
        public class SKIURelayConfig
        {
            public SKIURelayConfig()
            {
                this.High = 255;
                this.Low = 0;
            }

            public byte High { get; set; }
            public byte Low { get; set; }

            public byte StateConnLost { get; set; }
            public bool ShortControl { get; set; }
            public bool BreakControl { get; set; }

            /// <summary>
            /// Formats only the flags; for example, a new relay prints 0/False/False.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}/{1}/{2}",
                    this.StateConnLost, this.ShortControl, this.BreakControl);
            }
        }

        /// <summary>
        /// 4 × 2 + 4 × 1 = 12 bytes: the High/Low pairs first, then the flag bytes.
        /// </summary>
        public const int DATALENGTH = SKIU_RELAYS_MAX_NUM * 2 + SKIU_RELAYS_MAX_NUM * 1;

        public SKIU02(int line)
            : base(HARDWARETYPE.HT_SKIU02, Hardware.GetDataLen(line, DATALENGTH), line) { }
        public SKIU02(byte[] data, ushort handler)
            : base(data, handler)
        {
            CreateArray();
            LoadRelays();
        }

        public SKIURelayConfig[] SKIURelays { get; private set; }

        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);

            // Writing the default relay objects puts High 255, Low 0 and flag bytes with bits 2
            // and 3 set into Data.
            CreateArray();
            SaveRelays();
        }

        /// <summary>
        /// The offset 8 equals SKIU_RELAYS_MAX_NUM × 2, where the flag bytes begin. SKIURelays is
        /// assigned only in CreateArray, so both loops run four times.
        /// </summary>
        public void SaveRelays()
        {
            if (this.SKIURelays == null)
                return;

            for (int i = 0; i < this.SKIURelays.Length; ++i)
            {
                this.Data[HeaderSize + i * 2] = this.SKIURelays[i].High;
                this.Data[HeaderSize + i * 2 + 1] = this.SKIURelays[i].Low;
            }

            for (int i = 0; i < this.SKIURelays.Length; ++i)
            {
                // Bits 0–1 hold StateConnLost, and bits 2 and 3 store ShortControl and
                // BreakControl negated, so a set bit means the control is off. For StateConnLost
                // 1, ShortControl true and BreakControl false, bits 0–1 hold 1, bit 2 is clear and
                // bit 3 is set, giving 9 when the remaining bits are clear.
                this.Data[HeaderSize + 8 + i] = ConfigObject.SetBits(this.Data[HeaderSize + 8 + i], 0, this.SKIURelays[i].StateConnLost, 2);
                this.Data[HeaderSize + 8 + i] = ConfigObject.SetBit(this.Data[HeaderSize + 8 + i], 2, !this.SKIURelays[i].ShortControl);
                this.Data[HeaderSize + 8 + i] = ConfigObject.SetBit(this.Data[HeaderSize + 8 + i], 3, !this.SKIURelays[i].BreakControl);
            }
        }

        private void CreateArray()
        {
            this.SKIURelays = new SKIURelayConfig[SKIU_RELAYS_MAX_NUM];
            for (int i = 0; i < SKIU_RELAYS_MAX_NUM; ++i)
                this.SKIURelays[i] = new SKIURelayConfig();
        }

        /// <summary>
        /// The first loop stops at HeaderSize + 12 − 4, the end of the pairs, and maps byte index i
        /// to relay (i − HeaderSize) / 2. The second loop walks the four flag bytes in relay order
        /// and reverses the negation applied by SaveRelays. CreateArray must have run first, since
        /// this fills existing objects.
        /// </summary>
        public void LoadRelays()
        {
            int i;
            for (i = HeaderSize; i < HeaderSize + DATALENGTH - SKIU_RELAYS_MAX_NUM; i += 2)
            {
                this.SKIURelays[(i - HeaderSize) / 2].High = this.Data[i];
                this.SKIURelays[(i - HeaderSize) / 2].Low = this.Data[i + 1];
            }

            int j = 0;
            for (int ind = HeaderSize + SKIU_RELAYS_MAX_NUM * 2; ind < HeaderSize + DATALENGTH; ++ind)
            {
                SKIURelays[j].StateConnLost = ConfigObject.GetBits(this.Data[ind], 0, 2);
                SKIURelays[j].ShortControl = !ConfigObject.GetBit(this.Data[ind], 2);
                SKIURelays[j].BreakControl = !ConfigObject.GetBit(this.Data[ind], 3);

                ++j;
            }
        }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_SKIU02; }
        }
    }

    class SKIU02File : AbstractFile
    {
        private FILEIDS m_FileID;
        private ushort m_FileDataSize;

        public override FILETYPE FileType
        {
            get
            {
                return FILETYPE.FILE_TYPE_DATA;
            }
            set
            {
            }
        }

        public override ushort FileVersion
        {
            get
            {
                return SKIU02.Version;
            }
            set
            {
            }
        }

        public override FILEIDS FileID
        {
            get
            {
                return this.m_FileID;
            }
            set
            {
                this.m_FileID = value;
            }
        }

        public override ushort FileHID
        {
            get
            {
                return this.SKIU02.HandlerID;
            }
            set
            {
            }
        }

        public override ushort FileDataSize
        {
            get
            {
                return this.m_FileDataSize;
            }
            set
            {
                this.m_FileDataSize = value;
            }
        }

        public override byte[] FileData
        {
            get
            {
                return this.AddString(this.SKIU02.Data, SKIU02.NameEditable, SKIU02.WithoutSnid);
            }
            set
            {
                this.SKIU02 = new SKIU02(value, 20480);
            }
        }
        public override string Description
        {
            get
            {
                return this.SKIU02.ID.ToString();
            }
        }

        public SKIU02File(SKIU02 hw)
        {
            this.SKIU02 = hw;
        }

        public SKIU02File(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public SKIU02 SKIU02 { get; private set; }
    }

}
