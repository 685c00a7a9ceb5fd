/*
 * Wraps a TimeZone as a device data file whose body is the zone bytes, followed by the name and a
 * zero byte. The file ID carries the zone number. Reading a body rebuilds the zone first and then
 * its name.
 */
using System.Linq;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл временной зоны: данные зоны, затем имя и 0
    /// </summary>
    public class TimeZoneFile : AbstractFile
    {
        private FILETYPE m_FileType;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        public TimeZoneFile(TimeZone timeZone)
        {
            TimeZone = timeZone;
        }

        public TimeZoneFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public TimeZone TimeZone { get; private set; }

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_DATA; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            // The zone number is ORed into the low bits of the calendar file ID, so the ID varies
            // with the zone.
            get { return (FILEIDS)((ushort)FILEIDS.ID_CALENDAR_FILE | TimeZone.Number); }
            set { }
        }

        public override ushort FileHID
        {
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
            // The name bytes carry no length prefix; the trailing zero is where
            // GetNillTerminatedString stops when the file is read back.
            get { return TimeZone.Data.Concat(RubiconConfigObject.SetName(TimeZone.Name, false)).Concat(new byte[1]).ToArray(); }
            set
            {
                TimeZone = new TimeZone(value);
                // The name offset comes from the re-serialized zone, so it depends on the number
                // of intervals parsed; for example, one interval puts the name at offset 7.
                TimeZone.Name = RubiconConfigObject.GetNillTerminatedString(value, TimeZone.Data.Length);
            }
        }

        public override string Description
        {
            get { return "Временная зона: " + TimeZone.Name; }
        }
    }
}
