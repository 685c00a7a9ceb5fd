/*
 * Models a record with two access points, each taking four bytes right after the Hardware header,
 * and wraps it as a data file. KD2_AP copies no bytes; it keeps a reference to the owner's Data
 * array plus a start index, so every property read or write goes straight into the hardware
 * buffer. CreateAPs builds the two views at HeaderSize and HeaderSize+4. The byte constructor
 * calls it after the base loads the data, and SetDefaultProperties calls it before writing
 * defaults through the views.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class KD2 : Hardware
    {
        public const ushort Version = 1;

        /// <summary>
        /// Two access points of KD2_AP.DATALENGTH (4) bytes each.
        /// </summary>
        public const int DATALENGTH = 8;

        public class KD2_AP
        {
            /// <summary>
            /// Values 0 to 7, the range that the three-bit field read by Ap_Type can hold.
            /// </summary>
            public enum APTYPE : int
            {
                NOT_USED = 0,
                USK_IN_BUTTON_OUT = 1,
                USK_IN_OUT = 2,
                KALITKA = 3,
                TURNUKET = 4,
                SLUICE = 5,
                SHLAGBAUM = 6,
                VOROTA = 7
            }

            public enum READERINTERFACE : int
            {
                TOUCHMEMORY = 0,
                WIEGAND26 = 1,
                WIEGAND33 = 2,
                WIEGAND34 = 3,
                WIEGAND37 = 4,
                WIEGAND42 = 5
            }

            public const int DATALENGTH = 4;

            private byte[] m_Data;
            private int m_StartInd;

            /// <summary>
            /// The view shares the array it is given. If the owner's Data is later replaced by a
            /// new array, this view keeps editing the old one until CreateAPs runs again.
            /// </summary>
            internal KD2_AP(byte[] data, int startIndex)
            {
                this.m_Data = data;
                this.m_StartInd = startIndex;
            }

            /// <summary>
            /// Byte 0 of the block packs flags and type: bit 0 is this flag, bit 1 is Break_Ind,
            /// and Ap_Type occupies the bits from 2 upward.
            /// </summary>
            public bool Hold_Ind
            {
                get
                {
                    return ConfigObject.GetBit(this.m_Data[this.m_StartInd], 0);
                }
                set
                {
                    this.m_Data[this.m_StartInd] = ConfigObject.SetBit(this.m_Data[this.m_StartInd], 0, value);
                }
            }

            public bool Break_Ind
            {
                get
                {
                    return ConfigObject.GetBit(this.m_Data[this.m_StartInd], 1);
                }
                set
                {
                    this.m_Data[this.m_StartInd] = ConfigObject.SetBit(this.m_Data[this.m_StartInd], 1, value);
                }
            }

            public APTYPE Ap_Type
            {
                get
                {
                    // GetBits takes the position 2 and the width 3 directly, while SetBits takes
                    // the same two numbers with the value placed between them, so the argument
                    // order differs between reading and writing.
                    return (APTYPE)ConfigObject.GetBits(this.m_Data[this.m_StartInd], 2, 3);
                }
                set
                {
                    this.m_Data[this.m_StartInd] = ConfigObject.SetBits(this.m_Data[this.m_StartInd], 2, (byte)value, 3);
                }
            }

            public byte OpenTime
            {
                get
                {
                    return this.m_Data[this.m_StartInd + 1];
                }
                set
                {
                    this.m_Data[this.m_StartInd + 1] = value;
                }
            }

            public byte HoldTime
            {
                get
                {
                    return this.m_Data[this.m_StartInd + 2];
                }
                set
                {
                    this.m_Data[this.m_StartInd + 2] = value;
                }
            }

            /// <summary>
            /// The raw byte is cast to the enum without a range check, so a byte above 5 yields an
            /// unnamed READERINTERFACE value.
            /// </summary>
            public READERINTERFACE ReaderInterface
            {
                get
                {
                    return (READERINTERFACE)this.m_Data[this.m_StartInd + 3];
                }
                set
                {
                    this.m_Data[this.m_StartInd + 3] = (byte)value;
                }
            }
        }

        public KD2(int line)
            : base(HARDWARETYPE.HT_KD2, Hardware.GetDataLen(line, DATALENGTH), line) { }
        public KD2(byte[] data, ushort handler)
            : base(data, handler)
        {
            CreateAPs();
        }

        public KD2_AP AP1 { get; private set; }
        public KD2_AP AP2 { get; private set; }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_KD2; }
        }

        /// <summary>
        /// CreateAPs has to run before the setters below, because they write through the views into
        /// Data. Both access points get the same defaults: both indicators on, open time 5, hold
        /// time 30, Wiegand 26 readers and type USK_IN_BUTTON_OUT.
        /// </summary>
        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);

            CreateAPs();

            this.AP1.Hold_Ind = true;
            this.AP1.Break_Ind = true;
            this.AP1.OpenTime = 5;
            this.AP1.HoldTime = 30;
            this.AP1.ReaderInterface = KD2.KD2_AP.READERINTERFACE.WIEGAND26;
            this.AP1.Ap_Type = KD2.KD2_AP.APTYPE.USK_IN_BUTTON_OUT;

            this.AP2.Hold_Ind = true;
            this.AP2.Break_Ind = true;
            this.AP2.OpenTime = 5;
            this.AP2.HoldTime = 30;
            this.AP2.ReaderInterface = KD2.KD2_AP.READERINTERFACE.WIEGAND26;
            this.AP2.Ap_Type = KD2.KD2_AP.APTYPE.USK_IN_BUTTON_OUT;
        }

        private void CreateAPs()
        {
            // AP1 starts at HeaderSize and AP2 four bytes later, so together they fill the 8 bytes
            // of DATALENGTH.
            this.AP1 = new KD2.KD2_AP(this.Data, HeaderSize);
            this.AP2 = new KD2.KD2_AP(this.Data, HeaderSize + KD2_AP.DATALENGTH);
        }
    }

    class KD2File : AbstractFile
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
                return KD2.Version;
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
                return this.KD2.HandlerID;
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
                return this.AddString(this.KD2.Data, KD2.NameEditable, KD2.WithoutSnid);
            }
            set
            {
                // The new KD2's constructor recreates both access point views over the new array.
                this.KD2 = new KD2(value, 20480);
            }
        }

        public override string Description
        {
            get
            {
                return this.KD2.ID.ToString();
            }
        }

        public KD2File(KD2 kd2)
        {
            this.KD2 = kd2;
        }

        public KD2File(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public KD2 KD2 { get; private set; }
    }

}
