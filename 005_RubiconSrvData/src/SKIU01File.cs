using System;
using System.Xml.Serialization;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл СКИУ-01
    /// </summary>
    class SKIU01File : AbstractFile
    {
        /// <summary>
        /// FileID and FileDataSize are the only stored header values; the other header properties
        /// ignore assignments and always report SKIU01's values.
        /// </summary>
        private FILEIDS m_FileID;
        private ushort m_FileDataSize;
        /// <summary>
        /// Тип файла
        /// </summary>
        public override FILETYPE FileType { get { return FILETYPE.FILE_TYPE_DATA; } set { } }
        /// <summary>
        /// версия файла
        /// </summary>
        public override ushort FileVersion { get { return SKIU01.Version; } set { } }
        /// <summary>
        /// ID файла
        /// </summary>
        public override FILEIDS FileID { get { return m_FileID; } set { m_FileID = value; } }
        /// <summary>
        /// хэндлер файла
        /// </summary>
        public override ushort FileHID { get { return SKIU01.HandlerID; } set { } }
        /// <summary>
        /// размер массива данных
        /// </summary>
        public override ushort FileDataSize { get { return m_FileDataSize; } set { m_FileDataSize = value; } }
        /// <summary>
        /// содержимое файла
        /// </summary>
        public override Byte[] FileData { get 
        {
            // Built anew from SKIU01 on each read, so relay changes appear only after SaveRelays
            // has written them into Data.
            return AddString(SKIU01.Data, SKIU01.NameEditable, SKIU01.WithoutSnid);
        }
            set
            {
                // Replaces the wrapped SKIU01 with a new object parsed from the bytes; references
                // to the previous object keep its old data.
                SKIU01 = new SKIU01(value, (ushort)0x5000);
            }
        }
        /// <summary>
        /// Описание оболочки, ID объекта
        /// </summary>
        public override string Description { get { return SKIU01.ID.ToString(); } }
        
        /// <summary>
        /// Создать файл из уже имеющегося объекта
        /// </summary>
        /// <param name="hw">изделие</param>
        public SKIU01File(SKIU01 hw)
        {
            SKIU01 = hw;
        }

        /// <summary>
        /// СКИУ-01
        /// </summary>
        public SKIU01 SKIU01 { get; private set; }
        /// <summary>
        /// Скачать файл СКИУ-01 из прибора
        /// </summary>
        /// <param name="data">данные</param>
        public SKIU01File(Byte[] data)
        {
            // SKIU01 stays null until FileData is assigned; Description and the FileData getter
            // both need it set.
            RubiconLink.GetFileHeader(this, data);
        }
    }
}
