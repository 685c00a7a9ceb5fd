/*
 * Encodes and decodes the binary file that lists areas: a 4-byte header with a u16 count and a u16
 * field written as 0, followed by one 8-byte record per area holding a 6-byte SNID, a type byte
 * and a reserved byte. The list constructor encodes immediately into m_FileData. The byte[]
 * constructor runs RubiconLink.GetFileHeader and then decodes the records. FileType, FileID and
 * FileHID return fixed values whatever their setters stored. Area names are not part of the file,
 * so parsed entries have empty names.
 */
using RubiconSrv.Links;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Файл со списком областей (информацией)
    /// </summary>
    class AreaListFile : AbstractFile
    {
        private FILETYPE m_FileType;
        private byte[] m_FileData;
        private ushort m_FileID;
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        private ushort m_FileVersion;

        public AreaListFile(List<AreaStruct> areas)
        {
            this.Areas = areas;
            GetFileDataByFields();
        }

        private void GetFileDataByFields()
        {
            // For example, 3 areas need 3 × 8 + 4 = 28 bytes.
            m_FileData = new byte[Areas.Count * AreaStruct.Length + 4];
            
            BitConverter.GetBytes((UInt16)Areas.Count).CopyTo(m_FileData, 0);
            BitConverter.GetBytes((UInt16)0).CopyTo(m_FileData, 2);

            int n = 0;
            foreach (AreaStruct areaStruct in Areas)
            {
                // The SNID's Data fills bytes 0..5 of the record, and the type goes at byte 6;
                // byte 7 stays zero.
                ConfigObject.SNID snid = new ConfigObject.SNID(areaStruct.snid.SerialNumber, areaStruct.snid.ID);
                snid.Data.CopyTo(m_FileData, 4 + n * AreaStruct.Length);
                m_FileData[4 + n * AreaStruct.Length + 6] = areaStruct.areaType;
                n++;
            }
        }

        public AreaListFile(byte[] data)
        {
            GetAreasByData(data);
        }

        private void GetAreasByData(byte[] fileData)
        {
            Areas = new List<AreaStruct>();

            RubiconLink.GetFileHeader(this, fileData);

            byte[] data = m_FileData;
            if (data == null || data.Length < 4)
            {
                return;
            }
            
            UInt16 numberOfAreas = BitConverter.ToUInt16(data, 0);
            UInt16 reserved = BitConverter.ToUInt16(data, 2);

            int offset = 4;
            int length = AreaStruct.Length;
            // Reading stops at the stored count or at the first record that would not fit
            // completely, so a short file yields fewer areas.
            for (int n = 0; n < numberOfAreas && offset + length <= data.Length; n++)
            {
                AreaStruct areaStruct = new AreaStruct(data, offset);
                offset += length;
                Areas.Add(areaStruct);
            }
        }

        public List<AreaStruct> Areas { get; private set; }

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

        public override FILEIDS FileID
        {
            get
            {
                return FILEIDS.ID_LIST_OF_GROUPS;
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
                // The header ID of this file is always 0xFFFF.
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
                return m_FileData;
            }
            set
            {
                m_FileData = value;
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
                return "Список областей";
            }
        }

        public class AreaStruct
        {
            public ConfigObject.SNID snid;
            public byte areaType;
            private byte rzrv = 0;
            /// <summary>
            /// Record size in bytes: 6 for the SNID, then the type byte and the reserved byte.
            /// </summary>
            public static readonly int Length = 8;
            public string Name;

            public AreaStruct(ConfigObject.SNID sn_id, byte areaT, string name)
            {
                snid = sn_id;
                areaType = areaT;
                Name = name;
            }

            public AreaStruct(byte[] data, int offset)
            {
                snid = new ConfigObject.SNID(data, offset);
                areaType = data[offset + 6];
                rzrv = data[offset + 6 + 1];
                Name = "";
            }

            public override string ToString()
            {
                // Entries without a name, which includes every parsed entry, are shown with their
                // ID in hexadecimal.
                return string.IsNullOrEmpty(Name) ? "Область из файла списка: " + snid.ID.ToString("x") : Name;
            }
        }
    }
}
