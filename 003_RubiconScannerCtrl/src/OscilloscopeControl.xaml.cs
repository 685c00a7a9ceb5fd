/*
 * Lets the user pick one sensor on any address wire, start an oscilloscope recording on its
 * device, and plot the samples as they arrive. The Start handler sends the start command on the UI
 * thread. A background thread then polls for samples every 200 ms until stopRead is set by Stop or
 * by window close, and then sends the stop command. The sample list and the buttons are changed
 * only on the UI thread, through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using RubiconScannerCtrl;
using RubiconSrv.Data;

namespace RubiconOscilloscopeCtrl
{
    /// <summary>
    /// Запись и просмотр осциллограмм ПИП (адресных датчиков)
    /// </summary>
    /// <remarks>
    /// Запросы BASECOMMAND.BC_OSCILLOSCOPE_START / _READ / _STOP - одинаковые 6 байт, адресное устройство
    /// как в первых 6 байтах Scanner.FillPacket:
    ///   [0..3] u32 ComplexID прибора (ППК или КА2): [0, серийный lo, серийный hi, тип];
    ///   [4..5] u16 ID узла датчика = TCO.addrGetAddressAnalogID(адрес, шлейф, 0) (младший байт первым).
    /// START - начать запись осциллограммы датчика, STOP - закончить запись.
    /// READ - накопленные с прошлого чтения отсчеты: данные ответа (ans[4..]) - отсчеты u16, младший байт первым;
    /// нет данных - новых отсчетов нет.
    /// </remarks>
    public partial class OscilloscopeControl : UserControl
    {
        class DeviceItem
        {
            public ScannerTask.AddressWire Wire;
            public WireSettings.SNElement Element;
            public override string ToString()
            {
                return AddressWireItem.WireName(Wire.DeviceType, Wire.DeviceSerial, Wire.WireNum) + " / " + AddressWireItem.DeviceName(Element);
            }
        }

        RubiconConfig rubiconConfig;
        List<ushort> samples = new List<ushort>();
        Thread readThread;
        /// <summary>
        /// Written on the UI thread and read by the polling thread; volatile makes the loop see the
        /// change on its next check.
        /// </summary>
        volatile bool stopRead;

        public OscilloscopeControl()
        {
            InitializeComponent();
        }

        public void InitOscilloscopeView(RubiconConfig rubiconConfig, WireSettings wire1, WireSettings wire2, List<KA2> ka2s)
        {
            this.rubiconConfig = rubiconConfig;
            cbDevice.Items.Clear();
            // Each sensor of each wire becomes its own entry, in the wire order produced by
            // GetWires.
            foreach (AddressWireItem w in AddressWireItem.GetWires(rubiconConfig, wire1, wire2, ka2s))
                foreach (WireSettings.SNElement sne in w.Devices)
                    cbDevice.Items.Add(new DeviceItem { Wire = w.Wire, Element = sne });
            if (cbDevice.Items.Count > 0)
                cbDevice.SelectedIndex = 0;
        }

        // Остановка записи при закрытии окна
        public void StopOnClose()
        {
            // Only raises the flag. The thread finishes its current read and sleep before sending
            // the stop command, and as a background thread it does not keep the process alive.
            stopRead = true;
        }

        static byte[] DeviceRequest(DeviceItem d)
        {
            byte[] req = new byte[6];
            // The device serial is cast to ushort, so only its low 16 bits go into the device ID.
            BitConverter.GetBytes(new HardwareID((HARDWARETYPE)d.Wire.DeviceType, (ushort)d.Wire.DeviceSerial).ComplexID).CopyTo(req, 0);
            BitConverter.GetBytes(TCO.addrGetAddressAnalogID(d.Element.Address, d.Wire.WireNum, 0)).CopyTo(req, 4);
            return req;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            DeviceItem d = cbDevice.SelectedItem as DeviceItem;
            if (d == null)
                return;
            if (rubiconConfig.Rubicon == null)
            {
                tbInfo.Text = "Нет связи с прибором!";
                return;
            }
            // The delegate and request are captured once, so the thread keeps talking to this
            // device object for the whole recording.
            Scanner.ScannerDoBaseCommandDelegate doBaseCommand = rubiconConfig.Rubicon.DoBaseCommand;
            byte[] req = DeviceRequest(d);
            byte[] ans;
            RETCODE rc = doBaseCommand(BASECOMMAND.BC_OSCILLOSCOPE_START, req, out ans);
            if (rc != RETCODE.RC_OK)
            {
                tbInfo.Text = "Ошибка запуска осциллографа: " + rc;
                return;
            }

            // The old trace is cleared only after a successful start, so a failed start leaves the
            // previous trace on screen.
            samples.Clear();
            Redraw();
            tbInfo.Text = "Запись: " + d;
            btnStart.IsEnabled = false;
            cbDevice.IsEnabled = false;
            btnStop.IsEnabled = true;
            // Must be reset before the thread starts, otherwise a flag left set by an earlier stop
            // would end the new loop at once.
            stopRead = false;
            readThread = new Thread(() => ReadLoop(doBaseCommand, req));
            readThread.IsBackground = true;
            readThread.Name = "Oscilloscope thread, started at " + DateTime.Now.ToString();
            readThread.Start();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            stopRead = true;
        }

        // Поток чтения отсчетов, по окончании - останов записи в приборе
        void ReadLoop(Scanner.ScannerDoBaseCommandDelegate doBaseCommand, byte[] req)
        {
            string info = "Запись остановлена";
            byte[] ans;
            try
            {
                while (!stopRead)
                {
                    RETCODE rc = doBaseCommand(BASECOMMAND.BC_OSCILLOSCOPE_READ, req, out ans);
                    if (rc != RETCODE.RC_OK)
                    {
                        info = "Ошибка чтения осциллограммы: " + rc;
                        break;
                    }
                    // Four header bytes come before the samples, so more than five bytes means at
                    // least one whole sample. For example, 10 bytes give (10 - 4) / 2 = 3 samples,
                    // and an odd trailing byte is ignored.
                    if (ans.Length > 5)
                    {
                        ushort[] read = new ushort[(ans.Length - 4) / 2];
                        for (int i = 0; i < read.Length; i++)
                            read[i] = BitConverter.ToUInt16(ans, 4 + i * 2);
                        // Samples are appended and drawn on the UI thread, so this thread never
                        // touches the list or the canvas.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            samples.AddRange(read);
                            Redraw();
                        }));
                    }
                    Thread.Sleep(200);
                }
                // Sent after a stop request or a read error. It is skipped if an exception is
                // thrown, and then info holds the exception message.
                doBaseCommand(BASECOMMAND.BC_OSCILLOSCOPE_STOP, req, out ans);
            }
            catch (Exception err) { info = err.Message; }

            // Queued after every sample batch, so the count shown includes all samples read.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tbInfo.Text = info + ". Отсчетов: " + samples.Count;
                btnStart.IsEnabled = true;
                cbDevice.IsEnabled = true;
                btnStop.IsEnabled = false;
            }));
        }

        // Осциллограмма во всю ширину и высоту окна
        void Redraw()
        {
            PointCollection points = new PointCollection();
            if (samples.Count > 0)
            {
                double min = samples[0], max = samples[0];
                foreach (ushort s in samples)
                {
                    if (s < min) min = s;
                    if (s > max) max = s;
                }
                // For example, samples 10, 20, 30 on a 200×100 canvas give dx = 100 and dy = 5, so
                // the points are (0,100), (100,50) and (200,0). Flat data gets dy = 0 and is drawn
                // along the bottom edge.
                double w = canvas.ActualWidth, h = canvas.ActualHeight;
                double dx = samples.Count > 1 ? w / (samples.Count - 1) : 0;
                double dy = max > min ? h / (max - min) : 0;
                for (int i = 0; i < samples.Count; i++)
                    points.Add(new Point(i * dx, h - (samples[i] - min) * dy));
            }
            line.Points = points;
        }

        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The points are in pixels of the current canvas size, so they must be recomputed
            // whenever the size changes.
            Redraw();
        }
    }
}
