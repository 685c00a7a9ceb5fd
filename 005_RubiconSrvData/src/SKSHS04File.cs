namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта SKSHS04
    /// </summary>
    internal class SKSHS04File : AbstractFile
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
                return SKSHS04.Version;
            }
            // This setter is also ignored. The version always follows SKSHS04.Version, which is
            // currently 1.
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
                return SKSHS04.HandlerID;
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
                // This throws NullReferenceException until SKSHS04 is set, either by the other
                // constructor or by assigning FileData.
                return AddString(SKSHS04.Data, SKSHS04.NameEditable, SKSHS04.WithoutSnid);
            }
            set
            {
                // A new device is built from the bytes with handler 0x5000 each time, replacing
                // the previous instance.
                SKSHS04 = new SKSHS04(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                return SKSHS04.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о SKSHS04
        /// </summary>
        /// <param name="hw"></param>
        public SKSHS04File(SKSHS04 hw)
        {
            SKSHS04 = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public SKSHS04File(byte[] data)
        {
            // This constructor does not assign SKSHS04. It is set only through FileData, since the
            // setter is private.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные SKSHS04
        /// </summary>
        public SKSHS04 SKSHS04
        {
            get;
            private set;
        }
        #endregion
    }
}
