/*
 * Maps the Ethernet settings of a device onto a fixed 100-byte buffer held by the ConfigObject
 * base. Every property reads or writes its own bytes in place and keeps no copy. Offsets 0–15 hold
 * the header: port number, hardware version, a reserved byte and the enable flag, then the IPv4
 * address, mask and gateway at 4, 8 and 12. Three nested views (web, server and client) wrap the
 * same array at start indices 16, 20 and 36 and span 4, 16 and 64 bytes, so together they end
 * exactly at byte 100. CreateDeviceSettings must build these views over the current buffer before
 * Web, Server or Client are used; the byte-array constructor and SetDefaultProperties both call
 * it. Multi-byte numbers go through BitConverter, so they use the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Класс, описывающий настройки Ethernet (IP-устройства)
    /// </summary>
    public class IPDeviceSettings : ConfigObject
    {
        #region Объявления и описания
        /// <summary>
        /// Total buffer size: 16 header bytes plus 4 + 16 + 64 bytes for the web, server and client
        /// views.
        /// </summary>
        public const Int32 DATALENGTH = 100;

        /// <summary>
        /// Defaults are kept as dotted text. SetDefaultProperties parses them with IPAddress.Parse
        /// and writes the four bytes into Ip, Mask and Gateway.
        /// </summary>
        public const String DEFAULT_IP = "192.168.0.199";
        public const String DEFAULT_MASK = "255.255.255.0";
        public const String DEFAULT_GATE = "0.0.0.0";

        /// <summary>
        /// The server and client views store each of these enums as a single byte. A byte with no
        /// matching member still casts and keeps its number, so readers may see undeclared values.
        /// </summary>
        public enum TransportProtocol : int
        {
            Tcp = 0x00
        };

        public enum AuthenticationType : int
        {
            Open = 0x00
        };

        public enum EncryptionType : int
        {
            None = 0x00
        };

        /// <summary>
        /// View over 4 bytes of the shared buffer: the web port at +0..1 and two reserved bytes at
        /// +2..3. It keeps the array it was given, so writes land directly in the settings buffer.
        /// </summary>
        public class IPDevice_Web
        {
            internal const Int32 DATALENGTH = 4;

            public const UInt16 WEB_DEFAULT_PORT = 80;

            private Byte[] m_Data;
            private Int32 m_StartIndex;

            public IPDevice_Web(Byte[] data, Int32 startIndex)
            {
                m_Data = data;
                m_StartIndex = startIndex;
            }

            public UInt16 Port
            {
                get { return BitConverter.ToUInt16(m_Data, m_StartIndex); }
                // Writes the two bytes produced by BitConverter; on a little-endian machine the
                // default 80 becomes 0x50, 0x00.
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex); }
            }

            UInt16 Rezerv
            {
                get { return BitConverter.ToUInt16(m_Data, m_StartIndex + 2); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 2); }
            }
        }

        /// <summary>
        /// View over 16 bytes at start index 20: port at +0..1, authentication at +2, encryption at
        /// +3, transport at +4, session limit at +5, timeout at +8..11 and interval at +12..15. No
        /// property maps bytes +6 and +7.
        /// </summary>
        public class IPDevice_Server
        {
            internal const Int32 DATALENGTH = 16;

            public const UInt16 SERVER_DEFAULT_PORT = 2000;
            public const UInt32 SERVER_DEFAULT_TIMEOUT = 10000;
            public const UInt32 SERVER_DEFAULT_INTERVAL = 100;
            public const Byte SERVER_DEFAULT_MAXSESSIONS = 4;

            private Byte[] m_Data;
            private Int32 m_StartIndex;
            private UInt16 Rezerv;

            public IPDevice_Server(Byte[] data, Int32 startIndex)
            {
                m_Data = data;
                m_StartIndex = startIndex;
            }

            public UInt16 Port
            {
                get { return BitConverter.ToUInt16(m_Data, m_StartIndex); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex); }
            }

            public AuthenticationType Authentication
            {
                // The byte is cast straight to the enum with no range check.
                get { return (AuthenticationType)m_Data[m_StartIndex + 2]; }
                set { m_Data[m_StartIndex + 2] = (Byte)value; }
            }

            public EncryptionType Encryption
            {
                get { return (EncryptionType)m_Data[m_StartIndex + 3]; }
                set { m_Data[m_StartIndex + 3] = (Byte)value; }
            }

            public TransportProtocol Transport
            {
                get { return (TransportProtocol)m_Data[m_StartIndex + 4]; }
                set { m_Data[m_StartIndex + 4] = (Byte)value; }
            }

            public Byte MaxSession
            {
                get { return m_Data[m_StartIndex + 5]; }
                set { m_Data[m_StartIndex + 5] = value; }
            }

            /// <summary>
            /// Occupies four bytes at +8; the default of 10000 is written as an unsigned 32-bit
            /// number.
            /// </summary>
            public UInt32 Timeout
            {
                get { return BitConverter.ToUInt32(m_Data, m_StartIndex + 8); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 8); }
            }

            public UInt32 Interval
            {
                get { return BitConverter.ToUInt32(m_Data, m_StartIndex + 12); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 12); }
            }
        }

        /// <summary>
        /// View over the last 64 bytes of the buffer, starting at index 36. It holds the work mode
        /// at +0..1, port at +2..3, authentication at +4, encryption at +5, timeout at +8..11 and
        /// interval at +12..15. A 40-byte host name follows at +16..55, then two IPv4 DNS addresses
        /// at +56 and +60.
        /// </summary>
        public class IPDevice_Client
        {
            internal const Int32 DATALENGTH = 64;

            public const UInt16 CLIENT_DEFAULT_PORT = 14000;
            public const UInt32 CLIENT_DEFAULT_TIMEOUT = 30000;
            public const UInt32 CLIENT_DEFAULT_INTERVAL = 0;
            public const String CLIENT_DEFAULT_DNS = "0.0.0.0";

            private Byte[] m_Data;
            private Int32 m_StartIndex;
            
            private UInt16 Rezerv;

            public IPDevice_Client(Byte[] data, Int32 startIndex)
            {
                m_Data = data;
                m_StartIndex = startIndex;
            }

            /// <summary>
            /// Declared over UInt64, but Enabled reads and writes it as two bytes, so only the low
            /// 16 bits of a value reach the buffer.
            /// </summary>
            public enum WorkMode : UInt64
            {
                Disabled = 0x00,
                Active = 0x01,
                RzrvGPRS = 0x02
            };

            public WorkMode Enabled
            {
                // Reads two bytes and widens them to the enum; a stored 2 comes back as RzrvGPRS.
                get { return (WorkMode)BitConverter.ToUInt16(m_Data, m_StartIndex); }
                set { BitConverter.GetBytes((UInt16)value).CopyTo(m_Data, m_StartIndex); }
            }

            public UInt16 Port
            {
                get { return BitConverter.ToUInt16(m_Data, m_StartIndex + 2); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 2); }
            }

            public AuthenticationType Authentication
            {
                get { return (AuthenticationType)m_Data[m_StartIndex + 4]; }
                set { m_Data[m_StartIndex + 4] = (Byte)value; }
            }

            public EncryptionType Encryption
            {
                get { return (EncryptionType)m_Data[m_StartIndex + 5]; }
                set { m_Data[m_StartIndex + 5] = (Byte)value; }
            }

            public UInt32 Timeout
            {
                get { return BitConverter.ToUInt32(m_Data, m_StartIndex + 8); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 8); }
            }

            public UInt32 Interval
            {
                get { return BitConverter.ToUInt32(m_Data, m_StartIndex + 12); }
                set { BitConverter.GetBytes(value).CopyTo(m_Data, m_StartIndex + 12); }
            }

            /// <summary>
            /// Fixed 40-byte text field at +16..55 in ConfigObject.DeviceEncoding. The text ends at
            /// the first zero byte or at the end of the field.
            /// </summary>
            public String Fqdn
            {
                get
                {
                    String result = String.Empty;
                    // Any exception during the scan or the decoding is swallowed, and the getter
                    // then returns an empty string.
                    try
                    {
                        Int32 i = 0;
                        // Counts bytes up to the first zero. If none of the 40 bytes is zero, i
                        // ends at 40 and the whole field is decoded; for the bytes 'a', 'b', 0 it
                        // stops at 2.
                        for (; i < 40; i++)
                            if (m_Data[i + m_StartIndex + 16] == 0x00)
                                break;
                        result = ConfigObject.DeviceEncoding.GetString(m_Data, m_StartIndex + 16, i);
                    }
                    catch
                    {
                    }

                    return result;
                }

                set
                {
                    // Truncates by characters, not by encoded bytes, to match the 40-byte field.
                    if (value.Length > 40)
                        value = value.Substring(0, 40);
                    // Starting from a zeroed array pads the unused tail with zeros. A shorter name
                    // therefore overwrites the whole previous one and the getter finds its end;
                    // "srv" becomes three bytes followed by 37 zeros.
                    Byte[] bytes = new Byte[40];
                    Byte[] adressBytes = ConfigObject.DeviceEncoding.GetBytes(value);

                    Array.Copy(adressBytes, 0, bytes, 0, adressBytes.Length);

                    bytes.CopyTo(m_Data, m_StartIndex + 16);
                }
            }

            /// <summary>
            /// Occupies four bytes at +56. The setter copies only the first four bytes of the
            /// address, so an IPv4 address is expected. DNS2 uses the next four bytes at +60.
            /// </summary>
            public IPAddress DNS1
            {
                get
                {
                    Byte[] ip = new Byte[4];
                    Array.Copy(m_Data, m_StartIndex + 56, ip, 0, ip.Length);
                    return new IPAddress(ip);
                }
                set
                {
                    Array.Copy(value.GetAddressBytes(), 0, m_Data, m_StartIndex + 56, 4);
                }
            }

            public IPAddress DNS2
            {
                get
                {
                    Byte[] ip = new Byte[4];
                    Array.Copy(m_Data, m_StartIndex + 60, ip, 0, ip.Length);
                    return new IPAddress(ip);
                }
                set
                {
                    Array.Copy(value.GetAddressBytes(), 0, m_Data, m_StartIndex + 60, 4);
                }
            }

            /// <summary>
            /// Возвращает строковое представление рабочего состояния клиента.
            /// </summary>
            /// <param name="mode">Значение параметра TField_ipconf.cl_Enabled</param>
            /// <returns>Строковое представление рабочего состояния клиента</returns>
            public static String ConvertWorkModeToString(WorkMode mode)
            {
                // Maps each work mode to its Russian caption. Any other value, including a stored
                // 16-bit number with no member, yields the unknown-mode text.
                switch (mode)
                {
                    case WorkMode.Disabled: return "Отключено";
                    case WorkMode.Active: return "Основной канал";
                    case WorkMode.RzrvGPRS: return "Резервный канал";
                    default: return "Неизвестный режим";
                }
            }
        }
        #endregion

        public IPDeviceSettings()
        {
        }

        /// <summary>
        /// The base keeps the supplied array, and the views must then be built over it; otherwise
        /// Web, Server and Client stay null.
        /// </summary>
        public IPDeviceSettings(Byte[] data) : base(data)
        {
            CreateDeviceSettings();
        }

        protected override CONFIGTYPE ConfigType
        {
            get { return CONFIGTYPE.CONFIGTYPE_PPK; }
        }

        protected override Int32 DataLength
        {
            get
            {
                return DATALENGTH;
            }
        }

        //Заполнение поля по умолчанию
        protected override void SetDefaultProperties()
        {
            // Base defaults run first, then every field of this layout is written.
            base.SetDefaultProperties();

            PortNum = 0;
            HdVersion = 0;
            Rezerv = 0x00;
            // The enable byte at offset 3 defaults to 1.
            Enabled = 1;
            Ip = IPAddress.Parse(DEFAULT_IP);
            Mask = IPAddress.Parse(DEFAULT_MASK);
            Gateway = IPAddress.Parse(DEFAULT_GATE);

            // Web, Server and Client must exist before the default assignments below, because
            // those assignments write through them.
            CreateDeviceSettings();

            Server.Port = IPDevice_Server.SERVER_DEFAULT_PORT;
            Server.Timeout = IPDevice_Server.SERVER_DEFAULT_TIMEOUT;
            Server.Interval = IPDevice_Server.SERVER_DEFAULT_INTERVAL;
            Server.MaxSession = IPDevice_Server.SERVER_DEFAULT_MAXSESSIONS;
            Server.Transport = TransportProtocol.Tcp;
            Server.Authentication = AuthenticationType.Open;
            Server.Encryption = EncryptionType.None;

            Web.Port = IPDevice_Web.WEB_DEFAULT_PORT;

            // The client starts disabled and gets its port, timeout and interval constants; DNS1
            // is set to 0.0.0.0.
            Client.Enabled = IPDevice_Client.WorkMode.Disabled;
            Client.Port = IPDevice_Client.CLIENT_DEFAULT_PORT;
            Client.Authentication = AuthenticationType.Open;
            Client.Encryption = EncryptionType.None;
            Client.Timeout = IPDevice_Client.CLIENT_DEFAULT_TIMEOUT;
            Client.Interval = IPDevice_Client.CLIENT_DEFAULT_INTERVAL;
            Client.DNS1 = IPAddress.Parse(IPDevice_Client.CLIENT_DEFAULT_DNS);
        }

        /// <summary>
        /// Builds the three views over the current Data array at 16, 20 and 36. Each view keeps
        /// that array, so if the buffer is replaced the views still refer to the old array until
        /// this runs again.
        /// </summary>
        private void CreateDeviceSettings()
        {
            Web = new IPDevice_Web(Data, 16);

            Server = new IPDevice_Server(Data, 20);

            Client = new IPDevice_Client(Data, 36);
        }

        /// <summary>
        /// Header byte 0. HdVersion, the reserved byte and Enabled follow at bytes 1, 2 and 3.
        /// </summary>
        public Byte PortNum
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }

        public Byte HdVersion
        {
            get { return Data[1]; }
            set { Data[1] = value; }
        }

        Byte Rezerv
        {
            get { return Data[2]; }
            set { Data[2] = value; }
        }

        public Byte Enabled
        {
            get { return Data[3]; }
            set { Data[3] = value; }
        }

        /// <summary>
        /// Reads the four address bytes at offsets 4–7 into a new IPAddress each time. The setter
        /// copies the first four bytes of GetAddressBytes, so IPv4 is expected. Mask and Gateway
        /// follow the same pattern at 8 and 12.
        /// </summary>
        public IPAddress Ip
        {
            get 
            {
                Byte[] ip = new Byte[4];
                Array.Copy(Data, 4, ip, 0, ip.Length);
                return new IPAddress(ip);
            }

            set
            {
                Array.Copy(value.GetAddressBytes(), 0, Data, 4, 4);
            }
        }

        public IPAddress Mask
        {
            get
            {
                Byte[] mask = new Byte[4];
                Array.Copy(Data, 8, mask, 0, mask.Length);
                return new IPAddress(mask);
            }

            set
            {
                Array.Copy(value.GetAddressBytes(), 0, Data, 8, 4);
            }
        }

        public IPAddress Gateway
        {
            get
            {
                Byte[] gtw = new Byte[4];
                Array.Copy(Data, 12, gtw, 0, gtw.Length);
                return new IPAddress(gtw);
            }

            set
            {
                Array.Copy(value.GetAddressBytes(), 0, Data, 12, 4);
            }
        }

        /// <summary>
        /// Set only by CreateDeviceSettings, and null until it has run.
        /// </summary>
        public IPDevice_Web Web
        {
            get;
            private set;
        }

        public IPDevice_Server Server
        {
            get;
            private set;
        }

        public IPDevice_Client Client
        {
            get;
            private set;
        }
    }
}
