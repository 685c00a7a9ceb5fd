/*
 * Wraps an AISettings object as a binary file record with ID ID_AI_CONF and HID 0xFFFF. One
 * constructor wraps existing settings; the other hands raw bytes to RubiconLink.GetFileHeader with
 * this object as the target. FileData is the bridge between the two: reading it returns the
 * settings' Data, and assigning it parses bytes into a fresh AISettings.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class AISettingsFile : AbstractFile
    {
        private AISettings m_AISettings;

        private FILETYPE m_FileType;
        private ushort m_FileID;//User define ID (not used)
        private ushort m_FileHID;//Must be set as 0xFFFF
        private ushort m_FileDataSize;//Original Config Data Size
        /// <summary>
        /// This field starts at 0, while the CommonSettings and RS-485 file classes start at 2.
        /// </summary>
        private ushort m_FileVersion;

        public AISettingsFile(AISettings aiSettings)
        {
            this.m_AISettings = aiSettings;
        }
        /// <summary>
        /// m_AISettings stays null here unless FileData is assigned, so AISettings and the FileData
        /// getter depend on that assignment.
        /// </summary>
        public AISettingsFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public AISettings AISettings
        {
            get { return m_AISettings; }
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
            get { return FILEIDS.ID_AI_CONF; }
            set { this.m_FileID = (ushort)value; }
        }
        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { this.m_FileHID = value; }
        }
        public override byte[] FileData
        {
            get { return m_AISettings.Data; }
            // This replaces the wrapped object rather than updating it, so references to the old
            // AISettings no longer follow the file.
            set { m_AISettings = new AISettings(value); }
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
            get { return "Настройки адресных шлейфов"; }
        }

    }

}
