/*
 * Serializes one area together with its list of linked TCO entries into a data file, and parses
 * such a file back, using one byte layout for versions below 4 and another for version 4. The
 * byte[] constructor passes the raw file to RubiconLink.GetFileHeader and then decodes m_FileData
 * into Area and TCOs. Parsing therefore depends on that call having filled m_FileData and
 * m_FileVersion through the property setters; if it has not, m_FileData stays null and Area and
 * TCOs are left unset. Reading FileData goes the other way and rebuilds the bytes from Area and
 * TCOs on every read. FileID comes from Area.AreaID, so Area must be set before FileID or FileData
 * is read.
 */
using RubiconSrv.Links;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RubiconSrv.Data
{
    public class AreaFile : AbstractFile
    {
        /// <summary>
        /// An ID counts as an area only when it is strictly above FirstIndex and no higher than
        /// LastIndex (versions below 4) or LastIndexV4 (version 4); FirstIndex itself is excluded.
        /// </summary>
        public const ushort FirstIndex = 0x4000;
        public const ushort LastIndex = 0x4FFF;
        public const ushort LastIndexV4 = 0x5FFF;
        /// <summary>
        /// In version 4 the file starts with a 14-byte area header followed by a 2-byte TCO count,
        /// and each TCO takes one 8-byte node.
        /// </summary>
        public const int HeaderSizeV4 = 14;
        public const int NodeSizeV4 = 8;

        private FILETYPE m_FileType;
        private byte[] m_FileData;
        private ushort m_FileID;
        /// <summary>
        /// The area constructor sets this to FirstIndex; parsing leaves it to whatever the header
        /// setter writes.
        /// </summary>
        private ushort m_FileHID;
        private ushort m_FileDataSize;
        /// <summary>
        /// Starts at 3, so the pre-4 layout is used until the header or an Area supplies another
        /// version.
        /// </summary>
        private ushort m_FileVersion = 3;

        /// <summary>
        /// Used when writing. The version is copied from the area so that GetDataByFields picks the
        /// layout that matches it; FileDataSize is not computed here.
        /// </summary>
        public AreaFile(Area area, List<TCO> tcos)
        {
            m_FileHID = FirstIndex;
            m_FileVersion = area.Version;
            Area = area;
            TCOs = tcos;
        }

        public AreaFile(byte[] data)
        {
            GetFieldByData(data);
        }

        public Area Area { get; set; }
        public List<TCO> TCOs { get; private set; }


        public override FILETYPE FileType
        {
            get
            {
                return FILETYPE.FILE_TYPE_DATA;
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
                // The setter only stores m_FileID, which parsing later uses as the area's ID; this
                // getter ignores it.
                return (FILEIDS)Area.AreaID;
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
                return m_FileHID;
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

        public override byte[] FileData
        {
            get
            {
                // The bytes are rebuilt from the current fields on each read, so the value set
                // through the setter is never returned here.
                return GetDataByFields();
            }
            set
            {
                m_FileData = value;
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

        private void GetFieldByData(byte[] fileData)
        {
            if (fileData == null)
            {
                return;
            }

            RubiconLink.GetFileHeader(this, fileData);

            if (m_FileVersion < 4)
            {
                // Pre-4 layout: a u16 end offset of the area block (counting these 2 bytes), a
                // name-length byte with the name, the area data, a u16 TCO count, a table of u16
                // absolute offsets, and then one record per TCO made of a length-prefixed name and
                // 12 data bytes.
                byte[] data = m_FileData;
                if (data == null || data.Length < 3)
                {
                    return;
                }

                // Получение сырых данных по адресам смещения
                ushort areaDataLength = BitConverter.ToUInt16(data, 0);
                byte namelength = data[2];
                // For example, a 2-byte name gives offset 5; if the first field reads 17, the area
                // data is bytes 5..16, the TCO count sits at 17..18 and the offset table starts at
                // 19.
                ushort offset = (ushort)(2 + namelength + 1);
                // Rejects an end offset that falls inside the name, or one that leaves no room for
                // the 2-byte count after it.
                if (areaDataLength < offset || areaDataLength + 2 > data.Length)
                {
                    return;
                }

                byte[] areaData = new byte[areaDataLength - offset];
                Array.Copy(data, offset, areaData, 0, areaDataLength - offset);     // Массив данных области

                Area = new Area(m_FileVersion, areaData);
                Area.ObjSNID = new ConfigObject.SNID(0, m_FileID);
                Area.NameEditable = RubiconConfigObject.GetName(data, 2);

                ushort tcoAmount = BitConverter.ToUInt16(data, areaDataLength);
                // Moves past the count so that areaDataLength now points at the first entry of the
                // offset table.
                areaDataLength += 2;
                TCOs = new List<TCO>();
                for (int i = 0; i < tcoAmount; i++)
                {
                    int offsetPos = areaDataLength + i * 2;
                    if (offsetPos + 2 > data.Length)
                    {
                        break;
                    }

                    ushort tcoOffset = BitConverter.ToUInt16(data, offsetPos);
                    // Each table entry is an absolute position in data, not one relative to the
                    // table.
                    if (tcoOffset >= data.Length)
                    {
                        break;
                    }

                    namelength = data[tcoOffset];
                    // Requires that the length byte, the name and the full 12-byte record fit, and
                    // stops the list at the first truncated entry.
                    if (tcoOffset + 1 + namelength + 12 > data.Length)
                    {
                        break;
                    }

                    tcoOffset++;
                    string name = "";
                    if (namelength > 0)
                    {
                        name = RubiconConfigObject.GetName(data, tcoOffset, namelength);
                    }

                    tcoOffset += namelength;

                    // The SNID at the start of the record decides which kind of TCO the record
                    // becomes.
                    ConfigObject.SNID snid = new ConfigObject.SNID(data, tcoOffset);

                    if (snid.ID > FirstIndex && snid.ID <= LastIndex)
                    {
                        // Only the first 8 of the 12 record bytes are copied, so the last 4 bytes
                        // of the link data stay zero.
                        int adlen = 4;
                        byte[] localdata = new byte[AreaLink.DATALENGTH];
                        Array.Clear(localdata, 0, AreaLink.DATALENGTH);
                        Array.Copy(data, tcoOffset, localdata, 0, localdata.Length - adlen);
                        TCOs.Add(new AreaLink(new Area(m_FileVersion, localdata) { NameEditable = name }, localdata) { m_PcName = name });
                    }
                    else if (snid.ID >= 0x3001 && snid.ID <= 0x37FF)
                    {
                        byte[] localdata = new byte[12];
                        Array.Copy(data, tcoOffset, localdata, 0, localdata.Length);
                        TCOs.Add(new ScriptLink(m_FileVersion, localdata, name) { m_PcName = name });
                    }
                    else if (snid.ID == 0x1700)
                    {
                        byte[] localdata = new byte[12];
                        Array.Copy(data, tcoOffset, localdata, 0, localdata.Length);
                        TCOs.Add(new TCO(m_FileVersion, localdata, name) { TCOType = TCO.TCOTYPE.SYS_INPUT });
                    }
                    else
                    {
                        byte[] localdata = new byte[12];
                        Array.Copy(data, tcoOffset, localdata, 0, localdata.Length);
                        TCOs.Add(new TCO(m_FileVersion, localdata, name));
                    }
                }
            }
            else if (m_FileVersion == 4) // версия 4
            {
                #region версия 4
                // Version 4 layout: a 14-byte area header, a u16 little-endian TCO count, count ×
                // 8-byte nodes, and then nul-terminated names, the area's first and then one per
                // TCO in the same order as the nodes. For example, a count of 2 puts the nodes at
                // 16..31 and the names from 32.
                byte[] data = m_FileData;
                if (data == null || data.Length < HeaderSizeV4 + 2)
                {
                    return;
                }

                int tcoAmount = data[HeaderSizeV4] + (data[HeaderSizeV4 + 1] << 8); // tcoCount

                int dataOffset = HeaderSizeV4 + 2;
                int curPos = HeaderSizeV4 + 2 + NodeSizeV4 * tcoAmount;
                // The node table lies entirely before curPos, so once this check passes every node
                // read below is in range; a file with no names region yields no Area.
                if (curPos >= data.Length)
                {
                    return;
                }

                string areaName = RubiconConfigObject.GetNillTerminatedString(data, curPos);
                curPos += areaName.Length + 1;

                byte[] areaData = new byte[HeaderSizeV4];
                Array.Copy(data, areaData, HeaderSizeV4);     // Массив данных области

                Area = new Area(m_FileVersion, areaData);
                Area.ObjNDID = new ConfigObject.NDID(0, m_FileID);
                Area.NameEditable = areaName;

                TCOs = new List<TCO>();
                for (int i = 0; i < tcoAmount; i++)
                {
                    // If the names run out, the list ends early, and TCOs can hold fewer entries
                    // than the stored count.
                    if (curPos >= data.Length)
                    {
                        break;
                    }

                    string tcoName = RubiconConfigObject.GetNillTerminatedString(data, curPos);
                    curPos += tcoName.Length + 1;

                    ConfigObject.NDID tco_ndid = new ConfigObject.NDID(data, dataOffset);
                    byte[] localdata = new byte[8];
                    Array.Copy(data, dataOffset, localdata, 0, localdata.Length);

                    // In this version area link IDs extend up to 0x5FFF.
                    if (tco_ndid.ID > FirstIndex && tco_ndid.ID <= LastIndexV4)
                    {
                        Area area = new Area(m_FileVersion, localdata) { NameEditable = tcoName };
                        TCOs.Add(new AreaLink(area, localdata));
                    }
                    else if (tco_ndid.ID >= 0x3001 && tco_ndid.ID <= 0x37FF)
                    {
                        TCOs.Add(new ScriptLink(m_FileVersion, localdata, "") { NameEditable = tcoName });
                    }
                    else if (tco_ndid.ID == 0x1700)
                    {
                        TCOs.Add(new TCO(m_FileVersion, localdata) { TCOType = TCO.TCOTYPE.SYS_INPUT, NameEditable = tcoName });
                    }
                    else
                    {
                        TCOs.Add(new TCO(m_FileVersion, localdata) { NameEditable = tcoName });
                    }

                    // Node bytes and names are walked in parallel: dataOffset moves through the
                    // node table while curPos moves through the names.
                    dataOffset += 8;
                }
                #endregion
            }
        }

        /// <summary>
        /// Собирает данные файла из полей области и ТСО
        /// </summary>
        /// <returns></returns>
        private byte[] GetDataByFields()
        {
            #region версия 3
            if (m_FileVersion < 4)
            {
                // Writes the pre-4 layout that GetFieldByData reads; the reader expects the output
                // of SetName(…, true) to begin with its length byte.
                List<byte> data = new List<byte>();

                byte[] areaname = RubiconConfigObject.SetName(Area.NameEditable, true);
                data.AddRange(areaname);

                byte[] areadata = new byte[Area.Data.Length];
                Array.Copy(Area.Data, 0, areadata, 0, areadata.Length);
                data.AddRange(areadata);

                // The prefix counts itself, so it gives the position of the TCO count. For
                // example, 3 name bytes and 12 area bytes make 15 bytes, and the prefix is 17.
                data.InsertRange(0, BitConverter.GetBytes((ushort)(data.Count + 2)));
                data.AddRange(BitConverter.GetBytes((ushort)TCOs.Count));

                byte[] offsets = new byte[TCOs.Count * 2];

                // The offset table is inserted at position i only after all records are appended,
                // so each offset adds offsets.Length to account for the later shift. For example,
                // with data.Count 19 and two TCOs, the table is 4 bytes and the first record lands
                // at 23.
                int i = data.Count;
                int j = 0;
                foreach (TCO tco in TCOs)
                {
                    BitConverter.GetBytes((ushort)(data.Count + offsets.Length)).CopyTo(offsets, j * 2);
                    j++;

                    // Version 3 records take their name from m_PcName, not from NameEditable.
                    data.AddRange(RubiconConfigObject.SetName(tco.m_PcName, true));
                    data.AddRange(tco.Data);
                }

                data.InsertRange(i, offsets);

                return data.ToArray();
            }
            #endregion
            #region версия 4
            else if (m_FileVersion == 4) // версия 4
            {
                // Area.Data must hold at least 14 bytes and each tco.Data at least 8, or
                // Array.Copy throws. All names are collected in nameData and appended after the
                // node table.
                List<byte> data = new List<byte>();

                List<byte> nameData = new List<byte>();

                // области
                byte[] areadata = new byte[HeaderSizeV4];
                Array.Copy(Area.Data, 0, areadata, 0, areadata.Length);
                data.AddRange(areadata);

                data.AddRange(BitConverter.GetBytes((ushort)TCOs.Count));

                // Имя области
                if (Area.NameEditable != "")
                {
                    byte[] option_name = RubiconConfigObject.SetName(Area.NameEditable, false);
                    nameData.AddRange(option_name);
                }

                // An empty name is written as only its terminator, so names stay aligned with the
                // nodes when the file is read back.
                nameData.Add(0);

                // Тсо
                foreach (TCO tco in TCOs)
                {
                    byte[] tcodata = new byte[8];
                    Array.Copy(tco.Data, 0, tcodata, 0, tcodata.Length);
                    data.AddRange(tcodata);

                    // Имя тсо
                    if (tco.NameEditable != "")
                    {
                        byte[] tco_data = RubiconConfigObject.SetName(tco.NameEditable, false);
                        nameData.AddRange(tco_data);
                    }

                    nameData.Add(0);
                }

                data.AddRange(nameData);
                return data.ToArray();
            }
            #endregion
            // Any version above 4 produces an empty byte array.
            return new byte[0];
        }

        public override string Description
        {
            get
            {
                return "Область: " + Area.Name;
            }
        }

    }
}
