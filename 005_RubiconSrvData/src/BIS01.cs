/*
 * Models a device record whose only payload is one brightness byte right after the shared Hardware
 * header, and wraps that record as a data file. BIS01 reads and writes the byte in place in the
 * Data array it inherits. BIS01File passes that array, with the NameEditable and WithoutSnid
 * flags, through AddString to form the file payload. Assigning FileData builds a new BIS01 from
 * raw bytes. Every wrapper getter reads through the BIS01 property, so it must be set first,
 * either by the hardware constructor or by assigning FileData.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class BIS01 : Hardware
    {
        public const ushort Version = 1;
        /// <summary>
        /// Payload size after the header, passed to Hardware.GetDataLen together with the line; the
        /// single byte is Brightness.
        /// </summary>
        public const int DATALENGTH = 1;

        public BIS01(int line)
            : base(HARDWARETYPE.HT_BIS01, Hardware.GetDataLen(line, DATALENGTH), line) { }
        public BIS01(byte[] data, ushort handler)
            : base(data, handler) { }

        public byte Brightness
        {
            get { return this.Data[HeaderSize]; }
            set { this.Data[HeaderSize] = value; }
        }

        /// <summary>
        /// Runs the base defaults first, so its writes to the header are done before brightness 3
        /// goes into the payload byte.
        /// </summary>
        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);
            this.Brightness = 3;
        }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_BIS01; }
        }
    }

    class BIS01File : AbstractFile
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
                return BIS01.Version;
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
                return this.BIS01.HandlerID;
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
                return this.AddString(this.BIS01.Data, BIS01.NameEditable, BIS01.WithoutSnid);
            }
            set
            {
                // The incoming bytes become a new BIS01 built with handler argument 20480; the
                // previous object is replaced, not updated.
                this.BIS01 = new BIS01(value, 20480);
            }
        }

        public override string Description
        {
            get
            {
                return this.BIS01.ID.ToString();
            }
        }

        public BIS01File(BIS01 hw)
        {
            this.BIS01 = hw;
        }

        public BIS01File(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public BIS01 BIS01 { get; private set; }
    }
}
