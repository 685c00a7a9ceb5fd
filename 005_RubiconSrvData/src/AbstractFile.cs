using System;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл конфигурации прибора: заголовок и данные объекта
    /// </summary>
    public abstract class AbstractFile : IFilepackable
    {
        protected AbstractFile()
        {
        }

        public abstract FILETYPE FileType { get; set; }
        public abstract ushort FileVersion { get; set; }
        public abstract FILEIDS FileID { get; set; }
        public abstract ushort FileHID { get; set; }
        public abstract ushort FileDataSize { get; set; }
        public abstract byte[] FileData { get; set; }
        public abstract string Description { get; }

        /// <summary>
        /// CRC-16 данных файла (та же таблица, что и в протоколе обмена)
        /// </summary>
        public ushort CRC
        {
            get
            {
                ushort crc = 0;
                byte[] data = FileData ?? new byte[0];
                foreach (byte b in data)
                {
                    crc ^= b;
                    for (int i = 0; i < 8; i++)
                        crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                }
                return crc;
            }
        }

        /// <summary>
        /// Добавляет имя устройства линии в конец данных: по смещению 4 - длина данных, затем имя и 0
        /// </summary>
        protected byte[] AddString(byte[] data, string name, bool withoutSnid)
        {
            if (!withoutSnid || string.IsNullOrEmpty(name))
                return data;
            byte[] text = RubiconConfigObject.SetName(name, false);
            byte[] res = new byte[data.Length + text.Length + 1];
            data.CopyTo(res, 0);
            BitConverter.GetBytes((uint)data.Length).CopyTo(res, 4);
            text.CopyTo(res, data.Length);
            return res;
        }
    }
}
