/*
 * Holds one access level both as a device byte image and as editable fields. The Data setter
 * parses bytes into ID, IsDeny and Areas, and the Data getter builds a new array from those
 * fields, so changes to the properties are what gets written back. FullId maps the level to its
 * device file number by Version. GetDataLength finds where a level's bytes end inside a larger
 * buffer.
 */
using System;
using System.Collections.Generic;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Уровень доступа (файлы 0x6000-0x60FF, версия 4: 0x9000-0x9FFF): [номер][флаги: бит 0 - запрет][количество областей][области по 3 байта]
    /// </summary>
    public class AccessLevel : Object
    {
        public const int DATALENGTH = 3;
        public const ushort FIRST_ID_V4 = 0x9000;

        /// <summary>
        /// Область уровня доступа: [ID области u16][номер временной зоны, 0 - всегда]
        /// </summary>
        public class AreaAccess
        {
            public const int DATALENGTH = 3;

            public ushort AreaID { get; set; }
            public byte TimeZone { get; set; }
        }

        public AccessLevel()
        {
        }

        public AccessLevel(byte[] data)
        {
            Data = data;
        }

        public AccessLevel(byte id)
        {
            ID = id;
            Name = "Уровень доступа " + id;
        }

        public AccessLevel(ushort version, byte id)
            : this(id)
        {
            Version = version;
        }

        public ushort Version { get; set; }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        protected override void SetDefaultProperties()
        {
            Areas = new List<AreaAccess>();
        }

        public byte ID { get; set; }

        public ushort FullId
        {
            // Version 4 and above uses the 0x9000 range and lower versions use the
            // ID_FIRST_ACCESSLEVEL range; only the low byte comes from ID, e.g. version 4 with ID
            // 5 gives 0x9005.
            get { return (ushort)((Version >= 4 ? FIRST_ID_V4 : (ushort)FILEIDS.ID_FIRST_ACCESSLEVEL) | ID); }
        }

        public bool IsDeny { get; set; }

        public List<AreaAccess> Areas { get; set; }

        /// <summary>
        /// Длина данных уровня доступа, записанных с позиции index
        /// </summary>
        public static int GetDataLength(byte[] data, int index)
        {
            // The byte at index + 2 holds the area count, so a count of 2 gives 3 + 2 * 3 = 9
            // bytes.
            return DATALENGTH + data[index + 2] * AreaAccess.DATALENGTH;
        }

        /// <summary>
        /// Данные собираются из номера, флагов и списка областей
        /// </summary>
        public override byte[] Data
        {
            get
            {
                byte[] res = new byte[DATALENGTH + Areas.Count * AreaAccess.DATALENGTH];
                res[0] = ID;
                // Only bit 0 is set, so byte 1 is 1 for a denying level and 0 otherwise.
                res[1] = SetBit(0, 0, IsDeny);
                res[2] = (byte)Areas.Count;
                for (int i = 0; i < Areas.Count; i++)
                {
                    // Area IDs are written in BitConverter byte order, the same order the setter
                    // reads them back with.
                    BitConverter.GetBytes(Areas[i].AreaID).CopyTo(res, DATALENGTH + i * AreaAccess.DATALENGTH);
                    res[DATALENGTH + i * AreaAccess.DATALENGTH + 2] = Areas[i].TimeZone;
                }
                return res;
            }
            set
            {
                ID = value[0];
                IsDeny = GetBit(value[1], 0);
                Areas = new List<AreaAccess>();
                // An area is read only while its whole 3-byte entry fits, so a truncated tail is
                // dropped rather than read past the end. For example, 5,1,2,16,0,3,32,0,0 gives ID
                // 5, deny, area 16 with zone 3 and area 32 with zone 0 on a little-endian machine.
                for (int i = 0; value.Length >= DATALENGTH && i < value[2] && DATALENGTH + (i + 1) * AreaAccess.DATALENGTH <= value.Length; i++)
                    Areas.Add(new AreaAccess { AreaID = BitConverter.ToUInt16(value, DATALENGTH + i * AreaAccess.DATALENGTH), TimeZone = value[DATALENGTH + i * AreaAccess.DATALENGTH + 2] });
            }
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
