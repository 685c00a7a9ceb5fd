namespace RubiconSrv.Data
{
    /// <summary>
    /// Клас пользовательського файлового обєкта PPO
    /// </summary>
    internal class PPOFile : AbstractFile
    {
        /// <summary>
        /// ID файла
        /// </summary>
        FILEIDS m_FileID;
        /// <summary>
        /// This is stored as assigned and is not recomputed from FileData, so it can differ from
        /// the length FileData returns.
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
                return PPO.Version;
            }
            // This setter is also ignored. The version always follows PPO.Version, which is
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
                return PPO.HandlerID;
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
                // This throws NullReferenceException until PPO is set, either by the other
                // constructor or by assigning FileData.
                return AddString(PPO.Data, PPO.NameEditable, PPO.WithoutSnid);
            }
            set
            {
                // A new device is built from the bytes with handler 0x5000 each time, replacing
                // the previous instance.
                PPO = new PPO(value, 0x5000);
            }
        }

        /// <summary>
        /// Описание файла
        /// </summary>
        public override string Description
        {
            get
            {
                // This requires PPO to be set, like FileData.
                return PPO.ID.ToString();
            }
        }
        /// <summary>
        /// Конструктор для добавления информации о PPO
        /// </summary>
        /// <param name="hw"></param>
        public PPOFile(PPO hw)
        {
            PPO = hw;
        }
        /// <summary>
        /// Конструктор для создания класса из файла
        /// </summary>
        /// <param name="data">Файл</param>
        public PPOFile(byte[] data)
        {
            // This constructor does not assign PPO itself. PPO is set only if FileData is
            // assigned, since its setter is private.
            Links.RubiconLink.GetFileHeader(this, data);
        }

        /// <summary>
        /// Данные PPO
        /// </summary>
        public PPO PPO
        {
            get;
            private set;
        }
        #endregion
    }
}
