/*
 * Wraps a CommonSettings object as a binary file record with ID ID_MENU_SETTINGS, HID 0xFFFF and a
 * version that starts at 2. It is built either around existing settings or from raw bytes passed
 * to RubiconLink.GetFileHeader. The FileData getter returns the settings' Data, and its setter
 * parses bytes into a new CommonSettings that replaces the wrapped one.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class CommonSettingsFile : AbstractFile
    {
        private CommonSettings m_CommonSettings;

        private FILETYPE m_FileType;
        private ushort m_FileID;//User define ID (not used)
        private ushort m_FileHID;//Must be set as 0xFFFF
        private ushort m_FileDataSize;//Original Config Data Size
        private ushort m_FileVersion = 2;

        public CommonSettingsFile(CommonSettings commonSettings)
        {
            this.m_CommonSettings = commonSettings;
        }
        /// <summary>
        /// m_CommonSettings stays null unless FileData is assigned, so CommonSettings and the
        /// FileData getter need that assignment first.
        /// </summary>
        public CommonSettingsFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public CommonSettings CommonSettings
        {
            get { return m_CommonSettings; }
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
            // This ID is fixed, whatever the setter stores.
            get { return FILEIDS.ID_MENU_SETTINGS; }
            set { this.m_FileID = (ushort)value; }
        }
        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { this.m_FileHID = value; }
        }
        public override byte[] FileData
        {
            get { return m_CommonSettings.Data; }
            set { m_CommonSettings = new CommonSettings(value); }
        }
        public override ushort FileDataSize
        {
            get { return m_FileDataSize; }
            set { m_FileDataSize = value; }
        }
        public override ushort FileVersion
        {
            get { return m_FileVersion; }
            set { m_FileVersion = value; }
        }

        public override string Description
        {
            get { return "Настройки меню"; }
        }
    }
}
