/*
 * Wraps a fixed 182-byte configuration block for one serial port and exposes its fields as typed
 * properties that read and write straight into the inherited Data array. Bytes 0 to 7 hold the
 * port number, hardware version, port type and speed. From byte 8 on, the same bytes are seen
 * either through a ModemConfig or through an ArcherConfig; both are built over Data at offset 8,
 * so writing through one changes what the other reads. Setting Type zeroes that shared region and
 * writes defaults through the view that matches the new type. The views keep the array reference
 * they were given, so they are rebuilt by the byte-array constructor and by SetDefaultProperties
 * whenever they must point at the current Data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RubiconSrv.Data
{
    public class RS232Settings : ConfigObject
    {
        /// <summary>
        /// Total size is the 8 header bytes plus the 174-byte modem layout, the larger of the two
        /// views; the archer view needs only 12 of those bytes.
        /// </summary>
        public const int DATALENGTH = 182;

        /// <summary>
        /// Written to ArcherConfig.Code by the Type setter when the port is switched to the archer
        /// mode.
        /// </summary>
        public const uint DEFAULTCODE = 0x22221111;

        /// <summary>
        /// Kept as a single byte at Data[2]; the member order gives the stored values 0 to 3.
        /// </summary>
        public enum RS232_TYPE
        {
            RS232_TYPE_DISABLED,
            RS232_TYPE_PRINTER,
            RS232_TYPE_MODEM,
            RS232_TYPE_ARCHER,
        };
        /// <summary>
        /// Typed view over 174 bytes starting at m_StartIndex in an array owned by someone else.
        /// Layout: byte 0 holds flags, bytes 1 to 3 hold single-byte settings, 4 timeout, 8
        /// interval, 12 port, 14 FQDN (40 bytes), 54 APN (40), 94 domain (40), 134 user name (16),
        /// 150 password (16), and 166 and 170 the two IPv4 DNS addresses.
        /// </summary>
        public class ModemConfig
        {
            public const int DATALENGTH = 174;

            private byte[] m_Data;
            private int m_StartIndex;

            /// <summary>
            /// Only the reference is stored, so every getter reads the owner's current bytes and
            /// every setter edits them in place.
            /// </summary>
            public ModemConfig(byte[] data, int startIndex)
            {
                m_Data = data;
                m_StartIndex = startIndex;
            }

            /// <summary>
            /// Send and receive flags share the first byte as bit 0 and bit 1.
            /// </summary>
            public bool Enable_send_sms
            {
                get { return GetBit(m_Data[m_StartIndex], 0); }
                set { m_Data[m_StartIndex] = SetBit(m_Data[m_StartIndex], 0, value); }
            }

            public bool Enable_receive_sms
            {
                get { return GetBit(m_Data[m_StartIndex], 1); }
                set { m_Data[m_StartIndex] = SetBit(m_Data[m_StartIndex], 1, value); }
            }

            /// <summary>
            /// Raw byte at offset 1, stored as given; the Type setter writes 0 here as the modem
            /// default.
            /// </summary>
            public byte Enabled_gprs
            {
                get { return m_Data[m_StartIndex + 1]; }
                set { m_Data[m_StartIndex + 1] = value; }
            }

            public byte Authentication
            {
                get { return m_Data[m_StartIndex + 2]; }
                set { m_Data[m_StartIndex + 2] = value; }
            }

            public byte Encryption
            {
                get { return m_Data[m_StartIndex + 3]; }
                set { m_Data[m_StartIndex + 3] = value; }
            }

            /// <summary>
            /// Four bytes at offset 4 in BitConverter's machine byte order; the Type setter writes
            /// 300000 here as the modem default.
            /// </summary>
            public uint Timeout
            {
                get { return BitConverter.ToUInt32(m_Data, m_StartIndex + 4); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 4); }
            }

            public uint Interval
            {
                get { return BitConverter.ToUInt32(m_Data, m_StartIndex + 8); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 8); }
            }

            /// <summary>
            /// Two bytes at offset 12; the modem default written by the Type setter is 14000.
            /// </summary>
            public ushort Port
            {
                get { return BitConverter.ToUInt16(m_Data, m_StartIndex + 12); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 12); }
            }

            /// <summary>
            /// Text field of 40 bytes at offset 14, ended by the first zero byte unless the text
            /// fills all 40 bytes.
            /// </summary>
            public string Fqdn
            {
                get
                {
                    string value = string.Empty;
                    try
                    {
                        int length;
                        // Counts bytes up to the first zero, capped at 40. For stored bytes
                        // 'a','b','c',0 the loop stops at 3 and three bytes are decoded; with no
                        // zero in the field, all 40 are decoded.
                        for (length = 0; length < 40; length++)
                        {
                            if (m_Data[length + m_StartIndex + 14] == 0x00) break;
                        }
                        value = ConfigObject.DeviceEncoding.GetString(m_Data, m_StartIndex + 14, length);
                    }
                    catch { }

                    // An exception while scanning or decoding is swallowed, so the caller gets the
                    // empty string.
                    return value;
                }
                set
                {
                    // Truncation counts characters before encoding.
                    if (value.Length > 40)
                    {
                        value = value.Substring(0, 40);
                    }

                    // The value is encoded into a fresh zeroed 40-byte buffer and the whole buffer
                    // is copied. This clears any tail left by a longer previous value, so the
                    // getter stops at the new end.
                    byte[] fqdn = new byte[40];
                    byte[] valueAsArray = ConfigObject.DeviceEncoding.GetBytes(value);
                    Array.Copy(valueAsArray, 0, fqdn, 0, valueAsArray.Length);
                    fqdn.CopyTo(m_Data, m_StartIndex + 14);
                }
            }

            /// <summary>
            /// Same scheme as Fqdn, a 40-byte zero-padded field at offset 54.
            /// </summary>
            public string Apn
            {
                get 
                {
                    string value = string.Empty;
                    try
                    {
                        int length;
                        for (length = 0; length < 40; length++)
                        {
                            if (m_Data[length + m_StartIndex + 54] == 0x00) break;
                        }
                        value = ConfigObject.DeviceEncoding.GetString(m_Data, m_StartIndex + 54, length);
                    }
                    catch { }

                    return value;
                }
                set
                {
                    if (value.Length > 40)
                    {
                        value = value.Substring(0, 40);
                    }

                    byte[] apn = new byte[40];
                    byte[] valueAsArray = ConfigObject.DeviceEncoding.GetBytes(value);
                    Array.Copy(valueAsArray, 0, apn, 0, valueAsArray.Length);
                    apn.CopyTo(m_Data, m_StartIndex + 54); 
                }
            }

            /// <summary>
            /// Same scheme as Fqdn, a 40-byte zero-padded field at offset 94.
            /// </summary>
            public string Domain
            {
                get
                {
                    string value = string.Empty;
                    try
                    {
                        int length;
                        for (length = 0; length < 40; length++)
                        {
                            if (m_Data[length + m_StartIndex + 94] == 0x00) break;
                        }
                        value = ConfigObject.DeviceEncoding.GetString(m_Data, m_StartIndex + 94, length);
                    }
                    catch { }

                    return value;
                }
                set
                {
                    if (value.Length > 40)
                    {
                        value = value.Substring(0, 40);
                    }

                    byte[] domain = new byte[40];
                    byte[] valueAsArray = ConfigObject.DeviceEncoding.GetBytes(value);
                    Array.Copy(valueAsArray, 0, domain, 0, valueAsArray.Length);
                    domain.CopyTo(m_Data, m_StartIndex + 94);
                }
            }

            /// <summary>
            /// Same scheme as Fqdn but 16 bytes long, at offset 134; the cap of 16 applies in both
            /// getter and setter.
            /// </summary>
            public string UserName
            {
                get
                {
                    string value = string.Empty;
                    try
                    {
                        int length;
                        for (length = 0; length < 16; length++)
                        {
                            if (m_Data[length + m_StartIndex + 134] == 0x00) break;
                        }
                        value = ConfigObject.DeviceEncoding.GetString(m_Data, m_StartIndex + 134, length);
                    }
                    catch { }

                    return value;
                }
                set
                {
                    if (value.Length > 16)
                    {
                        value = value.Substring(0, 16);
                    }

                    byte[] userName = new byte[16];
                    byte[] valueAsArray = ConfigObject.DeviceEncoding.GetBytes(value);
                    Array.Copy(valueAsArray, 0, userName, 0, valueAsArray.Length);
                    userName.CopyTo(m_Data, m_StartIndex + 134);
                }
            }

            /// <summary>
            /// Same 16-byte scheme as UserName, at offset 150, ending right before the DNS
            /// addresses.
            /// </summary>
            public string Password
            {
                get
                {
                    string value = string.Empty;
                    try
                    {
                        int length;
                        for (length = 0; length < 16; length++)
                        {
                            if (m_Data[length + m_StartIndex + 150] == 0x00) break;
                        }
                        value = ConfigObject.DeviceEncoding.GetString(m_Data, m_StartIndex + 150, length);
                    }
                    catch { }
                    return value;
                }
                set
                {
                    if (value.Length > 16)
                    {
                        value = value.Substring(0, 16);
                    }

                    byte[] password = new byte[16];
                    byte[] valueAsArray = ConfigObject.DeviceEncoding.GetBytes(value);
                    Array.Copy(valueAsArray, 0, password, 0, valueAsArray.Length);
                    password.CopyTo(m_Data, m_StartIndex + 150);
                }
            }

            /// <summary>
            /// IPv4 address stored as four raw bytes at offset 166, in the byte order
            /// GetAddressBytes and the IPAddress constructor use. The getter always builds a
            /// four-byte address.
            /// </summary>
            public System.Net.IPAddress DNS1
            {
                get
                {
                    byte[] ipBytes = new byte[4];
                    Array.Copy(m_Data, m_StartIndex + 166, ipBytes, 0, ipBytes.Length);
                    return new System.Net.IPAddress(ipBytes);
                }
                set
                {
                    if (value != null)
                    {
                        Array.Copy(value.GetAddressBytes(), 0, m_Data, m_StartIndex + 166, 4);
                    }
                    else
                    {
                        Array.Copy(new byte[] { 0x0, 0x0, 0x0, 0x0 }, 0, m_Data, m_StartIndex + 166, 4);
                    }
                }
            }

            /// <summary>
            /// Same layout as DNS1, at offset 170, the last four bytes of the 174-byte view.
            /// </summary>
            public System.Net.IPAddress DNS2
            {
                get
                {
                    byte[] ipBytes = new byte[4];
                    Array.Copy(m_Data, m_StartIndex + 170, ipBytes, 0, ipBytes.Length);
                    return new System.Net.IPAddress(ipBytes);
                }
                set
                {
                    if (value != null)
                    {
                        Array.Copy(value.GetAddressBytes(), 0, m_Data, m_StartIndex + 170, 4);
                    }
                    else
                    {
                        Array.Copy(new byte[] { 0x0, 0x0, 0x0, 0x0 }, 0, m_Data, m_StartIndex + 170, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Typed view over 12 bytes: 0 code (4 bytes), 4 routing, 5 global sections, and 6, 8 and
        /// 10 three 16-bit masks. It shares array and offset with ModemConfig, so its bytes overlap
        /// the modem flags through interval.
        /// </summary>
        public class ArcherConfig
        {
            public const int DATALENGTH = 12;

            /// <summary>
            /// Stored as one byte; DYNAMIC is 0, which is also the value ClearConfigData leaves.
            /// </summary>
            public enum ROUTING
            {
                DYNAMIC,
                STATIC,
            };

            public enum GLOBALSECTIONS
            {
                HIDE,
                SHOW,
            }

            private byte[] m_Data;
            private int m_StartIndex;

            public ArcherConfig(byte[] data, int startIndex)
            {
                m_Data = data;
                m_StartIndex = startIndex;
            }

            public uint Code
            {
                get
                {
                    return BitConverter.ToUInt32(m_Data, m_StartIndex);
                }
                set
                {
                    CopyArray(BitConverter.GetBytes(value), m_Data, 0, m_StartIndex);
                }
            }

            /// <summary>
            /// Raw byte cast to the enum, so values outside the declared members pass through
            /// unchanged.
            /// </summary>
            public ROUTING Routing
            {
                get { return (ROUTING)m_Data[m_StartIndex + 4]; }
                set { m_Data[m_StartIndex + 4] = (byte)value; }
            }

            internal GLOBALSECTIONS GlobalSections
            {
                get { return (GLOBALSECTIONS)m_Data[m_StartIndex + 5]; }
                set { m_Data[m_StartIndex + 5] = (byte)value; }
            }

            internal ushort RropsMask
            {
                get
                {
                    return BitConverter.ToUInt16(m_Data, m_StartIndex + 6);
                }
                set
                {
                    CopyArray(BitConverter.GetBytes(value), m_Data, 0, m_StartIndex + 6);
                }
            }

            internal ushort LocalSectionsMask
            {
                get
                {
                    return BitConverter.ToUInt16(m_Data, m_StartIndex + 8);
                }
                set
                {
                    CopyArray(BitConverter.GetBytes(value), m_Data, 0, m_StartIndex + 8);
                }
            }

            internal ushort DevicesMask
            {
                get
                {
                    return BitConverter.ToUInt16(m_Data, m_StartIndex + 10);
                }
                set
                {
                    CopyArray(BitConverter.GetBytes(value), m_Data, 0, m_StartIndex + 10);
                }
            }

            /// <summary>
            /// Values other than HIDE and SHOW get a label with their numeric byte value.
            /// </summary>
            public string GlobalSectionsToString(GLOBALSECTIONS section)
            {
                switch (section)
                {
                    case GLOBALSECTIONS.HIDE:
                        return "Скрывать глобальные области";
                    case GLOBALSECTIONS.SHOW:
                        return "Показывать глобальные области";
                    default: return string.Format("Отображение [{0}]", (byte)section);
                }
            }

            public static string RoutingToString(ROUTING routing)
            {
                switch (routing)
                {
                    case ROUTING.DYNAMIC: return "Динамическая";
                    case ROUTING.STATIC: return "Статическая";
                    default: return string.Format("Маршрутизация тип [{0}]", (byte)routing);
                }
            }
        }

        /// <summary>
        /// Any other byte value read from Data[2] falls through to the default label with its
        /// number.
        /// </summary>
        public static string ConvertTypeToString( RS232_TYPE type)
        {
            switch (type)
            {
                case RS232_TYPE.RS232_TYPE_DISABLED: return "Нет";
                case RS232_TYPE.RS232_TYPE_PRINTER:  return "Принтер";
                case RS232_TYPE.RS232_TYPE_MODEM:    return "Модем";
                case RS232_TYPE.RS232_TYPE_ARCHER:   return "РРОП (ИСБ Стрелец)";
                default: return "Неизвестный тип " + (int)type;
            }
        }

        public RS232Settings()
        { }

        /// <summary>
        /// Once the base has taken the given bytes, both views are built over Data at offset 8.
        /// </summary>
        public RS232Settings(byte[] data)
            : base(data)
        {
            CreateModem();
            CreateArcher();
        }


        protected override CONFIGTYPE ConfigType
        {
            get { return CONFIGTYPE.CONFIGTYPE_PPK; }
        }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        /// <summary>
        /// After the base defaults, port number is set to 2 and hardware version to 0. The views
        /// are rebuilt so they refer to the current Data array.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            PortNum = 2;
            HdVersion = 0;
            CreateModem();
            CreateArcher();
        }

        private void CreateModem()
        {
            Modem = new ModemConfig( Data, 8 );
        }

        private void CreateArcher()
        {
            Archer = new ArcherConfig(Data, 8);
        }

        /// <summary>
        /// Header layout: byte 0 port number, 1 hardware version, 2 Type, 4 to 7 Speed; the
        /// configuration region starts at 8.
        /// </summary>
        private byte PortNum
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }

        private byte HdVersion
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        /// <summary>
        /// Setting the type also sets a matching speed. For modem and archer it resets the
        /// configuration region to that mode's defaults; disabled and printer leave bytes from 8 on
        /// as they were.
        /// </summary>
        public RS232_TYPE Type
        {
            get { return (RS232_TYPE)Data[2]; }
            set 
            { 
                Data[2] = (byte)value;
                switch (value)
                {
                    case RS232_TYPE.RS232_TYPE_DISABLED: Speed = 0; break;
                    case RS232_TYPE.RS232_TYPE_PRINTER: Speed = 1200; break;
                    case RS232_TYPE.RS232_TYPE_MODEM:
                        Speed = 115200;
                        // The region is cleared first because both views share it, then the
                        // defaults are written on top. Switching from archer to modem, for
                        // instance, wipes the archer code in bytes 8 to 11, which would otherwise
                        // read back as modem flags and the GPRS, authentication and encryption
                        // bytes.
                        ClearConfigData();
                        Modem.Enable_send_sms = true;
                        Modem.Enable_receive_sms = true;
                        Modem.Enabled_gprs = 0;
                        Modem.Timeout = 300000;
                        Modem.Interval = 0;
                        Modem.Port = 14000;
                        break;
                    case RS232_TYPE.RS232_TYPE_ARCHER:
                        Speed = 57600;
                        ClearConfigData();
                        // Defaults are DEFAULTCODE, dynamic routing, global sections shown and
                        // both masks set to 1; RropsMask keeps the zero left by the clear.
                        Archer.Code = DEFAULTCODE;
                        Archer.Routing = ArcherConfig.ROUTING.DYNAMIC;
                        Archer.GlobalSections = ArcherConfig.GLOBALSECTIONS.SHOW;
                        Archer.LocalSectionsMask = 1;
                        Archer.DevicesMask = 1;
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Zeroes every byte from 8 to the end of Data, which covers both views at once.
        /// </summary>
        private void ClearConfigData()
        {
            for (int i = 8; i < Data.Length; i++)
            {
                 Data[i] = 0x00;
            }
        }

        /// <summary>
        /// Four bytes at offset 4, set by the Type setter to 0, 1200, 57600 or 115200.
        /// </summary>
        public uint Speed
        {
            get { return BitConverter.ToUInt32(Data, 4); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 4); }
        }

        public ModemConfig Modem
        {
            get 
            {
                return m_Modem;
            }
            private set
            {
                m_Modem = value;
            }
        }

        public ArcherConfig Archer
        {
            get
            {
                return m_Archer;
            }
            private set
            {
                m_Archer = value;
            }
        }

        private ModemConfig m_Modem;

        private ArcherConfig m_Archer;
    }
}
