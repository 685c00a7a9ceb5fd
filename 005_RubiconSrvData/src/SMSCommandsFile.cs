/*
 * Adapts SMSCommands to the file abstraction used with RubiconLink in the same way as the RS-232
 * wrapper. Reading FileData returns the commands' Data as it stands, so SaveData must have run for
 * list edits to be included. Assigning FileData builds a new SMSCommands, whose constructor runs
 * LoadData. Type, ID and HID getters return constants whatever their setters store.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class SMSCommandsFile : AbstractFile
    {
        public const ushort FILEVERSION = 0x0001;
        
        private FILETYPE m_FileType;
        private ushort m_FileID;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        private SMSCommands m_SMSCommands;

        public SMSCommandsFile(SMSCommands sms)
        {
            m_SMSCommands = sms;
        }

        public SMSCommandsFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public SMSCommands SMSCommands
        {
            get { return m_SMSCommands; }
        }

        #region AbstractFile

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            get { return FILEIDS.ID_SMS_FILE; }
            set { m_FileID = (ushort)value; }
        }

        public override ushort FileHID
        {
            get { return 0xFFFF; }
            set { m_FileHID = value; }
        }

        public override byte[] FileData
        {
            get { return m_SMSCommands.Data; }
            // Every assignment produces a fresh SMSCommands, so references taken earlier keep the
            // old object.
            set { m_SMSCommands = new SMSCommands(value); }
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
            get { return "СМС команды"; }
        }
        #endregion
    }
}
