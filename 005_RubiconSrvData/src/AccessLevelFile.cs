/*
 * Wraps an AccessLevel as a device data file. FileData writes the level bytes, then its name and a
 * zero byte, and assigning FileData parses that layout back into a new AccessLevel. The file
 * number comes from the level itself, while the type and hardware ID are fixed.
 */
using System;
using System.Linq;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл уровня доступа: данные уровня, затем имя и 0
    /// </summary>
    public class AccessLevelFile : AbstractFile
    {
        private FILETYPE m_FileType;
        private ushort m_FileHID;
        private ushort m_FileID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        public AccessLevelFile(AccessLevel accessLevel)
        {
            AccessLevel = accessLevel;
        }

        public AccessLevelFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public AccessLevel AccessLevel { get; private set; }

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_DATA; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            // Reads from AccessLevel, not from the stored value, so AccessLevel must be set before
            // the ID is read.
            get { return (FILEIDS)AccessLevel.FullId; }
            set { m_FileID = (ushort)value; }
        }

        public override ushort FileHID
        {
            // Always 0xFFFF, whatever is assigned.
            get { return 0xFFFF; }
            set { m_FileHID = value; }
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

        public override byte[] FileData
        {
            get { return AccessLevel.Data.Concat(RubiconConfigObject.SetName(AccessLevel.Name, false)).Concat(new byte[1]).ToArray(); }
            set
            {
                // GetDataLength finds the end of the level bytes from its area count, and the name
                // is read from the byte right after them.
                byte[] data = new byte[AccessLevel.GetDataLength(value, 0)];
                Array.Copy(value, data, data.Length);
                // Version is chosen from the FileID stored earlier, so FileID must be assigned
                // before FileData for a 0x9000-range file to parse as version 4; otherwise
                // m_FileID is still 0 and the level gets version 0.
                AccessLevel = new AccessLevel(data) { Name = RubiconConfigObject.GetNillTerminatedString(value, data.Length),
                    Version = (ushort)(m_FileID >= AccessLevel.FIRST_ID_V4 ? 4 : 0) };
            }
        }

        public override string Description
        {
            get { return "Уровень доступа: " + AccessLevel.Name; }
        }
    }
}
