namespace RubiconSrv.Data
{
    /// <summary>
    /// Объек обработчика: SKSHS04
    /// </summary>
    public class SKSHS04 : Hardware
    {
        /// <summary>
        /// Версия
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// Длина данных
        /// </summary>
        public const int DATALENGTH = 0;
        /// <summary>
        /// Конструктор для создания СКШС
        /// </summary>
        /// <param name="line">Шлэйф</param>
        public SKSHS04(int line)
            : base(HARDWARETYPE.HT_SKSHS04_DEVICE, GetDataLen(line, DATALENGTH), line)
        {
        }
        /// <summary>
        /// Конструктор который создает СКШС из файла
        /// </summary>
        /// <param name="data"></param>
        /// <param name="handler"></param>
        public SKSHS04(byte[] data, ushort handler)
            : base(data, handler)
        {
        }
        /// <summary>
        /// Функция инициализации информационного массива
        /// </summary>
        /// <param name="line">Шлэйф</param>
        protected override void SetDefaultProperties(int line)
        {
            // DATALENGTH is 0 and the class has no payload accessors, so the base call is the only
            // setup.
            base.SetDefaultProperties(line);
        }
        /// <summary>
        /// Объек обработчика: SKSHS04
        /// </summary>
        public override HARDWARETYPE HWType
        {
            // The type is fixed, whatever bytes the file constructor receives.
            get { return HARDWARETYPE.HT_SKSHS04_DEVICE; }
        }
    }
}
