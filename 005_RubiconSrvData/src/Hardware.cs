/*
 * Models one configured device as a byte buffer, Data, whose layout depends on Line. When Line is
 * above zero, Data carries a 12-byte header: interface code in bytes 0-1, line mode in byte 2,
 * flags in byte 3 and the 4-byte hardware ID at offset 8. Otherwise the ID starts at offset 0. The
 * Line setter and the ID, LineMode, Flags and Disabled accessors all depend on WithoutSnid, so
 * Line has to be set before the other header fields are written. Instances come from the
 * constructors, from raw bytes through UpdateData, or as copies from DoubleObject, and
 * GetSystemTCOs turns a device's type, firmware version and periphery mode into the list of
 * built-in TCO objects it exposes.
 */
using RubiconSrv.Links;
using System;
using System.Collections.Generic;
using FirmwareVersion = RubiconSrv.Links.RubiconLink.FirmwareVersion;

namespace RubiconSrv.Data
{
    public class Hardware : ConfigObject
    {
        /// <summary>
        /// Size of a bare header that holds only the 4-byte hardware ID; DataLength falls back to
        /// it while Data is null.
        /// </summary>
        public static readonly int DATALENGTH = sizeof(uint);

        private string m_Name;
        /// <summary>
        /// Firmware base version of the owning PPK, NONE until something assigns it.
        /// </summary>
        public FirmwareVersion.HW_BASE_VERSION parentPPK = FirmwareVersion.HW_BASE_VERSION.NONE;
        /// <summary>
        /// -1 means no line, and the Line setter writes the interface code into Data only for
        /// values of zero or more.
        /// </summary>
        private int m_line = -1;
        /// <summary>
        /// Placeholder text returned by Info until it is assigned.
        /// </summary>
        private String m_info = "...";

        //class ctors
        #region
        public Hardware()
            : base()
        {
            // With no line the device uses the init handler; m_line is still -1 here, so the ID
            // setter writes the HWType-based ID with serial 1 at offset 0.
            HandlerID = (ushort)DeviceCodes.COMTYPE.HANDLER_HW_INITF;
            ID = new HardwareID(HWType, 1);
        }

        public Hardware(HARDWARETYPE type, uint datalen, int line)
            : base(datalen, line)
        {
            // A negative line selects the init handler and a line selects a per-type handler; the
            // ID is built from the HWType property, not from the type argument.
            HandlerID = GetHandlerID(line, type);
            ID = new HardwareID(HWType, 1);
        }
        protected static ushort GetHandlerID(int line, HARDWARETYPE type)
        {
            // A negative line gives HANDLER_HW_INITF; otherwise HANDLER_HW is offset by the
            // numeric value of type, so each hardware type on a line gets its own handler code.
            return (ushort)((line < 0) ? (int)DeviceCodes.COMTYPE.HANDLER_HW_INITF : (int)DeviceCodes.COMTYPE.HANDLER_HW + (int)type);
        }
        protected static uint GetDataLen(int line, uint len)
        {
            return (uint)((line >= 0) ? len + 12u : len + 4u);
        }

        //FACTORY method
        public static Hardware DoubleObject(Hardware source)
        {
            // Creates a new instance of the same concrete class for the source's HWType on the
            // same line, then copies FileID, Rubicon, NameEditable and a new byte-for-byte copy of
            // Data, so edits to the copy's buffer don't reach the source. Types without a case,
            // such as HT_PPK or HT_SKASH, fall to default and leave res null, so callers must
            // check the result.
            Hardware res = null;
            // Each case passes only Line; whatever the constructor puts into Data is replaced by
            // the copied buffer below.
            switch (source.HWType)
            {
                case HARDWARETYPE.HT_BIS01:
                    res = new BIS01(source.Line);
                    break;
                case HARDWARETYPE.HT_BISR:
                    res = new BISR(source.Line);                    
                    break;
                case HARDWARETYPE.HT_KA2:
                    res = new KA2(source.Line);
                    break;
                case HARDWARETYPE.HT_PPD01_DEVICE:
                    res = new PPD(source.Line);
                    break;
                case HARDWARETYPE.HT_PUO3_DEVICE:
                    res = new PU03(source.Line);
                    break;
                case HARDWARETYPE.HT_SKIU01:
                    res = new SKIU01(source.Line);
                    break;
                case HARDWARETYPE.HT_SKIU02:
                    res = new SKIU02(source.Line);
                    break;
                case HARDWARETYPE.HT_SKSHS01_DEVICE:
                    res = new SKSHS01(source.Line);
                    break;
                case HARDWARETYPE.HT_SKSHS02_DEVICE:
                    res = new SKSHS02(source.Line);
                    break;
                case HARDWARETYPE.HT_SKSHS04_DEVICE:
                    res = new SKSHS04(source.Line);
                    break;
                case HARDWARETYPE.HT_SKUP01_DEVICE:
                    res = new SKUP(source.Line);
                    break;
                case HARDWARETYPE.HT_PPO01_DEVICE:
                    res = new PPO(source.Line);
                    break;
                case HARDWARETYPE.HT_IBP_DEVICE:
                    res = new IBP(source.Line);
                    break;
                case HARDWARETYPE.HT_KD2:
                    res = new KD2(source.Line);
                    break;
                case HARDWARETYPE.HT_PUO3R_DEVICE:
                    res = new PUO03r(source.Line);
                    break;
                case HARDWARETYPE.HT_RK_DEVICE:
                    res = new RkLadoga(source.Line);
                    break;
                case HARDWARETYPE.HT_SKIU06:
                    res = new SKIU06(source.Line);
                    break;
                case HARDWARETYPE.HT_TI_DEVICE:
                    res = new TI(source.Line);
                    break;
                default:
                    //мы не можем не пользователя упрекнуть
                    break;
            }
            // A null result skips all copying and is returned as is.
            if (null != res)
            {
                res.FileID = source.FileID;
                res.Rubicon = source.Rubicon;
                res.NameEditable = source.NameEditable;
                // Because ID, LineMode, Flags and the interface code are read from Data, copying
                // the buffer carries the source's ID, serial number and header over as well.
                res.Data = new Byte[source.Data.Length];
                Array.Copy(source.Data, 0, res.Data, 0, source.Data.Length);
                // KA2 keeps WireSetting1, WireSetting2 and AISettings outside Data; each is
                // rebuilt from its own copied byte array, so the clone shares none of these
                // buffers with the source.
                if (HARDWARETYPE.HT_KA2 == res.HWType)
                {
                    KA2 r = res as KA2;
                    KA2 s = source as KA2;
                    byte[] tmp = new byte[s.WireSetting1.Data.Length];
                    Array.Copy(s.WireSetting1.Data, 0, tmp, 0, tmp.Length);
                    r.WireSetting1 = new WireSettings(tmp);
                    tmp = new byte[s.WireSetting2.Data.Length];
                    Array.Copy(s.WireSetting2.Data, 0, tmp, 0, tmp.Length);
                    r.WireSetting2 = new WireSettings(tmp);
                    tmp = new byte[s.AISettings.Data.Length];
                    Array.Copy(s.AISettings.Data, 0, tmp, 0, tmp.Length);
                    r.AISettings = new AISettings(tmp);
                }
            }
            return res;
        }
        #endregion
        //class ctors

        //методы обновления данных - обращения и установки свойств
        public void UpdateData()
        {
            // Re-derives Line and ID from Data after it has been loaded. Any handler other than
            // the init one means a line header: Line comes from the low byte of the interface
            // code, and setting Line first makes WithoutSnid true for Line > 0, so the ID
            // assignment below lands at offset 8.
            if (HandlerID != (ushort)DeviceCodes.COMTYPE.HANDLER_HW_INITF)
            {
                // The Line setter also rewrites bytes 0-1 as LINE_IFACE + line.
                this.Line = this.IfaceID & 0xFF;
                Byte[] tmp = new Byte[sizeof(uint)];
                // A buffer shorter than 12 bytes leaves tmp zeroed rather than reading past its
                // end.
                if (Data.Length >= 12) Array.Copy(Data, 8, tmp, 0, tmp.Length);
                ID = new HardwareID(tmp);
            }
            else
            {
                // Init-handler data starts directly with the ID; setting Line to -1 leaves bytes
                // 0-1 untouched.
                ID = new HardwareID(Data);
                Line = -1;
            }
        }

        public Hardware(Byte[] data, ushort handler) : base(data) 
        {
            // HandlerID must be set before UpdateData, which branches on it to choose the layout.
            HandlerID = handler;
            UpdateData();
        }

        public int HeaderSize
        {
            // 12 bytes of line header with the ID at offset 8 when Line > 0, otherwise only the
            // 4-byte ID.
            get { return WithoutSnid ? 12 : 4; }
        }
        public bool WithoutSnid
        {
            get { return Line > 0; }
        }
        protected override void SetDefaultProperties(int line)
        {
            // The ID is written using the Line in force before this call, and Line is updated
            // afterwards. LineMode and Flags must come after Line, because their setters do
            // nothing unless Line > 0.
            ID = new HardwareID(HWType, 1);
            Line = line;
            if (line > 0 && line < 254)
            {
                LineMode = (byte)DeviceCodes.Lines.RS422FDPX;
                Flags = 0;
            }
        }
        //--заголовок шины - блок данных не из протокола
        protected override Int32 DataLength
        {
            // With Data null this reports the 4-byte bare header size instead of dereferencing the
            // buffer.
            get { return (null == Data) ? Hardware.DATALENGTH : Data.Length; }
        }
        /// <summary>
        /// Selects how UpdateData parses Data: HANDLER_HW_INITF means no line header, and any other
        /// value means a 12-byte header.
        /// </summary>
        public UInt16 HandlerID { get; set; }
        //--

        //-заголовок пакета - инфо, не участвующее в расчете контрольной суммы
        private UInt16 IfaceID
        {
            // Bytes 0-1 of Data, read and written by BitConverter in machine byte order; the
            // getter throws if Data has fewer than 2 bytes.
            get { return BitConverter.ToUInt16(Data, 0); }
            set { BitConverter.GetBytes((UInt16)value).CopyTo(Data, 0);}
        }
        public int Line
        {
            get { return m_line; }
            set
            {
                m_line = value;
                if (value >= 0) IfaceID = (ushort)((int)DeviceCodes.COMTYPE.LINE_IFACE + value);
            }
        }
        //-

        //свойства объекта
        public virtual HARDWARETYPE HWType { get; private set; }
        /// <summary>
        /// User-given label kept in m_Name rather than in Data; DoubleObject copies it across.
        /// </summary>
        public string NameEditable
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public override string ToString()
        {
            // Shows only the ID when the name is null or empty, otherwise "ID - name".
            return (null != NameEditable && NameEditable != "") ? ID.ToString() + " - " + NameEditable : ID.ToString();
        }
        //override
        public override RubiconLink Rubicon
        {
            //инфо-объекту нужна ссылка на подключение
            get { return base.Rubicon; }
            set 
            { 
                // Stored in the base class; InfoVisible reads it back through this property.
                base.Rubicon = value;
            }
        }
        public bool InfoVisible
        {
            // True only when a Rubicon link is set, connected and has IsViewStatistic on;
            // assignments to this property have no effect.
            get { return (null != Rubicon && Rubicon.Connected && Rubicon.IsViewStatistic); }
            set
            {
            }
        }
        public string Info
        {
            //текст последнего сообщения об устройстве
            get { return m_info; }
            // Holds whatever text was last assigned; it starts as the placeholder in m_info.
            set { m_info = value;}
        }
        /// <summary>
        /// Copied by DoubleObject and written into each TCO's ND field by GetSystemTCOs when the
        /// device has a line header.
        /// </summary>
        public UInt16 FileID { get; set; }
        //-свойства объекта
        #region
        //-ID
        public virtual HardwareID ID
        {
            get
            {
                // The line-header layout keeps the 4-byte ID at offset 8. A shorter buffer is
                // first replaced with a new zeroed 12-byte array, so even a read can swap out Data
                // and drop its earlier contents.
                if (WithoutSnid)
                {
                    if (this.Data.Length < 12) this.Data = new Byte[12];
                    return new HardwareID(Data, 8);
                }
                // Without a line header the ID is parsed from the start of Data.
                return new HardwareID(Data);
            }
            set
            {
                // Mirrors the getter: for Line > 0 the 4 ID bytes go to offset 8, and a short
                // buffer is replaced in the same way. Otherwise the whole ID array is copied to
                // offset 0, which throws if Data is shorter than that array.
                if (WithoutSnid)
                {
                    if (this.Data.Length < 12) this.Data = new Byte[12];
                    Array.Copy(value.Data, 0, this.Data, 8, 4);
                }
                else value.Data.CopyTo(this.Data, 0);
            }
        }
        //собственно заголовок пакета - управляющие коды линии и статус устройства
        public byte LineMode
        {
            // Byte 2 of the line header; writes are dropped unless Line > 0, leaving the ID bytes
            // at offset 0 untouched in the other layout.
            get { return Data[2]; }
            set { if (WithoutSnid) Data[2] = (byte)value; }
        }
        public byte Flags
        {
            // Byte 3 of the line header, whose bit 0 backs Disabled; the write rule is the same as
            // for LineMode.
            get { return Data[3]; }
            set { if (WithoutSnid)  Data[3] = (byte)value; }
        }
        //-порядковый номер устройства
        public virtual UInt16 SerialNumber
        {
            // Both accessors go through the ID property, so they follow the same offset, 8 or 0,
            // that Line selects.
            get { return ID.SerialNumber; }
            set { ID.SerialNumber = value; }
        }
        //-статус устройства объекта
        public bool  Disabled
        {
            // Bit 0 of Flags.
            get { return (Flags & 0x01) > 0; }
            set
            {
                // Changed only in the line-header layout, with other bits kept: Flags 0x06 becomes
                // 0x07 when disabled and goes back to 0x06 when re-enabled.
                if (WithoutSnid)
                {
                    if (value) Flags |= 0x01;
                    else Flags &= unchecked((byte)~0x01);
                }
            }
        }
        public UInt16 ConnectionLine { get; set; }

        public static List<TCO> GetSystemTCOs(UInt16 AreaVersion, Hardware hw)
        {
            // Only a PPK supplies a firmware version and periphery configuration; any other device
            // is evaluated with NONE and no periphery.
            FirmwareVersion.HW_BASE_VERSION version = FirmwareVersion.HW_BASE_VERSION.NONE;
            PeripheryConf periphery = null;
            var ppk = hw as PPK;
            if (ppk != null)
            {
                version = ppk.Version;
                periphery = ppk.PeripheryConf;
            }
            return GetSystemTCOs(AreaVersion, hw, version, periphery);

        }

        internal static List<TCO> GetSystemTCOs(UInt16 AreaVersion, Hardware hw, FirmwareVersion.HW_BASE_VERSION version = FirmwareVersion.HW_BASE_VERSION.NONE, PeripheryConf periphery = null)
        {

            // The type comes from the ID bytes in Data, not from HWType. Each block below appends
            // on its own, so one device can match several blocks, and the order of the blocks
            // fixes the order of the list.
            HardwareID id = hw.ID;
            HARDWARETYPE hardware = id.HardwareType;
            List<TCO> list = new List<TCO>();

            // ArcherRrop is matched by class before any type test. It gets the 0xE000 object plus
            // 16 global (0xE040-0xE04F) and 16 local (0xE080-0xE08F) section inputs, 33 in all,
            // and none of the type-based ones.
            if (hw is ArcherRrop)
            {
                list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                {
                    ID = (ushort)ArcherRrop.IDS.RROP
                });

                for (ushort i = (ushort)ArcherRrop.IDS.FIRST_GLOBALSECTION; i <= (ushort)ArcherRrop.IDS.LAST_GLOBALSECTION; i = (ushort)(i + 1))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = i
                    });
                }
                for (ushort i = (ushort)ArcherRrop.IDS.FIRST_LOCALSECTION; i <= (ushort)ArcherRrop.IDS.LAST_LOCALSECTION; i = (ushort)(i + 1))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = i
                    });
                }

            }
            else
            {
                // From here objects are added per type, so a PPK with PPKE and periphery Mode0
                // ends up with 15 entries: 0x20, 0x160, 0x2101, 0x2801-0x2804, 0x2201-0x2205,
                // 0xa000, 0xb000 and 0x1700. This first block gives input 0x20 to KA2, RK and IBP.
                if ((hardware == HARDWARETYPE.HT_KA2) || (hardware == HARDWARETYPE.HT_RK_DEVICE) || (hardware == HARDWARETYPE.HT_IBP_DEVICE))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x20
                    });
                }
                // A PPK gets 0x20 for NONE, PPKM or PPKE, and 0x160 for those plus PPKE9, so
                // PPKTEBOX gets neither. Every other type in this group gets 0x160 only.
                if (((((((hardware == HARDWARETYPE.HT_PPK) || (hardware == HARDWARETYPE.HT_SKASH)) || ((hardware == HARDWARETYPE.HT_KA2) || (hardware == HARDWARETYPE.HT_PUO3_DEVICE))) || ((hardware == HARDWARETYPE.HT_PUO3R_DEVICE) || (hardware == HARDWARETYPE.HT_TI_DEVICE))) || (hardware == HARDWARETYPE.HT_SKUP01_DEVICE)) || (hardware == HARDWARETYPE.HT_RK_DEVICE)))
                {
                    if (hardware == HARDWARETYPE.HT_PPK)
                    {
                        if ((
                                version == FirmwareVersion.HW_BASE_VERSION.NONE || 
                                version == FirmwareVersion.HW_BASE_VERSION.PPKM ||
                                version == FirmwareVersion.HW_BASE_VERSION.PPKE
                            ))
                        {
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                            {
                                ID = 0x20
                            });
                        }
                        if ((((
                                    version == FirmwareVersion.HW_BASE_VERSION.NONE || 
                                    version == FirmwareVersion.HW_BASE_VERSION.PPKM ||
                                    version == FirmwareVersion.HW_BASE_VERSION.PPKE9 ||
                                    version == FirmwareVersion.HW_BASE_VERSION.PPKE
                                )
                                )))
                        {
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                            {
                                ID = 0x160
                            });
                        }
                    }
                    else
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                        {
                            ID = 0x160
                        });
                    }
                }
                if (((((hardware == HARDWARETYPE.HT_BISR) || (hardware == HARDWARETYPE.HT_BIS01)) || (hardware == HARDWARETYPE.HT_PUO3_DEVICE)) || (hardware == HARDWARETYPE.HT_PUO3R_DEVICE)))
                {
                    // BIS01 and BISR get 64 indicators (0x2001-0x2040); PUO3 and PUO3R get only 2
                    // (0x2001 and 0x2002).
                    int indicatorCount = 0x40;
                    if ((hardware == HARDWARETYPE.HT_PUO3_DEVICE) || (hardware == HARDWARETYPE.HT_PUO3R_DEVICE))
                    {
                        indicatorCount = 2;
                    }
                    for (int i = 1; i <= indicatorCount; i++)
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_BISINDICATOR)
                        {
                            ID = (ushort)(0x2000 + i)
                        });
                    }
                }
                // Output 0x2101 for PPKE needs a PeripheryConf in Mode0 or Mode4; the next block
                // gives it to NONE, PPKM and PPKE9, leaving PPKTEBOX without it.
                if ((hardware == HARDWARETYPE.HT_PPK) && (version == FirmwareVersion.HW_BASE_VERSION.PPKE))
                {
                    if (periphery != null)
                    {
                        if (periphery.PeripheryMode == PeripheryConf.Mode.Mode0 || periphery.PeripheryMode == PeripheryConf.Mode.Mode4)
                        {
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                            {
                                ID = 0x2101
                            });
                        }
                    }
                }
                if ((hardware == HARDWARETYPE.HT_PPK) && (version == FirmwareVersion.HW_BASE_VERSION.NONE || version == FirmwareVersion.HW_BASE_VERSION.PPKM || version == FirmwareVersion.HW_BASE_VERSION.PPKE9))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                }
                // Fixed output sets per type follow: SKASH 0x2101-0x2102, KA2 0x2101, SKIU01 and
                // SKIU02 0x2101-0x2104.
                if (hardware == HARDWARETYPE.HT_SKASH)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2102
                    });
                }
                if (hardware == HARDWARETYPE.HT_KA2)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                }
                if (hardware == HARDWARETYPE.HT_SKIU01)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2102
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2103
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2104
                    });
                }
                if (hardware == HARDWARETYPE.HT_SKIU02)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2102
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2103
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2104
                    });
                }
                // SKIU06 gets six outputs, 0x2101-0x2106, and eight inputs, 0x2801-0x2808.
                if (hardware == HARDWARETYPE.HT_SKIU06)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2102
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2103
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2104
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2105
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2106
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2801
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2802
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2803
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2804
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2805
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2806
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2807
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2808
                    });
                }
                // PPO01 gets four outputs, 0x2101-0x2104, and SKUP01 gets the single output
                // 0x2100.
                if (hardware == HARDWARETYPE.HT_PPO01_DEVICE)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2101
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2102
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2103
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2104
                    });
                }
                if (hardware == HARDWARETYPE.HT_SKUP01_DEVICE)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2100
                    });
                }
                // PPKE9 and SKUP01 each get inputs 0x2801-0x2802, and PPO01 gets five inputs,
                // 0x2801-0x2805.
                if ((hardware == HARDWARETYPE.HT_PPK) && (version == FirmwareVersion.HW_BASE_VERSION.PPKE9))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2801
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2802
                    });
                }
                if (hardware == HARDWARETYPE.HT_SKUP01_DEVICE)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2801
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2802
                    });
                }
                if (hardware == HARDWARETYPE.HT_PPO01_DEVICE)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2801
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2802
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2803
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2804
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2805
                    });
                }
                // PPKE inputs grow with the periphery mode: 0x2801 in Mode0, Mode3 or Mode4,
                // 0x2802 in Mode0 or Mode4, and 0x2803-0x2804 only in Mode0. Without a
                // PeripheryConf none are added.
                if ((hardware == HARDWARETYPE.HT_PPK) && (version == FirmwareVersion.HW_BASE_VERSION.PPKE))
                {
                    if (periphery != null)
                    {
                        if (periphery.PeripheryMode == PeripheryConf.Mode.Mode0 || periphery.PeripheryMode == PeripheryConf.Mode.Mode3 || periphery.PeripheryMode == PeripheryConf.Mode.Mode4)
                        {
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                            {
                                ID = 0x2801
                            });
                        }

                    }
                    if (periphery != null)
                    {
                        if (periphery.PeripheryMode == PeripheryConf.Mode.Mode0 || periphery.PeripheryMode == PeripheryConf.Mode.Mode4)
                        {
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                            {
                                ID = 0x2802
                            });
                        }
                        
                    }
                    if (periphery != null)
                    {
                        if (periphery.PeripheryMode == PeripheryConf.Mode.Mode0)
                        {
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                            {
                                ID = 0x2803
                            });
                            list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                            {
                                ID = 0x2804
                            });
                        }
                    }

                }
                // TI gets input 0x2801, and KA2 gets 0x2801-0x2802.
                if (hardware == HARDWARETYPE.HT_TI_DEVICE)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2801
                    });
                }
                if (hardware == HARDWARETYPE.HT_KA2)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2801
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2802
                    });
                }
                // PPKE always gets outputs 0x2201-0x2202, and 0x2203-0x2205 only with periphery
                // Mode0.
                if ((hardware == HARDWARETYPE.HT_PPK) && (version == FirmwareVersion.HW_BASE_VERSION.PPKE))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2201
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2202
                    });
                    if (((version == FirmwareVersion.HW_BASE_VERSION.PPKE) && (periphery != null)) && (periphery.PeripheryMode == PeripheryConf.Mode.Mode0))
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                        {
                            ID = 0x2203
                        });
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                        {
                            ID = 0x2204
                        });
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                        {
                            ID = 0x2205
                        });
                    }
                }
                // KA2 gets the same two outputs, 0x2201-0x2202; PPK with NONE or PPKM gets
                // 0x2301-0x2302 instead.
                if (hardware == HARDWARETYPE.HT_KA2)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2201
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                    {
                        ID = 0x2202
                    });
                }
                if (hardware == HARDWARETYPE.HT_PPK)
                {
                    if ((
                            version == FirmwareVersion.HW_BASE_VERSION.NONE ||
                            version == FirmwareVersion.HW_BASE_VERSION.PPKM
                        ))
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                        {
                            ID = 0x2301
                        });
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_OUTPUT)
                        {
                            ID = 0x2302
                        });
                    }
                }
                // Inputs 0xa000 and 0xb000 go to KA2 and to PPK with PPKE, NONE or PPKM.
                if (hardware == HARDWARETYPE.HT_KA2)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0xa000
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0xb000
                    });
                }
                if ((
                        (hardware == HARDWARETYPE.HT_PPK) &&
                        (
                            version == FirmwareVersion.HW_BASE_VERSION.PPKE ||
                            version == FirmwareVersion.HW_BASE_VERSION.NONE ||
                            version == FirmwareVersion.HW_BASE_VERSION.PPKM
                        )
                    )
                )
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0xa000
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0xb000
                    });
                }
                // READER 0x2501 goes to PPKM, PUO3 and PUO3R; PPKE gets readers only in Mode4
                // below.
                if (((((hardware == HARDWARETYPE.HT_PPK) && (version == FirmwareVersion.HW_BASE_VERSION.PPKM)) || (hardware == HARDWARETYPE.HT_PUO3_DEVICE)) || (hardware == HARDWARETYPE.HT_PUO3R_DEVICE)))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.READER)
                    {
                        ID = 0x2501
                    });
                }
                // For PPKE: SYS_AP 0x2411 in Mode2 or Mode3, readers 0x2501-0x2502 in Mode4, and a
                // second SYS_AP, 0x2412, only in Mode3.
                if ((hardware == HARDWARETYPE.HT_PPK) && 
                    (version == FirmwareVersion.HW_BASE_VERSION.PPKE)
                )
                {
                    if ((periphery != null) && ((periphery.PeripheryMode == PeripheryConf.Mode.Mode2) || (periphery.PeripheryMode == PeripheryConf.Mode.Mode3)))
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_AP)
                        {
                            ID = 0x2411
                        });
                    }
                    if ((periphery != null) && (periphery.PeripheryMode == PeripheryConf.Mode.Mode4))
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.READER)
                        {
                            ID = 0x2501
                        });
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.READER)
                        {
                            ID = 0x2502
                        });
                    }
                    if ((periphery != null) && (periphery.PeripheryMode == PeripheryConf.Mode.Mode3))
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_AP)
                        {
                            ID = 0x2412
                        });
                    }
                }
                // KD2 gets four SYS_AP objects: 0x2411, 0x2412, 0x2421 and 0x2422.
                if (hardware == HARDWARETYPE.HT_KD2)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_AP)
                    {
                        ID = 0x2411
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_AP)
                    {
                        ID = 0x2412
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_AP)
                    {
                        ID = 0x2421
                    });
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_AP)
                    {
                        ID = 0x2422
                    });
                }
                switch (hardware)
                {
                    case HARDWARETYPE.HT_SKSHS01_DEVICE:
                    case HARDWARETYPE.HT_SKSHS02_DEVICE:
                    case HARDWARETYPE.HT_SKSHS04_DEVICE:
                    case HARDWARETYPE.HT_SKSHS16_DEVICE:
                        {
                            // Input count by model is SKSHS01 4, SKSHS02 8, and SKSHS04 and
                            // SKSHS16 16 each. Inputs are numbered from 0x2801, so SKSHS02 gives
                            // 0x2801-0x2808.
                            int inputCount = 0;
                            HARDWARETYPE deviceType = hardware;
                            if (deviceType != HARDWARETYPE.HT_SKSHS01_DEVICE)
                            {
                                if (deviceType != HARDWARETYPE.HT_SKSHS02_DEVICE)
                                {
                                    if (deviceType != HARDWARETYPE.HT_SKSHS04_DEVICE)
                                    {
                                        if (deviceType == HARDWARETYPE.HT_SKSHS16_DEVICE)
                                        {
                                            inputCount = 0x10;
                                        }
                                    }
                                    else
                                    {
                                        inputCount = 0x10;
                                    }
                                }
                                else
                                {
                                    inputCount = 8;
                                }
                            }
                            else
                            {
                                inputCount = 4;
                            }
                            for (int i = 1; i <= inputCount; i++)
                            {
                                list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                                {
                                    ID = (ushort)(0x2800 + i)
                                });
                            }
                            break;
                        }
                    default:
                        break;
                }
                if (hardware == HARDWARETYPE.HT_PPD01_DEVICE)
                {
                    // PPD01 gets eight inputs, 0x2701-0x2708.
                    for (int i = 1; i <= 8; i++)
                    {
                        list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                        {
                            ID = (ushort)(0x2700 + i)
                        });
                    }
                }
                // PPO01 also gets input 0x2700, below its 0x2801 range.
                if (hardware == HARDWARETYPE.HT_PPO01_DEVICE)
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x2700
                    });
                }
                // Input 0x1700 goes to PPK with PPKE, PPKE9 or PPKTEBOX.
                if ((hardware == HARDWARETYPE.HT_PPK) &&
                    ((version == FirmwareVersion.HW_BASE_VERSION.PPKE) || (version == FirmwareVersion.HW_BASE_VERSION.PPKE9) || (version == FirmwareVersion.HW_BASE_VERSION.PPKTEBOX)))
                {
                    list.Add(new TCO(AreaVersion, TCO.TCOTYPE.SYS_INPUT)
                    {
                        ID = 0x1700
                    });
                }
            }
            // Post-pass over every object, ArcherRrop's included: devices with a line header (Line
            // > 0) stamp their FileID into ND, and each TCO gets its extra parameters from
            // TCOManager by its Usecase. Changing items during enumeration is allowed because the
            // list itself is not modified.
            using (List<TCO>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TCO current;
                    current = enumerator.Current;
                    if (hw.WithoutSnid)
                    {
                        current.ND = hw.FileID;
                    }
                    current.AdditionParams = TCOManager.GetUsecaseParams(current.Usecase);
                }
            }
            return list;
        }

        #endregion
        //-свойства объекта
    }
}
