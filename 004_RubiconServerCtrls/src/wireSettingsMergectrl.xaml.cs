/*
 * Edits the address devices of one addressed wire on a working copy and writes them back only on
 * Apply. Init stores the given WireSettingsMerge as _old, and Refresh builds _temp from new
 * WireSettings made from the local and remote Data, carrying over descriptions and resetting
 * device states to unknown. Back rebuilds the copy and discards edits, while Apply hands _temp's
 * settings to _old. Adding, removing and inner-control edits all lead to FindDublers, which lists
 * duplicates in bInfo and raises BadData, or raises Changed when there are none. When statistics
 * are on, a DispatcherTimer polls the device for wire states on background threads, and two
 * buttons pass search and status requests to the parent through events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{   
    public partial class WireSettingsMergeCtrl : UserControl, IServerCtrl
    {
        public event EventHandler ButtonFindClick;
        public event EventHandler ButtonAddressWireStatusClick;
        #region Private fields
        /// <summary>
        /// Working copy that the control shows and edits; each Refresh rebuilds it from _old.
        /// </summary>
        private WireSettingsMerge _temp = null;
        /// <summary>
        /// Object given to Init; only Apply writes to it.
        /// </summary>
        private WireSettingsMerge _old = null;
        /// <summary>
        /// Created in TextInfo_Loaded and started only when statistics are shown, so it may still
        /// be null when UnInit runs.
        /// </summary>
        private DispatcherTimer tTextInfo;
        /// <summary>
        /// ComplexID of the object from Init, used as the device part of every wire request.
        /// </summary>
        uint sn;
        #endregion
        public WireSettingsMergeCtrl()
        {
            InitializeComponent();
            // The inner control's BadData and Changed are routed through this control, so every
            // edit there also re-runs the duplicate check.
            wireSettingsCtrl.list.SelectionChanged += list_local_SelectionChanged;
            wireSettingsCtrl.BadData += new OnChanged(wireSettingsCtrl_BadData);
            wireSettingsCtrl.Changed += new OnChanged(Changes);
            this.FindMode = false;
        }

        /// <summary>
        /// Forwards the inner control's bad-data signal, then re-runs the duplicate check, which
        /// raises BadData a second time if duplicates exist.
        /// </summary>
        void wireSettingsCtrl_BadData()
        {
            if (BadData != null)
                BadData();
            FindDublers();
        }

        /// <summary>
        /// The find row's height stands for its visibility: 24 when shown and 0 when hidden, and
        /// the getter tests only that height.
        /// </summary>
        public bool FindMode
        {
            get { return rowFind.Height.Value != 0; }
            set
            {
                if (value)
                    rowFind.Height = new GridLength(24);
                else
                    rowFind.Height = new GridLength(0);
            }
        }
        public WireSettingsMerge CurrentWireSettingsMerge
        {
            get { return _temp; }
            set { _temp = value; }
        }
        public byte LineNumber { get; set; }
        /// <summary>
        /// isCreateNew is not used. The object must be a WireSettingsMerge, because its ComplexID
        /// is read at once.
        /// </summary>
        public void Init(ConfigObject obj, bool isCreateNew)
        {
            this._old = obj as WireSettingsMerge;
            sn = this._old.ComplexID;
            this.Refresh();
        }

        public void UnInit()
        {
            wireSettingsCtrl.BadData -= wireSettingsCtrl_BadData;
            this._old = null;
            this._temp = null;
            // The try covers a timer that was never created because TextInfo_Loaded did not run.
            try { tTextInfo.Stop(); tTextInfo = null; }
            catch (Exception) { }
        }
        private void Refresh()
        {
            if (_old == null)
                return;
            // Building new WireSettings from Data gives a copy that can be edited without touching
            // _old until Apply.
            WireSettings xLocal = _old.WireSettingsLocal == null ? new WireSettings() : new WireSettings(_old.WireSettingsLocal.Data);

            // Descriptions are copied onto the new entries by matching Address, using the first
            // copied entry with the same address.
            if (_old.WireSettingsLocal != null)
            {
                foreach (WireSettings.SNElement item in _old.WireSettingsLocal.SerialNumbers)
                {
                    foreach (WireSettings.SNElement item2 in xLocal.SerialNumbers)
                    {
                        if (item.Address == item2.Address)
                        {
                            item2.Description = item.Description;
                            break;
                        }
                    }
                }
            }

            WireSettings xRemote = _old.WireSettingsRemote == null ? new WireSettings() : new WireSettings(_old.WireSettingsRemote.Data);
            _temp = new WireSettingsMerge(xLocal, xRemote);
            _temp.Rubicon = _old.Rubicon;
            _temp.ComplexID = _old.ComplexID;
            DevicesTotal.Content = _temp.WireSettingsLocal.SerialNumbers.Count;
            // States start as unknown and are filled in only by the polling in
            // Threaded_Wire_Request.
            foreach (var item in _temp.WireSettingsLocal.SerialNumbers)
            {
                item.Status = AddressWireInfo.AUSTATE.AU_UNKNOWN;
            }
            if (_temp.WireSettingsLocal != null)
            {
                _temp.WireSettingsLocal.Rubicon = _temp.Rubicon;
                _temp.WireSettingsLocal.ComplexID = _temp.ComplexID;
                // The inner control is initialized with the local copy; the handlers below treat
                // its list items as the SNElement entries of that copy.
                wireSettingsCtrl.Init(_temp.WireSettingsLocal, false);
            }
            if (_temp.WireSettingsRemote != null)
            {
                _temp.WireSettingsRemote.Rubicon = _temp.Rubicon;
                _temp.WireSettingsRemote.ComplexID = _temp.ComplexID;
            }
        }
        /// <summary>
        /// Обновление после поиска
        /// </summary>
        public void RefreshWireSettings()
        {
            // Called by the parent after a search and by bAdd_Click. It checks for duplicates,
            // then redraws the list and refreshes the view and the device count.
            FindDublers();
            wireSettingsCtrl.list.Items.Refresh();
            RefreshViews();
        }
        private void RefreshViews()
        {
            // The cast expects the list's default view to be a ListCollectionView, which WPF
            // provides for IList sources. Refresh re-applies the view so the list reflects changed
            // entries.
            ListCollectionView lcvLocal = (ListCollectionView)CollectionViewSource.GetDefaultView(wireSettingsCtrl.list.ItemsSource);
            lcvLocal.Refresh();
            if (_temp != null)
                DevicesTotal.Content = _temp.WireSettingsLocal.SerialNumbers.Count;
        }
        /// <summary>
        /// Discards unapplied edits by rebuilding the working copy from _old.
        /// </summary>
        public void Back()
        {
            Refresh();
        }
        public void Apply()
        {
            // The inner control commits its pending edits before the copies are handed over.
            // Afterwards _old and _temp share the same WireSettings objects until the next
            // Refresh, so later edits reach _old directly.
            if (_temp.WireSettingsLocal != null)
                wireSettingsCtrl.Apply();
            this._old.WireSettingsLocal = this._temp.WireSettingsLocal;
            this._old.WireSettingsRemote = this._temp.WireSettingsRemote;
        }
        public event OnChanged Changed;
        public event OnChanged BadData;
        /// <summary>
        /// Changed is raised before the duplicate check, which may raise Changed a second time, or
        /// BadData if duplicates are found.
        /// </summary>
        private void Changes()
        {
            if (Changed != null)
                Changed();
            if (_temp == null)
                return;
            FindDublers();
        }
        /// <summary>
        /// Depth-first search for the first visual whose type is exactly the given type; subclasses
        /// do not match. ApplyTemplate is called first, so a control not yet shown has its template
        /// children ready to search.
        /// </summary>
        public Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();


            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }

            return foundElement;
        }


        private void wireSettingsCtrl_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var v = GetDescendantByType(wireSettingsCtrl.list, typeof(ScrollViewer));
        }
        private void list_local_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null == _temp.WireSettingsRemote)
                return;

            WireSettings.SNElement select = wireSettingsCtrl.list.SelectedItem as WireSettings.SNElement;
            if (null == select)
                return;
            foreach (WireSettings.SNElement snRemote in _temp.WireSettingsRemote.SerialNumbers)
            {
                if (select.Address == snRemote.Address)
                {
                    return;
                }
            }
        }
        private void FindDublers()
        {
            // The returned list holds the duplicated values. For example, [5, 7] gives a tooltip
            // with the heading line, then "5;" and "7;" on separate lines, with no line break
            // after the last one.
            List<byte> foundedDublers = WireSettings.FindDublers(_temp.WireSettingsLocal.SerialNumbers);
            if (foundedDublers.Count > 0)
            {
                if (BadData != null)
                    BadData();
                bInfo.Visibility = Visibility.Visible;
                bInfo.ToolTip = "Дублеры:" + Environment.NewLine;
                for (int i = 0; i < foundedDublers.Count; i++)
                    bInfo.ToolTip += foundedDublers[i] + ";"
                        + (i != foundedDublers.Count - 1 ? Environment.NewLine : "");
                wireSettingsCtrl.list.Items.Refresh();
            }
            else
            {
                // With no duplicates, the control reports a plain change and hides the warning.
                if (Changed != null)
                    Changed();
                bInfo.Visibility = Visibility.Collapsed;
                bInfo.ToolTip = null;
            }
            RefreshViews();
        }
        private void tbFilter_Checked(object sender, RoutedEventArgs e)
        {
            if (wireSettingsCtrl.list.ItemsSource != null)
            {
                foreach (WireSettings.SNElement item in wireSettingsCtrl.list.ItemsSource)
                {
                    // Only reserved entries with serial number 0 are hidden; every other entry
                    // keeps its current hidden state.
                    if (item.Type == SIS_ADDR.TYPE_RESERVERD && item.SerialNumber == 0)
                        item.IsHidden = true;
                }
                wireSettingsCtrl.list.Items.Refresh();
            }
        }
        private void tbFilter_Unchecked(object sender, RoutedEventArgs e)
        {
            if (wireSettingsCtrl.list.ItemsSource != null)
            {
                foreach (WireSettings.SNElement item in wireSettingsCtrl.list.ItemsSource)
                {
                    // Unchecking shows every entry again, not only the ones this filter hid.
                    item.IsHidden = false;
                }
                wireSettingsCtrl.list.Items.Refresh();
            }
        }
        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            // At most 255 devices may be listed; at the limit the message is shown and nothing is
            // added.
            if (_temp.WireSettingsLocal.SerialNumbers.Count >= 255)
            {
                MessageBox.Show("Адресных устройств не должно быть больше 255");
                return;
            }
            // A new entry is a virtual device at the lowest free address with serial number 1.
            // RefreshWireSettings then runs the duplicate check on it.
            _temp.WireSettingsLocal.SerialNumbers.Add(new WireSettings.SNElement() { Address = this.FindEmptyAddress(), Type = SIS_ADDR.TYPE_VIRTUAL_050, SerialNumber = 1 });
            this.RefreshWireSettings();
        }
        /// <summary>
        /// Returns the lowest address from 1 upward that no entry uses, rescanning the list after
        /// each step. With addresses {1, 2, 4}, it tries 1 and 2, finds both taken, and returns 3.
        /// Address 0 is never returned, and if 1 to 254 are all taken the loop stops at 255, which
        /// is returned without a check.
        /// </summary>
        private byte FindEmptyAddress()
        {
            byte result = 1;
            while (result < 255)
            {
                bool isFound = false;
                foreach (WireSettings.SNElement item in _temp.WireSettingsLocal.SerialNumbers)
                {
                    if (item.Address == result)
                    {
                        result++;
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                    break;
            }
            return result;
        }
        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            if (wireSettingsCtrl.list.SelectedItem != null)
            {
                // The first selected index is kept, so after removal the row now at that position
                // becomes selected.
                int index = wireSettingsCtrl.list.SelectedIndex;
                for (int i = 0; i < wireSettingsCtrl.list.SelectedItems.Count; i++)
                {
                    _temp.WireSettingsLocal.SerialNumbers.Remove(wireSettingsCtrl.list.SelectedItems[i] as WireSettings.SNElement);
                }
                wireSettingsCtrl.list.Items.Refresh();
                wireSettingsCtrl.list.SelectedIndex = index;
                FindDublers();
            }
        }
        /// <summary>
        /// Кнопка поиск
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bFind_Click(object sender, RoutedEventArgs e)
        {
            // Callback to parent
            if (this.ButtonFindClick != null)
                ButtonFindClick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Потоковый запрос информации об устройстве
        /// </summary>
        private void Threaded_Wire_Request(object sender, EventArgs e)
        {
            // Each call starts a new thread, so the device request does not block the UI thread.
            Thread th = new Thread(new ThreadStart(() =>
            {    
                try
                {
                    AddressWireInfo info = _temp.Rubicon.RequestWireInfo(sn, 0xA000);
                    if (info != null)
                    {
                        foreach (var element in _temp.WireSettingsLocal.SerialNumbers)
                        {
                            // info.austates is indexed by device address, so each entry gets the
                            // state reported for its own address. These writes happen on the
                            // background thread.
                            element.Status = info.austates[element.Address];
                        }
                        // TextInfo is a UI element, so its text is set through the Dispatcher
                        // rather than from this thread.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            TextInfo.Text = info.ToString();
                        }));
                        // The timer is started again only after a reply arrives and is stopped on
                        // any exception, so polling continues each interval only while requests
                        // succeed.
                        tTextInfo.Start();
                    }
                }
                catch (Exception) { tTextInfo.Stop(); }
            }
            ));
            th.Start();
        }

        public Boolean InfoVisible
        {
            // True only when a Rubicon link exists, is connected and has statistics viewing on;
            // the setter ignores its value.
            get { return _old.Rubicon == null ? false : (_old.Rubicon.Connected && _old.Rubicon.IsViewStatistic); }
            set { return; }
        }

        private void TextInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer is created even when statistics are hidden, so UnInit has an object to
            // stop.
            tTextInfo = new DispatcherTimer();
            if (!InfoVisible)
                return;
            TextInfoView.Visibility = Visibility.Visible;
            this.TextInfo.Text = "запрос...";
            tTextInfo.Tick += Threaded_Wire_Request;
            // 50,000,000 ticks of 100 ns give a 5-second polling interval. The first request is
            // sent at once rather than after the first tick.
            tTextInfo.Interval = new TimeSpan(50000000);
            Threaded_Wire_Request(sender, e);
        }

        /// <summary>
        /// Кнопка состояния адресного шлейфа: запрос состояния шлейфа и его адресных устройств
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonAddressWireStatusClick == null || _temp == null)
                return;
            byte line = (byte)(LineNumber == 2 ? 2 : 1);
            List<RubiconSrv.Links.RubiconLink.RequestStruct> requests = new List<RubiconSrv.Links.RubiconLink.RequestStruct>();
            // The first request covers the wire as a whole with device address 0. It is followed
            // by one request per device, each at its own address on the same line.
            requests.Add(new RubiconSrv.Links.RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = new ConfigObject.SNID(sn, TCO.addrGetAddressAnalogID(0, line, 0)), Name = "Адресный шлейф " + line });
            foreach (WireSettings.SNElement el in _temp.WireSettingsLocal.SerialNumbers)
            {
                ushort id = TCO.addrGetAddressAnalogID(el.Address, line, 0);
                requests.Add(new RubiconSrv.Links.RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = new ConfigObject.SNID(sn, id), Name = WireSettings.GetTCOName(el.Type, id) });
            }
            // The request list is passed as the event's sender.
            ButtonAddressWireStatusClick(requests, EventArgs.Empty);
        }

    }
}
