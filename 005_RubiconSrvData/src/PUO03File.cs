namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта PUO03
    /// </summary>
    internal class PUO03File : AbstractFile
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
            // The setter ignores the value, so FileType is always FILE_TYPE_DATA.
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
                // Version is a const, so it has to be read through the type PU03. The property
                // PUO03 is an instance and cannot reach it. The value is currently 2.
                return PU03.Version;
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
                // This goes through the PUO03 instance, so it throws if no device is set.
                return PUO03.HandlerID;
            }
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
                // This throws NullReferenceException until PUO03 is set, either by the other
                // constructor or by assigning FileData.
                return AddString(PUO03.Data, PUO03.NameEditable, PUO03.WithoutSnid);
            }
            set
            {
                // Every load makes a new PU03 with handler 0x5000. Inputs shorter than 12 bytes
                // are zero-padded by that constructor.
                PUO03 = new PU03(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                return PUO03.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о PU03
        /// </summary>
        /// <param name="hw"></param>
        public PUO03File(PU03 hw)
        {
            PUO03 = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public PUO03File(byte[] data)
        {
            // This constructor does not assign PUO03. It is set only through FileData, since the
            // setter is private.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные PU03
        /// </summary>
        public PU03 PUO03
        {
            get;
            private set;
        }
        #endregion
    }
}
