/*
 * Wraps an SKIU06 hardware object as a data file. FileData returns that object's Data passed
 * through AddString with its NameEditable and WithoutSnid flags. Assigning FileData rebuilds the
 * SKIU06 from bytes with handler argument 20480. FileType is fixed at data, and the setters for
 * FileType, FileVersion and FileHID discard their values.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    class SKIU06File : AbstractFile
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

        /// <summary>
        /// Returns the literal 1 rather than a version constant.
        /// </summary>
        public override ushort FileVersion
        {
            get
            {
                return 1;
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

        /// <summary>
        /// Reads the handler of the wrapped object, so SKIU06 must be assigned before this is used.
        /// </summary>
        public override ushort FileHID
        {
            get
            {
                return this.SKIU06.HandlerID;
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
                return this.AddString(this.SKIU06.Data, SKIU06.NameEditable, SKIU06.WithoutSnid);
            }
            set
            {
                this.SKIU06 = new SKIU06(value, 20480);
            }
        }

        public override string Description
        {
            get
            {
                return this.SKIU06.ID.ToString();
            }
        }

        public SKIU06File(SKIU06 hw)
        {
            this.SKIU06 = hw;
        }

        /// <summary>
        /// Header parsing is handed to RubiconLink.GetFileHeader, which receives this wrapper.
        /// </summary>
        public SKIU06File(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public SKIU06 SKIU06 { get; private set; }
    }
}
