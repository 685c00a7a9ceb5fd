/*
 * Models a two-byte device record after the Hardware header, a brightness byte followed by a flags
 * byte, and wraps it as a data file. Both properties edit the inherited Data array in place, so
 * PPDFile can pass that array to AddString as the payload with no extra save step. Assigning
 * FileData replaces the wrapped PPD with one built from the new bytes.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class PPD : Hardware
    {
        public const ushort Version = 1;
        public const int DATALENGTH = 2;

        public PPD(int line)
            : base(HARDWARETYPE.HT_PPD01_DEVICE, Hardware.GetDataLen(line, DATALENGTH), line) { }
        public PPD(byte[] data, ushort handler)
            : base(data, handler) { }

        public byte Brightness
        {
            get { return this.Data[HeaderSize]; }
            set { this.Data[HeaderSize] = value; }
        }

        /// <summary>
        /// Only bit 0 of the second payload byte is used. SetBit returns the updated byte, which is
        /// stored back so the other seven bits keep their values.
        /// </summary>
        public bool StartExtinguishing
        {
            get
            {
                return ConfigObject.GetBit(this.Data[HeaderSize + 1], 0);
            }
            set
            {
                this.Data[HeaderSize + 1] = ConfigObject.SetBit(this.Data[HeaderSize + 1], 0, value);
            }
        }
        
        /// <summary>
        /// Brightness becomes 3 after the base defaults; the extinguishing bit keeps whatever the
        /// base step left in that byte.
        /// </summary>
        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);
            this.Brightness = 3;
        }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_PPD01_DEVICE; }
        }
    }

    class PPDFile : AbstractFile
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
                return PPD.Version;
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
                return this.PPD.HandlerID;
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
                return this.AddString(this.PPD.Data, PPD.NameEditable, PPD.WithoutSnid);
            }
            set
            {
                // Built with handler argument 20480, like the other device file wrappers.
                this.PPD = new PPD(value, 20480);
            }
        }

        public override string Description
        {
            get
            {
                return this.PPD.ID.ToString();
            }
        }

        /// <summary>
        /// Keeps a reference to the given PPD, so later edits to that object show up in FileData.
        /// </summary>
        public PPDFile(PPD hw)
        {
            this.PPD = hw;
        }

        public PPDFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public PPD PPD { get; private set; }
    }
}
