/*
 * Holds the configuration record of one area as a raw byte buffer inherited from the base
 * configuration object. Each setting is exposed as a typed property that reads or writes fixed
 * offsets in Data. Before Version 4 the record is identified by an SNID and the settings take 16
 * bytes, with the flags in byte 14. From Version 4 on the identifier is an NDID and the reported
 * size is 14 bytes, but the compact field offsets, with the flags in byte 0, apply only at exactly
 * Version 4. Every property branches on Version at each access, so the version must be set before
 * properties are used.
 */
using System;
using System.Linq;
using System.Text;

namespace RubiconSrv.Data
{
    // Область
    public class Area : RubiconConfigObject
    {
        /// <summary>
        /// Byte lengths of the settings block. The 14-byte size is reported from Version 4 on, and
        /// the 16-byte size for earlier versions, which include the flag byte at offset 14.
        /// </summary>
        public static readonly int DATALENGTHV4 = 14;
        public static readonly int DATALENGTH = 16;
        /// <summary>
        /// Range of area identifiers. GetAreaSNID produces values of this form by setting 0x4000 on
        /// the area number.
        /// </summary>
        public static readonly ushort FirstID = 0x4001;
        public static readonly ushort LastID = 0x4FFF;

        /// <summary>
        /// Wraps an existing record. The identifier is parsed from the start of data, as an SNID
        /// before Version 4 and as an NDID from 4 on, so the constructor fills only one of the two
        /// identifier fields.
        /// </summary>
        public Area(ushort version, byte[] data)
            : base(data)
        {
            Version = version;
            NameEditable = "";
            if(version < 4)
                m_ObjSNID = new SNID(data, 0);
            else
                m_ObjNDID = new NDID(data, 0);
        }

        /// <summary>
        /// Creates a new area with default settings. SetDefaultProperties creates the identifier
        /// object that AreaID then writes into, so that call must stay before the assignment.
        /// </summary>
        public Area(ushort version, ushort areaID)
            : base(version)
        {
            SetDefaultProperties(version);
            AreaID = areaID;
            NameEditable = "";
        }

        #region Работа с данными

        protected override int DataLength
        {
            get
            {
                if (Version < 4)
                    return DATALENGTH;
                else
                return DATALENGTHV4;
            }
        }
        /// <summary>
        /// Resets the identifier to zero and fills in the defaults, branching on the Version
        /// property rather than on the version argument. Ticks_Wait_Sbros defaults to 45 only at
        /// Version 1 and to 2 otherwise.
        /// </summary>
        protected override void SetDefaultProperties(ushort version)
        {
            if(Version < 4)
                m_ObjSNID = new SNID(0u, 0);
            else
            m_ObjNDID = new NDID(0, 0);
            Firea_For_FireMode = 2;
            Time_For_AutoRestore = 0;
            if (Version == 1)
                Ticks_Wait_Sbros = 45;
            else
                Ticks_Wait_Sbros = 2;
            Extinguishing_delay = 30;
            Disarm_delay = 40;
            Arm_delay = 0;
            Off_sirens_time = 7200;
        }

        #endregion
        protected override CONFIGTYPE ConfigType
        {
            get
            {
                return CONFIGTYPE.CONFIGTYPE_ZONE;
            }
        }

        public static Usecase UCase
        {
            get
            {
                return Usecase.ID_USECASE_AREA;
            }
        }


        /// <summary>
        /// Reads or writes the ID of whichever identifier the version selects. From Version 4 on
        /// the constructors do not create the SNID, so the branch must match the one used to create
        /// the identifier.
        /// </summary>
        public ushort AreaID
        {
            get
            {
                if(Version < 4)
                    return m_ObjSNID.ID;
                else
                    return m_ObjNDID.ID;
            }
            set
            {
                if (Version < 4)
                    m_ObjSNID.ID = value;
                else
                    m_ObjNDID.ID = value;
            }
        }

        /// <summary>
        /// True from Version 4 on, when the area is identified by an NDID instead of an SNID.
        /// </summary>
        public bool WithoutSnid
        {
            get
            {
                return Version >= 4;
            }
        }
        public bool WithSnid
        {
            get
            {
                return !WithoutSnid;
            }
        }

        SNID m_ObjSNID;
        NDID m_ObjNDID;

        /// <summary>
        /// Assignments whose Data is null are ignored and the current identifier is kept; ObjNDID
        /// below behaves the same way.
        /// </summary>
        public override SNID ObjSNID
        {
            get
            {
                return m_ObjSNID;
            }
            set
            {
                if (value.Data != null)
                    m_ObjSNID = value;
            }
        }
        public override NDID ObjNDID
        {
            get
            {
                return m_ObjNDID;
            }
            set
            {
                if (value.Data != null)
                    m_ObjNDID = value;
            }
        }

        /// <summary>
        /// Read-only display name that gives exactly the ToString text, including the number prefix
        /// when one applies.
        /// </summary>
        public string Name
        {
            get
            {
                return ToString();
            }
        }

        string m_Name;
        /// <summary>
        /// Editable name with a placeholder. An empty stored name reads back as "область", and
        /// writing that placeholder stores an empty name, so ToString keeps producing the numbered
        /// default instead of treating the placeholder as a real name.
        /// </summary>
        public string NameEditable
        {
            get
            {
                if (!string.IsNullOrEmpty(m_Name))
                    return m_Name;

                return "область";
            }
            set
            {
                if (value == "область")
                    m_Name = "";
                else
                    m_Name = value;
            }
        }

        public bool EnableNumbers;

        /// <summary>
        /// Builds an SNID from the hardware's complex ID and the area number tagged with 0x4000;
        /// for areaID 5 the second part becomes 0x4005.
        /// </summary>
        public static SNID GetAreaSNID(ushort areaID, HARDWARETYPE hwType, ushort hwSN)
        {
            return new SNID(new HardwareID(hwType, hwSN).ComplexID, (ushort)(0x4000 | areaID));
        }


        /// <summary>
        /// Uses the low 12 bits of AreaID as the number, so ID 0x4005 shows as 5. With a stored
        /// name the result is the name alone, or "5." plus the name when EnableNumbers is set.
        /// Without a name it is "5.область" whatever EnableNumbers is.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(m_Name))
                if (EnableNumbers)
                    return (AreaID & 0xFFF).ToString() + "." + m_Name;
                else
                return m_Name;
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.Append((ushort)(AreaID & 0xFFF));
                sb.Append(".область");
                return sb.ToString();
            }
        }
        #region Data

        #region Тушение
        /// <summary>
        /// At Version 4 this value is the low nibble of byte 2 and the high nibble is preserved.
        /// Other versions store a full 16-bit value at offset 0.
        /// </summary>
        public ushort Firea_For_FireMode
        {
            get
            {
                if (Version == 4)
                    return (ushort)(Data[2] & 0x0F);
                return BitConverter.ToUInt16(Data, 0);
            }
            set
            {
                if (Version == 4)
                {
                    // The nibble holds at most 15, so a larger value is clamped instead of
                    // spilling into the high nibble: 20 is stored as 15.
                    if (value > 0x0F) value = 0x0F;
                    this.Data[2] &= 0xF0;
                    this.Data[2] |= (byte)value;
                }
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 0);

            }
        }//2

        /// <summary>
        /// Version 4 keeps this value at offset 4, other versions at offset 2.
        /// </summary>
        public ushort Time_For_AutoRestore
        {
            get
            {
                if (Version == 4)
                    return BitConverter.ToUInt16(Data, 4);
                return BitConverter.ToUInt16(Data, 2);
            }
            set
            {
                if (Version == 4)
                    BitConverter.GetBytes(value).CopyTo(Data, 4);
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 2);

            }
        }// 0

        /// <summary>
        /// Version 4 keeps a single byte at offset 3 and clamps writes to 255, so 300 is stored as
        /// 255. Other versions use a 16-bit value at offset 4, which is the Time_For_AutoRestore
        /// slot in the Version 4 layout.
        /// </summary>
        public ushort Ticks_Wait_Sbros
        {
            get
            {
                if (Version == 4)
                    return Data[3];
                return BitConverter.ToUInt16(Data, 4);
            }
            set
            {
                if (Version == 4)
                    if (value > 0xff)
                        Data[3] = 0xff;
                    else Data[3] = (byte)value; 
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 4);

            }
        }// 45, (v4: 2)
        /// <summary>
        /// Offset 6 in both layouts, so the branch does not change where the value goes.
        /// </summary>
        public ushort Extinguishing_delay
        {
            get
            {
                if (Version == 4)
                    return BitConverter.ToUInt16(Data, 6);
                return BitConverter.ToUInt16(Data, 6);
            }
            set
            {
                // Writes below 30 are raised to 30, so 10 is stored as 30. Reads return whatever
                // the buffer holds.
                if (value < 30)
                    value = 30;
                if (Version == 4)
                    BitConverter.GetBytes(value).CopyTo(Data, 6);
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 6);
            }
        }// 30
        #endregion

        #region Задержки
        /// <summary>
        /// Disarm_delay, Arm_delay and Off_sirens_time use the same offsets in every layout.
        /// </summary>
        public ushort Disarm_delay
        {
            get
            {
                if (Version == 4)
                    return BitConverter.ToUInt16(Data, 8);

                return BitConverter.ToUInt16(Data, 8);
            }
            set
            {
                if (Version == 4)
                    BitConverter.GetBytes(value).CopyTo(Data, 8);
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 8);
            }
        }// 40; //8
        public ushort Arm_delay
        {
            get
            {
                if (Version == 4)
                    return BitConverter.ToUInt16(Data, 10);
                return BitConverter.ToUInt16(Data, 10);
            }
            set
            {
                if (Version == 4)
                    BitConverter.GetBytes(value).CopyTo(Data, 10);
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 10);
            }
        }// 0; //10
        public ushort Off_sirens_time
        {
            get
            {
                if (Version == 4)
                    return BitConverter.ToUInt16(Data, 12);
                return BitConverter.ToUInt16(Data, 12);
            }
            set
            {
                if (Version == 4)
                    BitConverter.GetBytes(value).CopyTo(Data, 12);
                else
                    BitConverter.GetBytes(value).CopyTo(Data, 12);
            }
        }// 7200; //12
        #endregion

        #region Флаг
        /// <summary>
        /// Each flag property maps to one bit of a single byte: byte 0 at Version 4, byte 14
        /// otherwise.
        /// </summary>
        public bool Arming_from_local_mscreen
        {
            get
            {
                if (Version == 4)
                    return GetBit(Data[0], 0);
                // A pre-4 buffer shorter than 16 bytes has no flag byte, so reads report false and
                // writes are dropped instead of indexing past the end.
                if (Data.Length < DataLength)
                    return false;
                return GetBit(Data[14], 0);
            }
            set
            {
                if (Version == 4)
                    Data[0] = SetBit(Data[0], 0, value);
                else
                {
                    if (Data.Length < DataLength)
                        return;
                    Data[14] = SetBit(Data[14], 0, value);
                }
            }
        }
        public bool Disarming_from_local_mscreen
        {
            get
            {
                if (Version == 4)
                    return GetBit(Data[0], 1);
                if (Data.Length < DataLength)
                    return false;
                return GetBit(Data[14], 1);
            }
            set
            {
                if (Version == 4)
                    Data[0] = SetBit(Data[0], 1, value);
                else
                {
                    if (Data.Length < DataLength)
                        return;
                    Data[14] = SetBit(Data[14], 1, value);
                }
            }
        }
        public bool Block_local_console_after_arming
        {
            get
            {
                if (Version == 4)
                    return GetBit(Data[0], 2);
                if (Data.Length < DataLength)
                    return false;
                return GetBit(Data[14], 2);
            }
            set
            {
                if (Version == 4)
                    Data[0] = SetBit(Data[0], 2, value);
                else
                {
                    if (Data.Length < DataLength)
                        return;
                    Data[14] = SetBit(Data[14], 2, value);
                }
            }
        }
        public bool Disarm_delayed_throug_authorization
        {
            get
            {
                if (Version == 4)
                    return GetBit(Data[0], 3);
                if (Data.Length < DataLength)
                    return false;
                return GetBit(Data[14], 3);
            }
            set
            {
                if (Version == 4)
                    Data[0] = SetBit(Data[0], 3, value);
                else
                {
                    if (Data.Length < DataLength)
                        return;
                    Data[14] = SetBit(Data[14], 3, value);
                }
            }
        }
        public bool Reapir_if_unsuccess_restore
        {
            get
            {
                if (Version == 4)
                    return GetBit(Data[0], 4);
                if (Data.Length < DataLength)
                    return false;
                return GetBit(Data[14], 4);
            }
            set
            {
                if (Version == 4)
                    Data[0] = SetBit(Data[0], 4, value);
                else
                {
                    if (Data.Length < DataLength)
                        return;
                    Data[14] = SetBit(Data[14], 4, value);
                }
            }
        }
        /// <summary>
        /// Present only in the Version 4 layout, as bit 5 of byte 0. Other versions read false and
        /// ignore writes.
        /// </summary>
        public bool Disabled
        {
            get
            {
                if (Version == 4)
                    return GetBit(Data[0], 5);

                return false;
            }
            set
            {
                if (Version == 4)
                    Data[0] = SetBit(Data[0], 5, value);
            }

        }
        #endregion

        #endregion
    }
}
