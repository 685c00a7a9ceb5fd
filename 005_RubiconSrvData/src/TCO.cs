/*
 * Models one configuration object as a fixed-length byte record whose layout depends on Version.
 * Below 4 the record starts with an SNID and keeps a 16-bit usecase at offset 6. From 4 on it
 * starts with an NDID and packs the usecase and a disabled flag into byte 4. Constructors set
 * Version first, then either take a type and pick a default usecase, or take raw bytes and recover
 * the type from the stored usecase and ID through GetTypeByUsecase. SetDefaultUsecase runs again
 * when sisAddr is set or when ID first leaves zero, but it writes only while the usecase is still
 * undefined. Static helpers pack and unpack analog IDs (line in the top nibble, address in bits
 * 4–11, logical device in the low nibble), classify IDs and list allowed usecases, and
 * GetFirstName, LastName and ToString build display names from the same ID ranges.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RubiconSrv.Links;
using static RubiconSrv.Data.RkLadoga;

namespace RubiconSrv.Data
{
    public class TCO : RubiconConfigObject
    {
        /// <summary>
        /// Every constructor copies WithoutSnid into it, so it starts true for Version 4 and above.
        /// </summary>
        private bool m_ShowDescription = false;
        /// <summary>
        /// Size of the usecase parameter block for Version below 4: bytes 8 to 11 of the 12-byte
        /// record, read and written by AdditionParams.
        /// </summary>
        public const int USECASEPARAM_LENGTH = 4;
        /// <summary>
        /// Parameter block size from Version 4 on: bytes 5 to 7 of the 8-byte record, right after
        /// the usecase byte.
        /// </summary>
        public const int USECASEPARAM_LENGTH_V4 = 3;

        /// <summary>
        /// Record size for every Version except 4; the value 12 is also used as the shift that
        /// isolates the top nibble of a 16-bit ID in the address helpers, IsType and GetFirstName.
        /// </summary>
        public const int DATALENGTH = 12;                    
        /// <summary>
        /// Record size returned by DataLength only when Version is exactly 4.
        /// </summary>
        public const int DATALENGTHV4 = 8;                    

        /// <summary>
        /// Kind of object; it is not kept in the record bytes but recovered from the usecase and ID
        /// by GetTypeByUsecase, and it drives both the default usecase and the allowed usecase
        /// list.
        /// </summary>
        public enum TCOTYPE
        {
            UNDEFINED = 0,
            SYS_OUTPUT=1,
            SYS_INPUT=2,
            SYS_BISINDICATOR=3,
            SYS_AP=4,
            READER=5,
            ADDR_OUTPUT=6,
            ADDR_INPUT=7,
            TCO_SCRIPT = 8,
            /// <summary>
            /// Implicit values continue from TCO_SCRIPT, so RIELTA_INPUT is 9, RIELTA_OUTPUT 10 and
            /// AREA_LINK 11.
            /// </summary>
            RIELTA_INPUT,
            RIELTA_OUTPUT,
            AREA_LINK
        }

        /// <summary>
        /// Values match what addrGetLineNumber returns for the two analog ID ranges: top nibble 0xA
        /// gives 1 and 0xB gives 2.
        /// </summary>
        public enum line : byte
        {
            I = 1,
            II = 2
        }

        /// <summary>
        /// Version is assigned first because WithoutSnid, ID and the Usecase accessors choose their
        /// byte layout from it. TCOType is assigned before SetDefaultUsecase because that method
        /// switches on it.
        /// </summary>
        public TCO(UInt16 version,TCOTYPE type)
        {
            Version = version;
            TCOType = type;
            SetDefaultUsecase();
            ShowDescription = WithoutSnid;
        }

        /// <summary>
        /// Leaves the type undefined and picks no usecase. If sisAddr is set later, or ID gets its
        /// first nonzero value, SetDefaultUsecase runs. Its type switch has no UNDEFINED case, so
        /// only the sisAddr switch can then choose a usecase.
        /// </summary>
        public TCO(UInt16 version)
        {
            Version = version;
            TCOType = TCOTYPE.UNDEFINED;
            ShowDescription = WithoutSnid;
        }

        /// <summary>
        /// Builds the object from a stored record. The base constructor gets the bytes, then
        /// Version is set so that the usecase and ID are read in the right layout, and the type is
        /// recovered from them; no default usecase is applied.
        /// </summary>
        public TCO(UInt16 version , byte[] data)
            : base(data)
        {
            Version = version;
            TCOType = GetTypeByUsecase(Usecase, ID);
            ShowDescription = WithoutSnid;
        }

        /// <summary>
        /// Same as the two-argument record constructor, and also keeps a name that ToString appends
        /// in parentheses.
        /// </summary>
        public TCO(UInt16 version, byte[] data, String name)
            : base(data)
        {
            Version = version;
            TCOType = GetTypeByUsecase(Usecase, ID);
            ShowDescription = WithoutSnid;
            m_PcName = name;
        }

        protected override CONFIGTYPE ConfigType
        {
            get { return CONFIGTYPE.CONFIGTYPE_TCO; }
        }

        /// <summary>
        /// Fills in a usecase in three stages. First it chooses by TCOType for non-analog IDs or
        /// when no sisAddr is set. Next a READER override applies. Last, a switch on sisAddr
        /// overwrites the earlier choice for the kinds it lists. For example, an ADDR_INPUT with ID
        /// 0x2705 and no sisAddr gets DIRECTION because (ID &gt;&gt; 8) == 0x27.
        /// </summary>
        private void SetDefaultUsecase()
        {
            // Once a usecase is stored, later ID or sisAddr changes leave it untouched.
            if (Usecase != Usecase.ID_USECASE_UNDEFINED) return;

            // The type-based choice is used when no sisAddr is set or when ID is outside the
            // analog range 0xA001–0xBFFF (0xB000 excluded).
            if (sisAddr == SIS_ADDR.SIS_ADDR_NONE || !isAddrAnalogTCO(ID))
            {
                switch (TCOType)
                {
                    case TCOTYPE.AREA_LINK:
                        Usecase = Usecase.ID_USECASE_AREA;
                        break;
                    case TCOTYPE.SYS_OUTPUT:
                    case TCOTYPE.ADDR_OUTPUT:
                    case TCOTYPE.TCO_SCRIPT:
                    case TCOTYPE.RIELTA_OUTPUT:
                        if (WithoutSnid)
                            Usecase = Usecase.ID_USECASE_OUTPUT_V4;
                        else
                            Usecase = Usecase.ID_USECASE_OUTPUT;
                        break;
                    case TCOTYPE.SYS_INPUT:
                    case TCOTYPE.ADDR_INPUT:
                    case TCOTYPE.RIELTA_INPUT:
                        // 0xA000 and 0xB000 are the two values isAddrAnalogTCO leaves out of the
                        // analog range, and they become hardware nodes. ID 0 leaves the usecase
                        // undefined, so the ID setter can choose one once a nonzero ID arrives.
                        if (ID == 0xA000 || ID == 0xB000)
                            Usecase = Usecase.ID_USECASE_HARDWARE_NODE;
                        else if (ID == 0)
                            break;
                        else if ((ID >> 8) == 0x27)                  
                            Usecase = Usecase.ID_USECASE_DIRECTION;
                        else if (TCOType == TCOTYPE.RIELTA_INPUT && RkDevice.GetRieltaType(ID) == RIELTA_TYPE.SIS_RIELTA_IPR_RK)
                            Usecase = Usecase.ID_USECASE_FIRE_RPI;
                        else if (TCOType == TCOTYPE.RIELTA_INPUT && RkDevice.GetRieltaType(ID) == RIELTA_TYPE.SIS_RIELTA_PD_RK)
                            Usecase = Usecase.ID_USECASE_FIRE_API;
                        else
                            Usecase = Usecase.ID_USECASE_ALARM_INPUT;
                        break;
                    case TCOTYPE.SYS_BISINDICATOR:
                        Usecase = Usecase.ID_USECASE_INDICATOR_STATUS;
                        break;
                    case TCOTYPE.READER:
                            Usecase = Usecase.ID_USECASE_READER;
                        break;
                    case TCOTYPE.SYS_AP:
                        Usecase = Usecase.ID_USECASE_ACCESSPOINT;
                        break;
                }
            }

            // Applies even when an analog sisAddr is set, so a reader keeps the READER usecase and
            // never reaches the sisAddr switch.
            if (TCOType == TCOTYPE.READER)
            {
                Usecase = Usecase.ID_USECASE_READER;
                return;
            }

            SIS_ADDR sis_addr;
            // For the sisAddr kinds listed, this overwrites the type-based choice; other kinds
            // keep it. Several cases split on the logical device in the low nibble of ID.
            switch (sis_addr = sisAddr)
            {
                case SIS_ADDR.SIS_ADDR_AR1: //'сц'
                    Usecase = Usecase.ID_USECASE_ALARM_INPUT;
                    break;
                case SIS_ADDR.SIS_ADDR_ADPI:
                    Usecase = Usecase.ID_USECASE_FIRE_API;
                    break;
                case SIS_ADDR.SIS_ADDR_MKZ:
                    Usecase = Usecase.ID_USECASE_HARDWARE_NODE;
                    break;
                case SIS_ADDR.SIS_ADDR_AVI:
                case SIS_ADDR.SIS_ADDR_AOPI:
                    Usecase = Usecase.ID_USECASE_ALARM_INPUT;
                    break;
                case SIS_ADDR.SIS_ADDR_A2DPI:
                    Usecase = Usecase.ID_USECASE_FIRE_API;
                    break;
                case SIS_ADDR.SIS_ADDR_A2RPI:
                    // ID 0 is skipped so that no usecase is chosen before the ID is known.
                    // Otherwise logical device 0 is a fire input and any other device is a
                    // hardware node.
                    if (ID == 0)
                        break;
                    byte log_dev = addrGetLogicalDevice(ID);
                    if (log_dev == 0)
                        Usecase = Usecase.ID_USECASE_FIRE_RPI;
                    else
                        Usecase = Usecase.ID_USECASE_HARDWARE_NODE;
                    break;
                case SIS_ADDR.SIS_ADDR_ARMINI:
                    Usecase = Usecase.ID_USECASE_ALARM_INPUT;
                    break;

                case SIS_ADDR.SIS_ADDR_A2ISM2: //[snid,20,:52 a2ism-2 (начиная с порта No...)]
                    // Logical devices 1 and 2 are outputs, in the 16-bit or Version 4 form; for
                    // example ID 0xA052 with Version 3 gives OUTPUT. Devices 0 and 3 are alarm
                    // inputs, and anything above 3 is a hardware node.
                    byte log_device2 = addrGetLogicalDevice(ID);
                    switch (log_device2)
                    {
                        case (0): Usecase = Usecase.ID_USECASE_ALARM_INPUT; break;
                        case (1): if (Version < 4) Usecase = Usecase.ID_USECASE_OUTPUT; else Usecase = Usecase.ID_USECASE_OUTPUT_V4; break;
                        case (2): if (Version < 4) Usecase = Usecase.ID_USECASE_OUTPUT; else Usecase = Usecase.ID_USECASE_OUTPUT_V4; break;
                        case (3): Usecase = Usecase.ID_USECASE_ALARM_INPUT; break;
                        default: Usecase = Usecase.ID_USECASE_HARDWARE_NODE; break;
                    }
                    break;

                case SIS_ADDR.SIS_ADDR_AR5://[snid,22,:50 ОПЕРАТОРА]
                    // Logical devices 5 and 6 are fire inputs, 11 is a hardware node, and all
                    // others are alarm inputs.
                    byte log_device3 = addrGetLogicalDevice(ID);
                    switch (log_device3)
                    {
                        case (5): 
                        case (6): Usecase = Usecase.ID_USECASE_FIRE_API; break;
                        case (11): Usecase = Usecase.ID_USECASE_HARDWARE_NODE; break;
                        default: Usecase = Usecase.ID_USECASE_ALARM_INPUT; break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_IRS:
                    Usecase = Usecase.ID_USECASE_ALARM_INPUT;
                    break;
                case SIS_ADDR.SIS_ADDR_OSZ: 
                    Usecase = Usecase.ID_USECASE_INDICATOR_STATUS;
                    break;
                case SIS_ADDR.SIS_ADDR_MPT:
                    // Logical device 0 is the node itself; every other device is an extinguishing
                    // output.
                    byte log_device4 = addrGetLogicalDevice(ID);
                    switch(log_device4)
                    {
                        case (0): Usecase = Usecase.ID_USECASE_HARDWARE_NODE; break;
                        default: Usecase = Usecase.ID_USECASE_OUT_EXTINGUISHING; break;
                    }
                    break;
                case SIS_ADDR.SIS_ADDR_AMK:
                    Usecase = Usecase.ID_USECASE_ALARM_INPUT;
                    break;
                case SIS_ADDR.SIS_ADDR_ATI:
                    Usecase = Usecase.ID_USECASE_FIRE_API;
                    break;
                case SIS_ADDR.SIS_ADDR_ISM220: //[snid,16,:53 - 53 a2ism-2 (с 1-го порта)]
                    // Unlike the A2ISM2 case, logical device 0 is the hardware node and only
                    // device 1 is an output; every other device is an alarm input.
                    byte log_device = addrGetLogicalDevice(ID);
                    switch (log_device)
                    {
                        case (0): Usecase = Usecase.ID_USECASE_HARDWARE_NODE; break;
                        case (1): 
                            if (WithoutSnid)
                                Usecase = Usecase.ID_USECASE_OUTPUT_V4;
                            else 
                                Usecase = Usecase.ID_USECASE_OUTPUT; 
                            break;
                        default: Usecase = Usecase.ID_USECASE_ALARM_INPUT;  break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only Version exactly 4 uses the 8-byte form; every other value, including versions above
        /// 4, reports 12.
        /// </summary>
        protected override int DataLength
        {
            get
            {
                if (Version == 4)
                    return DATALENGTHV4;
                return DATALENGTH;
            }
        }

        public bool ShowDescription
        {
            get { return m_ShowDescription; }
            set { m_ShowDescription = value; }
        }

        /// <summary>
        /// Always true, with no state behind it.
        /// </summary>
        public bool ShowNameTco
        {
            get { return true; }
        }

        public String PcNameTco
        {
            get { return m_PcName; }
        }

        /// <summary>
        /// Set in this class only by the name-taking constructor; when null or empty, ToString
        /// leaves out the parenthesised part.
        /// </summary>
        public String m_PcName;

        /// <summary>
        /// True for Version 4 and above, the layout that starts with an NDID instead of an SNID.
        /// </summary>
        public bool WithoutSnid
        {
            get { return Version > 3; }
        }

        /// <summary>
        /// Each get builds a new SNID over Data at offset 0 for Version below 4 and returns null
        /// from Version 4 on. The setter copies the given SNID's bytes to the start of Data, and
        /// sets are ignored from Version 4 on.
        /// </summary>
        public override ConfigObject.SNID ObjSNID
        {
            get
            {
                if (Version < 4)
                    return new SNID(Data, 0);
                return null;
            }
            set 
            { 
                if (Version < 4)
                    value.Data.CopyTo(Data, 0); 
            }
        }

        /// <summary>
        /// Mirror of ObjSNID for Version 4 and above: it returns null below 4, and sets are ignored
        /// there.
        /// </summary>
        public override ConfigObject.NDID ObjNDID
        {
            get
            {
                if (Version >= 4)
                    return new NDID(Data, 0);
                return null;
            }
            set
            {
                if (Version >= 4)
                    value.Data.CopyTo(Data, 0);
            }
        }

        /// <summary>
        /// Reads the ID from whichever header the version uses.
        /// </summary>
        public UInt16 ID
        {
            get
            {
                if (Version< 4)
                    return ObjSNID.ID;
                return ObjNDID.ID;
            }

            set
            {
                UInt16 old_id;
                if (Version < 4)
                {
                    old_id = ObjSNID.ID;
                    ObjSNID.ID = value;
                }
                else
                {
                    old_id = ObjNDID.ID;
                    ObjNDID.ID = value;
                }

                // Only the first change away from 0 runs the default choice again, because
                // SetDefaultUsecase leaves some usecases undefined while ID is 0. Later ID edits
                // keep the usecase already stored.
                if (old_id == 0 && value != old_id)
                    SetDefaultUsecase();
            }
        }

        /// <summary>
        /// Only meaningful for Version below 4, where the serial number lives in the SNID; it
        /// returns null otherwise, and sets are ignored.
        /// </summary>
        public HardwareID DeviceID
        {
            get
            {
                if (Version < 4)
                    return new HardwareID(ObjSNID.SerialNumber);
                return null;
            }
            set
            {
                if (Version < 4)
                    ObjSNID.SerialNumber = value.ComplexID;
            }
        }

        public UInt16 ND
        {
            get
            {
                if (Version >=4)
                    return ObjNDID.ND;
                // 0xffff stands for no ND, because the layout below Version 4 has none.
                return 0xffff;
            }
            set
            {
                if (Version >= 4)
                {
                    // Writes the value straight into the first two bytes of Data, in
                    // BitConverter's byte order, rather than through an NDID.
                    byte[] data = BitConverter.GetBytes(value);
                    Array.Copy(data, Data, 2);
                }
            }
        }

        public virtual List<Usecase> AllowUseCases
        {
            get
            {
                // Passes this object's version, type, ID and sisAddr to GetUsecaseByType, so the
                // list changes when any of them changes.
                return GetUsecaseByType(Version, TCOType ,ID, sisAddr);
            }
        }

        public SIS_ADDR sisAddr
        {
            get { return m_sisAddr; }
            set
            {
                m_sisAddr = value;
                // Every assignment runs SetDefaultUsecase again, which only has an effect while no
                // usecase is stored.
                SetDefaultUsecase();
            }

        }

        public virtual String NameEditable
        {
            set { m_Name = value; }
            get { 
                // Never returns null: a null or empty name reads as an empty string.
                if (String.IsNullOrEmpty(m_Name)) return "";
                return m_Name;
            }
        }

        private SIS_ADDR m_sisAddr;

        public virtual TCOTYPE TCOType
        {
            get;
            set;
        }

        protected String m_Name;
        public int Number;

        /// <summary>
        /// Bit 7 of byte 4 in the Version 4 layout; always false below Version 4, where sets are
        /// ignored.
        /// </summary>
        public bool Disabled
        {
            get 
            {
                if (Version < 4)
                    return false;
                return (Data[4] & 0x80) > 0; 
            }
            set
            {
                if (Version >= 4)
                    if (value)
                        Data[4] |= 0x80;
                    else
                        Data[4] &= 0x7f;
            }
        }

        /// <summary>
        /// Below Version 4 the usecase is a 16-bit value at offset 6. From Version 4 on only the
        /// low 7 bits of byte 4 hold it, so only values 0 to 0x7F are kept there.
        /// </summary>
        public Usecase Usecase
        {
            get
            {
                if (Version < 4)
                    return (Usecase)BitConverter.ToUInt16(Data, 6);
                int v = Data[4];
                v &= 0x7F;
                return (Usecase)((UInt16)v);
            }
            set
            {
                if (Version < 4)
                {
                    if (value != Usecase.ID_USECASE_UNDEFINED) //не пишем в snid! другая версия прошивки не прочитает
                    {
                        BitConverter.GetBytes((UInt16)value).CopyTo(Data, 6);
                    }
                }
                else
                {
                    // Disabled is read before byte 4 is overwritten, so bit 7 survives a usecase
                    // change.
                    byte v = (byte)(UInt16)value;
                    if (Disabled)
                        v |= 0x80;
                    Data[4] = v;
                } 
                 
            }
        }

        /// <summary>
        /// The getter returns a new array holding the stored parameter bytes, or all zeros if Data
        /// is shorter than the layout needs. The setter copies only the first 4 (or 3) bytes of a
        /// long enough array and ignores shorter ones.
        /// </summary>
        public byte[] AdditionParams
        {
            get
            {
                if (Version < 4)
                {
                    var data = new Byte[USECASEPARAM_LENGTH];
                    if (Data.Length > 11)
                    {
                        Array.Copy(Data, 8, data, 0, USECASEPARAM_LENGTH);
                    }
                    return data;
                }
                else
                {
                    var data = new Byte[USECASEPARAM_LENGTH_V4];
                    if (Data.Length > 7)
                    {
                        Array.Copy(Data, 5, data, 0, USECASEPARAM_LENGTH_V4);
                    }
                    return data;
                }
            }
            set
            {
                if (Version < 4)
                {
                    if (Data.Length > 11)
                    {
                        if (value.Length >= USECASEPARAM_LENGTH)
                            Array.Copy(value, 0, Data, 8, USECASEPARAM_LENGTH);
                    }
                }
                else
                {
                    if (Data.Length > 7)
                    {
                        if (value.Length >= USECASEPARAM_LENGTH_V4)
                            Array.Copy(value, 0, Data, 5, USECASEPARAM_LENGTH_V4);
                    }
                }
            }
        }

        /// <summary>
        /// A non-empty m_Name replaces the generated text entirely. Otherwise the result is the
        /// first name, then " / " and LastName, then the PC name in parentheses, each part only
        /// when non-empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (m_Name != null && m_Name != "")
                return m_Name;
            sb.Append(GetFirstName());
            if (LastName != null && LastName != "")
            {
                sb.Append(" / ");
                sb.Append(LastName);
            }
            if (m_PcName != null && m_PcName != "")
            {
                sb.Append(" (");
                sb.Append(m_PcName);
                sb.Append(")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Chooses a label from ID in order: analog IDs (by sisAddr), then IDs accepted by
        /// RkDevice.IsRiletaId, then the high byte of ID as a category prefix, and finally exact
        /// system IDs. Any number appended is taken from bits of ID or of the serial number.
        /// </summary>
        public virtual string GetFirstName()
        {
            StringBuilder sb = new StringBuilder();

            if (isAddrAnalogTCO(ID))
            {
                if (sisAddr == SIS_ADDR.SIS_ADDR_NONE)
                {
                    sb.Append("["); //тип
                    sb.Append(RubiconLink.ConvertTCOTypeToString(TCOType));
                    sb.Append("]");

                    if (addrGetLineNumber(ID) == (2))
                    {
                        sb.Append("(");
                        sb.Append("2");
                        sb.Append(")");
                    }
                    sb.Append(" ");

                    sb.Append(addrGetAddress(ID));  //адрес
                    sb.Append(".");
                    sb.Append(addrGetLogicalDevice(ID));
                    sb.Append(" ");
                }
                else if (TCOType == TCOTYPE.READER && sisAddr == SIS_ADDR.SIS_ADDR_AR5)
                {
                    // A reader on an AR5 shows the sisAddr kind, the address, the line marker and
                    // then the reader type.
                    sb.Append(RubiconLink.ConvertSisAddrTypeToString(sisAddr)); //адрес а5
                    sb.Append(" ");

                    sb.Append(addrGetAddress(ID));//адрес
                    if (addrGetLineNumber(ID) == (2))
                    {
                        sb.Append("(");
                        sb.Append(2);
                        sb.Append(")");
                    }
                    sb.Append(".");
                    sb.Append(RubiconLink.ConvertTCOTypeToString(TCOType));//счиытватель
                }
                else //Локальный wire прибор
                {
                    sb.Append(WireSettings.GetTCOName(sisAddr, ID));
                }
            }      
            else if (RkDevice.IsRiletaId(ID))
            {
                sb.Append(RkDevice.GetTCOName(ID));
            }
            else if ((ID >> 8) == 0x20)
            {
                sb.Append("Индикатор ");
                // The low byte is the number and is left out when zero, so 0x2005 shows 5 and
                // 0x2000 shows the bare label; the 0x21, 0x22 and 0x27 branches follow the same
                // rule.
                var num = ID & 0xFF;
                if (num > 0)
                    sb.Append(num);
            }
            else if ((ID >> 8) == 0x21)
            {
                sb.Append("Реле ");
                var num = ID & 0xFF;
                if (num > 0)
                    sb.Append(num);
            }else if ((ID >> 8) == 0x22)
            {
                sb.Append("Выход ");
                var num = ID & 0xFF;
                if (num > 0)
                    sb.Append(num);
            }else if((ID>>8) == 0x23)
            {
                sb.Append("ПЦН ");
                // Unlike the neighbouring branches, the number is appended even when it is zero.
                sb.Append(ID & 0xFF);
            }else if((ID>>8) == 0x24)
            {
                sb.Append("ТД ");
                // Bits 4–7 and 0–3 of ID form a pair, so 0x2435 reads as 3.5.
                sb.Append((ID >> 4) & 0x0f);
                sb.Append(".");
                sb.Append(ID & 0x0f);
            }
            else if ((ID >> 8) == 0x27)
            {
                sb.Append("Направление ");
                var num = ID & 0xFF;
                if (num > 0)
                    sb.Append(num);
            }else if((ID>>8) == 0x28)
            {
                // The hardware type is the top byte of the SNID serial number.
                HARDWARETYPE ht = (HARDWARETYPE)(byte)(ObjSNID.SerialNumber >> 24);
                sb.Append("Вход ");

                switch (ht)
                {
                    case HARDWARETYPE.HT_SKIU06:
                        {
                            // For this hardware a low nibble n from 1 to 8 is shown as (n−1)/2+1,
                            // a dot, then (n−1)%2+1, so 3 gives 2.1; nibbles 0 and 9–15 append
                            // nothing after the prefix.
                            int num = ID & 0x0f;
                            switch (num)
                            {
                                case 1: sb.Append("1.1"); break;
                                case 2: sb.Append("1.2"); break;
                                case 3: sb.Append("2.1"); break;
                                case 4: sb.Append("2.2"); break;
                                case 5: sb.Append("3.1"); break;
                                case 6: sb.Append("3.2"); break;
                                case 7: sb.Append("4.1"); break;
                                case 8: sb.Append("4.2"); break;
                            }
                        }
                        break;
                    default:
                        sb.Append(ID & 0xff);
                        break;
                }
            }
            else if ((ID >> 8) == 0x30)
            {
                sb.Append("Скрипт ");
                // The high byte is already 0x30 here, so masking with 0xFFF keeps just the low
                // byte: 0x3012 shows 18.
                sb.Append((UInt16)(ID & 0xFFF));
            }
            else if ((UInt16)(ID >> 8) == 0xe0)
            {
                // Low byte 0 is the device itself. Otherwise bits 4–7 select global (4) or local
                // (8), and bits 0–3 plus 1 give the section number, so 0xE043 shows global section
                // 4.
                if ((Byte)ID == 0)
                {
                    sb.Append("РРОП");
                }else if (((ID & 0xf0) >> 4) == 4)
                {
                    sb.Append("Глобальный раздел ");
                    sb.Append((ID & 0x0f) + 1);
                }
                else if (((ID & 0xf0) >> 4) == 8)
                {
                    sb.Append("Локальный раздел ");
                    sb.Append((ID & 0x0f) + 1);
                }
                else
                {
                    sb.Append("Неизвестное устройство РРОП [0x");
                    sb.Append(ID.ToString("x"));
                    sb.Append("]");
                }
            }
            else
            {
                // Remaining IDs must equal a known system ID exactly; anything else is shown in
                // hex.
                switch ((SYSTEMTCOID)ID)
                {
                    case SYSTEMTCOID.ID_BEEPER:
                        sb.Append("Динамик");
                        break;
                    case SYSTEMTCOID.ID_RELAY: //'Реле'
                        sb.Append("Реле");
                        break;
                    case SYSTEMTCOID.ID_PCN1: //'ПЦН 1'
                        sb.Append("ПЦН 1");
                        break;
                    case SYSTEMTCOID.ID_PCN2: //'ПЦН 2'
                        sb.Append("ПЦН 2");
                        break;
                    case SYSTEMTCOID.ID_INPUT_TAMPER: //'вход тампера'
                        sb.Append("Тампер");
                        break;
                    case SYSTEMTCOID.ID_UPS: //'резервный источник питания'
                        sb.Append("Источник питания");
                        break;
                    case SYSTEMTCOID.ID_GLOBAL_OUT1: //'Выход на оповещатель (контроллера)'
                        sb.Append("Выход на оповещатель 1");
                        break;
                    case SYSTEMTCOID.ID_GLOBAL_OUT2: //'Выход на оповещатель (контроллера)'
                        sb.Append("Выход на оповещатель 2");
                        break;
                    case SYSTEMTCOID.ID_SD_CARD: //'SD карта'
                        sb.Append("SD карта");
                        break;
                    case SYSTEMTCOID.ID_READER://'Считыватель'
                        sb.Append("УСК ");
                        sb.Append((byte)ID);
                        break;
                    case SYSTEMTCOID.ID_READER2://'Считыватель2'
                        sb.Append("УСК ");
                        sb.Append((byte)ID);
                        break;
                    case SYSTEMTCOID.ID_RS232://'устройство на RS-232'
                        sb.Append("RS-232 устройство");
                        break;

                    case SYSTEMTCOID.ID_WIRE1://здесь шлейфы 1,2-rs485
                    case SYSTEMTCOID.ID_WIRE2:
                        sb.Append("Шлейф ");
                        // DATALENGTH acts as a shift of 12 here, so the wire number shown is the
                        // top nibble of ID minus 7.
                        sb.Append((ID >> DATALENGTH) - (Byte)7);
                        break;
                    case SYSTEMTCOID.ID_WIRE3://адресные 3,4
                    case SYSTEMTCOID.ID_WIRE4:
                        sb.Append("Адресный шлейф ");
                        // Same shift, minus a further 2, so these wires count from the top nibble
                        // minus 9.
                        sb.Append((ID >> DATALENGTH) - (Byte)7 - 2);
                        break;
                    default:
                        sb.Append("[Неизвестное системное устройство:" + ID.ToString("x") + "]");
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// From Version 4 on this is a stored string that can be set. Below 4 it is computed from
        /// the SNID serial number and sets are ignored. For serial 0x12345678 the type byte is 0x12
        /// and the number is bits 8–23, 0x3456, shown as 13398.
        /// </summary>
        public String LastName
        {
            get
            {
                if (WithoutSnid)
                    return m_LastName;
                StringBuilder sb = new StringBuilder();
                HARDWARETYPE ht = (HARDWARETYPE)(byte)(ObjSNID.SerialNumber >> 24);
                sb.Append(RubiconLink.ConvertHartdwareTypeToString(ht));
                sb.Append(" ");
                sb.Append((ObjSNID.SerialNumber >> 8) & 0xffff);
                return sb.ToString();
            }
            set
            {
                if (WithoutSnid)
                    m_LastName = value;
            }

        }

        protected String m_LastName;

        /// <summary>
        /// Tests whether id falls in a system device class. Indicators are the 0x3F IDs just above
        /// the base value, with the base itself excluded. Relay, output and PCN clear the low byte
        /// of id and compare it with the type value. Any wire kind accepts any ID with zero low 12
        /// bits and top nibble 8–15, so ID_WIRE1 also matches 0xA000. Other kinds need an exact
        /// match.
        /// </summary>
        public static bool IsType(SYSTEMTCOID type, UInt16 id)
        {
            switch (type)
            {
                case SYSTEMTCOID.ID_BISINDICATOR:     //в пределах диапазона индикатор типа
                    return id > (UInt16)type && id < (UInt16)type + 0x40;
                case SYSTEMTCOID.ID_RELAY:
                case SYSTEMTCOID.ID_OUT:
                case SYSTEMTCOID.ID_PCN:
                    return ((id >> 8) << 8) == (UInt16)type;
                case SYSTEMTCOID.ID_WIRE1:            //устройства шлейфа в пределах диапазона
                case SYSTEMTCOID.ID_WIRE2:
                case SYSTEMTCOID.ID_WIRE3:
                case SYSTEMTCOID.ID_WIRE4:
                case SYSTEMTCOID.ID_WIRE5:
                case SYSTEMTCOID.ID_WIRE6:
                case SYSTEMTCOID.ID_WIRE7:
                case SYSTEMTCOID.ID_WIRE8:
                    return (id & 0x0fff) == 0 && (id >> (TCO.DATALENGTH)) >= 8 && (id >> (TCO.DATALENGTH)) <= (8 + 7);
                default:
                    return id == (UInt16)type;
            }

        }

        public static bool isAddrAnalogTCO(UInt16 id)
        {
            return (id > 0xA000
                && id < 0xC000
                    && id != 0xB000
            );
        }

        public static byte addrGetAddress(UInt16 snidID)
        {
            return (Byte)((snidID >> 4) & 0xff);
        }

        public static byte addrGetLineNumber(UInt16 snidID)
        {
            // Top nibble minus 9: 0xA gives 1 and 0xB gives 2. The byte cast wraps for IDs outside
            // the analog range.
            return (byte)((snidID >> (TCO.DATALENGTH)) - ((Byte)9));
        }

        public static byte addrGetLogicalDevice(UInt16 snidID)
        {
            return (byte)(snidID & 0x0F);
        }

        public static void addrSetAddress(ref UInt16 snidID, byte value)
        {
            // Clears bits 4–11 and puts the address there, keeping the line nibble and the logical
            // device.
            snidID = (UInt16)(value << 4 | (snidID & (~0x0ff0)));
        }

        public static void addrSetLineNumber(ref UInt16 snidID, byte value)
        {
            // ORs (line + 9) into the top nibble without clearing it first, so the intended nibble
            // results only on an ID whose top nibble is still zero, as in addrGetAddressAnalogID.
            snidID = (UInt16)((value + 9) << TCO.DATALENGTH | snidID);
        }

        public static void addrSetLogicalDevice(ref UInt16 snidID, byte value)
        {
            // Replaces only the low nibble; the value must be below 16, or its higher bits are
            // ORed into the address.
            snidID = (UInt16)(value | (snidID & (~0x000f)));

        }
        public static UInt16 addrGetAddressAnalogID(Byte address, Byte line, Byte logic)
        {
            UInt16 ret = 0;
            addrSetAddress(ref ret, address);
            addrSetLineNumber(ref ret, line);
            addrSetLogicalDevice(ref ret, logic);
            return ret;
        }

        /// <summary>
        /// Maps a stored usecase back to a type, using the ID to tell analog, RkDevice.IsRiletaId
        /// and system devices apart. Indicator status on 0x2201–0x22FF counts as an addressable
        /// output, and any usecase not listed yields UNDEFINED.
        /// </summary>
        public static TCOTYPE GetTypeByUsecase(Usecase uc, UInt16 id)
        {
            switch (uc)
            {
                case Usecase.ID_USECASE_IN_TECHNO:
                case Usecase.ID_USECASE_IN_RESET:
                case Usecase.ID_USECASE_FIRE_API:
                case Usecase.ID_USECASE_FIRE_RPI:
                case Usecase.ID_USECASE_ALARM_INPUT:
                case Usecase.ID_USECASE_ALARM_BUTTON_ARM:
                case Usecase.ID_USECASE_ALARM_BUTTON_DISARM:
                case Usecase.ID_USECASE_CONTROL_DUTY:
                case Usecase.ID_USECASE_IN_REMOTE_START:          
                case Usecase.ID_USECASE_IN_STARTED:
                case Usecase.ID_USECASE_IN_CANCEL:
                case Usecase.ID_USECASE_HARDWARE_NODE:
                    // The analog range is tested before the RkDevice check, so an ID passing both
                    // is treated as an addressable input.
                    if (isAddrAnalogTCO(id))
                        return TCOTYPE.ADDR_INPUT;
                    if (RkDevice.IsRiletaId(id))
                        return TCOTYPE.RIELTA_INPUT;
                    return TCOTYPE.SYS_INPUT;

                case Usecase.ID_USECASE_COMMON_OUT_BREAKS:
                case Usecase.ID_USECASE_FIRE_OUT_ATTENTION:
                case Usecase.ID_USECASE_FIRE_OUT_FIRE:
                case Usecase.ID_USECASE_ALARM_OUT_ALARM:
                case Usecase.ID_USECASE_OUT_EXTINGUISHING:
                case Usecase.ID_USECASE_OUT_EVACUATION:
                case Usecase.ID_USECASE_OUTPUT:
                case Usecase.ID_USECASE_OUTPUT_V4:
                    if(isAddrAnalogTCO(id))
                        return TCOTYPE.ADDR_OUTPUT;
                    if (RkDevice.IsRiletaId(id))
                        return TCOTYPE.RIELTA_OUTPUT;
                    return TCOTYPE.SYS_OUTPUT;

                case Usecase.ID_USECASE_INDICATOR_STATUS:
                    if (id >= 0x2201
                        && id <= 0x22FF)
                        return TCOTYPE.ADDR_OUTPUT;
                    return TCOTYPE.SYS_BISINDICATOR;
                
                case Usecase.ID_USECASE_DIRECTION:
                    return TCOTYPE.SYS_INPUT;

                case Usecase.ID_USECASE_READER:
                    return TCOTYPE.READER;
                    
                case Usecase.ID_USECASE_ACCESSPOINT:
                    return TCOTYPE.SYS_AP;
            }
            return TCOTYPE.UNDEFINED;
        }

        /// <summary>
        /// Builds a new list of the usecases offered for a type; types without a case, such as
        /// UNDEFINED, get an empty list. The plain output usecase is chosen by TcoVersion, as in
        /// SetDefaultUsecase.
        /// </summary>
        public static List<Usecase> GetUsecaseByType(int TcoVersion, TCOTYPE type, UInt16 objID, SIS_ADDR sis_addr)
        {
            List<Usecase> uc_list = new List<Usecase>();
            switch (type)
            {
                case TCOTYPE.SYS_OUTPUT:
                case TCOTYPE.ADDR_OUTPUT:
                case TCOTYPE.RIELTA_OUTPUT:
                    // An OSZ output allows only the indicator status usecase.
                    if (sis_addr == SIS_ADDR.SIS_ADDR_OSZ)
                        uc_list.Add(Usecase.ID_USECASE_INDICATOR_STATUS);
                    else
                    {
                        uc_list.Add(Usecase.ID_USECASE_FIRE_OUT_ATTENTION);
                        uc_list.Add(Usecase.ID_USECASE_FIRE_OUT_FIRE);
                        uc_list.Add(Usecase.ID_USECASE_ALARM_OUT_ALARM);
                        uc_list.Add(Usecase.ID_USECASE_COMMON_OUT_BREAKS);
                        if (TcoVersion < 4)
                            uc_list.Add(Usecase.ID_USECASE_OUTPUT);
                        else
                            uc_list.Add(Usecase.ID_USECASE_OUTPUT_V4);
                        uc_list.Add(Usecase.ID_USECASE_OUT_EXTINGUISHING);
                        uc_list.Add(Usecase.ID_USECASE_OUT_EVACUATION);
                        // IDs 0x2201–0x22FF also allow indicator status, the same range
                        // GetTypeByUsecase maps back to ADDR_OUTPUT.
                        if (objID >= 0x2201
                             && objID <= 0x22FF)
                            uc_list.Add(Usecase.ID_USECASE_INDICATOR_STATUS);
                        uc_list.Add(Usecase.ID_USECASE_OUT_MUTE);
                    }
                    break;
                case TCOTYPE.SYS_INPUT:
                case TCOTYPE.ADDR_INPUT:
                case TCOTYPE.RIELTA_INPUT:
                    // Direction IDs (high byte 0x27) allow only the direction usecase, the same
                    // one SetDefaultUsecase gives them by default.
                    if ((objID >> 8) == 0x27)
                    {
                        uc_list.Add(Usecase.ID_USECASE_DIRECTION);
                    }
                    else
                    {
                        uc_list.Add(Usecase.ID_USECASE_FIRE_API);
                        uc_list.Add(Usecase.ID_USECASE_FIRE_RPI);
                        uc_list.Add(Usecase.ID_USECASE_ALARM_INPUT);
                        uc_list.Add(Usecase.ID_USECASE_ALARM_BUTTON_ARM);
                        uc_list.Add(Usecase.ID_USECASE_OUT_MUTE);
                        uc_list.Add(Usecase.ID_USECASE_CONTROL_DUTY);
                        uc_list.Add(Usecase.ID_USECASE_IN_TECHNO);
                        uc_list.Add(Usecase.ID_USECASE_IN_RESET);
                        uc_list.Add(Usecase.ID_USECASE_IN_REMOTE_START);
                        uc_list.Add(Usecase.ID_USECASE_IN_STARTED);
                        uc_list.Add(Usecase.ID_USECASE_IN_CANCEL);
                        // Logical device 5 on an AR5 also allows indicator status.
                        if( sis_addr == SIS_ADDR.SIS_ADDR_AR5 && addrGetLogicalDevice(objID) == 5)
                            uc_list.Add(Usecase.ID_USECASE_INDICATOR_STATUS);
                        uc_list.Add(Usecase.ID_USECASE_ALARM_BUTTON_DISARM);
                    }
                    break;
                case TCOTYPE.SYS_BISINDICATOR:
                    uc_list.Add(Usecase.ID_USECASE_INDICATOR_STATUS);
                    break;
                case TCOTYPE.READER:
                    uc_list.Add(Usecase.ID_USECASE_READER);
                    break;
                case TCOTYPE.SYS_AP:
                    uc_list.Add(Usecase.ID_USECASE_ACCESSPOINT);
                    break;
                case TCOTYPE.AREA_LINK:
                    uc_list.Add(Usecase.ID_USECASE_AREA);
                    break;
                case TCOTYPE.TCO_SCRIPT:
                    if (TcoVersion < 4)
                        uc_list.Add(Usecase.ID_USECASE_OUTPUT);
                    else
                        uc_list.Add(Usecase.ID_USECASE_OUTPUT_V4);
                    break;
            }
            return uc_list;
        }
    }

}
