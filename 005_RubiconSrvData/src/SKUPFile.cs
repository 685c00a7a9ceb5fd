namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта SKUP
    /// </summary>
    internal class SKUPFile : AbstractFile
    {
        /// <summary>
        /// ID файла
        /// </summary>
        FILEIDS m_FileID;
        /// <summary>
        /// This is kept as assigned and is not derived from FileData.
        /// </summary>
        ushort m_FileDataSize;
        #region properties
        /// <summary>
        /// Тип даних
        /// </summary>
        public override FILETYPE FileType
        {
            get
            {
                return FILETYPE.FILE_TYPE_DATA;
            }
            // The setter ignores the value, so FileType always reads FILE_TYPE_DATA.
            set
            {
            }
        }
        /// <summary>
        /// Версія
        /// </summary>
        public override ushort FileVersion
        {
            get
            {
                // This is the literal 1, not a constant on SKUP, so it stays 1 even if that class
                // changes its layout.
                return 1;
            }
            set
            {
            }
        }
        /// <summary>
        /// ID файла
        /// </summary>
        public override FILEIDS FileID
        {
            get
            {
                return m_FileID;
            }
            set
            {
                m_FileID = value;

            }
        }

        /// <summary>
        /// ID обработчика
        /// </summary>
        public override ushort FileHID
        {
            get
            {
                return SKUP.HandlerID;
            }
            // The assigned handler id is discarded. Reads always come from the device.
            set
            {
            }
        }
        /// <summary>
        /// Размер информации
        /// </summary>
        public override ushort FileDataSize
        {
            get
            {
                return m_FileDataSize;
            }
            set
            {
                m_FileDataSize = value;
            }
        }
        /// <summary>
        /// Информация файла
        /// </summary>
        public override byte[] FileData
        {
            get
            {
                // This throws NullReferenceException until SKUP is set, either by the other
                // constructor or by assigning FileData.
                return AddString(SKUP.Data, SKUP.NameEditable, SKUP.WithoutSnid);
            }
            set
            {
                // A new SKUP is built from the bytes with handler 0x5000 each time, replacing the
                // previous instance.
                SKUP = new SKUP(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                return SKUP.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о SKUP
        /// </summary>
        /// <param name="hw"></param>
        public SKUPFile(SKUP hw)
        {
            SKUP = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public SKUPFile(byte[] data)
        {
            // This constructor does not assign SKUP. It is set only through FileData, since the
            // setter is private.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные SKUP
        /// </summary>
        public SKUP SKUP
        {
            get;
            private set;
        }
        #endregion
    }
}
