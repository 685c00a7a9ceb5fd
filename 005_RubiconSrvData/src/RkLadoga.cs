/*
 * Models an RkLadoga unit as a view over its hardware byte array. After the header come a network
 * number, a carrier frequency, one shared timing byte and 31 four-byte device slots: 3 + 31 × 4 =
 * 127 bytes. RkDevice and Timings objects read and write those bytes in place, and an
 * address-to-device dictionary lists the occupied slots; LoadDevices rebuilds it whenever Data is
 * replaced. Bind, remove and erase run the link call on a new thread and forward progress to
 * stored callbacks. On success they re-read the unit's configuration from the panel, copy its
 * bytes into Data and then report completion. GetFullIdSample and GetFullId pack wireless sensor
 * IDs from a device's type, address and sub-input index, and GetTCOName unpacks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RubiconSrv.Links;
namespace RubiconSrv.Data
{
    /// <summary>
    /// Изделие РкЛадога
    /// </summary>
    public class RkLadoga : Hardware
    {
        /// <summary>
        /// Версия структуры
        /// </summary>
        public const ushort Version = 1;
        /// <summary>
        /// Number of device slots, so valid addresses are 1..31. The same value also serves as the
        /// 5-bit mask 0x1F when a device type or address is packed into, or extracted from, a
        /// sensor ID.
        /// </summary>
        public const int RK_MAX_DEVICES = 31;
        /// <summary>
        /// Длина структуры в байтах
        /// </summary>
        public const int DATALENGTH = 127;
        /// <summary>
        /// Cached view of the unit-wide timing byte at HeaderSize + 2; it is created on first
        /// access to Timing.
        /// </summary>
        private Timings m_Timings;
        /// <summary>
        /// Occupied slots keyed by address 1..31. Each RkDevice writes straight into this unit's
        /// Data, so changing a device changes the unit's bytes.
        /// </summary>
        private Dictionary<byte, RkDevice> m_AddressDevices;
        /// <summary>
        /// The completion and progress callbacks are shared by the start-bind, remove and erase
        /// operations. Each new call overwrites them, and AsyncStopBindDevice clears them.
        /// </summary>
        private Action<bool, String> m_BindCompletedDelegate;
        private Action<int, String> m_BindProgressDelegate;
        /// <summary>
        /// Создать изделие РкЛадога
        /// </summary>
        /// <param name="line">линия, 0 - индивидуальный интерфейс</param>
        public RkLadoga(int line)
            : base(HARDWARETYPE.HT_RK, GetDataLen(line, DATALENGTH), line)
        {

        }

        /// <summary>
        /// Создать изделие
        /// </summary>
        /// <param name="data">массив данных</param>
        /// <param name="handler">хэндлер</param>
        public RkLadoga(byte[] data, ushort handler)
            : base(data, handler)
        {
            // The base constructor has already taken the array, and this call builds the device
            // dictionary from the slots found in it.
            LoadDevices();
        }

        /// <summary>
        /// Тип изделия
        /// </summary>
        public override HARDWARETYPE HWType { get { return HARDWARETYPE.HT_RK_DEVICE; } }

        /// <summary>
        /// Fills a new unit with defaults: network number 1, frequency 1, a one-minute poll
        /// interval and 5 retries. The interval and the retries share one byte. The method ends by
        /// building the device dictionary from whatever the slots hold.
        /// </summary>
        protected override void SetDefaultProperties(int line)
        {
            base.SetDefaultProperties(line);
            NetNumber = 1;
            Freq = 1;

            Timing.Interval = Timings.TIMING_INTERVAL.INTERVAL_1MIN;
            Timing.Retry = 5;

            LoadDevices();
        }

        /// <summary>
        /// Replaces the dictionary with an empty one, so RkDevice objects handed out earlier stay
        /// pointed at their slots but are no longer listed in Devices.
        /// </summary>
        private void InitDevices()
        {
            m_AddressDevices = new Dictionary<byte, RkDevice>();

            
        }

        /// <summary>
        /// SIS_RIELTA_NONE and its alias TYPE_NONE share code 0 and both hit the first case, which
        /// returns a named label rather than an "unknown" text. Any code without a case is shown
        /// with its number, e.g. 3 gives "Неизвестный тип устройства [3]".
        /// </summary>
        public static String RieltaTypeToString(RIELTA_TYPE type)
        {
            switch (type)
            {
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_NONE:
                    return "БРШС-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_PD_RK:
                    return "ПД-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_MK_RK:
                    return "МК-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_MK1_RK:
                    return "МК-РК исп.1";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_IPR_RK:
                    return "ИПР-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_FOTON12_RK:
                    return "Фотон-12-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_FOTON19_RK:
                    return "Фотон-19РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_FOTON_SH2_RK:
                    return "Фотон-Ш2-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_FOTON12B_RK:
                    return "Фотон-12Б-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_GLASS_3_RK:
                    return "Стекло-3РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_KTC_RK:
                    return "КТС-РК";
                case RkLadoga.RIELTA_TYPE.SIS_RIELTA_STZ_RK:
                    return "СТЗ-затопления";

                default:
                    return "Неизвестный тип устройства [" + (byte)type + "]";
            }
        }

        /// <summary>
        /// Массив байт
        /// </summary>
        public override byte[] Data
        {
            get
            {
                return base.Data;
            }
            // Replacing the bytes must be followed by LoadDevices, otherwise Devices would still
            // describe the previous contents.
            set
            {
                base.Data = value;
                LoadDevices();
            }
        }
        /// <summary>
        /// Загрузить массив устройства
        /// </summary>
        public void LoadDevices()
        {
            InitDevices();

            // Every one of the 31 slots is parsed, but only those whose 5-bit type field is
            // non-zero are kept, so empty slots never appear in Devices.
            for (int i = 0; i < RkLadoga.RK_MAX_DEVICES; i++)
            {
                int address = i + 1;
                // The slot offset skips NetNumber, Freq and the timing byte, then steps 4 bytes
                // per slot. For example, address 5 (i = 4) starts at HeaderSize + 3 + 16 =
                // HeaderSize + 19.
                RkDevice device = new RkDevice(this.Data, this.HeaderSize + 2 + 1 + i * 4, (byte)address);
                if (device.Type != RIELTA_TYPE.SIS_RIELTA_NONE)
                {
                    m_AddressDevices.Add((byte)address, device);
                }
            }
        }

        /// <summary>
        /// Добавить устройство
        /// </summary>
        /// <param name="address">адрес устройства</param>
        /// <param name="type">тип устройства</param>
        /// <param name="interval">интервал опроса</param>
        /// <param name="retry">количество повторов</param>
        /// <returns>false - если место для устройства зянято</returns>
        public bool AddDevice(byte address, RIELTA_TYPE type, Timings.TIMING_INTERVAL interval, byte retry)
        {
            // Only addresses 1..31 map to a slot, and the same offset formula as in LoadDevices is
            // used. A slot that is bound or already has a type is refused, so Dictionary.Add does
            // not meet a duplicate key as long as the dictionary matches Data.
            if (address > 0 && address < 32)
            {
                RkDevice device = new RkDevice(this.Data, this.HeaderSize + 2 + 1 + (address - 1) * 4, address);
                if (device.Binded || device.Type != RIELTA_TYPE.SIS_RIELTA_NONE)
                {
                    return false;
                }
                // Type, Interval and Retry are written in this order directly into Data. A retry
                // above 15 makes the Retry setter throw after the first two writes have already
                // happened.
                device.Type = type;
                device.Timing.Interval = interval;
                device.Timing.Retry = retry;

                // If type is SIS_RIELTA_NONE the entry is still added here, but the next
                // LoadDevices will skip it.
                m_AddressDevices.Add(address, device);
            }
            else
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Удалить устройства
        /// </summary>
        /// <param name="address">адрес удаляемого устройства</param>
        public void DelDevice(byte address)
        {
            RkDevice device;
            // Only an unbound device that is present in the dictionary is removed. Address 32
            // passes the range test but never matches a key. A bound device or an unknown address
            // is ignored without any signal to the caller.
            if (address > 0 && address <= 32 && m_AddressDevices.TryGetValue(address, out device) && device.NotBinded)
            {
                // Zeroes the slot's four bytes first, so a later LoadDevices also treats it as
                // empty; then the dictionary entry is dropped.
                device.Erase();
                m_AddressDevices.Remove(address);
            }
        }

        /// <summary>
        /// Сетевой номер (1..126)
        /// </summary>
        public byte NetNumber
        {
            get
            {
                // The first byte after the header.
                return Data[HeaderSize];
            }
            set
            {
                // Out-of-range values throw before Data is touched.
                if (value < 1 || value > 126)
                {
                    throw new ArgumentOutOfRangeException("Значение должно быть в диапазоне 1..126");
                }
                Data[HeaderSize] = value;
            }
        }
        /// <summary>
        /// Несущая частота (1..4)
        /// </summary>
        public byte Freq
        {
            get
            {
                // The second byte after the header; the setter accepts only 1..4.
                return Data[HeaderSize + 1];
            }
            set
            {
                if (value < 1 || value > 4)
                {
                    throw new ArgumentOutOfRangeException("Значение должно быть в диапазоне 1..4");
                }

                Data[HeaderSize + 1] = value;
            }
        }

        /// <summary>
        /// Тайминги
        /// </summary>
        public Timings Timing
        {
            get
            {
                if (m_Timings == null)
                {
                    // The third byte after the header holds the poll interval in its low four bits
                    // and the retry count in the next four.
                    m_Timings = new Timings(this.Data, this.HeaderSize + 2);
                }

                return m_Timings;
            }
        }

        /// <summary>
        /// Подключенные устройства
        /// </summary>
        public IEnumerable<RkDevice> Devices
        {
            get
            {
                // Returns the dictionary's live value collection, not a copy, so later AddDevice,
                // DelDevice or LoadDevices calls are reflected in it. It is null only while the
                // dictionary has not been built yet.
                if (m_AddressDevices != null)
                {
                    return m_AddressDevices.Values;
                }

                return null;
            }
        }
        /// <summary>
        /// Получить список беспроводных ТСО для устройства РИЕЛТА
        /// </summary>
        /// <param name="AreaVersion">Версия структуры ЗОНЫ</param>
        /// <param name="rkDevice">устройство РИЕЛТА</param>
        /// <returns>беспроводные ТСО</returns>
        public static List<TCO> GetWirelessTCOs(ushort AreaVersion, RkDevice rkDevice)
        {
            // Delegates to the device; the result depends only on that device's type and address,
            // not on this unit.
            return rkDevice.GetWirelessTCOs(AreaVersion);
        }

        /// <summary>
        /// Запустить связывание ТОЛЬКО для одиночного прибора
        /// </summary>
        /// <param name="address">адрес устройства</param>
        /// <param name="type">тип устройства</param>
        /// <param name="link">Линк</param>
        /// <param name="bindProgressDelegate">делегат для прогресс-бара</param>
        /// <param name="bindCompletedDelegate">делегат по завершении связывания</param>
        public void AsyncStartBindDevice(byte address, RIELTA_TYPE type, RubiconLink link, Action<int, String> bindProgressDelegate, Action<bool, String> bindCompletedDelegate)
        {
            // The callbacks are stored before the connection check, so even the "not connected"
            // failure reaches bindCompletedDelegate, and it does so synchronously on the caller's
            // thread.
            m_BindProgressDelegate = bindProgressDelegate;
            m_BindCompletedDelegate = bindCompletedDelegate;

            if (!link.Connected)
            {
                BindCompleted(false, "Связь с прибором не установлена. Перед началом процесса связывания подключитесь к ППК.");
                return;
            }


            // A new foreground thread runs the whole exchange. Progress and completion callbacks
            // are therefore invoked on that thread, not the caller's, and a UI must marshal them
            // itself.
            var bindThread = new Thread(new ThreadStart(() =>
                {
                    // Progress from the link is routed through BindProgress, so it stops reaching
                    // the caller once AsyncStopBindDevice has cleared the stored delegates.
                    var rc = link.DoRieltaStartBind(ID.ComplexID, address, type, (int percent, string msg) => { BindProgress(percent, msg); });

                    RieltaCompleted(link, rc);
                }));
            bindThread.Start();
        }

        /// <summary>
        /// Shared finish step for start-bind, remove and erase. A non-OK code is reported as text.
        /// After a success the unit's current configuration is read back from the panel, so that
        /// Data reflects what the device now holds.
        /// </summary>
        private void RieltaCompleted(RubiconLink link, RETCODE rc)
        {
            if (rc != RETCODE.RC_OK)
            {
                BindCompleted(false, RubiconLink.ConvertRetCodeToString(rc));
            }
            else
            {
                RubiconLink.RubiconContent content = new RubiconLink.RubiconContent(RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE);
                
                RubiconLink.CONFIGURATIONREQUEST configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS;
                switch (Line)
			    {
                        case 1: 
                            configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1;
                            break;
                        case 2: 
                            configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_2;
                            break;
                        case 3: 
                            configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_3;
                            break;

			    }
                // An empty or null returned string means the read succeeded; any other text is
                // passed to the caller as the failure message.
                string error = link.ReadConfiguration(configurationrequest, (ulong)FileID, content);
                if (string.IsNullOrEmpty(error))
                {
                    // A unit on a numbered line comes back as the first entry of NDevices, while
                    // one on the individual interface comes back as the first entry of
                    // RS485Settings.Devices. Either way it must be an RkLadoga to be used.
                    if (Line > 0)
                    {
                        if (content.NDevices != null && content.NDevices.Count > 0 && content.NDevices[0] is RkLadoga)
                        {
                            var rk = content.NDevices[0] as RkLadoga;
                            // Assigning through the Data setter also reruns LoadDevices, so
                            // Devices matches the fresh bytes before success is reported.
                            Data = rk.Data;
                            BindCompleted(true, string.Empty);
                            return;
                        }
                    }
                    else
                    {
                        if (content.RS485Settings != null && content.RS485Settings.Devices.Count > 0 && content.RS485Settings.Devices.First() is RkLadoga)
                        {
                            var rk = content.RS485Settings.Devices.First() as RkLadoga;
                            Data = rk.Data;
                            BindCompleted(true, string.Empty);
                            return;
                        }
                    }

                    

                    // Reached when the read succeeded but held no RkLadoga in the expected place;
                    // Data is left unchanged.
                    BindCompleted(false, "Не удалось получить конфигурацию устройства.");
                }
                else
                {
                    BindCompleted(false, error);
                }
            }
        }

        /// <summary>
        /// Остановить связывание ТОЛЬКО для одиночного прибора
        /// </summary>
        /// <param name="address">адрес устройства</param>
        /// <param name="link">Линк</param>
        public void AsyncStopBindDevice(byte address, RubiconLink link)
        {
            // Runs on the caller's thread and blocks until the link answers.
            var rc = link.DoRieltaStopBind(ID.ComplexID, address);
            if (rc != RETCODE.RC_OK)
            {
                BindCompleted(false, RubiconLink.ConvertRetCodeToString(rc));
            }
            else
            {
                // A successful stop is reported as a failed completion with a cancellation text.
                // The delegates are then cleared, so any later progress or completion from the
                // bind thread is dropped.
                BindCompleted(false, "Отменено пользователем");
                m_BindProgressDelegate = null;
                m_BindCompletedDelegate = null;
            }
        }

        /// <summary>
        /// Same flow as AsyncStartBindDevice, but the worker calls DoRieltaRemove for the given
        /// address. Its outcome also goes through RieltaCompleted, which refreshes Data on success.
        /// </summary>
        public void AsyncRemoveDevice(byte address, RubiconLink link, Action<int, String> bindProgressDelegate, Action<bool, String> bindCompletedDelegate)
        {
            m_BindProgressDelegate = bindProgressDelegate;
            m_BindCompletedDelegate = bindCompletedDelegate;

            if (!link.Connected)
            {
                BindCompleted(false, "Связь с прибором не установлена. Перед началом процесса удаления подключитесь к ППК.");
                return;
            }


            var bindThread = new Thread(new ThreadStart(() =>
            {
                // The removal request carries only the complex ID and the address; no device type
                // is sent.
                var rc = link.DoRieltaRemove(ID.ComplexID, address, (int percent, string msg) => { BindProgress(percent, msg); });

                RieltaCompleted(link, rc);
            }));
            bindThread.Start();
        }

        /// <summary>
        /// Performs the same configuration read-back as RieltaCompleted, but without any callbacks.
        /// A read error or an unexpected content shape leaves Data unchanged and is not reported.
        /// </summary>
        private void RefreshObject(RubiconLink link)
        {
            RubiconLink.RubiconContent content = new RubiconLink.RubiconContent(RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE);
            
            RubiconLink.CONFIGURATIONREQUEST configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS;
            // Uses the same line-to-request mapping as in RieltaCompleted; lines other than 1..3
            // use RS485_SETTINGS.
            switch (Line)
			{
                case 1: 
                    configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1;
                    break;
                case 2: 
                    configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_2;
                    break;
                case 3: 
                    configurationrequest = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_3;
                    break;

			}
            string error = link.ReadConfiguration(configurationrequest, (ulong)FileID, content);
            if (string.IsNullOrEmpty(error))
            {
                if (Line > 0)
                {
                    if (content.NDevices != null && content.NDevices.Count > 0 && content.NDevices[0] is RkLadoga)
                    {
                        var rk = content.NDevices[0] as RkLadoga;
                        Data = rk.Data;
                        return;
                    }
                }
                else
                {
                    if (content.RS485Settings != null && content.RS485Settings.Devices.Count > 0 && content.RS485Settings.Devices.First() is RkLadoga)
                    {
                        var rk = content.RS485Settings.Devices.First() as RkLadoga;
                        Data = rk.Data;
                        return;
                    }
                }

                

            }


        }


        /// <summary>
        /// Works like AsyncStartBindDevice, but DoRieltaErase takes no address, so it addresses the
        /// whole unit by its complex ID.
        /// </summary>
        public void AsyncErase(RubiconLink link, Action<int, String> bindProgressDelegate, Action<bool, String> bindCompletedDelegate)
        {
            m_BindProgressDelegate = bindProgressDelegate;
            m_BindCompletedDelegate = bindCompletedDelegate;

            if (!link.Connected)
            {
                BindCompleted(false, "Связь с прибором не установлена. Перед началом процесса очищения конфигурации подключитесь к ППК.");
                return;
            }


            var bindThread = new Thread(new ThreadStart(() =>
            {
                var rc = link.DoRieltaErase(ID.ComplexID, (int percent, string msg) => { BindProgress(percent, msg); });

                RieltaCompleted(link, rc);
            }));
            bindThread.Start();
        }

        /// <summary>
        /// Does nothing when no completion delegate is stored, e.g. after AsyncStopBindDevice has
        /// succeeded.
        /// </summary>
        private void BindCompleted(bool isCompleted, String error)
        {
            if (m_BindCompletedDelegate != null)
            {
                m_BindCompletedDelegate(isCompleted, error);
            }

        }

        /// <summary>
        /// Forwards progress only while a progress delegate is stored; otherwise the update is
        /// discarded.
        /// </summary>
        private void BindProgress(int percentage, String msg)
        {
            if (m_BindProgressDelegate != null)
            {
                m_BindProgressDelegate(percentage, msg);
            }

        }

        /// <summary>
        /// тайминги
        /// </summary>
        public class Timings
        {
            /// <summary>
            /// интервал опроса сервером
            /// </summary>
            public enum TIMING_INTERVAL
            {
                /// <summary>
                /// Не задано (опрос отключен)
                /// </summary>
                INTERVAL_NOT = 0x00,            
                /// <summary>
                /// Интревал опроса 10 сек.
                /// </summary>
                INTERVAL_10S = 0x01,
                /// <summary>
                /// Интервал опроса 15 сек.
                /// </summary>
                INTERVAL_15S = 0x02,
                /// <summary>
                /// Итнервал опроса 30 сек.
                /// </summary>
                INTERVAL_30S = 0x03,
                /// <summary>
                /// Интервал опроса 1 мин.
                /// </summary>
                INTERVAL_1MIN = 0x04,
                /// <summary>
                /// Интервал опроса 5 мин.
                /// </summary>
                INTERVAL_5MIN = 0x05,
                /// <summary>
                /// Интревал опроса 10 мин.
                /// </summary>
                INTERVAL_10MIN = 0x06,
                /// <summary>
                /// Служебное значение, в списке интервалов не показывается (значение не подтверждено)
                /// </summary>
                TIMING_P_5 = 0x07
            }

            /// <summary>
            /// Длина структуры в байтах
            /// </summary>
            public const int DATALENGTH = 1;
            /// <summary>
            /// Index of the single byte this Timings describes, inside an array it shares with its
            /// owner rather than a copy.
            /// </summary>
            private int m_StartIndex = 0;
            private Byte[] m_Data = null;
            /// <summary>
            /// тайминги
            /// </summary>
            /// <param name="data">массив</param>
            /// <param name="startIndex">начальный индекс в массиве</param>
            internal Timings(Byte[] data, int startIndex)
            {
                // Keeps the caller's array itself, so reads and writes go straight to the owner's
                // bytes.
                m_Data = data;
                m_StartIndex = startIndex;
            }

            /// <summary>
            /// TIMING_P_5 has no case and falls through to "Неизвестный интервал", as does any code
            /// outside the enum.
            /// </summary>
            public static String TimingIntervalToString(TIMING_INTERVAL interval)
            {
                switch (interval)
                {
                    case TIMING_INTERVAL.INTERVAL_NOT:
                        return "Не задано";
                    case TIMING_INTERVAL.INTERVAL_10S:
                        return "10 сек.";
                    case TIMING_INTERVAL.INTERVAL_15S:
                        return "15 сек.";
                    case TIMING_INTERVAL.INTERVAL_30S:
                        return "30 сек.";
                    case TIMING_INTERVAL.INTERVAL_1MIN:
                        return "1 мин.";
                    case TIMING_INTERVAL.INTERVAL_5MIN:
                        return "5 мин.";
                    case TIMING_INTERVAL.INTERVAL_10MIN:
                        return "10 мин.";
                    default:
                        return "Неизвестный интервал";
                }
            }

            /// <summary>
            /// Интервал опроса
            /// </summary>
            public TIMING_INTERVAL Interval
            {
                get
                {
                    // The low four bits of the byte hold the interval code 0..15. The high four
                    // bits, holding Retry, are left as they are.
                    return (TIMING_INTERVAL)GetBits(m_Data[m_StartIndex], 0, 4);
                }
                set
                {
                    // No range check is made here; the enum value is cast to a byte and stored in
                    // four bits.
                    m_Data[m_StartIndex] = SetBits(m_Data[m_StartIndex], 0, (byte)value, 4);
                }
            }

            /// <summary>
            /// количество повторных запросов
            /// </summary>
            public Byte Retry
            {
                get
                {
                    // The high four bits, starting at bit 4, give a count of 0..15.
                    return GetBits(m_Data[m_StartIndex], 4, 4);
                }
                set
                {
                    // Sixteen and above would not fit in four bits, so the setter throws instead
                    // of writing.
                    if (value > 15)
                    {
                        throw new ArgumentOutOfRangeException("Значение должно быть в диапазоне 0..15");
                    }
                    m_Data[m_StartIndex] = SetBits(m_Data[m_StartIndex], 4, value, 4);
                }
            }
        }

        /// <summary>
        /// Тип устройства
        /// </summary>
        public enum RIELTA_TYPE
        {
            /// <summary>
            /// Не определен
            /// </summary>
            SIS_RIELTA_NONE = 0x00,
            /// <summary>
            /// Alias with the same code 0, so it compares equal to SIS_RIELTA_NONE everywhere.
            /// </summary>
            TYPE_NONE = SIS_RIELTA_NONE,
            /// <summary>
            /// ПД-РК
            /// </summary>
            SIS_RIELTA_PD_RK = 0x5,
            /// <summary>
            /// МК-РК Версия 0х1
            /// </summary>
            SIS_RIELTA_MK_RK = 0x6,
            /// <summary>
            /// МК-РК Версия 0х2
            /// </summary>
            SIS_RIELTA_MK1_RK = 0x7,
            /// <summary>
            /// ИПР-РК
            /// </summary>
            SIS_RIELTA_IPR_RK = 0x8,
            /// <summary>
            /// Фотон-12-РК
            /// </summary>
            SIS_RIELTA_FOTON12_RK = 0x9,
            /// <summary>
            /// Фотон-19РК
            /// </summary>
            SIS_RIELTA_FOTON19_RK = 0xA,
            /// <summary>
            /// Фотон-Ш2-РК
            /// </summary>
            SIS_RIELTA_FOTON_SH2_RK = 0xB,
            /// <summary>
            /// Фотон-12Б-РК
            /// </summary>
            SIS_RIELTA_FOTON12B_RK  = 0xC,
            /// <summary>
            /// Стекло-3РК
            /// </summary>
            SIS_RIELTA_GLASS_3_RK = 0xD,
            /// <summary>
            /// КТС-РК
            /// </summary>
            SIS_RIELTA_KTC_RK = 0xE,
            /// <summary>
            /// СТЗ-затопления
            /// </summary>
            SIS_RIELTA_STZ_RK = 0x1E,
        }
        
        /// <summary>
        /// Устройство РиЕлта
        /// </summary>
        public class RkDevice
        {

            /// <summary>
            /// Длина структуры в байтах
            /// </summary>
            public const int DATALENGTH = 4;
            /// <summary>
            /// Offset of this device's 4-byte slot: serial number at +0..+1, type and bound flag at
            /// +2, timing at +3.
            /// </summary>
            private int m_StartIndex = 0;
            private Byte[] m_Data = null;
            private Timings m_Timing;

            /// <summary>
            /// Устройство РиЕлта
            /// </summary>
            /// <param name="data">массив</param>
            /// <param name="startIndex">начальный индекс</param>
            /// <param name="address">адрес устройства</param>
            internal RkDevice(Byte[] data, int startIndex, byte address)
            {
                m_Data = data;
                m_StartIndex = startIndex;
                // The address is fixed at construction and is used only for building sensor IDs;
                // it does not affect the slot offset, which the caller supplies.
                Address = address;
            }

            /// <summary>
            /// Физический адрес на дочернем приборе
            /// </summary>
            public Byte Address { get; private set; }

            /// <summary>
            /// Массив растворенных байт
            /// </summary>
            public Byte[] Data
            {
                get
                {
                    // Returns a fresh 4-byte copy of the slot, so changing the result does not
                    // change the unit.
                    Byte[] array = new Byte[4];
                    CopyArray(m_Data, array, m_StartIndex, 0, 4);
                    return array;
                }
            }

            /// <summary>
            /// Серийный номер устройства
            /// </summary>
            public UInt16 SerialNumber
            {
                get
                {
                    // Reads two bytes at the slot start using BitConverter, i.e. in the machine's
                    // byte order; the setter writes them back the same way.
                    return BitConverter.ToUInt16(m_Data, m_StartIndex);
                }
                set
                {
                    CopyArray(BitConverter.GetBytes(value), m_Data, 0, m_StartIndex);
                }
            }

            /// <summary>
            /// Тип устройства
            /// </summary>
            public RIELTA_TYPE Type
            {
                // The low five bits of the third slot byte carry the type code, so codes 0..31
                // fit, including SIS_RIELTA_STZ_RK at 0x1E. The setter leaves bits 5..7, and with
                // them the bound flag, as they are.
                get { return (RIELTA_TYPE)GetBits(m_Data[m_StartIndex + 2], 0, 5); }
                set
                {
                    m_Data[m_StartIndex + 2] = SetBits(m_Data[m_StartIndex + 2], 0, (byte)value, 5);
                }
            }

            /// <summary>
            /// Устройство привязано
            /// </summary>
            public bool Binded
            {
                // Bit 7 of the same byte as Type. It can only be set inside this class; AddDevice
                // and DelDevice refuse to touch a device where it is set.
                get { return GetBit(m_Data[m_StartIndex + 2], 7); }
                private set { m_Data[m_StartIndex + 2] = SetBit(m_Data[m_StartIndex + 2], 7, value); }
            }

            /// <summary>
            /// Устройство не привязано
            /// </summary>
            public bool NotBinded { get { return !Binded; } }

            /// <summary>
            /// Тайминги
            /// </summary>
            public Timings Timing
            {
                get
                {
                    if (m_Timing == null)
                    {
                        // The timing byte is the fourth byte of the slot and uses the same
                        // Interval/Retry nibble layout as the unit-wide timing byte.
                        m_Timing = new Timings(this.m_Data, this.m_StartIndex + 3);
                    }

                    return m_Timing;
                }

            }
            /// <summary>
            /// Получить список беспроводных ТСО для устройства РИЕЛТА
            /// </summary>
            /// <param name="AreaVersion">Версия структуры ЗОНЫ</param>
            /// <returns>беспроводные ТСО</returns>
            internal List<TCO> GetWirelessTCOs(ushort AreaVersion)
            {
                // Each known type yields its inputs, all of kind RIELTA_INPUT and differing only
                // in the sub-input index. MK1 gives 2 inputs, KTC gives 3 and every other listed
                // type gives 1. SIS_RIELTA_NONE and unknown codes return an empty list.
                List<TCO> wirelessTCOs = new List<TCO>();
                ushort rieltaID = GetFullIdSample();
                switch (Type)
                {
                    case RIELTA_TYPE.SIS_RIELTA_PD_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0)
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_MK_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_MK1_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 1) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_IPR_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_FOTON12_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_FOTON19_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_FOTON_SH2_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_FOTON12B_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_GLASS_3_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_KTC_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 1) 
                        });
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 2) 
                        });
                        break;
                    case RIELTA_TYPE.SIS_RIELTA_STZ_RK:
                        wirelessTCOs.Add(new TCO(AreaVersion, TCO.TCOTYPE.RIELTA_INPUT) 
                        { 
                            ID = GetFullId(rieltaID, 0) 
                        });
                        break;
                }
                return wirelessTCOs;
            }

            /// <summary>
            /// Создать начальное значение ID устройства РИЕЛТА
            /// </summary>
            private ushort GetFullIdSample()
            {
                // Bits 0..4 take the type, bits 7..11 take address − 1 and bits 12..15 are all
                // set. Bits 5..6 stay zero for GetFullId to fill. Example: KTC (0x0E) at address 3
                // gives 0xF000 | (2 << 7 = 0x100) | 0x0E = 0xF10E.
                ushort retValue = 0;
                retValue |= (ushort)((byte)Type & RK_MAX_DEVICES);
                retValue |= (ushort)(((Address - 1) << 7) & 0x0F80);
                retValue |= 0xF000;
                return retValue;
            }

            private ushort GetFullId(ushort sample, byte subDeviceId)
            {
                // Clears bits 5..6 with mask 0xFF9F and puts the sub-input index there, so indices
                // 0..3 fit. Example: sample 0xF10E with index 2 gives 0xF10E | 0x40 = 0xF14E.
                return (ushort)((sample & 0xFF9F) | (subDeviceId << 5));
            }

            /// <summary>
            /// Проверяет, что устройство РИЕЛТА
            /// </summary>
            /// <param name="id">Id ТСО</param>
            /// <returns>true - это устройство РИЕЛТА</returns>
            public static bool IsRiletaId(ushort id)
            {
                // True when the top four bits are all ones, the marker GetFullIdSample always
                // sets. For example 0xF14E gives 0xF and so true.
                return ((id >> 12) & 0xF) == 0xF;
            }

            public void Erase()
            {
                // Zeroes all four bytes of the slot, clearing serial number, type, bound flag and
                // timing together; it does not touch any dictionary.
                for (int i = m_StartIndex; i < m_StartIndex + DATALENGTH; i++)
                {
                    m_Data[i] = 0;
                }
            }

            internal static String GetTCOName(UInt16 ID)
            {
                // Reverses the packing of GetFullIdSample and GetFullId. For 0xF14E: type = 0x4E &
                // 31 = 0x0E (KTC), address = (0xF14E >> 7) & 31 = 2, stored plus one as 3, and
                // sub-input = (0xF14E >> 5) & 3 = 2, stored plus one as 3. The result is "КТС
                // 3.3".
                RIELTA_TYPE type = (RIELTA_TYPE)((byte)ID & RK_MAX_DEVICES);
                byte address = (byte)((ID >> 7) & RK_MAX_DEVICES);
                address++;
                byte saddr = (byte)((ID >> 5) & 3);
                saddr++;
                // Only the multi-input types MK1 and KTC show the sub-input number; single-input
                // types show just the address.
                switch (type)
                {
                    case RIELTA_TYPE.SIS_RIELTA_PD_RK:
                        return String.Format("ПД {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_MK_RK:
                        return String.Format("МК {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_MK1_RK:
                        return String.Format("МК {0}.{1}", address, saddr);
                    case RIELTA_TYPE.SIS_RIELTA_IPR_RK:
                        return String.Format("ИПР {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_FOTON12_RK:
                        return String.Format("Фотон12 {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_FOTON19_RK:
                        return String.Format("Фотон19 {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_FOTON_SH2_RK:
                        return String.Format("ФотонШ {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_FOTON12B_RK:
                        return String.Format("Фотон12Б {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_GLASS_3_RK:
                        return String.Format("Стекло3 {0}", address);
                    case RIELTA_TYPE.SIS_RIELTA_KTC_RK:
                        return String.Format("КТС {0}.{1}", address, saddr);
                    case RIELTA_TYPE.SIS_RIELTA_STZ_RK:
                        return String.Format("СТЗ - затопления {0}", address);
                    default:
                        return String.Format("Неизвестно [{0}] {1}", (byte)type, address);
                }
            }

            internal static RIELTA_TYPE GetRieltaType(UInt16 ID)
            {
                // The same low-five-bit extraction as in GetTCOName. It does not check the 0xF
                // marker, so any ushort yields some type.
                return (RIELTA_TYPE)((byte)ID & RK_MAX_DEVICES);
            }
        }
    }
}
