namespace RubiconSrv.Data
{
    /// <summary>
    /// Объек обработчика: SKSHS01
    /// </summary>
    public class SKSHS01 : Hardware
    {
        /// <summary>
        /// Версия
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// Количество входов
        /// </summary>
        public const int WIRES_NUM = 4;
        /// <summary>
        /// Длина данных
        /// </summary>
        public const int DATALENGTH = 4;
        /// <summary>
        /// Возможные типы входов
        /// </summary>
        public static readonly string[] WIRETYPEs = { "Тип не задан", "Охранный НЗ", "Охранный НЗ2", "Пожарный 1", "Пожарный 2", "Пожарный 3", "Пожарный 4", "Окно", "ИДПЛ" };
        /// <summary>
        /// Конструктор для создания СКШС
        /// </summary>
        /// <param name="line">Шлэйф</param>
        public SKSHS01(int line)
            : base(HARDWARETYPE.HT_SKSHS01_DEVICE, GetDataLen(line, DATALENGTH), line)
        {
        }
        /// <summary>
        /// Конструктор который создает СКШС из файла
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handler"></param>
        public SKSHS01(byte[] data, ushort handler)
            : base(data, handler)
        {
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType1
        {
            get
            {
                // Each of the WIRES_NUM (4) inputs takes one byte, which matches DATALENGTH 4.
                // Input N is at HeaderSize + N - 1, so WireType1 to WireType4 cover HeaderSize to
                // HeaderSize + 3.
                return Data[HeaderSize];
            }
            set
            {
                // Any byte value is stored as given. WIRETYPEs holds 9 names at positions 0 to 8,
                // so a larger byte has no name there.
                Data[HeaderSize] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType2
        {
            get
            {
                return Data[HeaderSize + 1];
            }
            set
            {
                // For example, WireType2 is the byte at HeaderSize + 1.
                Data[HeaderSize + 1] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType3
        {
            get
            {
                return Data[HeaderSize + 2];
            }
            set
            {
                Data[HeaderSize + 2] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType4
        {
            get
            {
                return Data[HeaderSize + 3];
            }
            set
            {
                Data[HeaderSize + 3] = value;
            }
        }
        /// <summary>
        /// Функция инициализации информационного массива
        /// </summary>
        /// <param name="line">Шлэйф</param>
        protected override void SetDefaultProperties(int line)
        {
            // No defaults are written for the four input bytes beyond the base call.
            base.SetDefaultProperties(line);
        }
        /// <summary>
        /// Объек обработчика: SKSHS01
        /// </summary>
        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_SKSHS01_DEVICE; }
        }
    }
}
