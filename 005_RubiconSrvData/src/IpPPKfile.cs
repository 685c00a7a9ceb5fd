using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Объект описывает файл IP-устройства.
    /// Реализуются конструкторы, свойства копирования фиксированных атрибутов абстрактного класса,
    /// рассчитываются свойства размера и данных вычитываемого объекта и т.п. Класс содержит две функции:
    /// Получить собственно IPHardware и его FileID
    /// </summary>
    class IpPpkFile : IpHardwareFile
    {
        #region Constants

        public const UInt16 FILEVERSION = 0x0001;
        #endregion

        #region Constructors
        public IpPpkFile(IpPpk ppk)
            : base(ppk)
        {
        }

        public IpPpkFile(Byte[] data)
            : base(data)
        {
        }
        #endregion

        /// <summary>
        /// Версия файла по умолчанию
        /// </summary>
        public override UInt16 DefaultFileVersion { get { return FILEVERSION; } }

        public IpPpk IpPpk { get { return IpHardware as IpPpk; } set { IpHardware = value; } }

        #region Overriden properties
        public override Byte[] FileData
        {
            get { return IpPpk.Data; }
            set { IpPpk = new IpPpk(value) { FileId = (UInt16)FileID }; }
        }

        public override UInt16 FileVersion
        {
            get { return m_FileVersion != 0 ? m_FileVersion : DefaultFileVersion; }
            set { m_FileVersion = value; }
        }

        #endregion

        #region Public properties
        public string Description
        {
            get { return "Сетевое IP устройство"; }
        }
        #endregion
    }
}
