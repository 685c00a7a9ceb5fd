/*
 * Wraps RS485Settings as a binary file record with ID ID_RS485_CONF, HID 0xFFFF and a version that
 * starts at 2. It is built around existing settings or from raw bytes passed to
 * RubiconLink.GetFileHeader. Each read of FileData rebuilds the buffer from the device list.
 * Assigning FileData parses the bytes into a new RS485Settings, device list included.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class RS485SettingsFile : AbstractFile
    {
        public const ushort FILEVERSION = 2;

        private RS485Settings m_RS485Settings;

        private FILETYPE m_FileType;
        private ushort m_FileID;//User define ID (not used)
        private ushort m_FileHID;//Must be set as 0xFFFF
        private ushort m_FileDataSize;//Original Config Data Size
        private ushort m_FileVersion = 2;

        public RS485SettingsFile(RS485Settings rs485Settings)
        {
            this.m_RS485Settings = rs485Settings;
        }
        /// <summary>
        /// m_RS485Settings stays null unless FileData is assigned.
        /// </summary>
        public RS485SettingsFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public RS485Settings RS485Settings
        {
            get { return m_RS485Settings; }
        }

        //----------------------------
        //  Overrides
        //----------------------------

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { this.m_FileType = value; }
        }
        public override FILEIDS FileID
        {
            get { return FILEIDS.ID_RS485_CONF; }
            set { this.m_FileID = (ushort)value; }
        }
        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { this.m_FileHID = value; }
        }
        public override byte[] FileData
        {
            get
            {
                // The rebuild comes first so the returned bytes match the current Devices. It may
                // append a PC entry to that list and assigns a new buffer to Data.
                m_RS485Settings.SetDataByDevices();
                return m_RS485Settings.Data;
            }
            set
            {
                m_RS485Settings = new RS485Settings(value);
            }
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
            get { return "Настройки устройств RS-485"; }
        }
    }
}
