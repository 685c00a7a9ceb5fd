/*
 * Holds the yearly calendar as 366 bytes, one day type per day. A new calendar starts with every
 * day set to workday (1), while one built from bytes keeps the given array unchanged.
 */
namespace RubiconSrv.Data
{
    /// <summary>
    /// Календарь (файл 0x6200): тип каждого дня года, 366 байт
    /// </summary>
    public class Calendar : ConfigObject
    {
        public const int DATALENGTH = 366;

        public enum DAYTYPE : uint
        {
            WORKDAY = 1,
            HOLIDAY = 2
        }

        public Calendar()
        {
        }

        public Calendar(byte[] data)
            : base(data)
        {
        }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        protected override void SetDefaultProperties()
        {
            for (int i = 0; i < DATALENGTH; i++)
                Data[i] = (byte)DAYTYPE.WORKDAY;
        }
    }
}
