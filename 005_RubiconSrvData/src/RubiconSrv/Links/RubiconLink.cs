/*
 * Keeps one connection wrapper per configured device in a static list, so a shared TCP listener
 * can hand each incoming client to the matching instance. Each instance owns a CRProxy that is
 * created or replaced whenever SerialNumber changes. The proxy's connect, state-word, failure and
 * channel-switch events are turned into this class's events and into a queue of state words.
 * Request methods pack a byte buffer, send it through DoBaseCommand, strip a fixed response header
 * and parse the rest. Version checks query the device while connected and set
 * VersionCompatibility.
 */
using System;
using System.Text;
using System.Threading;
using RubiconSrv.Data;

using System.Linq;
using System.Collections.Generic;
using System.Net.Sockets;

using comserv;


namespace RubiconSrv.Links
{
	public partial class RubiconLink
	{
		public const int FILEHEADERLEN = 8;
		public const ushort FILEVERSION = (ushort)1;

		public const string FILEEXTENTION = ".rcf";

        #region APPMNG
        public static string ProgramName
        {
            get
            {
                return "Рубикон Конфигуратор";
            }
        }

        public static string ProgramDescription
        {
            get
            {
                return "Программа для конфигурирования ППК Рубикон";
            }
        }
      
        /// <summary>
        /// Setting a different port reconfigures the shared listener at once; assigning the current
        /// value does nothing. A value of 0 stops and discards the listener.
        /// </summary>
        public static ushort ListenTcpPort
        {
            get
            {
                return RubiconLink.m_ListenTcpPort;
            }
            set
            {
                if (RubiconLink.m_ListenTcpPort != value)
                {
                    RubiconLink.m_ListenTcpPort = value;
                    RubiconLink.SetInternetServerListener();
                }
            }
        }

        /// <summary>
        /// True only when the expected hardware base version is PPKE9.
        /// </summary>
        public bool WithoutSnid
        {
            get
            {
                if (InitVersion == Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Both fields are static, so every instance shares one port and one listener.
        /// </summary>
        private static ushort m_ListenTcpPort = 0;
        private static InternetServer m_InternetServer=null;
		
        /// <summary>
        /// For a port above 0, creates the server and subscribes its handler on first use,
        /// otherwise unlistens first, then listens on the new port. For port 0, unsubscribes, stops
        /// and drops any existing server so a later port starts fresh.
        /// </summary>
        private static void SetInternetServerListener()
        {
            try
            {
                if (RubiconLink.m_ListenTcpPort > 0)
                {
                    if (RubiconLink.m_InternetServer == null)
                    {
                        RubiconLink.m_InternetServer = new InternetServer();

                        RubiconLink.m_InternetServer.NewIncommingConnection += m_InternetServer_NewIncommingConnection;
                    }
                    else
                    {
                        RubiconLink.m_InternetServer.unlisten();
                    }
                    RubiconLink.m_InternetServer.listen(RubiconLink.m_ListenTcpPort);
                }
                else 
                {
                    if (RubiconLink.m_InternetServer != null)
                    {

                        RubiconLink.m_InternetServer.NewIncommingConnection -= m_InternetServer_NewIncommingConnection;
                        RubiconLink.m_InternetServer.unlisten();
                        RubiconLink.m_InternetServer = null;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Routes an incoming client to the first registered link whose active proxy has the same
        /// RubegID and TypeID and whose incoming mode is not OFF. A client with no match is
        /// ignored, and any exception is swallowed so the listener keeps running.
        /// </summary>
        private static void m_InternetServer_NewIncommingConnection(ClientCommType client)
        {
            try
            {
                // The list itself is the lock object, which serializes this search with other code
                // that locks it.
                lock (LinksCollection)
                {
                    RubiconLink rl = LinksCollection.Where(x => x.m_CRProxy != null && x.m_CRProxy.Active && x.m_IncomingConnectionType != INTERNETCONNECTIONKIND.OFF && x.m_CRProxy.RubegID == client.RubegID && x.m_CRProxy.TypeID == client.TypeID).FirstOrDefault();
                    if (rl != null && rl.m_CRProxy.Active && rl.m_IncomingConnectionType != INTERNETCONNECTIONKIND.OFF)
                    {
                        rl.m_CRProxy.AddClientSession(client);
                    }
                }
            }
            catch
            { }
        }
        #endregion
        static RubiconLink()
        {

            LinksCollection = new List<RubiconLink>();
        }

        /// <summary>
        /// Every constructed instance is added here and stays listed; the incoming-connection
        /// handler searches it.
        /// </summary>
        private static List<RubiconLink> LinksCollection { get; set; }

		/// <summary>
		/// Incoming connections are accepted by default until ChangeConnectionProperties sets
		/// another mode.
		/// </summary>
		private INTERNETCONNECTIONKIND m_IncomingConnectionType = INTERNETCONNECTIONKIND.ON;

		public bool IsOnlyConfigMode
		{
			get
			{
				return m_IsOnlyConfigMode;
			}
			// Turning the mode on while connected queues the proxy's current state word, cut to
			// its low byte, so it is processed again.
			set
			{
				
				m_IsOnlyConfigMode = value;
				if (m_CRProxy != null)
				{
					if (value && this.Connected)
					{
						AddNewStateWord((RubiconSrv.Data.STATEWORD)((byte)m_CRProxy.STATE_WORD));
					}
				}
			}
		}

		public bool IsCompareConfig { get; set; }
		public bool IsViewStatistic { get; set; }
		public bool IsViewAreaStatus { get; set; }
		public bool IsPacketWriteConfig { get; set; }

		/// <summary>
		/// Sends a version command on every read, so each access costs a device round trip. A
		/// default value comes back when disconnected, on a nonzero return code, or when the answer
		/// is shorter than 20 bytes. After the 4-byte header is skipped, four 32-bit values are
		/// read from offsets 0, 4, 8 and 12: hardware version, build, a time in seconds after a
		/// fixed base, and the serial.
		/// </summary>
		public Links.RubiconLink.FirmwareVersion Version
		{
			get
			{
				if (!this.Connected)
					return new Links.RubiconLink.FirmwareVersion();

				byte[] answer;
				RubiconSrv.Data.RETCODE rc = DoBaseCommand(RubiconSrv.Data.BASECOMMAND.BC_VERSION, null, out answer);
				if (answer != null && rc == 0 && answer.Length >= 20)
				{
					answer = answer.Skip(4).ToArray();
					Links.RubiconLink.FirmwareVersion ver = new Links.RubiconLink.FirmwareVersion()
					{
						Hardware_Version = BitConverter.ToUInt32(answer, 0),
						Build = BitConverter.ToUInt32(answer, 4),
						 Time = new DateTime(2000, 01, 01).AddSeconds(BitConverter.ToUInt32(answer, 8)),
						Serial = new HardwareID(BitConverter.ToUInt32(answer, 12))
					};

					return ver;
				
				}
					
				return new Links.RubiconLink.FirmwareVersion();
			}
		}

		public Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION InitVersion 
		{
			get 
			{
				return m_InitVersion;
			}
			// Re-runs the compatibility check, which may query the device if it is connected.
			set 
			{
				m_InitVersion = value;
				CompareVersion(Connected);

			}
		}

		public bool VersionCompatibility
		{
			get 
			{
				return m_VersionCompatibility;
			}
			private set 
			{
				m_VersionCompatibility = value;
			
			}
		}
        public void ResetEventIndex()
        {
            // -1 marks that no event index is known yet.
            m_EventIndex = -1;
        }
		private int m_EventIndex = -1;

		private int m_ProtocolVersion;

		public int ProtocolVersion
		{
			get { return m_ProtocolVersion; }
		}

	    /// <summary>
	    /// Assigning SerialNumber here creates the CRProxy and wires its events. It must come
	    /// before anything that reads m_CRProxy, such as Connected.
	    /// </summary>
	    public RubiconLink(int protocolVersion, ushort serial, ulong id, Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION version = Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE)
		{
            m_ProtocolVersion = protocolVersion;
           
            SerialNumber = serial;
            ID = id;

		    m_InitVersion = version;
			m_VersionCompatibility = true;
			
            LinksCollection.Add(this);


		}

		/// <summary>
		/// Only the low byte of the proxy's state word is kept.
		/// </summary>
		private void m_CRProxy_WordStateChanged(int stateWord)
		{
			AddNewStateWord((RubiconSrv.Data.STATEWORD)((byte)stateWord));
		}

        /// <summary>
        /// Does nothing while no queue exists. Enqueuing happens under a lock on the queue itself.
        /// </summary>
        private void AddNewStateWord(RubiconSrv.Data.STATEWORD sw)
        {
            if (m_StateWordCollection != null)
            {
                lock (m_StateWordCollection)
                {
                    m_StateWordCollection.Enqueue(sw);
                }
            }
        }

		/// <summary>
		/// Compatibility is recomputed before the event is raised, so handlers already see the
		/// updated VersionCompatibility.
		/// </summary>
		private void m_CRProxy_ConnectState(bool connected)
		{
			this.CompareVersion(connected);
			if (ConnectStateChanged != null)
			{
				this.ConnectStateChanged(connected, this.ID, "");
			}
		}

		/// <summary>
		/// The link counts as compatible unless it is connected, an expected version is set, and
		/// the device's reported base version differs. A failed version query returns a default
		/// FirmwareVersion, whose base version is then compared.
		/// </summary>
		private void CompareVersion(bool connected)
		{
			if (connected && m_InitVersion != Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE)
			{
				if (this.Version.Base_Version != this.InitVersion)
				{
					m_VersionCompatibility = false;
					return;
				}
				m_VersionCompatibility = true;
			}
			else
			{
				m_VersionCompatibility = true;
			}
			return;
		}
			

		public CRProxy CRProxy
		{
			get { return m_CRProxy; }
		}

		/// <summary>
		/// Non-OK codes get a prefix with the numeric code; RC_OK yields an empty string. An
		/// unlisted code gets a not-found text that repeats the code as an int.
		/// </summary>
		public static string ConvertRetCodeToString(RubiconSrv.Data.RETCODE rc)
		{
			string s = "Код ошибки [" + ((byte)rc).ToString() + "]: ";
			switch (rc)
			{
				case RubiconSrv.Data.RETCODE.RC_OK: s = ""; break;
				case RubiconSrv.Data.RETCODE.RC_USERNOTFOUND: s += "Пользователь не найден"; break;
				case RubiconSrv.Data.RETCODE.RC_ERROROBJECTTYPE: s += "Ошибка типа объекта"; break;
				case RubiconSrv.Data.RETCODE.RC_UNKNOWCOMMAND: s += "Неизвестная команда"; break;
				case RubiconSrv.Data.RETCODE.RC_ENDOFOBJECTLIST: s += "Конец списка объектов"; break;
				case RubiconSrv.Data.RETCODE.RC_NONEWPROTOCOLRECORDS: s += "Нет новых записей журнала событий"; break;

				case RubiconSrv.Data.RETCODE.RC_WIRELESS_CRC_ERROR: s += "Ошибка CRC"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_BUSY: s += "Контроллер занят выполнением предыдущем комманде"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_PARAMETER_ERROR: s += "Ошибка параметра"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_UNSUPPORTED_COMMAND: s += "Неподдерживаемая команда"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_BIND_ERROR: s += "Ошибка связывания, несовпадение типа устройства"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_CHANNEL_BUSY: s += "Канал занят"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_COMMAND_IN_PROGRESS: s += "Команда выполняется"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_NET_SETTINGS_ERROR: s += "Не задан номер сети и частотной литеры"; break;
				case RubiconSrv.Data.RETCODE.RC_WIRELESS_DEVICE_NOT_FOUND: s += "Устройство не найдено"; break;


				case RubiconSrv.Data.RETCODE.RC_FILENOTFOUND: s += "Файл не найден"; break;
				case RubiconSrv.Data.RETCODE.RC_FILEWRITEERROR: s += "Ошибка записи файла"; break;
				case RubiconSrv.Data.RETCODE.RC_EOF: s += "Превышен размер файла"; break;
				case RubiconSrv.Data.RETCODE.RC_CMDNOTSUPPORTED: s += "Команда не поддерживается"; break;
				case RubiconSrv.Data.RETCODE.RC_CMDNOTCONNECTED: s += "Нет связи с прибором"; break;
				case RubiconSrv.Data.RETCODE.RC_CMDNOTCORRECT: s += "Команда запроса не соответствует ответу"; break;
				case RubiconSrv.Data.RETCODE.RC_FILEVERSIONNOTSUP: s += "Версия файла не поддерживается"; break;
				case RubiconSrv.Data.RETCODE.RC_ONLYCONFIG: s += "Нет лицензии на управление"; break;
				case RubiconSrv.Data.RETCODE.RC_VERSIONCONFLICT: s += "Конфликт версии конфигурации и версии прибора"; break;
				case RubiconSrv.Data.RETCODE.RC_RESETPPK: s += "Нужна перезагрузка прибора"; break;
				case RubiconSrv.Data.RETCODE.RC_NORIGHTS: s += "Недостаточно прав на управление"; break;
				case RubiconSrv.Data.RETCODE.RC_PPKCOMMANDNOTSUPPORTED: s += "Команда не поддерживается для текущей версии прибора"; break;
				case RubiconSrv.Data.RETCODE.RC_UNKNOWNERROR: s += "Неизвестная ошибка"; break;


				case RubiconSrv.Data.RETCODE.RC_COMMAND_IN_PROGRESS: s += "Команда в режиме обработки"; break;
				case RubiconSrv.Data.RETCODE.RC_ERROR: s += "Ошибка выполнения команды"; break;
				case RubiconSrv.Data.RETCODE.RC_NO_CONNECTION: s += "Связь с СУ отсутствует"; break;
				case RubiconSrv.Data.RETCODE.RC_CONFIG_ERROR: s += "Ошибка не соответсия конфигурации"; break;
				case RubiconSrv.Data.RETCODE.RC_TYPE_ERROR: s += "Ошибка типа устройства"; break;

				default: s = s + "Код не найден [" + ((int)rc).ToString() + "]"; break;
			}
			return s;
		}


		/// <summary>
		/// Shifts the ID right by 8 and compares with 64, e.g. ID 0x4005 gives 0x40 = 64, so the
		/// fire-area file is returned. Any other ID gives file ID 0.
		/// </summary>
		public static FILEIDS GetFileIDByObjectSNID(ConfigObject.SNID snid)
		{
			if (snid.ID >> 8 == 64)
			{
				return FILEIDS.ID_ALARM_FIRE_AREA;
			}
			return (FILEIDS)0;

		}


		public bool Connected
		{
			get
			{
				// Reads straight from the current proxy, so it reflects whichever proxy
				// SerialNumber last created.
				return m_CRProxy.Connected;
			}
		}

		/// <summary>
		/// Started once on the first Connect and kept for the object's lifetime. As a background
		/// thread it does not keep the process alive.
		/// </summary>
		private System.Threading.Thread m_StateWordAnalizer = null;

		

		/// <summary>
		/// Exceptions from the proxy become a ConnectStateChanged(false, ID, message) event and a
		/// false result rather than propagating.
		/// </summary>
		public bool Connect()
		{
			if (m_StateWordAnalizer == null)
			{
				m_StateWordAnalizer = new Thread(new ParameterizedThreadStart(AnalizerWork));
				m_StateWordAnalizer.Name = "StateWordAnalizer";
				m_StateWordAnalizer.IsBackground = true;
				m_StateWordAnalizer.Start();
			}

			bool suc = false;
			try
			{
				suc= m_CRProxy.Connect();

			}
			catch(Exception ex)
			{
				if (ConnectStateChanged != null)
					ConnectStateChanged(false, ID, ex.Message);
				return false;


			}

            return suc;		
		}


		public void DisConnect()
		{
			m_CRProxy.Disconnect();
		}

		/// <summary>
		/// Disconnects first, because setting SerialNumber may replace the proxy. ONLY_INCOMING
		/// installs a FakeCommType and returns without reconnecting. RS-485 and Ethernet reuse the
		/// existing comm object of the same type when there is one. Any other kind returns without
		/// changing the comm type or reconnecting.
		/// </summary>
		public void ChangeConnectionProperties(RubiconConfig cfg)
		{
			bool wasConnected = false;
			if (Connected)
			{
				wasConnected = true;
				DisConnect();
			}

			SerialNumber = cfg.SerialNumber;
			ConnectionKind = cfg.ConnType;
			SDCardPath = cfg.SDCardPath;
			IsViewStatistic = cfg.ProjectViewStatistic;

			BaseCommType commType = null;
			m_IncomingConnectionType = cfg.IncomingType;

			if (cfg.IncomingType == INTERNETCONNECTIONKIND.ONLY_INCOMING)
			{
				m_CRProxy.CommType = new FakeCommType();
				return;
			}

			if (cfg.ConnType == CONNECTIONKIND.CN_RS485)
			{
				commType = m_CRProxy.CommType as CRCommType;
				if (commType == null)
					commType = new CRCommType();

				commType.Slave = true;
				(commType as CRCommType).COMBaudRate = cfg.BoudRate;
				(commType as CRCommType).PortName = "COM" + ((byte)cfg.PortNumber).ToString();
			}
			else if (cfg.ConnType == CONNECTIONKIND.CN_ETHERNET)
			{
				commType = m_CRProxy.CommType as InternetCommType;
				if (commType == null)
					commType = new InternetCommType();

				(commType as InternetCommType).hostPort = cfg.HostPort;
				(commType as InternetCommType).hostName = cfg.HostName;
				(commType as InternetCommType).serNum = cfg.SerialNumber;
			}
			else
			{
				return;
			}

			m_CRProxy.CommType = commType;

			// Reconnects only if the link was connected when the call began.
			if (wasConnected)
				Connect();
		}


		public event delegate_ConnectStateChanged ConnectStateChanged;
		public event delegate_ConnetionSwitched ConnetionSwitched;
		public event delegate_NewEvent NewLogEvent;
		public event delegate_NewStatuses NewStatuses;
        public event delegate_NewStatusesV4 NewStatusesV4;
		
		public event delegate_FindNewSerials NewSerialsFind;
		public event delegate_FindStateChanged FindStateChanged;


		
		public UInt32 SerialNumber
		{
			get
			{
				return m_CRProxy.RubegID;
			}
			// Assigning the current serial does nothing. Otherwise the old proxy is disconnected
			// and its handlers removed, so it can no longer raise events here. A new proxy is then
			// built from the low 16 bits of the value.
			set
			{
				if (m_CRProxy != null && m_CRProxy.RubegID == value)
					return;

				if (m_CRProxy != null)
				{
					m_CRProxy.Disconnect();

					m_CRProxy.ConnectState -= new ConnectDelegate(m_CRProxy_ConnectState);
					m_CRProxy.WordStateChanged -= new WordStateChangedDelegate(m_CRProxy_WordStateChanged);
					m_CRProxy.CannotConnect -= (m_CRProxy_CannotConnect);
					m_CRProxy.SwitchConnection -= m_CRProxy_SwitchConnection;
				}

				m_CRProxy = new CRProxy((UInt16)value);
				// This TypeID must match the TypeID of incoming clients for the listener handler
				// to pick this link.
				m_CRProxy.TypeID = 0x22;
				m_CRProxy.ConnectState += new ConnectDelegate(m_CRProxy_ConnectState);
				m_CRProxy.WordStateChanged += new WordStateChangedDelegate(m_CRProxy_WordStateChanged);
				m_CRProxy.CannotConnect += m_CRProxy_CannotConnect;
				m_CRProxy.SwitchConnection += m_CRProxy_SwitchConnection;
			}
		}

		/// <summary>
		/// Builds a readable message naming both channels and raises it only when a handler is
		/// attached.
		/// </summary>
		private void m_CRProxy_SwitchConnection(CONNECTION_TYPE from, CONNECTION_TYPE to)
		{
			if (ConnetionSwitched != null)
			{
				string msg = string.Format("Канал связи переключен с '{0}' на '{1}'", ConvertConnectionType(from), ConvertConnectionType(to));
				ConnetionSwitched(msg, ID);
			}
		}
		/// <summary>
		/// Reports a failed connection attempt through the same event as state changes, with the
		/// reason as text.
		/// </summary>
		private void m_CRProxy_CannotConnect(CC_REASON reason)
		{
			if (ConnectStateChanged != null)
			{
				this.ConnectStateChanged(false, ID, ConverCCReasonToString(reason));
			}
		}

		/// <summary>
		/// Each failure reason maps to a fixed user message; reasons that are not listed get a
		/// generic text.
		/// </summary>
		private string ConverCCReasonToString(CC_REASON reason)
		{
			switch (reason)
			{
				case CC_REASON.CCR_DESCRIPTOR_ERROR:

					return string.Format(@"Программа не может открыть порт! Возможные причины:{0}
                  -  Неправильно установлен драйвер;{0}
                  -  Порт занят другим устройством;{0}
См. документ 'Настройка связи с компьютером' (http://www.vendor.example/file_archive/documentation/CONNECTION.pdf)", Environment.NewLine);
				case CC_REASON.CCR_NOT_CONNECTED:
					return string.Format("Программа не может связаться с прибором!");
				case CC_REASON.CCR_NO_ANSWER:
					return string.Format(@"'Тишина' на линии! Возможные причины:{0}
                  -  Нет физического подключения к прибору;{0}
                  -  Выбран неверный COM порт на ПК;{0}
                  -  прибор не включен;{0}
                  -  В списке устройств прибора нет ни одного устройства (необходимо добавить ПК в список);{0}
                  -  Неисправность адаптера RS-485;;",Environment.NewLine);
				case CC_REASON.CCR_WRONG_SERIAL:
					return string.Format("Введен неправильный серийный номер прибора!");
				case CC_REASON.CCR_NO_PC_IN_DEVICELIST:
					return string.Format("В устройство прибора не добавлен ПК (добавьте его с консоли прибора)!");
				case CC_REASON.CCR_BROKEN_DATA:
					return string.Format(@"В линии нарушена целостность данных! Возможные причины:{0}
                  -  Настройки скорости связи различаются на приборе и ПК;{0}
                  -  Перепутаны линия A и B в RS-485;{0}
                  -  Нет контакта с одной из линией (A или B);
                  -  Неисправность адаптера RS-485;{0}",Environment.NewLine);
				default:
					return "Невозможно подключиться к прибору по неизвестной причине!";
			}

		}


        public ulong ID { get; set; }

		public string SDCardPath { get; set; }
		
        private CRProxy m_CRProxy;
        private Queue<STATEWORD> m_StateWordCollection;
        private bool m_IsOnlyConfigMode;
        private FirmwareVersion.HW_BASE_VERSION m_InitVersion;
        private bool m_VersionCompatibility;
        private int tick;
        private bool m_BindProcess;

        /// <summary>
        /// The serial goes into bytes 0–3 and the ID into bytes 4–5 of an 8-byte buffer. On success
        /// the first 5 response bytes are skipped and the rest is decoded with the device encoding;
        /// a response under 6 bytes gives a fixed error text.
        /// </summary>
        public string RequestTextInfo(UInt32 sn, UInt16 id)
        {
            byte[] data;
            byte[] inBuff = new byte[8];

            BitConverter.GetBytes(sn).CopyTo(inBuff, 0);
            BitConverter.GetBytes(id).CopyTo(inBuff, 4);


            RETCODE rc = DoBaseCommand(BASECOMMAND.BC_TEXTINFO, inBuff, out data);
            if (rc == RETCODE.RC_OK && data != null && data.Length >= 6)
            {
                byte[] str = data.Skip(5).ToArray();
                return ConfigObject.DeviceEncoding.GetString(str);
            }

            return "Ошибка запроса";

        }

        /// <summary>
        /// Uses the same serial and ID layout in a 6-byte buffer. It needs at least 88 response
        /// bytes and skips a 4-byte header before parsing; it returns null otherwise.
        /// </summary>
        public AddressWireInfo RequestWireInfo(UInt32 sn, UInt16 id)
        {
            byte[] data;
            byte[] inBuff = new byte[6];

            BitConverter.GetBytes(sn).CopyTo(inBuff, 0);
            BitConverter.GetBytes(id).CopyTo(inBuff, 4);

            RETCODE rc = DoBaseCommand(BASECOMMAND.BC_AWINFO, inBuff, out data);
            if (rc == RETCODE.RC_OK && data != null && data.Length >= 88)
            {
                byte[] str = data.Skip(4).ToArray();
                AddressWireInfo wi = new AddressWireInfo(str);
                return wi;
            }

            return null;
        }

       
		/// <summary>
		/// Sends requests in batches of up to 15 entries. Each batch is a count byte followed by 12
		/// bytes per entry: 6 of area SNID, then 6 of technic SNID. For example, 3 entries need 1 +
		/// 36 = 37 bytes. An empty list skips the loop and returns an empty result.
		/// </summary>
		public List<RequestedStatus> RequestStatus(List<RequestStruct> reqStr, ushort userID)
		{

			List<RequestedStatus> statuses = new List<RequestedStatus>();


			byte[] data;

			int count = reqStr.Count >= 15 ? 15 : reqStr.Count;
			int startPos = 0;
			int p = 0;
			byte[] inBuff = new byte[1 + 12 * count];

			while (count != 0)
			{


				// Fills the batch one entry per loop pass; startPos is the slot within the batch
				// and p counts finished batches.
				RequestStruct str = reqStr[startPos + p * 15];

				Array.Copy(str.areaSNID.Data, str.areaSNID.m_Index, inBuff, 1 + 12 * startPos, 6);
				Array.Copy(str.technicSNID.Data, str.technicSNID.m_Index, inBuff, 1 + 12 * startPos + 6, 6);



				// Once the last slot is filled, sets the count and writes userID into the two
				// bytes after it, then sends the batch.
				if (startPos == count - 1)
				{
					inBuff[0] = (byte)count;
					BitConverter.GetBytes(userID).CopyTo(inBuff, 1);
					var rc = DoBaseCommand(BASECOMMAND.BC_GET_LISTOBJINFO, inBuff, out data);
					// A failed or too-short reply ends the loop, and the statuses already gathered
					// are returned.
					if (rc != RETCODE.RC_OK || data == null || data.Length < 4 + 1)
						break;

					byte[] body = data.Skip(4).ToArray();
					byte n = body[0];
					// Parses the smaller of the device's count and the records that fit in the
					// body, so a short reply never reads past its end.
					int available = (body.Length - 1) / RequestedStatus.STATUSLENGTH;

					for (int i = 0; i < n && i < available; i++)
					{

						byte[] buff = new byte[RequestedStatus.STATUSLENGTH];
						Array.Copy(body, 1 + buff.Length * i, buff, 0, buff.Length);

						statuses.Add(new RequestedStatus(buff));

					}
					// A batch under 15 entries is the last one.
					if (count < 15)
						break;
					p++;
					// With 20 entries, the first batch has 15; then p = 1 and count = 20 − 15 = 5,
					// covering entries 15 to 19.
					count = reqStr.Count - p * count >= 15 ? 15 : reqStr.Count - p * count;

					startPos = 0;

					inBuff = new byte[1 + 12 * count];

				}
				else
				{
					startPos++;
				}
			}
			return statuses;
		}
	}    


}
