using System;
using System.Xml.Serialization;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл РК Ладога
    /// </summary>
    class RkLadogaFile : AbstractFile
    {
        /// <summary>
        /// FileID and FileDataSize are the only stored header values; the other header properties
        /// ignore assignments and always report RkLadoga's values.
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
        public override ushort FileVersion { get { return RkLadoga.Version; } set { } }
        /// <summary>
        /// ID файла
        /// </summary>
        public override FILEIDS FileID { get { return m_FileID; } set { m_FileID = value; } }
        /// <summary>
        /// хэндлер файла
        /// </summary>
        public override ushort FileHID { get { return RkLadoga.HandlerID; } set { } }
        /// <summary>
        /// размер массива данных
        /// </summary>
        public override ushort FileDataSize { get { return m_FileDataSize; } set { m_FileDataSize = value; } }
        /// <summary>
        /// содержимое файла
        /// </summary>
        public override Byte[] FileData
        {
            get
            {
                // Built anew from RkLadoga on each read, so it reflects the object's current
                // state.
                return AddString(RkLadoga.Data, this.RkLadoga.NameEditable, this.RkLadoga.WithoutSnid); 
            }
            set
            {
                // Replaces the wrapped RkLadoga with a new object parsed from the given bytes;
                // references to the previous object keep its old data.
                RkLadoga = new RkLadoga(value, (ushort)0x5000);
            }
        }
        /// <summary>
        /// Описание оболочки, ID объекта
        /// </summary>
        public override string Description { get { return RkLadoga.ID.ToString(); } }


        /// <summary>
        /// Создать файл из уже имеющегося объекта
        /// </summary>
        /// <param name="hw">изделие</param>
        public RkLadogaFile(RkLadoga hw)
        {
            RkLadoga = hw;
        }

        /// <summary>
        /// РК Ладога
        /// </summary>
        public RkLadoga RkLadoga { get; private set; }
        /// <summary>
        /// Закачать файл из прибора
        /// </summary>
        /// <param name="data">данные</param>
        public RkLadogaFile(byte[] data)
        {
            // RkLadoga stays null until FileData is assigned; Description and the FileData getter
            // both need it set.
            RubiconLink.GetFileHeader(this, data);
        }
    }
}
