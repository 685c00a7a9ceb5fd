/*
 * Describes a file by its header only: data size and CRC come from stored header fields, not from
 * FileData, which defaults to an empty array.
 */
namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл из списка файлов прибора или диска: только заголовок
    /// </summary>
    public class Filepackable : IFilepackable
    {
        public ushort hdrCRC;
        public ushort hdrDatasize;

        public FILETYPE FileType { get; set; }
        public ushort FileVersion { get; set; }
        public FILEIDS FileID { get; set; }
        public ushort FileHID { get; set; }

        public ushort FileDataSize
        {
            get { return hdrDatasize; }
            set { hdrDatasize = value; }
        }

        public byte[] FileData { get; set; } = new byte[0];

        public string Description
        {
            // The file number is shown in lowercase hex, e.g. FileID 0x9A05 gives "Файл 0x9a05".
            get { return "Файл 0x" + ((ushort)FileID).ToString("x"); }
        }

        public ushort CRC
        {
            get { return hdrCRC; }
        }
    }
}
