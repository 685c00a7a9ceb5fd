/*
 * Describes a sixteen-input device handler whose settings live in the inherited Data byte array.
 * The line constructor has the base reserve GetDataLen(line, DATALENGTH) bytes. The byte-array
 * constructor rebuilds an object from stored bytes with a handler number. Every setting is read
 * and written through properties that index Data directly. WireType1 through WireType16 each map
 * to one byte at HeaderSize plus the input number minus one, so the sixteen bytes after the header
 * hold the per-input values. WIRETYPEs holds nine text labels, while the properties store whatever
 * byte they are given.
 */
namespace RubiconSrv.Data
{
    /// <summary>
    /// Объек обработчика: SKSHS16
    /// </summary>
    public class SKSHS16 : Hardware
    {
        /// <summary>
        /// Версия
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// Количество входов
        /// </summary>
        public const int WIRES_NUM = 16;
        /// <summary>
        /// Длина данных
        /// </summary>
        public const int DATALENGTH = 16;
        /// <summary>
        /// Возможные типы входов
        /// </summary>
        public static readonly string[] WIRETYPEs = { "Тип не задан", "Охранный НЗ", "Охранный НЗ2", "Пожарный 1", "Пожарный 2", "Пожарный 3", "Пожарный 4", "Окно", "ИДПЛ" };
        /// <summary>
        /// Конструктор для создания СКШС
        /// </summary>
        /// <param name="line">Шлэйф</param>
        public SKSHS16(int line)
            : base(HARDWARETYPE.HT_SKSHS16_DEVICE, GetDataLen(line, DATALENGTH), line)
        {
        }
        /// <summary>
        /// Конструктор который создает СКШС из файла
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handler"></param>
        public SKSHS16(byte[] data, ushort handler)
            : base(data, handler)
        {
        }
        /// <summary>
        /// Функция инициализации информационного массива
        /// </summary>
        /// <param name="line">Шлэйф</param>
        protected override void SetDefaultProperties(int line)
        {
            // Only the base defaults apply here, and no input byte is set, so the sixteen
            // wire-type bytes keep whatever value the base initialisation leaves in them.
            base.SetDefaultProperties(line);
        }
        /// <summary>
        /// Объек обработчика: SKSHS16
        /// </summary>
        public override HARDWARETYPE HWType
        {
            // This is returned as a constant, so an object built from file bytes reports this
            // device type whatever those bytes contain.
            get { return HARDWARETYPE.HT_SKSHS16_DEVICE; }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType1
        {
            get
            {
                // Offset HeaderSize + 0 is the first byte past the header. An index past the end
                // of Data throws IndexOutOfRangeException, so a file-built object whose array is
                // shorter than HeaderSize + 16 fails when the higher inputs are read.
                return Data[HeaderSize];
            }
            set
            {
                // This writes into Data in place, so SKSHS16File.FileData, which serialises
                // SKSHS16.Data, picks up the change without any further call.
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
        /// Вид лепестков
        /// </summary>
        public byte WireType5
        {
            get
            {
                // Input N uses offset HeaderSize + N - 1, which here is 5 - 1 = 4.
                return Data[HeaderSize + 4];
            }
            set
            {
                Data[HeaderSize + 4] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType6
        {
            get
            {
                return Data[HeaderSize + 5];
            }
            set
            {
                Data[HeaderSize + 5] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType7
        {
            get
            {
                return Data[HeaderSize + 6];
            }
            set
            {
                Data[HeaderSize + 6] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType8
        {
            get
            {
                return Data[HeaderSize + 7];
            }
            set
            {
                Data[HeaderSize + 7] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType9
        {
            get
            {
                // The ninth input sits at offset 8, the first byte of the second half of the
                // sixteen.
                return Data[HeaderSize + 8];
            }
            set
            {
                Data[HeaderSize + 8] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType10
        {
            get
            {
                // WireType10 is at offset 9, and the property number and the offset differ by
                // exactly one across all sixteen properties.
                return Data[HeaderSize + 9];
            }
            set
            {
                Data[HeaderSize + 9] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType11
        {
            get
            {
                return Data[HeaderSize + 10];
            }
            set
            {
                Data[HeaderSize + 10] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType12
        {
            get
            {
                return Data[HeaderSize + 11];
            }
            set
            {
                Data[HeaderSize + 11] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType13
        {
            get
            {
                return Data[HeaderSize + 12];
            }
            set
            {
                Data[HeaderSize + 12] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType14
        {
            get
            {
                return Data[HeaderSize + 13];
            }
            set
            {
                Data[HeaderSize + 13] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType15
        {
            get
            {
                return Data[HeaderSize + 14];
            }
            set
            {
                Data[HeaderSize + 14] = value;
            }
        }
        /// <summary>
        /// Вид лепестков
        /// </summary>
        public byte WireType16
        {
            get
            {
                // The last input is at 16 - 1 = 15, the final byte of the sixteen that DATALENGTH
                // reserves after the header.
                return Data[HeaderSize + 15];
            }
            set
            {
                Data[HeaderSize + 15] = value;
            }
        }
    }
}
