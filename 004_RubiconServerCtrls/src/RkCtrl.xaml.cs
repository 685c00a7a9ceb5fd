/*
 * Edits one КР-Ладога configuration object through a working copy and drives device binding,
 * removal and erase through routed events. Init keeps the original as _old, and Reset clones it
 * into _temp, which becomes the DataContext, so UI edits touch only the copy until Apply copies
 * its Data back. Local add and remove of unbound devices change _temp, then Apply and Reset in
 * turn. Bind, remove of a bound device, and erase raise a bubbling routed event for an outer
 * handler, then open a modal RkBindingWindow. BindProgress and BindCompleted report back to that
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// КР-Ладога
    /// </summary>
    public partial class RkCtrl : UserControl, IServerCtrl
    {
        #region AddressTypeElement
        /// <summary>
        /// Некоторые управляющие эелементы
        /// </summary>
        public class AddressTypeElement
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="addressList"></param>
            public AddressTypeElement(IEnumerable<byte> addressList, RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL interval, byte retry)
            {
                // One device is added by default; buttonAddDevice_Click adds Nitem devices at
                // consecutive addresses.
                Nitem = 1;
                Interval = interval;
                Retry = retry;
                // The free addresses are copied into a list, so Address can take its first entry
                // below.
                AddressList = addressList.ToList();
                // With no free address, Address stays 0, and the menu handlers skip any element
                // whose Address is 0.
                if (AddressList.Count > 0)
                    Address = AddressList.First();
                // The static constructor has already filled Types, so the default type is the
                // first listed enum value other than TYPE_NONE.
                Type = (RubiconSrv.Data.RkLadoga.RIELTA_TYPE)Types.First().Content;
            }

            /// <summary>
            /// Builds the shared option lists once for every instance; the instance list properties
            /// return these same objects for the context menu bindings.
            /// </summary>
            static AddressTypeElement()
            {
                // Enum.GetValues yields values in order of their numbers, so the list keeps that
                // order with TYPE_NONE dropped; ID is the numeric value and Content the enum
                // itself.
                Types = (from item in Enum.GetValues(typeof(RubiconSrv.Data.RkLadoga.RIELTA_TYPE)).Cast<RubiconSrv.Data.RkLadoga.RIELTA_TYPE>().Except(
                                        new List<RubiconSrv.Data.RkLadoga.RIELTA_TYPE>() { RubiconSrv.Data.RkLadoga.RIELTA_TYPE.TYPE_NONE }) // убрали TYPE_NONE
                         select new NameElement() { Name = RubiconSrv.Data.RkLadoga.RieltaTypeToString(item), ID = (ulong)(int)item, Content = item }).ToList();

                // TIMING_P_5 is left out of the intervals offered for a new device, though the
                // control's own interval combo built in the RkCtrl constructor lists every value.
                Intervals = (from item in Enum.GetValues(typeof(RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL)).Cast<RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL>().Except(
                                            new List<RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL>() { RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL.TIMING_P_5 })
                             select new NameElement() { Name = RubiconSrv.Data.RkLadoga.Timings.TimingIntervalToString(item), ID = (ulong)(int)item, Content = item }).ToList();

                // Content and ID run from 0 to 14 while Name shows one more, so a stored retry of
                // 0 shows as "1" and 14 as "15".
                Retries = (from item in Enumerable.Range(0,15) select new NameElement() { ID = (ulong)item, Content = (byte)item, Name= (item + 1).ToString()}).ToList();

                // Device counts run from 1 to 31, matching the 1 to 31 address range used for free
                // addresses.
                Nitems = (from item in Enumerable.Range(1, 31) select new NameElement() { ID = (ulong)item, Content = (byte)item, Name = item.ToString() }).ToList();
            }

            /// <summary>
            /// Backing field for Nitem; buttonAddDevice_Click lowers it by one while it adds
            /// devices.
            /// </summary>
            private byte m_Num;
            /// <summary>
            /// Количество
            /// </summary>
            public byte Nitem
            {
                get { return m_Num; }
                set { m_Num = value; }
            }

            /// <summary>
            /// Адрес
            /// </summary>
            public byte Address
            {
                // Set on creation to the first free address, or later by the menu binding or by an
                // object initializer that copies an existing device's address.
                get;
                set;
            }

            /// <summary>
            /// Тип
            /// </summary>
            public RubiconSrv.Data.RkLadoga.RIELTA_TYPE Type
            {
                get;
                set;
            }

            /// <summary>
            /// Повторы
            /// </summary>
            public byte Retry
            {
                get;
                set;
            }

            /// <summary>
            /// Интервал
            /// </summary>
            public RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL Interval
            {
                get;
                set;
            }

            /// <summary>
            /// Список занятых адресов
            /// </summary>
            public List<byte> AddressList
            {
                // Only the constructor sets it; it holds the addresses the menu may offer.
                get;
                private set;
            }

            /// <summary>
            /// Типы устройств
            /// </summary>
            public List<NameElement> TypeList
            {
                // Instance wrapper over the static Types, so XAML bound to this element's
                // DataContext can reach the list.
                get { return Types; }
            }

            /// <summary>
            /// Интервалы опроса
            /// </summary>
            public List<NameElement> IntervalsList
            {
                get { return Intervals; }
            }

            /// <summary>
            /// Возможные повторы
            /// </summary>
            public List<NameElement> RetriesList
            {
                get { return Retries; }
            }

            /// <summary>
            /// Возможные номера
            /// </summary>
            public List<NameElement> NitemsList
            {
                get { return Nitems; }
            }

            /// <summary>
            /// Типы устройств
            /// </summary>
            public static List<NameElement> Types { get; private set; }

            /// <summary>
            /// Интервалы опроса
            /// </summary>
            public static List<NameElement> Intervals { get; private set; }

            /// <summary>
            /// Возможные повторы
            /// </summary>
            public static List<NameElement> Retries { get; private set; }

            /// <summary>
            /// Возможные номера
            /// </summary>
            public static List<NameElement> Nitems { get; private set; }
        }
        #endregion

        #region RkCtrlRoutedEventArgs
        /// <summary>
        /// Аргументы события
        /// </summary>
        public class RkCtrlRoutedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Factory methods give each command only the fields it needs; the others keep their
            /// default of address 0 and type null.
            /// </summary>
            internal static RkCtrlRoutedEventArgs GetArgsForStartBind(RubiconSrv.Data.RkLadoga rk, byte address, RubiconSrv.Data.RkLadoga.RIELTA_TYPE type)
            {
                return new RkCtrlRoutedEventArgs(rk, address, type);
            }

            internal static RkCtrlRoutedEventArgs GetArgsForDeleteDevice(RubiconSrv.Data.RkLadoga rk, byte address)
            {
                return new RkCtrlRoutedEventArgs(rk, address);
            }

            /// <summary>
            /// Stop and erase carry only the КР-Ладога object, so their handlers must not rely on
            /// DeviceAddress or DeviceType.
            /// </summary>
            internal static RkCtrlRoutedEventArgs GetArgsForStopBind(RubiconSrv.Data.RkLadoga rk)
            {
                return new RkCtrlRoutedEventArgs(rk);
            }

            internal static RkCtrlRoutedEventArgs GetArgsForErase(RubiconSrv.Data.RkLadoga rk)
            {
                return new RkCtrlRoutedEventArgs(rk);
            }


            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="rk"></param>
            private RkCtrlRoutedEventArgs(RubiconSrv.Data.RkLadoga rk, byte address = 0, RubiconSrv.Data.RkLadoga.RIELTA_TYPE? type = null)
            {
                // Rk is the working copy _temp passed by the Raise methods, not the original
                // object.
                Rk = rk;
                DeviceAddress = address;
                // Nullable so that commands with no device, and delete, which gives none, can
                // leave the type unset.
                DeviceType = type;
            }

            /// <summary>
            /// Объект кр-ладога
            /// </summary>
            public RubiconSrv.Data.RkLadoga Rk
            {
                get;
                private set;
            }

            /// <summary>
            /// Адрес связываемого устройства
            /// </summary>
            public byte DeviceAddress
            {
                get;
                private set;
            }

            /// <summary>
            /// Тип связываемого устройства
            /// </summary>
            public RubiconSrv.Data.RkLadoga.RIELTA_TYPE? DeviceType
            {
                get;
                private set;
            }
        }
        #endregion

        #region allRoutedEvens
        /// <summary>
        /// Команды КР-ладога
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void RkCtrlRoutedEventHandler(object sender, RkCtrlRoutedEventArgs e);
        #endregion


        /// <summary>
        /// Событие остановки связывания устройства
        /// </summary>
        public event RkCtrlRoutedEventHandler StopBindClick
        {
            // The add and remove accessors route handlers to the routed event, so a parent element
            // can also handle it as it bubbles up.
            add { AddHandler(StopBindClickEvent, value); }
            remove { RemoveHandler(StopBindClickEvent, value); }
        }
        /// <summary>
        /// Bubble strategy: the event starts at this control and goes up through its ancestors to
        /// the window.
        /// </summary>
        public static readonly RoutedEvent StopBindClickEvent = EventManager.RegisterRoutedEvent("StopBindClick", RoutingStrategy.Bubble, typeof(RkCtrlRoutedEventHandler), typeof(RkCtrl));

        /// <summary>
        /// Событие связывания устройства
        /// </summary>
        public event RkCtrlRoutedEventHandler StartBindClick
        {
            add { AddHandler(StartBindClickEvent, value); }
            remove { RemoveHandler(StartBindClickEvent, value); }
        }
        /// <summary>
        /// Raised by RaiseStartBindEvent with the device address and type to bind.
        /// </summary>
        public static readonly RoutedEvent StartBindClickEvent = EventManager.RegisterRoutedEvent("StartBindClick", RoutingStrategy.Bubble, typeof(RkCtrlRoutedEventHandler), typeof(RkCtrl));

        /// <summary>
        /// Событие удалению устройства
        /// </summary>
        public event RkCtrlRoutedEventHandler RemoveDeviceClick
        {
            add { AddHandler(RemoveDeviceClickEvent, value); }
            remove { RemoveHandler(RemoveDeviceClickEvent, value); }
        }
        /// <summary>
        /// Raised only for bound devices; unbound ones are removed locally in buttonRemove_Click.
        /// </summary>
        public static readonly RoutedEvent RemoveDeviceClickEvent = EventManager.RegisterRoutedEvent("RemoveDeviceClick", RoutingStrategy.Bubble, typeof(RkCtrlRoutedEventHandler), typeof(RkCtrl));

        /// <summary>
        /// Событие очистки конфигурации
        /// </summary>
        public event RkCtrlRoutedEventHandler ClearClick
        {
            add { AddHandler(ClearClickEvent, value); }
            remove { RemoveHandler(ClearClickEvent, value); }
        }
        /// <summary>
        /// Raised after the user confirms erasing the device configuration.
        /// </summary>
        public static readonly RoutedEvent ClearClickEvent = EventManager.RegisterRoutedEvent("ClearClick", RoutingStrategy.Bubble, typeof(RkCtrlRoutedEventHandler), typeof(RkCtrl));

        /// <summary>
        /// Other КР-Ладога objects already configured; RefreshNetWarnings checks _temp's net number
        /// and frequency against each of them.
        /// </summary>
        List<RubiconSrv.Data.RkLadoga> othersKR; //уже добавленные устройства кр-ладога

        /// <summary>
        /// The object passed to Init; it changes only when Apply copies _temp.Data into it.
        /// </summary>
        RubiconSrv.Data.RkLadoga _old;
        /// <summary>
        /// Working copy rebuilt by Reset; it is the DataContext and the object handed to routed
        /// event handlers.
        /// </summary>
        RubiconSrv.Data.RkLadoga _temp;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="krs">уже добавленные устройства кр-ладога</param>
        public RkCtrl(List<RubiconSrv.Data.RkLadoga> krs)
        {
            // InitializeComponent must run first so the named elements and Resources exist before
            // they are wired up below.
            this.InitializeComponent();

            // Forwards the hardware sub-control's change and bad data notices through this
            // control's own events.
            this.hardwareCtrl.Changed += new OnChanged(Ctrl_Changed);
            this.hardwareCtrl.BadData += new OnChanged(Ctrl_BadData);

            //добавленные кр-ладоги
            othersKR = krs;
            
            /* Интервалы опроса */
            var timingList = (from item in Enum.GetValues(typeof(RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL)).Cast<RubiconSrv.Data.RkLadoga.Timings.TIMING_INTERVAL>()
                              select new NameElement() { Name = RubiconSrv.Data.RkLadoga.Timings.TimingIntervalToString(item), ID = (ulong)(int)item, Content = item }).ToList();
            ((NameElementConverter)this.Resources["NameElementConverterInterval"]).List = timingList;
            // The converter and the combo share one list, so a stored interval maps to the same
            // item that the combo shows.
            comboInterval.ItemsSource = timingList;

            /* Повторы */
            var retryList = (from item in Enumerable.Range(0, 15) select new NameElement() { ID = (ulong)item, Content = (byte)item, Name = (item + 1).ToString() }).ToList();
            ((NameElementConverter)this.Resources["NameElementConverterRetry"]).List = retryList;
            // Same 0 to 14 stored and 1 to 15 shown layout as AddressTypeElement.Retries, built
            // here as a separate list.
            comboRetry.ItemsSource = retryList;

            /* Типы устройств */
            ((NameElementConverter)this.Resources["NameElementConverterType"]).List = AddressTypeElement.Types;

            ((NameElementConverter)this.Resources["NameElementConverterNitem"]).List = AddressTypeElement.Nitems;

            // The bind menu is a resource, not a child element, so it is told to open below
            // buttonBind when buttonBind_Click sets IsOpen.
            ContextMenu contextBindDevice = this.Resources["contextBindDevice"] as ContextMenu;
            contextBindDevice.PlacementTarget = buttonBind;
            contextBindDevice.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        /// <summary>
        /// Получили плохие данные
        /// </summary>
        void Ctrl_BadData()
        {
            // Copies the notice on to outside subscribers; with none, nothing happens.
            if (BadData != null)
                BadData();
        }

        /// <summary>
        /// Данные изменились
        /// </summary>
        void Ctrl_Changed()
        {
            if (Changed != null)
                Changed();
        }


        //DataContext обновлен
        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Raised when a binding writes a value into _temp, so the host learns about edits made
            // directly in bound fields.
            if (Changed != null)
                Changed();
        }

        /// <summary>
        /// obj must be an RkLadoga, because Reset reads _old.Line and _old.Data; the hardware part
        /// gets the same object before the working copy is built.
        /// </summary>
        public void Init(RubiconSrv.Data.ConfigObject obj, bool isCreateNew)
        {
            // The as cast gives null for any other ConfigObject type.
            _old = obj as RubiconSrv.Data.RkLadoga;

            hardwareCtrl.Init(_old, isCreateNew);

            Reset();
        }

        /// <summary>
        /// Перезагрузить временный объект
        /// </summary>
        private void Reset()
        {
            // A fresh object on the same line gets a copy of the raw Data, and LoadDevices then
            // rebuilds the device list from it, so _temp shares no array with _old.
            _temp = new RubiconSrv.Data.RkLadoga(_old.Line);

            RubiconSrv.Data.ConfigObject.CopyArray(_old.Data, _temp.Data);

            _temp.LoadDevices();

            // FileID is not part of Data, so it is copied on its own.
            _temp.FileID = _old.FileID;

            // Bindings now point to the new copy, so the edits made before the Reset are dropped
            // from the view.
            this.DataContext = _temp;

            // The device list binding and the lock on net fields must be refreshed against the new
            // copy.
            RefreshDevices();
        }

        // обновить состяние сетевых совпадений
        private void RefreshNetWarnings()
        {
            // проверка совпадения с уже добавленными устройствами
            lbNetNumberWarning.Text = "";
            // Both warnings are cleared first, so they vanish once no match remains.
            lbFreqWarning.Text = "";
            // A frequency warning needs both values to match; for example with others A(net 5,
            // freq 2) and B(net 5, freq 3) and _temp at net 5, freq 3, A sets only the net
            // warning, then B overwrites it and sets the frequency warning and the loop stops.
            foreach (var item in othersKR )
            {
                if (item.NetNumber == _temp.NetNumber)
                {
                    lbNetNumberWarning.Text = ("Совпадает с " + item.ToString());
                    if (item.Freq == _temp.Freq)
                    {
                        lbFreqWarning.Text = ("Совпадает с " + item.ToString());
                        // Stops at the first object matching on both values, so that object's name
                        // stays in both warnings.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Обновить связанные устройства
        /// </summary>
        private void RefreshDevices()
        {
            // Forces the ListView to read ItemsSource again, because the device collection may
            // change without the binding noticing.
            listDevices.GetBindingExpression(ListView.ItemsSourceProperty).UpdateTarget();
            // Net number and frequency stay editable only while no device is bound.
            bool setChangeNet = true;

            RefreshNetWarnings();

            // One bound device is enough to lock both fields; with an empty device list they stay
            // editable.
            foreach (var item in _temp.Devices)
            {
                if (item.Binded)
                {
                    setChangeNet = false;
                }
            }

            textNetNumber.IsEnabled = setChangeNet;
            // Frequency always follows the net number field's enabled state.
            textFreq.IsEnabled = textNetNumber.IsEnabled;
        }

        /// <summary>
        /// Undo: the hardware part rolls back, then Reset rebuilds _temp from the unchanged
        /// _old.Data.
        /// </summary>
        public void Back()
        {
            hardwareCtrl.Back();
            Reset();
        }

        /// <summary>
        /// Copies the working Data into the original; _temp stays the DataContext, and the callers
        /// in this class follow with Reset.
        /// </summary>
        public void Apply()
        {
            RubiconSrv.Data.ConfigObject.CopyArray(_temp.Data, _old.Data);

            hardwareCtrl.Apply();
        }

        public void UnInit()
        {
            hardwareCtrl.UnInit();
        }

        /// <summary>
        /// Данные изменились
        /// </summary>
        public event OnChanged Changed;

        /// <summary>
        /// Получили кривые данные
        /// </summary>
        public event OnChanged BadData;

        /// <summary>
        /// The bind window last opened by ShowBindWindow; BindProgress and BindCompleted act on it,
        /// and it stays null until the first bind, remove or erase.
        /// </summary>
        RkBindingWindow m_Win;

        /// <summary>
        /// Обновить процесс связывания (0-100%)
        /// </summary>
        /// <param name="percent"></param>
        /// <param name="msg"></param>
        public void BindProgress(int percent, string msg)
        {
            // Progress that arrives before any window was shown is dropped.
            if (m_Win != null)
                m_Win.ShowProgress(percent, msg);
        }

        /// <summary>
        /// Cleared before each command is raised; a handler that reports failure through
        /// BindCompleted while the event is being raised sets it, and the caller then skips the
        /// wait window.
        /// </summary>
        private string BindError
        {
            get { return textError.Text; }
            set { textError.Text = value; }
        }
        /// <summary>
        /// Связывание успешно завершено state==true или не уcпешно завершено state==false
        /// </summary>
        /// <param name="state"></param>
        /// <param name="error"></param>
        public void BindCompleted(bool state, string error)
        {
            // Dispatcher.Invoke runs the UI part on the control's thread and waits for it, so
            // BindCompleted may be called from a worker thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.BindError = error;
                if (!state)
                {
                    // A failed command shows its error text in a dialog owned by the host window,
                    // and it also stays in textError.
                    MessageBox.Show(Window.GetWindow(this), error, Window.GetWindow(this).Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // On success the device list and the net field lock are refreshed, since a
                    // device may now be bound or removed.
                    RefreshDevices();
                }
            }));

            // Runs after the synchronous Invoke above, so the window closes once the result is
            // shown.
            if (m_Win != null)
                m_Win.SimpleClose();
        }
        /// <summary>
        /// Связать устройство
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonBind_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from building the menu data is shown to the user in a dialog.
            try
            {
                ContextMenu contextBindDevice = this.Resources["contextBindDevice"] as ContextMenu;
                if (contextBindDevice == null) return;
                // Only addresses 1 to 31 not used by a current device are offered; for example
                // with devices at 1, 2 and 5 the list is 3, 4, 6…31 and the default address is 3;
                // the interval and retry defaults come from _temp.Timing.
                contextBindDevice.DataContext = new AddressTypeElement((from item in Enumerable.Range(1, 31) select (byte)item).Except(
                                                            from item in _temp.Devices select item.Address), _temp.Timing.Interval, _temp.Timing.Retry);
                // Opens under buttonBind, where the constructor placed it; the add and bind
                // handlers read this DataContext.
                contextBindDevice.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //удалить устройство
        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Returns when nothing is selected or the selected item is not an RkDevice.
                if (!(listDevices.SelectedItem is RubiconSrv.Data.RkLadoga.RkDevice)) return;

                var device = listDevices.SelectedItem as RubiconSrv.Data.RkLadoga.RkDevice;
                // если связанное устройство выбрано
                if (device.Binded)
                {
                    // оформляем имитацию выбора из контекстного меню
                    var element = new AddressTypeElement((from item in Enumerable.Range(1, 31) select (byte)item), device.Timing.Interval, device.Timing.Retry)
                    {
                        // The full 1 to 31 list is enough here, since this element only carries
                        // the selected device's address and type to the wait window.
                        Address = device.Address,
                        Type = device.Type
                    };

                    // команда на удаление
                    this.BindError = string.Empty;
                    // A bound device is removed by the outer handler of RemoveDeviceClick; the
                    // code here does not change _temp.
                    RaiseRemoveDeviceEvent((listDevices.SelectedItem as RubiconSrv.Data.RkLadoga.RkDevice).Address);

                    // если никаих серьезных ошибок не произошло (в команде выставляется сообщение об ошибке)
                    if (string.IsNullOrEmpty(this.BindError))
                    {
                        //если сообщения об ошибке нет - то покажем окошко
                        ShowBindWindow(element, "Идет процесс удаления устройства. Пожалуйста подождите...");
                    }

                }
                // если не связанное
                else
                {
                    // An unbound device is deleted from the working copy only.
                    _temp.DelDevice(device.Address);
                    // Apply writes the change into _old, and Reset then rebuilds _temp and the
                    // view from it.
                    Apply();
                    RefreshDevices();
                    Reset();
                    // Tells subscribers that the configuration changed.
                    Changed();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //очистить конфигурацию
        private void buttonErase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Anything other than Yes cancels the erase.
                if (MessageBox.Show(Window.GetWindow(this), "Внимание! Конфигурация устройств в приборе бедет удалена. Продолжить?", Window.GetWindow(this).Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;

                this.BindError = string.Empty;
                // The erase event carries only _temp, and its handler reports back through
                // BindCompleted.
                RaiseEraseEvent();
                if (string.IsNullOrEmpty(this.BindError))
                {
                    //если сообщения об ошибке нет - то покажем окошко
                    ShowBindWindow(null, "Идет процесс очищения конфигурации КР-Ладога. Пожалуйста подождите...");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //выбрать новой
        private void buttonSelectDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Handles the menu's bind choice; the DataContext is the AddressTypeElement set in
                // buttonBind_Click.
                ContextMenu contextBindDevice = this.Resources["contextBindDevice"] as ContextMenu;
                if (contextBindDevice == null)
                    return;

                // The as cast gives null if the menu has no element, and then nothing is raised.
                var element = contextBindDevice.DataContext as AddressTypeElement;

                // если найден адрес и тип
                if (element != null && element.Address != 0)
                {
                    this.BindError = string.Empty;
                    RaiseStartBindEvent(element);
                    if (string.IsNullOrEmpty(this.BindError))
                    {
                        //если сообщения об ошибке нет - то покажем окошко
                        ShowBindWindow(element, "Идет процесс связывания устройства. Пожалуйста подождите...");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        //связать выделенный элемент
        private void buttonBindSelected_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(listDevices.SelectedItem is RubiconSrv.Data.RkLadoga.RkDevice)) return;

                // Only unbound devices can be bound; a bound one gives a message instead.
                var device = listDevices.SelectedItem as RubiconSrv.Data.RkLadoga.RkDevice;
                if (device.NotBinded)
                {
                    // Copies the selected device's address, type and timing into an element so the
                    // same bind path as the menu can be used.
                    var element = new AddressTypeElement((from item in Enumerable.Range(1, 31) select (byte)item), device.Timing.Interval, device.Timing.Retry)
                    {
                        Address = device.Address,
                        Type = device.Type
                    };

                    if (element != null && element.Address != 0)
                    {
                        this.BindError = string.Empty;
                        RaiseStartBindEvent(element);
                        if (string.IsNullOrEmpty(this.BindError))
                        {
                            //если сообщения об ошибке нет - то покажем окошко
                            ShowBindWindow(element, "Идет процесс связывания устройства. Пожалуйста подождите...");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Ошибка!", "Устройство уже связано!", MessageBoxButton.OK);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void buttonAddDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Adds devices to the working copy without binding them, using the address, type,
                // interval, retry and count chosen in the menu.
                ContextMenu contextBindDevice = this.Resources["contextBindDevice"] as ContextMenu;
                if (contextBindDevice == null)
                    return;

                var element = contextBindDevice.DataContext as AddressTypeElement;

                // если найден адрес и тип
                if (element != null && element.Address != 0)
                {
                    // AddDevice returns false when it refuses the device; then nothing is added,
                    // the menu stays open and the user is told the address is taken.
                    if (!_temp.AddDevice(element.Address, element.Type, element.Interval, element.Retry))
                    {
                        System.Windows.MessageBox.Show("Ошибка!", "Адрес занят другим устройством!",MessageBoxButton.OK);
                    }
                    // добавление одинаковых устройств
                    else
                    {
                        // Extra devices go at the next addresses; for example Address 3 with Nitem
                        // 4 adds 3 first, Nitem drops to 3, and the loop adds 4, 5 and 6.
                        if (element.Nitem > 1)
                        {
                            // The decrement counts the device already added, so the loop adds only
                            // the rest.
                            element.Nitem--;
                            for (byte i = 0; i < element.Nitem; i++)
                            {
                                // Address is moved on the menu's element itself, so it ends at the
                                // last address tried.
                                element.Address++;
                                if (!_temp.AddDevice(element.Address, element.Type, element.Interval, element.Retry))
                                {
                                    // Stops at the first address AddDevice refuses; devices
                                    // already added stay.
                                    break;
                                }
                            }
                        }

                        // Closing the menu before Reset matters, since Reset replaces _temp while
                        // the menu's element still holds the old values.
                        contextBindDevice.IsOpen = false;
                        Apply();
                        RefreshDevices();
                        Reset();
                        Changed();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Показать окошко связывания
        /// </summary>
        private void ShowBindWindow(AddressTypeElement element, string description)
        {
            // A new window each time; m_Win keeps the latest so BindProgress and BindCompleted
            // reach it.
            m_Win = new RkBindingWindow();
            // The callback raises StopBindClick, so the window can ask the outer handler to stop
            // the running command.
            m_Win.Init(element?.Address, element?.Type, () => { RaiseStopBindEvent(); }, description);

            m_Win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            m_Win.Owner = Window.GetWindow(this);

            // ShowDialog blocks this handler until the window closes, usually through SimpleClose
            // in BindCompleted.
            m_Win.ShowDialog();
        }

        private void RaiseStartBindEvent(AddressTypeElement element)
        {
            // Each Raise method builds its args from _temp, sets the routed event and source, and
            // raises it on this control, from which it bubbles up to the ancestors.
            var e = RkCtrlRoutedEventArgs.GetArgsForStartBind(_temp, element.Address, element.Type);
            e.RoutedEvent = StartBindClickEvent;
            e.Source = this;
            RaiseEvent(e);
        }
        private void RaiseRemoveDeviceEvent(byte address)
        {
            // Delete carries only the address; DeviceType stays null.
            var e = RkCtrlRoutedEventArgs.GetArgsForDeleteDevice(_temp, address);
            e.RoutedEvent = RemoveDeviceClickEvent;
            e.Source = this;
            RaiseEvent(e);
        }
        private void RaiseStopBindEvent()
        {
            // Called from the bind window's stop callback while ShowDialog is still open.
            var e = RkCtrlRoutedEventArgs.GetArgsForStopBind(_temp);
            e.RoutedEvent = StopBindClickEvent;
            e.Source = this;
            RaiseEvent(e);
        }
        private void RaiseEraseEvent()
        {
            var e = RkCtrlRoutedEventArgs.GetArgsForErase(_temp);
            e.RoutedEvent = ClearClickEvent;
            e.Source = this;
            RaiseEvent(e);
        }

        // обновить предупреждения при изменении сетевого номера
        private void textNetNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rechecks net number and frequency clashes as the user types.
            RefreshNetWarnings();
        }

        // обновить предупреждения при изменении частоты связи
        private void textFreq_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A frequency edit can add or clear the frequency warning, so the check runs again.
            RefreshNetWarnings();
        }
    }
}
