/*
 * Edits a data-collection project and starts or stops the scanner through delegates the host
 * supplies, while showing the scanner's log. InitScannerView must run before anything else: it
 * stores the delegates and logger, builds the wire and sensor-type lists, replays logged events
 * and opens a blank project. Selecting a task calls ShowTask, which fills the editor controls
 * while the loading flag is set; user edits then go through ApplyTask back into the selected
 * ScannerTask. The scanner state, info and log callbacks come from the scanner thread and are
 * marshalled to the UI through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconScannerCtrl
{
    /// <summary>
    /// Сбор данных с адресных датчиков: редактирование проекта (задачи, интервалы, повторы), запуск, останов и журнал
    /// </summary>
    public partial class ScannerControl : UserControl
    {
        /// <summary>
        /// btnStart_Click passes a repeat count of 1 when repeating is off, and passes only the
        /// enabled tasks.
        /// </summary>
        public delegate void StartDelegate(int RequestInterval, int RepeatCount, int RepeatInterval, IEnumerable<ScannerTask> Tasks);
        public delegate void StopDelegate();

        /// <summary>
        /// Wraps the raw sensor-type byte so the combo box shows its name through ToString.
        /// </summary>
        class SensorTypeItem
        {
            public byte Type;
            public override string ToString() { return RubiconLink.ConvertSisAddrTypeToString((SIS_ADDR)Type); }
        }

        /// <summary>
        /// An item with a null Element stands for the whole wire; ApplyTask then writes no device
        /// list.
        /// </summary>
        class DeviceItem
        {
            public WireSettings.SNElement Element;      // null - все датчики шлейфа
            public override string ToString() { return Element == null ? "Все датчики" : AddressWireItem.DeviceName(Element); }
        }

        StartDelegate start;
        StopDelegate stop;
        ScannerLogger logger;
        ScannerProject project;
        List<AddressWireItem> wires;
        ObservableCollection<string> log = new ObservableCollection<string>();
        /// <summary>
        /// Set while the code itself fills controls, so the selection handlers and ApplyTask do not
        /// write those changes back into the task.
        /// </summary>
        bool loading;

        public ScannerControl()
        {
            InitializeComponent();
            lbLog.ItemsSource = log;
        }

        /// <summary>
        /// The host must call this once before the buttons are used, because start, stop, logger,
        /// project and wires are all set here.
        /// </summary>
        public void InitScannerView(RubiconConfig rubiconConfig, WireSettings wire1, WireSettings wire2, List<KA2> ka2s, StartDelegate start, StopDelegate stop, ScannerLogger logger)
        {
            this.start = start;
            this.stop = stop;
            this.logger = logger;

            wires = AddressWireItem.GetWires(rubiconConfig, wire1, wire2, ka2s);
            // Index 0 holds a default item, which ShowTask selects when a task names no wire.
            wires.Insert(0, new AddressWireItem());

            // Clearing and refilling the combos can fire their SelectionChanged handlers, which
            // return early while loading is true.
            loading = true;
            cbWire.Items.Clear();
            foreach (AddressWireItem w in wires)
                cbWire.Items.Add(w);
            cbSensorType.Items.Clear();
            // Sensor types are collected from the devices of every wire that has a device list,
            // without duplicates, in ascending order.
            foreach (byte type in wires.Where(w => w.Devices != null).SelectMany(w => w.Devices).Select(d => (byte)d.Type).Distinct().OrderBy(t => t))
                cbSensorType.Items.Add(new SensorTypeItem { Type = type });
            loading = false;

            // Copies events logged so far, then subscribes for new ones.
            foreach (ScanEvent ev in logger.Events)
                log.Add(EventToString(ev));
            logger.EventAdded += logger_EventAdded;

            SetProject(new ScannerProject());
        }

        // Вызывается из потока сканера
        public void ScannerStateHandler(bool started)
        {
            // Runs on the UI thread through BeginInvoke; New and Open are disabled while scanning
            // so the running project cannot be replaced.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                btnStart.IsEnabled = !started;
                btnStop.IsEnabled = started;
                btnNew.IsEnabled = !started;
                btnOpen.IsEnabled = !started;
            }));
        }

        // Вызывается из потока сканера
        public void ScannerInfoHandler(string info)
        {
            Dispatcher.BeginInvoke(new Action(() => { tbInfo.Text = info; }));
        }

        void logger_EventAdded(ScanEvent ev)
        {
            // The string is built on the scanner thread; the same instance is added and scrolled
            // to on the UI thread.
            string s = EventToString(ev);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                log.Add(s);
                lbLog.ScrollIntoView(s);
            }));
        }

        static string EventToString(ScanEvent ev)
        {
            // Example line: time, wire name, sensor type and address, serial in parentheses, then
            // "= value" or "записана: value". A negative Version leaves out the version part.
            string s = ev.Time.ToString("dd.MM.yyyy HH:mm:ss") + "  " +
                AddressWireItem.WireName(ev.DeviceType, ev.DeviceSerial, ev.Wire) + " / " +
                RubiconLink.ConvertSisAddrTypeToString((SIS_ADDR)ev.SensorType) + " " + ev.SensorAddress +
                " (" + ev.SensorSerial + ")";
            if (ev.Version >= 0)
                s += " версия " + ev.Version;
            // A failed request ends the line without a value or a limits mark.
            if (!ev.Success)
                return s + "  переменная " + ev.VarNumber + ": нет ответа";
            s += "  переменная " + ev.VarNumber + (ev.Writed ? " записана: " : " = ") + ev.VarValue;
            if (ev.LimitsFault)
                s += "  вне пределов!";
            return s;
        }

        #region Проект

        void SetProject(ScannerProject p)
        {
            project = p;
            tbProjectName.Text = project.ProjectName;
            tbRequestInterval.Text = project.RequestInterval.ToString();
            cbRepeatEnabled.IsChecked = project.RepeatEnabled;
            tbRepeatCount.Text = project.RepeatCount.ToString();
            tbRepeatInterval.Text = project.RepeatInterval.ToString();
            // Clearing ItemsSource first makes the list rebind even when the collection object is
            // the same.
            lbTasks.ItemsSource = null;
            lbTasks.ItemsSource = project.Tasks;
            // Selecting index 0 raises lbTasks_SelectionChanged, which calls ShowTask; with no
            // tasks the editor is cleared directly.
            if (project.Tasks.Count > 0)
                lbTasks.SelectedIndex = 0;
            else
                ShowTask(null);
        }

        // Перенос полей проекта из окна в проект
        bool ApplyProject()
        {
            int requestInterval, repeatCount, repeatInterval;
            // Request interval and repeat interval must be 0 or more and repeat count 1 or more;
            // the project is changed only if all three pass.
            if (!int.TryParse(tbRequestInterval.Text, out requestInterval) || requestInterval < 0
                || !int.TryParse(tbRepeatCount.Text, out repeatCount) || repeatCount < 1
                || !int.TryParse(tbRepeatInterval.Text, out repeatInterval) || repeatInterval < 0)
            {
                MessageBox.Show(Window.GetWindow(this), "Неверно заданы интервалы или количество повторов", "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            project.ProjectName = tbProjectName.Text;
            project.RequestInterval = requestInterval;
            project.RepeatEnabled = cbRepeatEnabled.IsChecked == true;
            project.RepeatCount = repeatCount;
            project.RepeatInterval = repeatInterval;
            return true;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            SetProject(new ScannerProject());
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Проект сбора данных (*.xml)|*.xml|Все файлы (*.*)|*.*";
            if (dlg.ShowDialog(Window.GetWindow(this)) == true)
                SetProject(ScannerProject.Load(dlg.FileName));
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!ApplyProject())
                return;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Проект сбора данных (*.xml)|*.xml";
            // The project name is offered as the default file name.
            dlg.FileName = project.ProjectName;
            if (dlg.ShowDialog(Window.GetWindow(this)) == true)
                try
                {
                    project.Save(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (!ApplyProject())
                return;
            // Example: with RepeatCount 5 but the checkbox off, the scanner gets a count of 1.
            start(project.RequestInterval, project.RepeatEnabled ? project.RepeatCount : 1, project.RepeatInterval,
                project.Tasks.Where(t => t.TaskEnabled).ToList());
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            stop();
        }

        #endregion

        #region Задачи

        private void btnAddTask_Click(object sender, RoutedEventArgs e)
        {
            ScannerTask t = new ScannerTask();
            t.TaskName = "Задача " + (project.Tasks.Count + 1);
            // A new task gets the first type in the combo, which is the smallest type found in the
            // configuration unless ShowTask has appended others.
            if (cbSensorType.Items.Count > 0)
                t.AddressDeviceType = ((SensorTypeItem)cbSensorType.Items[0]).Type;
            project.Add(t);
            // The list is bound to project.Tasks, so it is redrawn to show the added task.
            lbTasks.Items.Refresh();
            lbTasks.SelectedItem = t;
        }

        private void btnRemoveTask_Click(object sender, RoutedEventArgs e)
        {
            ScannerTask t = lbTasks.SelectedItem as ScannerTask;
            if (t == null)
                return;
            project.Tasks.Remove(t);
            lbTasks.Items.Refresh();
            if (project.Tasks.Count > 0)
                lbTasks.SelectedIndex = 0;
        }

        private void lbTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowTask(lbTasks.SelectedItem as ScannerTask);
        }

        // Задача в окно редактирования
        void ShowTask(ScannerTask t)
        {
            // Keeps the control changes below from being written back through ApplyTask.
            loading = true;
            gridTask.IsEnabled = t != null;
            if (t == null)
            {
                tbTaskName.Text = "";
                tbVarNumber.Text = "";
                cbSensorType.SelectedIndex = -1;
                cbWire.SelectedIndex = -1;
                cbDevice.Items.Clear();
                loading = false;
                return;
            }
            tbTaskName.Text = t.TaskName;
            tbVarNumber.Text = t.VarNumber.ToString();

            // A type missing from the current configuration, for example from a loaded project, is
            // appended so the task can still show it.
            SensorTypeItem type = cbSensorType.Items.OfType<SensorTypeItem>().FirstOrDefault(i => i.Type == t.AddressDeviceType);
            if (type == null)
            {
                type = new SensorTypeItem { Type = t.AddressDeviceType };
                cbSensorType.Items.Add(type);
            }
            cbSensorType.SelectedItem = type;

            // The editor holds one wire and one device: the wire comes from the first device when
            // the device list is on, otherwise from the first wire entry.
            ScannerTask.AddressWire aw = null;
            if (t.AddressDevicesListEnabled && t.AddressDevicesList.Count > 0)
                aw = t.AddressDevicesList[0].Wire;
            else if (t.AddressWiresListEnabled && t.AddressWiresList.Count > 0)
                aw = t.AddressWiresList[0];
            AddressWireItem wire = wires[0];
            if (aw != null)
            {
                // Wires match on device type, serial and wire number; an unknown wire is appended
                // to both the list and the combo with an empty device list.
                wire = wires.FirstOrDefault(w => w.Wire != null && w.Wire.DeviceType == aw.DeviceType && w.Wire.DeviceSerial == aw.DeviceSerial && w.Wire.WireNum == aw.WireNum);
                if (wire == null)
                {
                    wire = new AddressWireItem { Wire = aw, Devices = new List<WireSettings.SNElement>() };
                    wires.Add(wire);
                    cbWire.Items.Add(wire);
                }
            }
            cbWire.SelectedItem = wire;

            // FillDevices reads the selected wire and type, so it must run after both are set.
            FillDevices();
            if (t.AddressDevicesListEnabled && t.AddressDevicesList.Count > 0)
            {
                // Devices match by address; if none matches, an item is built from the task's
                // address and sensor type so the selection can be shown.
                DeviceItem dev = cbDevice.Items.OfType<DeviceItem>().FirstOrDefault(d => d.Element != null && d.Element.Address == t.AddressDevicesList[0].Address);
                if (dev == null)
                {
                    dev = new DeviceItem { Element = new WireSettings.SNElement { Address = t.AddressDevicesList[0].Address, Type = (SIS_ADDR)t.AddressDeviceType } };
                    cbDevice.Items.Add(dev);
                }
                cbDevice.SelectedItem = dev;
            }
            loading = false;
        }

        // Датчики выбранного шлейфа с выбранным типом
        void FillDevices()
        {
            // The first item always means all sensors, and it is selected by default.
            cbDevice.Items.Clear();
            cbDevice.Items.Add(new DeviceItem());
            AddressWireItem wire = cbWire.SelectedItem as AddressWireItem;
            SensorTypeItem type = cbSensorType.SelectedItem as SensorTypeItem;
            if (wire != null && wire.Devices != null && type != null)
                foreach (WireSettings.SNElement sne in wire.Devices)
                    if ((byte)sne.Type == type.Type)
                        cbDevice.Items.Add(new DeviceItem { Element = sne });
            cbDevice.SelectedIndex = 0;
        }

        private void cbSensorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading)
                return;
            // Keeps cbDevice changes during the refill from reaching ApplyTask, which then runs
            // once after the flag is cleared.
            loading = true;
            FillDevices();
            loading = false;
            ApplyTask();
        }

        private void cbWire_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading)
                return;
            loading = true;
            FillDevices();
            loading = false;
            ApplyTask();
        }

        private void TaskView_Changed(object sender, RoutedEventArgs e)
        {
            ApplyTask();
        }

        // Окно редактирования в выбранную задачу
        void ApplyTask()
        {
            ScannerTask t = lbTasks.SelectedItem as ScannerTask;
            // Does nothing while ShowTask or a refill is filling the controls.
            if (t == null || loading)
                return;

            t.TaskName = tbTaskName.Text;
            byte varNumber;
            // Text that is not a byte (0 to 255, e.g. "300") leaves the previous variable number.
            if (byte.TryParse(tbVarNumber.Text, out varNumber))
                t.VarNumber = varNumber;
            SensorTypeItem type = cbSensorType.SelectedItem as SensorTypeItem;
            if (type != null)
                t.AddressDeviceType = type.Type;

            AddressWireItem wire = cbWire.SelectedItem as AddressWireItem;
            DeviceItem dev = cbDevice.SelectedItem as DeviceItem;
            // Both lists are rebuilt from scratch each time, so they end up with at most one entry
            // each.
            t.AddressWiresList.Clear();
            t.AddressDevicesList.Clear();
            t.AddressWiresListEnabled = wire != null && wire.Wire != null;
            // A device entry is written only together with a wire entry, since it carries that
            // wire.
            t.AddressDevicesListEnabled = t.AddressWiresListEnabled && dev != null && dev.Element != null;
            if (t.AddressWiresListEnabled)
                t.AddressWiresList.Add(wire.Wire);
            if (t.AddressDevicesListEnabled)
                t.AddressDevicesList.Add(new ScannerTask.AddressDevice { Address = dev.Element.Address, Wire = wire.Wire });
        }

        private void tbTaskName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The list shows the edited task name only after the name box loses focus.
            lbTasks.Items.Refresh();
        }

        #endregion
    }
}
