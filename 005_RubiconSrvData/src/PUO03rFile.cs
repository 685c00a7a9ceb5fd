namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта PUO03r
    /// </summary>
    internal class PUO03rFile : AbstractFile
    {
        /// <summary>
        /// ID файла
        /// </summary>
        FILEIDS m_FileID;
        /// <summary>
        /// This is kept as assigned and is not recomputed from FileData.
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
                // The property and its type share the name PUO03r. C# therefore resolves this
                // const access to the type, and it reads 2 even with no device set.
                return PUO03r.Version;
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
                return PUO03r.HandlerID;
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
                // This throws NullReferenceException until PUO03r is set, either by the other
                // constructor or by assigning FileData.
                return AddString(PUO03r.Data, PUO03r.NameEditable, PUO03r.WithoutSnid);
            }
            set
            {
                // Every load makes a new device with handler 0x5000. Inputs shorter than 12 bytes
                // are zero-padded by that constructor.
                PUO03r = new PUO03r(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                return PUO03r.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о PUO03r
        /// </summary>
        /// <param name="hw"></param>
        public PUO03rFile(PUO03r hw)
        {
            PUO03r = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public PUO03rFile(byte[] data)
        {
            // This constructor does not assign PUO03r. It is set only through FileData, since the
            // setter is private.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные PUO03r
        /// </summary>
        public PUO03r PUO03r
        {
            get;
            private set;
        }
        #endregion
    }
}
