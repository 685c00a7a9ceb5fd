namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта IBP
    /// </summary>
    internal class IBPFile : AbstractFile
    {
        /// <summary>
        /// ID файла
        /// </summary>
        FILEIDS m_FileID;
        /// <summary>
        /// This holds only what is assigned. Nothing in this class derives it from FileData, so it
        /// can differ from the length that FileData returns.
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
            // The setter discards the value, so FileType always reads FILE_TYPE_DATA, whatever a
            // header read assigns.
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
                return IBP.Version;
            }
            // This setter is also ignored. The version always follows the IBP.Version constant,
            // which is currently 1.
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
                return IBP.HandlerID;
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
                // This throws NullReferenceException until IBP is set, either by the other
                // constructor or by assigning FileData.
                return AddString(IBP.Data, IBP.NameEditable, IBP.WithoutSnid);
            }
            set
            {
                // Every load builds a fresh device with handler 0x5000, replacing the previous
                // instance rather than editing it.
                IBP = new IBP(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                // This depends on IBP being set, like FileData.
                return IBP.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о IBP
        /// </summary>
        /// <param name="hw"></param>
        public IBPFile(IBP hw)
        {
            IBP = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public IBPFile(byte[] data)
        {
            // This constructor does not assign IBP itself. IBP becomes set only if FileData is
            // assigned, because its setter is private to this class.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные IBP
        /// </summary>
        public IBP IBP
        {
            get;
            private set;
        }
        #endregion
    }
}
