/*
 * Models a device record that carries one brightness byte after the shared Hardware header, and
 * wraps it as a data file. BISR edits that byte in place in its inherited Data array. BISRFile
 * sends the same array through AddString as the file payload, and rebuilds a BISR from bytes when
 * FileData is assigned. FileHID, FileData and Description all dereference the BISR property, so a
 * BISR has to be supplied by the constructor or by assigning FileData before they are read.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class BISR : Hardware
    {
        public const ushort Version = 1;
        /// <summary>
        /// One payload byte, at index HeaderSize of Data; GetDataLen combines it with the line to
        /// size the array.
        /// </summary>
        public const int DATALENGTH = 1; 
        
        public BISR(int line)
            : base(HARDWARETYPE.HT_BISR, Hardware.GetDataLen(line, DATALENGTH), line) { }
        public BISR(byte[] data, ushort handler)
            : base(data, handler) { }

        public byte Brightness
        {
            get { return this.Data[HeaderSize]; }
            set { this.Data[HeaderSize] = value; }
        }

        /// <summary>
        /// Base defaults run before the brightness is set to 3, so the payload byte is written
        /// last.
        /// </summary>
        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);
            this.Brightness = 3;
        }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_BISR; }
        }
    }

    class BISRFile : AbstractFile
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
                return BISR.Version;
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
                return this.BISR.HandlerID;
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
                return this.AddString(this.BISR.Data, BISR.NameEditable, BISR.WithoutSnid);
            }
            set
            {
                // Replaces the wrapped object with one parsed from the given bytes, using handler
                // argument 20480.
                this.BISR = new BISR(value, 20480);
            }
        }
        public override string Description
        {
            get
            {
                return this.BISR.ID.ToString();
            }
        }

        public BISRFile(BISR hw)
        {
            this.BISR = hw;
        }

        public BISRFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public BISR BISR { get; private set; }
    }
}
