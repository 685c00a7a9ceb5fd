/*
 * Wraps UDPServerSettings as a binary settings file. FileData exposes the settings buffer, and
 * assigning bytes builds a new settings object. The getters for type, ID and device number return
 * constants (FILE_TYPE_BIN, ID_UDP_CONF, 0xFFFF), and their setters only store into private
 * fields. The byte-array constructor hands this instance and the data to
 * RubiconLink.GetFileHeader.
 */
using System;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Класс, описывающий файл с настройками UDP-сервера ОП
    /// </summary>
    public class UDPServerSettingsFile : AbstractFile
    {
        /// <summary>
        /// Starting value of m_FileVersion, returned until FileVersion is assigned.
        /// </summary>
        public const UInt16 FILEVERSION = 1;
        #region ================   PRIVATE FIELDS   =====================

        private FILETYPE m_FileType;

        private UInt16 m_FileID;

        private UInt16 m_FileVersion = FILEVERSION;

        private UInt16 m_FileHID;

        private UInt16 m_FileDataSize;

        private UDPServerSettings m_UdpDeviceSettings;

        #endregion ======================================================

        #region ===================   CONSTRUCTORS   ====================

        /// <summary>
        /// Конструктор экземпляра
        /// </summary>
        public UDPServerSettingsFile(UDPServerSettings udp)
        {
            this.m_UdpDeviceSettings = udp;
        }

        /// <summary>
        /// Конструктор экземпляра по массиву байт
        /// </summary>
        /// <param name="data">Данные считывания</param>
        public UDPServerSettingsFile(Byte[] data)
        {
            // m_UdpDeviceSettings stays null until FileData is assigned, and both the FileData
            // getter and Description read through it.
            RubiconLink.GetFileHeader(this, data);
        }

        #endregion ======================================================

        #region =====================   PROPERTIES   ====================

        public UDPServerSettings UDPServerSettings
        {
            get { return m_UdpDeviceSettings; }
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

        /// <summary>
        /// Номер файла
        /// </summary>
        public override FILEIDS FileID
        {
            // Constant regardless of m_FileID, so a header value cannot change the ID reported.
            get { return FILEIDS.ID_UDP_CONF; }
            set { m_FileID = (UInt16)value; }
        }

        /// <summary>
        /// Номер устройства
        /// </summary>
        public override UInt16 FileHID
        {
            get { return 0xFFFF; }
            set { m_FileHID = value; }
        }

        /// <summary>
        /// Данные
        /// </summary>
        public override Byte[] FileData
        {
            get { return m_UdpDeviceSettings.Data; }
            // Builds a new object over the given array. References taken earlier from the
            // UDPServerSettings property keep the old object.
            set { m_UdpDeviceSettings = new UDPServerSettings(value); }
        }

        /// <summary>
        /// Версия
        /// </summary>
        public override UInt16 FileVersion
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

        public override String Description
        {
            get
            {
                // The name binds to this instance's UDPServerSettings property, not to the type,
                // so the settings object must be set. The text returned is that class's
                // DESCRIPTION constant.
                return UDPServerSettings.Description;
            }
        }

        #endregion ======================================================
    }
}
