/*
 * Wraps a PeripheryConf so it can be handled as an AbstractFile, with the configuration bytes
 * serving as the file body. Type, ID and header ID are reported as fixed constants, while data
 * size and version are plain stored values, and the version starts at 1. One constructor takes a
 * ready configuration; the other hands raw bytes to RubiconLink.GetFileHeader, and setting
 * FileData rebuilds the configuration from bytes.
 */
using RubiconSrv.Links;
using static RubiconSrv.Data.KD2.KD2_AP;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Этот класс обрабатывает файл с описанием конфигурации считывателей
    /// </summary>
    public class PeripheryConfFile : AbstractFile
    {
        private PeripheryConf m_PeripheryConf;
        private FILETYPE m_FileType;
        private ushort m_FileID;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion = 1;

        /// <summary>
        /// Конструктор класса для Исполняющей Системы
        /// </summary>
        /// <param name="periphery">описание конфигурации</param>
        public PeripheryConfFile(PeripheryConf periphery)
        {
            // Stores the given object itself, so later changes to it show up in FileData.
            m_PeripheryConf = periphery;
        }

        /// <summary>
        /// Конструктор класса для ПУ Программирования
        /// </summary>
        /// <param name="data">контрольная сумма и описание структуры файла</param>
        public PeripheryConfFile(byte[] data)
        {
            // прочитаем заголовок и выделим данные
            RubiconLink.GetFileHeader(this, data);
        }

        public PeripheryConf PeripheryConf
        {
            get
            {
                return m_PeripheryConf;
            }
        }

        public override FILETYPE FileType
        {
            get
            {
                // Reported as FILE_TYPE_BIN for every instance.
                return FILETYPE.FILE_TYPE_BIN;
            }
            set
            {
                m_FileType = value;
            }
        }

        public override FILEIDS FileID
        {
            get
            {
                return FILEIDS.ID_PERIPHERY_CONF;
            }
            set
            {
                m_FileID = (ushort)value;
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

        public override byte[] FileData
        {
            get
            {
                // Needs m_PeripheryConf to be set by the first constructor or by the setter; until
                // then it is null.
                return m_PeripheryConf.Data;
            }
            set
            {
                // Replaces the configuration object instead of writing into the old one, so a
                // PeripheryConf obtained earlier no longer reflects the file.
                m_PeripheryConf = new PeripheryConf(value);
            }
        }

        public override ushort FileDataSize
        {
            get
            {
                // Not derived from FileData; it reports only what was last assigned, and zero
                // until then.
                return m_FileDataSize;
            }
            set
            {
                m_FileDataSize = value;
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

        public override string Description
        {
            get
            {
                return "Режим периферии";
            }
        }
    }
}
