/*
 * Adapts an RS232Settings block to the file abstraction used with RubiconLink. Reading FileData
 * hands out the settings' Data, and assigning FileData parses the bytes into a new RS232Settings.
 * File type, ID and HID getters return fixed values whatever their setters stored. Built from raw
 * bytes, the wrapper passes itself to RubiconLink.GetFileHeader, and the settings object exists
 * only if that call assigns FileData.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class RS232SettingsFile : AbstractFile
    {
        public const ushort FILEVERSION = 0x0001;

        private FILETYPE m_FileType;
        private ushort m_FileID;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        private RS232Settings m_RS232Settings;

        public RS232SettingsFile(RS232Settings rs232)
        {
            m_RS232Settings = rs232;
        }

        public RS232SettingsFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public RS232Settings RS232Settings
        {
            get { return m_RS232Settings; }
        }

        #region AbstractFile

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            get { return FILEIDS.ID_RS232_CONF0; }
            set { m_FileID = (ushort)value; }
        }

        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { m_FileHID = value; }
        }

        public override byte[] FileData
        {
            get { return m_RS232Settings.Data; }
            // Each assignment replaces the settings object, so a reference taken earlier through
            // RS232Settings still points at the old one.
            set { m_RS232Settings = new RS232Settings(value); }
        }

        public override ushort FileVersion
        {
            get { return m_FileVersion; }
            set { m_FileVersion = value; }
        }

        public override ushort FileDataSize
        {
            get { return m_FileDataSize; }
            set { m_FileDataSize = value; }
        }

        public override string Description
        {
            get { return "Настройки RS-232"; }
        }
        #endregion
    }
}
