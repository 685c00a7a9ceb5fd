/*
 * Wraps the WireSettings of one addressed loop as a binary file whose ID is derived from the loop
 * index. FileData exposes the settings buffer, and assigning bytes builds a new WireSettings. The
 * getters for type and device number are fixed (FILE_TYPE_BIN, 0xFFFF), and the version starts at
 * 2. The loop index lives only in m_WireIndex, which changes only through the indexed constructor
 * or the WireIndex setter. The byte-array constructor hands this instance and the data to
 * RubiconLink.GetFileHeader.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class WireSettingsFile : AbstractFile
    {
        #region ================   PRIVATE FIELDS   =====================
        private FILETYPE m_FileType;

        private ushort m_FileID;

        /// <summary>
        /// Starting value of m_FileVersion, returned until FileVersion is assigned.
        /// </summary>
        private ushort m_FileVersion = 2;

        private ushort m_FileHID;

        private ushort m_FileDataSize;

        /// <summary>
        /// Zero-based loop index; it determines both FileID and Description.
        /// </summary>
        private int m_WireIndex = 0;

        private WireSettings m_WireSettings;

        #endregion ======================================================

        #region ===================   CONSTRUCTORS   ====================

        /// <summary>
        /// Конструктор экземпляра
        /// </summary>
        /// <param name="wireIndex">Индекс настраиваемого шлейфа. Принимает значение [0; ...)</param>
        /// <param name="wireSettings">Устанавливаемые настройки</param>
        public WireSettingsFile(int wireIndex, WireSettings wireSettings)
        {
            this.m_WireIndex = wireIndex;
            this.m_WireSettings = wireSettings;
        }

        /// <summary>
        /// Конструктор экземпляра по массиву байт
        /// </summary>
        /// <param name="data">Данные считывания</param>
        public WireSettingsFile(byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        #endregion ======================================================

        #region =====================   PROPERTIES   ====================

        public int WireIndex
        {
            get { return m_WireIndex; }
            set { m_WireIndex = value; }
        }

        public WireSettings WireSettings
        {
            get { return m_WireSettings; }
            set { m_WireSettings = value; }
        }

        #endregion ======================================================

        #region =================   OVERRIDEN PROPERTIES   ==============

        /// <summary>
        /// Тип файла
        /// </summary>
        public override FILETYPE FileType
        {
            get
            {
                return FILETYPE.FILE_TYPE_BIN;
            }
            set
            {
                m_FileType = value;
            }
        }

        public override ushort FileVersion
        {
            get
            {
                return m_FileVersion;
            }
            set
            {
                m_FileVersion = value;
            }
        }

        public override ushort FileHID
        {
            get
            {
                return 0xFFFF;
            }
            set
            {
                m_FileHID = value;
            }
        }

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
        /// Данные
        /// </summary>
        public override byte[] FileData
        {
            get
            {
                return this.m_WireSettings.Data;
            }
            set
            {
                // Replaces the settings with a new object over the given array; the loop index is
                // left unchanged.
                this.m_WireSettings = new WireSettings(value);
            }
        }

        //Id файла
        public override FILEIDS FileID
        {
            get
            {
                // Adds the index to 0x1200 and truncates to 16 bits. Index 0 gives 0x1200 and
                // index 3 gives 0x1203; an index of 0xEE00 would wrap to 0.
                return (FILEIDS)(ushort)(0x1200 + m_WireIndex);
            }
            // Assigned values are discarded; to get a different ID, change WireIndex.
            set
            {
                //Значение рассчитывается автоматически
            }
        }

        public override string Description
        {
            get
            {
                // Appends the zero-based index, so the first loop is described with 0.
                return "Настройка адресного шлейфа " + m_WireIndex;
            }
        }

        #endregion ======================================================
    }
}
