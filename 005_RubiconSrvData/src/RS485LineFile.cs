/*
 * Wraps an RS485Line as a binary file record whose ID carries the line number. Building from a
 * line computes the ID. Building from raw bytes hands them to RubiconLink.GetFileHeader, and the
 * FileData setter then recovers the line number from the ID. FileID here returns the stored field
 * rather than a constant, so it reflects whatever was assigned.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class RS485LineFile : AbstractFile
    {
        public const ushort FILEVERSION = 2;

        private RS485Line m_RS485Line;

        private FILETYPE m_FileType;
        private ushort m_FileID;//User define ID (not used)
        private ushort m_FileHID;//Must be set as 0xFFFF
        private ushort m_FileDataSize;//Original Config Data Size
        private ushort m_FileVersion = 2;

        public RS485LineFile(RS485Line rs485Line)
        {
            this.m_RS485Line = rs485Line;
            if (m_RS485Line.Line > 0)
                m_FileID = (ushort)(0x1800 + m_RS485Line.Line);
        }
        public RS485LineFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public RS485Line RS485Line
        {
            get { return m_RS485Line; }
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
            get { return (FILEIDS)m_FileID; }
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
                return m_RS485Line.Data;
            }
            // This reads FileID, so FileID must be assigned before FileData for the line number to
            // come out right. Only the low three bits are kept: 0x1803 & 0x0007 gives 3.
            set
            {
                m_RS485Line = new RS485Line(value);
                // Получить номер линии! И записать в настройку!
                m_RS485Line.Line = (ushort)FileID & 0x0007;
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
            get { return "Настройки RS-485"; }
        }
    }
}
