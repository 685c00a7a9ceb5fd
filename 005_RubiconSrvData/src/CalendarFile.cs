/*
 * Wraps a Calendar as a binary file with a fixed number. Its file data is the calendar's 366-byte
 * array itself, and assigning file data replaces the Calendar with one built on the given array.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class CalendarFile : AbstractFile
    {
        private FILETYPE m_FileType;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        public CalendarFile(Calendar calendar)
        {
            Calendar = calendar;
        }

        public CalendarFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        public Calendar Calendar { get; private set; }

        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_BIN; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            get { return FILEIDS.ID_CALENDAR_FILE; }
            // The setter ignores its value, so the file number is always ID_CALENDAR_FILE.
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
            // Returns the calendar's own array rather than a copy, so changes to it change the
            // calendar.
            get { return Calendar.Data; }
            // The array is not checked for length and is used as it is, without copying.
            set { Calendar = new Calendar(value); }
        }

        public override string Description
        {
            get { return "Календарь"; }
        }
    }
}
