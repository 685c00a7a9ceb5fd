/*
 * Adapts a TI record to the file interface. Type and version are fixed, the handler id and
 * description come from the TI, and FileData converts between the TI's bytes plus its editable
 * name and a file body. The FileType, FileVersion and FileHID setters ignore their value.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    class TIFile : AbstractFile
    {

        private FILEIDS m_FileID;
        private UInt16 m_FileDataSize;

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

        public override UInt16 FileVersion
        {
            get
            {
                return TI.Version;
            }
            set
            {
            }
        }

        public override FILEIDS FileID { get { return this.m_FileID; } set { this.m_FileID = value; } }

        public override UInt16 FileHID
        {
            get { return this.TI.HandlerID; }
            set { }
        }

        public override UInt16 FileDataSize
        {
            get { return this.m_FileDataSize; }
            set { this.m_FileDataSize = value; }
        }

        public override Byte[] FileData {
            get { return AddString(this.TI.Data, this.TI.NameEditable, this.TI.WithoutSnid); }
            // Always rebuilds the TI with handler 0x5000, whatever FileHID held.
            set { TI = new TI(value, 0x5000); }
        }

        public override string Description
        {
	        get { return this.TI.ID.ToString(); }
        }

        public TIFile(TI hw)
        {
            this.TI = hw;
        }

        public TIFile(byte[] data)
        {
            // The TI is built only when FileData is assigned, and FileHID, FileData and
            // Description all need it.
            RubiconLink.GetFileHeader(this, data);
        }

        public TI TI{ get; private set;}
    }
}
