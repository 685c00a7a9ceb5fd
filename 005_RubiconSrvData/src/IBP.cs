namespace RubiconSrv.Data
{
    /// <summary>
    /// Объек обработчика: ИБП
    /// </summary>
    public class IBP : Hardware
    {
        /// <summary>
        /// Версия
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// Длина данных
        /// </summary>
        public const int DATALENGTH = 4;

        /// <summary>
        /// Конструктор для создания ИБП
        /// </summary>
        /// <param name="line">Шлэйф</param>
        public IBP(int line)
            : base(HARDWARETYPE.HT_IBP_DEVICE, GetDataLen(line, DATALENGTH), line)
        {
        }

        /// <summary>
        /// Конструктор который создает ИБП из файла
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handler"></param>
        public IBP(byte[] data, ushort handler)
            : base(data, handler)
        {
        }

        /// <summary>
        /// Контроль заряда аккумулятора:
        ///  false - не мониторить
        ///  true - мониторить
        /// </summary>
        public bool NoBatteryFault
        {
            // The flag is stored inverted in bit 0 of the byte at HeaderSize. A clear bit reads
            // true, meaning monitor. For example, 0x01 reads false, while 0x00 and 0x02 read true.
            get
            {
                return (Data[HeaderSize] & 0x01) == 0;
            }
            set
            {
                // False sets bit 0 and true clears it with mask 0xFE. The other seven bits,
                // including the No220Fault flag in bit 1, are left as they were.
                if (value == false)
                {
                    Data[HeaderSize] |= 0x01;
                }
                else
                {
                    Data[HeaderSize] &= 0xFE;
                }
            }
        }

        /// <summary>
        /// Контроль внешнего питания:
        ///  false - не мониторить
        ///  true - мониторить
        /// </summary>
        public bool No220Fault
        {
            // This flag uses the same inverted scheme on bit 1 of the same byte. For example, 0x02
            // reads false, while 0x00 and 0x01 read true. Mask 0xFD clears only bit 1.
            get
            {
                return (Data[HeaderSize] & 0x02) == 0;
            }
            set
            {
                if (value == false)
                {
                    Data[HeaderSize] |= 0x02;
                }
                else
                {
                    Data[HeaderSize] &= 0xFD;
                }
            }
        }

        /// <summary>
        /// Функция инициализации информационного массива
        /// </summary>
        /// <param name="line">Шлэйф</param>
        protected override void SetDefaultProperties(int line)
        {
            // The base call runs first. Both flags are then cleared on top of whatever it leaves,
            // so a newly created device starts with battery and mains monitoring on.
            base.SetDefaultProperties(line);
            NoBatteryFault = true;
            No220Fault = true;

        }

        /// <summary>
        /// Объек обработчика: ИБП
        /// </summary>
        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_IBP_DEVICE; }
        }
    }
}
