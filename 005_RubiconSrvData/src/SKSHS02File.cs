namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта SKSHS02
    /// </summary>
    internal class SKSHS02File : AbstractFile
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
                return SKSHS02.Version;
            }
            // This setter is also ignored. The version always follows SKSHS02.Version, which is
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
                return SKSHS02.HandlerID;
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
                // This throws NullReferenceException until SKSHS02 is set, either by the other
                // constructor or by assigning FileData.
                return AddString(SKSHS02.Data, SKSHS02.NameEditable, SKSHS02.WithoutSnid);
            }
            set
            {
                // A new device is built from the bytes with handler 0x5000 each time, replacing
                // the previous instance.
                SKSHS02 = new SKSHS02(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                return SKSHS02.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о SKSHS02
        /// </summary>
        /// <param name="hw"></param>
        public SKSHS02File(SKSHS02 hw)
        {
            SKSHS02 = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public SKSHS02File(byte[] data)
        {
            // This constructor does not assign SKSHS02. It is set only through FileData, since the
            // setter is private.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные SKSHS02
        /// </summary>
        public SKSHS02 SKSHS02
        {
            get;
            private set;
        }
        #endregion
    }
}
