namespace RubiconSrv.Data
{
    public static class DeviceCodes
    {
        public enum COMTYPE
        {
            // устройство списка RS-485 (ID с нулевого байта)
            HANDLER_HW_INITF = 0x5000,
            // устройство линии: HANDLER_HW + тип устройства
            HANDLER_HW = 0x1A00,
            // интерфейс линии: LINE_IFACE + номер линии (0x1901-0x1903)
            LINE_IFACE = 0x1900
        }

        public enum Lines : byte
        {
            // RS-422, полный дуплекс (значение условное)
            RS422FDPX = 1
        }
    }
}
