/*
 * Wraps an IpHardware object as a data file with a per-device file ID. The ID comes from the
 * hardware's FileId, or from IpHardware.FirstFileIndex when that is zero. FileData copies the
 * stored ID back into the hardware so it survives a read. FileHID starts at 0x7000, and
 * FileVersion falls back to DefaultFileVersion while the stored version is zero; subclasses
 * override that default.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Класс IPHardware содержит в себе информацию о неком виртуальном IP-устройстве.
    /// IPHardwareFile - файл, где хранится данная информация, а также информация о номере файла в таблице файлов.
    /// </summary>
    public class IpHardwareFile : AbstractFile
    {
        #region Fields
        private FILETYPE m_FileType;
        private UInt16 m_FileID;

        private UInt16 m_FileDataSize;
        protected UInt16 m_FileVersion;
        private UInt16 m_FileHID = 0x7000;
        #endregion

        #region Constructors
        public IpHardwareFile(IpHardware hardware)
        {
            IpHardware = hardware;
            // Hardware with FileId 0 gets 0x7001; hardware with FileId 0x7005 keeps 0x7005.
            FileID = hardware.FileId == 0 ? (FILEIDS)IpHardware.FirstFileIndex : (FILEIDS)hardware.FileId;

        }

        public IpHardwareFile(Byte[] data)
        {
            RubiconLink.GetFileHeader(this, data);
        }

        #endregion

        #region Public properties
        public virtual UInt16 DefaultFileVersion
        {
            get { return 0; }
        }

        public virtual IpHardware IpHardware { get; set; }

        #endregion

        #region Overriden properties
        public override FILETYPE FileType
        {
            get { return FILETYPE.FILE_TYPE_DATA; }
            set { m_FileType = value; }
        }

        public override FILEIDS FileID
        {
            get { return (FILEIDS)m_FileID; }
            set { m_FileID = (UInt16)value; }
        }

        public override UInt16 FileHID
        {
            get { return m_FileHID; }
            set { m_FileHID = value; }
        }

        public override Byte[] FileData
        {
            get { return this.IpHardware.Data; }
            set
            {
                // Reuses an existing object by replacing its Data, otherwise builds a new one from
                // the bytes. The ID is copied at this moment, so an ID assigned after FileData is
                // not passed on.
                if (this.IpHardware == null) this.IpHardware = new IpHardware(value);
                else this.IpHardware.Data = value;
                IpHardware.FileId = m_FileID;
            }
        }

        public override UInt16 FileVersion
        {
            get
            {
                // Zero means the version is unset. This class reports 0 in either case, while a
                // subclass returns its own default.
                if (m_FileVersion == 0) return DefaultFileVersion;
                return m_FileVersion;
            }

            set
            {
                m_FileVersion = value;
            }
        }

        public override UInt16 FileDataSize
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

        public override string Description
        {
            get { return "Сетевое IP устройство"; }
        }
        #endregion
    }
}
