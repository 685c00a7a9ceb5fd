/*
 * Polls the sensors attached to a controller and to its KA2 devices on a background thread,
 * sending each request through a command delegate that the caller supplies, and reports each read
 * or write result as a ScanEvent. Scanner builds one flat list of Sensor objects from the
 * configuration and wraps each ScannerTask in a LocalTask that keeps only the sensors matching
 * that task's filters. Exec runs the whole project RepeatCount times, and each run drives
 * ProjectCycle until every task is finished. Each LocalTask.Scan call sends at most one 16-byte
 * request and leaves any result in NewEvent, which the scanner forwards to ScannerLogEvent. Sensor
 * instances are shared by reference between tasks, so a version read by one task is seen by the
 * others until Start rebuilds the list.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using RubiconSrv.Data;

namespace RubiconScannerCtrl
{
    /// <summary>
    /// Record of one finished operation on one sensor. Its sensor fields are value copies taken at
    /// creation, so later changes to the shared Sensor do not alter it.
    /// </summary>
    public class ScanEvent
    {
        public DateTime Time;
        public Byte DeviceType;
        public UInt32 DeviceSerial;
        public Byte Wire;
        public Byte SensorType;
        public Byte SensorAddress;
        public UInt32 SensorSerial;
        public Int32 Version;
        public Byte VarNumber;
        public Int64 VarValue;
        /// <summary>
        /// True when the task wrote Task.WriteValue instead of reading; VarValue then holds the
        /// value that was sent, not a reply.
        /// </summary>
        public Boolean Writed;
        /// <summary>
        /// False when the sensor gave no valid answer within the retries; VarValue is then 0 and
        /// LimitsFault is false.
        /// </summary>
        public Boolean Success;
        /// <summary>
        /// Set only for successful reads whose processed value lies outside LimitFrom..LimitTo.
        /// </summary>
        public Boolean LimitsFault;

        public ScanEvent(Scanner.Sensor sensor, Byte VarNumber, Int64 VarValue, Boolean Writed, Boolean Success, Boolean LimitsFault)
        {
            this.Time = DateTime.Now;
            this.DeviceSerial = sensor.DeviceSerial;
            this.DeviceType = sensor.DeviceType;
            this.Wire = sensor.Wire;
            this.SensorType = sensor.SensorType;
            this.SensorAddress = sensor.SensorAddress;
            this.SensorSerial = sensor.SensorSerial;
            // A version that was never read is logged as -1, which no real version can equal
            // because Sensor.Version is a 16-bit unsigned value.
            if (sensor.VersionReaded)
                this.Version = sensor.Version;
            else
                this.Version = -1;
            this.VarNumber = VarNumber;
            this.VarValue = VarValue;
            this.Writed = Writed;
            this.Success = Success;
            this.LimitsFault = LimitsFault;
        }
    }


    /// <summary>
    /// Runs one ScannerTask over its filtered sensor list as a resumable state machine. Each Scan
    /// call advances by one request, and the fields below keep the position between calls.
    /// </summary>
    class LocalTask
    {
        public List<Scanner.Sensor> Sensors;    // Список датчиков задачи
        public ScannerTask Task;                // Задача опроса
        public Boolean EndOfTask;               // Признак окончания задачи
        public DateTime StartTime;              // Время начала выполнения задачи (в том числе и запланированной)
        /// <summary>
        /// Index into Sensors of the sensor being polled; reaching Sensors.Count ends one pass.
        /// </summary>
        int CurrentSensor;              // Индекс датчика
        public Scanner.Sensor sensor;            // Текущий датчтк
        public int Repeat;                      // Текущий номер повторения задачи

        /// <summary>
        /// A 16-byte request buffer reused for every command and filled by FillPacket;
        /// CheckRightAnswer compares the reply against its last byte.
        /// </summary>
        byte[] Request;
        /// <summary>
        /// Counts consecutive invalid replies for the current sensor; it is reset whenever the scan
        /// moves to another sensor or a reply is accepted.
        /// </summary>
        int TryingNum;
        /// <summary>
        /// Raw 32-bit value from the last accepted reply, written by CheckRightAnswer.
        /// </summary>
        UInt32 ReadedValue;

        public ScanEvent NewEvent;          // Результат выполнения команды в этом вызове функции

        /// <summary>
        /// Encodes the target and the operation into Request. Only the low 16 bits of DeviceSerial
        /// are sent (bytes 1-2, low byte first), and the value goes into bytes 10-13, also low byte
        /// first. For example, SensorAddress 0x23 on wire 1 gives byte 4 = 0x30 and byte 5 = 0x90 +
        /// 0x10 + 0x02 = 0xA2.
        /// </summary>
        private void FillPacket(Boolean write, UInt32 value, Byte varnumber)
        {
            Request[0] = 0;
            Request[1] = (Byte)(sensor.DeviceSerial & 0xFF);
            Request[2] = (Byte)(sensor.DeviceSerial >> 8 & 0xFF);
            Request[3] = sensor.DeviceType;
            Request[4] = (Byte)((sensor.SensorAddress & 0xF) << 4);
            // The wire number is shifted into the high nibble on top of 0x90, so wire 1 gives 0xA_
            // and wire 2 gives 0xB_; the high nibble of the address fills the low nibble.
            Request[5] = (Byte)(0x90 + (sensor.Wire << 4) + (sensor.SensorAddress >> 4 & 0xF));
            if (write)
                Request[6] = 0x51;
            else
                Request[6] = 0x50;
            Request[7] = 0;
            Request[8] = 0;
            Request[9] = 0;
            Request[10] = (Byte)(value & 0xFF);
            Request[11] = (Byte)((value >> 8) & 0xFF);
            Request[12] = (Byte)((value >> 16) & 0xFF);
            Request[13] = (Byte)((value >> 24) & 0xFF);
            Request[14] = 0;
            Request[15] = varnumber;
        }

        /// <summary>
        /// Accepts a reply only if byte 1 is 0x87, byte 19 echoes the variable number sent in
        /// Request[15], and byte 18 is non-zero, so the reply must be at least 20 bytes long. On
        /// success, bytes 14-17 form ReadedValue, with byte 17 as the most significant.
        /// </summary>
        Boolean CheckRightAnswer(Byte[] answer)
        {
            if (answer[1] != 0x87)
                return false;
            if (Request[15] != answer[19])
                return false;
            if (answer[18] == 0)
                return false;
            this.ReadedValue = (UInt32)answer[17] << 0x18 | (UInt32)answer[0x10] << 0x10 | (UInt32)answer[0x0F] << 8 | (UInt32)answer[14];
            return true;
        }

        /// <summary>
        /// Interprets a reply and returns true when the current sensor is finished, either with a
        /// result in NewEvent or because it is skipped. It returns false when Scan should send
        /// another request to the same sensor.
        /// </summary>
        Boolean ProccessAnswer(Byte[] answer)
        {
            this.NewEvent = null;
            // Если от датчика нужный ответ
            if (CheckRightAnswer(answer))
            {
                this.TryingNum = 0;
                // Чтение версии датчика
                if (Task.VersionEnabled && !sensor.VersionReaded)
                {
                    this.TryingNum = 0;
                    sensor.VersionReaded = true;
                    sensor.Version = (UInt16)(this.ReadedValue & 0xFFFF);
                    if (sensor.Version >= Task.VersionFrom && sensor.Version <= Task.VersionTo)
                        return false;
                    else
                    {
                        return true;
                    }
                }

                Int64 value;

                // For writes the event reports the value that was sent; shifting, masking, sign
                // handling and limit checks apply only to read values.
                if (Task.WriteEnabled)
                    value = (Int64)Task.WriteValue;
                else
                {
                    value = (Int64)this.ReadedValue;
                }

                Boolean LimitsFault = false;

                if (!Task.WriteEnabled)
                {
                    if (Task.RightShiftEnabled)
                        value >>= Task.RightShift & 0x1f;
                    if (Task.BitLenghtEnabled)
                    {
                        // The loop builds BitLenght one-bits, so 5 gives 0x1F. BitLenght is
                        // clamped to 32 in the task object itself, and a length of 0 or less
                        // yields mask 0 and value 0.
                        UInt32 mask = 0;
                        // Храним только х бит

                        if (Task.BitLenght > 32)
                            Task.BitLenght = 32;

                        for (int j = 0; j < Task.BitLenght; j++)
                        {
                            mask <<= 1;
                            mask++;
                        }
                        value &= mask;

                        // Two's-complement sign extension of a BitLenght-bit field. With 8 bits
                        // and 0xF0 (240), clearing bit 7 leaves 112, and subtracting 128 gives
                        // -16. Fields of 1 or 2 bits are always treated as unsigned.
                        if (Task.BitLenght > 2 && Task.Signed && (value & (1L << (Task.BitLenght - 1))) > 0)
                        {
                            value &= ~(1L << (Task.BitLenght - 1));
                            value -= (1L << (Task.BitLenght - 1));
                        }
                    }
                    // Limits are checked on the processed value and are inclusive at both ends.
                    if ((Task.LimitsEnabled))
                    {
                        if (Task.LimitFrom > value)
                            LimitsFault = true;
                        if (Task.LimitTo < value)
                            LimitsFault = true;
                    }
                }
                this.NewEvent = new ScanEvent(sensor, Task.VarNumber, value, Task.WriteEnabled, true, LimitsFault);
                return true;
            }
            // Если ответ левый
            else
            {
                // After the sixth invalid reply in a row the sensor is given up with a failed
                // event. Earlier failures return false, so the same request is sent again.
                this.TryingNum++;
                // Если это последняя попытка
                if (TryingNum > 5)
                {
                    this.NewEvent = new ScanEvent(sensor, Task.VarNumber, 0, Task.WriteEnabled, false, false);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the task's own read or write for Task.VarNumber; a read sends value 0.
        /// </summary>
        void CreateCommand()
        {
            UInt32 value = 0;
            if (Task.WriteEnabled)
                value = Task.WriteValue;
            FillPacket(Task.WriteEnabled, value, Task.VarNumber);
        }

        /// <summary>
        /// Reads variable 98; ProccessAnswer takes the low 16 bits of the reply as the sensor's
        /// version.
        /// </summary>
        void VersionCommand()
        {
            FillPacket(false, 0, 98);
        }

        /// <summary>
        /// Performs one step of the task. It either sends one request to the current sensor and
        /// returns false, or, when the pass over all sensors is complete, returns true without
        /// sending anything. Any result of the step is left in NewEvent. A failed transport call
        /// sets StopScanThread, which the scanner passes in as its NoConnection flag.
        /// </summary>
        public Boolean Scan(Scanner.ScannerDoBaseCommandDelegate DoBaseCommand, ref Boolean StopScanThread)
        {
            Byte[] answer = null; 
            this.NewEvent = null;
            // ищем датчик , который попадает под версию
            while (true)
            {
                // At the end of a pass the task either schedules the next repeat RepeatTime
                // seconds ahead (10,000,000 ticks per second) or is marked finished, and write
                // tasks never repeat. Repeat starts at 1, so RepeatCount 3 gives three passes in
                // total. Sensors is non-empty here because Reset marks a task with no sensors
                // finished, and ProjectCycle does not scan finished tasks.
                if (CurrentSensor >= this.Sensors.Count)
                {
                    this.Repeat++;

                    if (this.Repeat <= Task.RepeatCount && Task.RepeatEnabled && !Task.WriteEnabled)
                        this.StartTime = DateTime.Now.Add(new TimeSpan((Int64)Task.RepeatTime * (Int64)10000000));
                    else
                        this.EndOfTask = true;
                    CurrentSensor = 0;
                    TryingNum = 0;
                    sensor = Sensors[CurrentSensor];
                    return true;
                }


                sensor = Sensors[CurrentSensor];


                // A sensor is always polled when version filtering is off or its version is not
                // yet known; a known version outside VersionFrom..VersionTo skips the sensor.
                if (!Task.VersionEnabled || !sensor.VersionReaded)
                    break;
                if (sensor.Version >= Task.VersionFrom && sensor.Version <= Task.VersionTo)
                    break;
                CurrentSensor++;
                TryingNum = 0;
            }

            // An unknown version is read first; once ProccessAnswer stores it, the same sensor
            // gets the real command on the next call.
            if (Task.VersionEnabled && !sensor.VersionReaded)
                VersionCommand();
            else
                CreateCommand();

            RETCODE ret = DoBaseCommand(BASECOMMAND.HARTCOMMAND, Request, out answer);

            // The sensor index advances only when ProccessAnswer reports the sensor done. A
            // transport error leaves the position unchanged, so the same request is repeated on
            // the next call.
            if (ret == RETCODE.RET_OK)
            {
                if (this.ProccessAnswer(answer))
                {
                    CurrentSensor++;
                    TryingNum = 0;
                }
            }
            else StopScanThread = true;

            return false;
        }

        /// <summary>
        /// Rewinds to the first sensor with Repeat = 1 and makes the task due immediately; a task
        /// with no sensors is marked finished straight away.
        /// </summary>
        public void Reset()
        {
            this.StartTime = DateTime.Now;
            CurrentSensor = 0;
            this.Repeat = 1;
            TryingNum = 0;
            if (Sensors.Count > 0)
            {
                this.EndOfTask = false;
                this.sensor = Sensors[0];
            }
            else
                this.EndOfTask = true;
        }

        /// <summary>
        /// Keeps only sensors whose SensorType equals AddressDeviceType. Of those, if the device
        /// list is enabled, it keeps the ones matching an entry by address, device serial, device
        /// type and wire; otherwise, if the wire list is enabled, the ones matching a wire entry;
        /// otherwise all of them. The device list takes precedence when both lists are enabled.
        /// </summary>
        public LocalTask(ScannerTask Task, List<Scanner.Sensor> ss)
        {
            this.EndOfTask = false;
            this.Sensors = new List<Scanner.Sensor>();
            this.Task = Task;
            CurrentSensor = 0;
            Request = new Byte[16];

            foreach (Scanner.Sensor s in ss)
            {
                if (s.SensorType == Task.AddressDeviceType)
                {
                    Boolean Trust = false;

                    if (Task.AddressDevicesListEnabled)
                    {
                        foreach (ScannerTask.AddressDevice ad in Task.AddressDevicesList)
                            if (s.SensorAddress == ad.Address
                                && s.DeviceSerial == ad.Wire.DeviceSerial
                                && s.DeviceType == ad.Wire.DeviceType
                                && s.Wire == ad.Wire.WireNum)
                            {
                                Trust = true;
                                break;
                            }
                    }
                    else if (Task.AddressWiresListEnabled)
                    {
                        foreach (ScannerTask.AddressWire aw in Task.AddressWiresList)
                            if (s.DeviceSerial == aw.DeviceSerial
                                && s.DeviceType == aw.DeviceType
                                && s.Wire == aw.WireNum)
                            {
                                Trust = true;
                                break;
                            }
                    }
                    else
                        Trust = true;

                    // Together the two conditions add a sensor only when it passed the address
                    // filter and, if SerialsEnabled is set, its serial lies in
                    // SerialFirst..SerialLast inclusive.
                    if (!Task.SerialsEnabled || !Trust || (s.SensorSerial >= Task.SerialFirst && s.SensorSerial <= Task.SerialLast))
                        if (Trust)
                            this.Sensors.Add(s);
                }
            }
            this.Reset();
        }
    }


    public class Scanner
    {
        /// <summary>
        /// One polled sensor. The same instance is referenced by every LocalTask that selects it,
        /// so VersionReaded and Version persist across tasks and project runs until Start calls
        /// CalcSensors again.
        /// </summary>
        public class Sensor
        {
            public Byte DeviceType;              // Тип устройства, с которым работает датчик
            public UInt32 DeviceSerial;          // Серийник устройства, с которым работает датчик
            public Byte Wire;                    // Номер шлейфа, с которым работает датчик
            public Byte SensorType;              // Тип датчика
            public Byte SensorAddress;           // Адрес (без типа) датчика

            public UInt32 SensorSerial;          // Серийный номер датчика
            public UInt16 Version;               // Версия ПО в датчике
            public Boolean VersionReaded;        // Версия ПО в датчике считана
            public Sensor(Byte DeviceType, UInt32 DeviceSerial, Byte Wire, Byte SensorType, Byte SensorAddress, UInt32 SensorSerial)
            {
                this.DeviceType = DeviceType;
                this.DeviceSerial = DeviceSerial;
                this.Wire = Wire;
                this.SensorAddress = SensorAddress;
                this.Version = 0;
                this.SensorType = SensorType;
                this.SensorSerial = SensorSerial;
                this.VersionReaded = false;
            }
        }

        /// <summary>
        /// Sends a command to the hardware and returns the reply in ans; the tasks treat any result
        /// other than RET_OK as a lost connection.
        /// </summary>
        public delegate RETCODE ScannerDoBaseCommandDelegate(BASECOMMAND bc, Byte[] cmd, out Byte[] ans);
        public delegate void ScannerInfoDelegate(String info);
        public delegate void ScannerStateDelegate(Boolean started);
        public delegate void ScannerLogEventDelegate(ScanEvent ev);

        public event ScannerInfoDelegate ScannerInfoEvent;
        public event ScannerStateDelegate ScannerStateEvent;
        public event ScannerLogEventDelegate ScannerLogEvent;

        ScannerDoBaseCommandDelegate CommandHandler;

        /// <summary>
        /// Set by Stop or by a failing event handler; every loop and wait in the scanning thread
        /// checks it.
        /// </summary>
        Boolean StopThread;
        /// <summary>
        /// Set by LocalTask.Scan when the transport call fails and cleared before the next attempt,
        /// so Info reports the outcome of the previous request.
        /// </summary>
        Boolean NoConnection;

        Boolean ThreadRunning;                  // Признак или поток работает или остановился
        
        int RequestInterval;                    // Интервал между запросами
        int RepeatCount;                        // Количество повторов всех задач проекта
        int RepeatCurrent;                      // Текущий (уже отработанный) номер проекта
        int RepeatInterval;                     // Через сколько секунд нача проект

        List<LocalTask> LocalTasks;
        List<Sensor> Sensors;                   // Матрица всех датчиков контроллера

        RubiconConfig rubiconConfig;
        WireSettings wire1;
        WireSettings wire2;
        List<KA2> ka2s;

        LocalTask CurrentTask;                  // Указатель на текущую задачу
        public DateTime ProjectStartTime;             // Время начала очередного прохода проекта
        Boolean IsStarted { get { return this.ThreadRunning; } }    // Свойство - работает или остановлен поток
        Boolean IsWaiting { get; set; }         // Свойство - поток ждет наступления времени LocalTask.StartTime
        
        // Формирование полной матрицы всех датчиков по конфигурации контроллеров
        void CalcSensors()
        {
            // Clearing first keeps repeated Start calls from duplicating sensors, and it also
            // discards versions read earlier. The controller's own wires use device type 34 and
            // the controller serial; each KA2 uses its HWType and serial. Null wire settings are
            // skipped, but ka2s must not be null.
            this.Sensors.Clear();
            if (wire1 != null)
                foreach (WireSettings.SNElement sne in wire1.SerialNumbers)
                    Sensors.Add(new Sensor(34, rubiconConfig.SerialNumber, 1, (Byte)sne.Type, sne.Address, sne.SerialNumber));

            if (wire2 != null)
                foreach (WireSettings.SNElement sne in wire2.SerialNumbers)
                    Sensors.Add(new Sensor(34, rubiconConfig.SerialNumber, 2, (Byte)sne.Type, sne.Address, sne.SerialNumber));

            foreach (KA2 ka2 in ka2s)
            {
                if (ka2.WireSetting1 != null)
                    foreach (WireSettings.SNElement sne in ka2.WireSetting1.SerialNumbers)
                        Sensors.Add(new Sensor((Byte)ka2.HWType, ka2.SerialNumber, 1, (Byte)sne.Type, sne.Address, sne.SerialNumber));

                if (ka2.WireSetting2 != null)
                    foreach (WireSettings.SNElement sne in ka2.WireSetting2.SerialNumbers)
                        Sensors.Add(new Sensor((Byte)ka2.HWType, ka2.SerialNumber, 2, (Byte)sne.Type, sne.Address, sne.SerialNumber));
            }
        }


        /// <summary>
        /// Stores the configuration only; sensors and tasks are built by Start.
        /// </summary>
        public Scanner(RubiconConfig rubiconConfig, WireSettings wire1, WireSettings wire2, List<KA2> ka2s)
        {
            LocalTasks = new List<LocalTask>();
            this.Sensors = new List<Sensor>();
            this.rubiconConfig = rubiconConfig;
            this.wire1 = wire1;
            this.wire2 = wire2;
            this.ka2s = ka2s;
        }

        /// <summary>
        /// Waits for any running scan thread to exit, requesting a stop every 10 ms, then rebuilds
        /// sensors and tasks and starts a new thread running Exec. RequestInterval counts the
        /// half-second steps of iSleep, and 0 is replaced by 5, which is 2.5 s. The first project
        /// run is due immediately.
        /// </summary>
        public void Start(int RequestInterval, int RepeatCount, int RepeatInterval, ScannerDoBaseCommandDelegate sc, IEnumerable<ScannerTask> Tasks)
        {
            while (ThreadRunning)
            {
                Stop();
                Thread.Sleep(10);
            }
            
            this.RepeatCount = RepeatCount;
            this.RepeatInterval = RepeatInterval;

            this.ProjectStartTime = DateTime.Now;
            this.CalcSensors();

            LocalTasks.Clear();
            foreach (ScannerTask st in Tasks)
                LocalTasks.Add(new LocalTask(st, Sensors));
            
            if (RequestInterval == 0) RequestInterval = 5;

            this.RepeatCurrent = 0;
            this.RequestInterval = RequestInterval;
            this.CommandHandler = sc;
            this.StopThread = false;
            this.NoConnection = false;
            Thread thread = new Thread(this.Exec);
            thread.Name = "Scanner thread, started at " + DateTime.Now.ToString();
            thread.Start();
        }

        /// <summary>
        /// Only sets a flag; the thread notices it at its next check, after the current request or
        /// half-second sleep.
        /// </summary>
        public void Stop() { this.StopThread = true; }

        /// <summary>
        /// Builds the status text for ScannerInfoEvent in priority order: stopping, then lost
        /// connection, then running. A running status gets a repeat prefix when the project runs
        /// more than once, followed by waiting, the current task and sensor, or waiting for the
        /// next run. A failure while formatting the task details falls back to a generic scanning
        /// text.
        /// </summary>
        String Info()
        {
            if (this.StopThread)
            {
                if (this.ThreadRunning)
                    return "Останавливаю сканирование";
                else
                    return "";
            }
            if (this.NoConnection)
                return "Нет связи с прибором!";


            if (this.ThreadRunning)
            {
                String s1 = "";
                if (this.RepeatCount > 1)
                    s1 = "Повтор " + (this.RepeatCurrent + 1).ToString() + " из " + this.RepeatCount.ToString() + ". ";
                if (this.IsWaiting)
                    return s1 + "Ожидание повтора задачи";
                if (this.CurrentTask != null)
                    if (this.CurrentTask.sensor != null)
                    {
                        String str5 = ". ";
                        try
                        {
                            if (this.CurrentTask.Task.RepeatEnabled)
                                str5 = ". Повтор " + this.CurrentTask.Repeat + " из " + CurrentTask.Task.RepeatCount + ". ";
                            // The status shows the task name, the task's repeat counter when
                            // repeats are enabled, the device type and serial, the wire, and the
                            // sensor type and address.
                            return CurrentTask.Task.TaskName +
                                        str5 +
                                        RubiconSrv.Links.RubiconLink.ConvertHartdwareTypeToString((RubiconSrv.Data.HARDWARETYPE)this.CurrentTask.sensor.DeviceType) + " " +
                                        this.CurrentTask.sensor.DeviceSerial.ToString() +
                                        " / Шлейф " + this.CurrentTask.sensor.Wire.ToString() +
                                        " / " + RubiconSrv.Links.RubiconLink.ConvertSisAddrTypeToString((RubiconSrv.Data.SIS_ADDR)this.CurrentTask.sensor.SensorType) +
                                        " " + this.CurrentTask.sensor.SensorAddress;
                        }
                        catch (Exception) { return s1 + "Сканирование"; }
                    }
                    else
                        return s1 + "Сканирование";
                // Reached only while running with no current task, that is, between project runs.
                if (this.RepeatCount > 1)
                    return s1 + "Ожидание повтора всех задач";
                return "";
            }
            return "";
        }

        /// <summary>
        /// Sleeps RequestInterval times 500 ms and checks StopThread after each step, so a stop
        /// request takes effect within half a second.
        /// </summary>
        void iSleep()
        {
            for (int i = 0; i < this.RequestInterval; i++)
            {
                Thread.Sleep(500);
                if (this.StopThread) return;
            }
        }

        /// <summary>
        /// Makes repeated passes over all tasks until every task reports EndOfTask or a stop is
        /// requested. A task whose StartTime is still ahead costs only one iSleep before the next
        /// task is tried, so tasks waiting for their repeat time let the others run. A due task is
        /// scanned step by step until it completes a pass.
        /// </summary>
        void ProjectCycle()
        {
            while (!StopThread)
            {
                // Despite its name, this becomes true when at least one task is still open; a pass
                // that finds none ends the project run.
                Boolean AllClosed = false;

                foreach (LocalTask locTask in this.LocalTasks)
                {
                    if (StopThread)
                        break;

                    if (!locTask.EndOfTask)
                    {
                        this.CurrentTask = locTask;
                        AllClosed = true;
                        // если задача еще не началась - уступаем место
                        if (CurrentTask.StartTime > DateTime.Now)
                        {
                            // Announces the waiting state once per wait rather than on every
                            // sleep. An exception from the handler, including a call with no
                            // subscriber, stops the scan.
                            if (!this.IsWaiting)
                            {
                                this.IsWaiting = true;
                                try
                                {
                                    this.ScannerInfoEvent(this.Info());
                                }
                                catch ( Exception ) { this.StopThread = true; }
                            }
                            iSleep();
                        }
                        else
                        {
                            // если начался опрос или продолжение опроса уже начавшейся задачи
                            this.IsWaiting = false;
                            Boolean Finish = false;
                            while (!StopThread)
                            {
                                try
                                {
                                    this.ScannerInfoEvent(this.Info());
                                }
                                catch (Exception) { this.StopThread = true; }

                                // Cleared before each Scan so NoConnection reflects only the
                                // latest request; it is passed by reference and set when the
                                // transport fails.
                                this.NoConnection = false;
                                Finish = locTask.Scan(this.CommandHandler, ref this.NoConnection);
                                if (locTask.NewEvent != null)
                                    this.ScannerLogEvent(locTask.NewEvent);
                                // Scan returns true at the end of a pass over the task's sensors,
                                // and the loop then moves on to the next task.
                                if (Finish) break;
                                iSleep();
                            }            
                        }
                    }
                }
                if (!AllClosed)
                    return;
            }
        }

        /// <summary>
        /// Body of the scanning thread. It announces the start, runs the project RepeatCount times
        /// with RepeatInterval seconds between starts, then clears ThreadRunning and announces the
        /// stop. With RepeatCount 0 or less, no run is made.
        /// </summary>
        void Exec()
        {
            this.ThreadRunning = true;

            try
            {
                this.ScannerStateEvent(this.ThreadRunning);
            }
            catch (Exception) { this.StopThread = true; }

            while (this.RepeatCount > this.RepeatCurrent )
            {
                if ( this.ProjectStartTime > DateTime.Now)
                {
                    iSleep();
                }
                else
                {
                    // Подготовка к следующему кругу опроса
                    foreach (LocalTask task in this.LocalTasks)
                        task.Reset();
                    // Every task was just reset, so each run starts at the first sensor with all
                    // tasks that have sensors due immediately.
                    this.ProjectCycle();
                    // Clearing CurrentTask makes Info report waiting for the next run instead of a
                    // sensor from the finished run.
                    this.CurrentTask = null;
                    this.ScannerInfoEvent(this.Info());

                    if (this.StopThread)
                        break;
                    // The next run is due RepeatInterval seconds from now. iSleep then adds only
                    // one request interval, and the check at the top of the loop keeps waiting
                    // until that time.
                    this.ProjectStartTime = DateTime.Now.Add(new TimeSpan((Int64)this.RepeatInterval * (Int64)10000000));
                    iSleep();
                    this.RepeatCurrent++;
                };
            }
            // Cleared before the final events, so Info no longer reports scan progress and
            // handlers receive started = false.
            this.ThreadRunning = false;
            try
            {
                this.ScannerInfoEvent(this.Info());
                this.ScannerStateEvent(this.ThreadRunning);
            }
            catch (Exception) { this.StopThread = true; }
        }
    }
}
