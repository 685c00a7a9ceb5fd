using System;

namespace RubiconSrv.Data
{
    /// <summary>
    /// СКИУ-01
    /// </summary>
    public class SKIU01 : Hardware
    {
        /// <summary>
        /// версия структуры
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// максимальное количество реле для СКИУ-01
        /// </summary>
        public const int SKIU_RELAYS_MAX_NUM = 4;
        /// <summary>
        /// размер структуры в байтах
        /// </summary>
        public const int DATALENGTH = 8;

        /// <summary>
        /// СКИУ-01
        /// </summary>
        /// <param name="line">линия (0 для индивидуального интерфейса)</param>
        public SKIU01(int line)
            : base(HARDWARETYPE.HT_SKIU01, GetDataLen(line, DATALENGTH), line)
        {
        }

        /// <summary>
        /// Создать изделие
        /// </summary>
        /// <param name="data">массив данных</param>
        /// <param name="handler">хэндлер</param>
        public SKIU01(byte[] data, ushort handler)
            : base(data,handler)
        {
            // CreateArray must run first, since LoadRelays writes into the existing entries.
            CreateArray();
            LoadRelays();
        }

        /// <summary>
        /// маска реле
        /// </summary>
        public SKIURelay[] SKIURelays { get; private set; }

        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);
            // New relays start as High 0xFF and Low 0, and SaveRelays writes these defaults into
            // the buffer.
            CreateArray();
            SaveRelays();
        }

        /// <summary>
        /// Сохранить состояние реле в массив данных прибора
        /// </summary>
        public void SaveRelays()
        {
            // Changes made to SKIURelays reach Data only through this call.
            if (SKIURelays == null)
                return;
            for (int i = 0; i < SKIURelays.Length; i++)
            {
                // Relay i takes bytes HeaderSize + 2i (High) and HeaderSize + 2i + 1 (Low), the
                // same layout LoadRelays reads.
                Data[HeaderSize + i * 2] = SKIURelays[i].High;
                Data[HeaderSize + i * 2 + 1] = SKIURelays[i].Low;
            }
        }

        private void CreateArray()
        {
            SKIURelays = new SKIURelay[SKIU_RELAYS_MAX_NUM];
            for (int i = 0; i < SKIU_RELAYS_MAX_NUM; i++)
            {
                SKIURelays[i] = new SKIURelay();
            }
        }
        /// <summary>
        /// Загрузить состояние реле
        /// </summary>
        public void LoadRelays()
        {
            // DATALENGTH 8 is four relays of two bytes each, High then Low, and (i − HeaderSize) /
            // 2 gives relay 0..3. SKIURelays must already exist, because entries are filled in
            // place.
            for (int i = HeaderSize; i < HeaderSize + DATALENGTH; i += 2)
            {
                SKIURelays[(i - HeaderSize) / 2].High = Data[i];
                SKIURelays[(i - HeaderSize) / 2].Low = Data[i + 1];
            }
        }

        /// <summary>
        /// Тип изделия
        /// </summary>
        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_SKIU01; }
        }

        /// <summary>
        /// СКИУ-01 Реле
        /// </summary>
        public class SKIURelay
        {
            /// <summary>
            /// Создать СКИУ-01 Реле
            /// </summary>
            public SKIURelay()
            {
                // This default is shown by ToString as "255/0".
                High = 0xFF;
                Low = 0;
            }

            /// <summary>
            /// Включенные реле
            /// </summary>
            public byte High { get; set; }
            /// <summary>
            /// Неинвертированные реле
            /// </summary>
            public byte Low { get; set; }

            public override String ToString()
            {
                return High+"/"+Low;
            }
        }

    }
}
