/*
 * Edits an RS232Settings object through a working copy. Init clones the stored bytes into _temp,
 * the view binds to _temp, Apply copies the bytes back into the original, and Back runs Init again
 * to discard edits. Refresh rebinds the view and shows either the modem group or the ARCHER group,
 * depending on the selected type. It also fills the DNS boxes by hand, because they are parsed in
 * code. _IsInit mutes the change handlers while Refresh writes to the controls.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Настройки порта RS-232: принтер, модем (SMS, GPRS) или РРОП
    /// </summary>
    public partial class RS232SettingsCtrl : UserControl, IServerCtrl
    {
        RS232Settings _old;
        RS232Settings _temp;
        /// <summary>
        /// True while Refresh pushes values into controls, so tbDns_TextChanged and
        /// UserControl_SourceUpdated ignore those writes.
        /// </summary>
        bool _IsInit;

        public RS232SettingsCtrl()
        {
            InitializeComponent();
            cbType.ItemsSource = (from RS232Settings.RS232_TYPE t in Enum.GetValues(typeof(RS232Settings.RS232_TYPE))
                                  select new NameElement { ID = (ulong)t, Name = RS232Settings.ConvertTypeToString(t), Content = t }).ToList();
            cbRouting.ItemsSource = (from RS232Settings.ArcherConfig.ROUTING r in Enum.GetValues(typeof(RS232Settings.ArcherConfig.ROUTING))
                                     select new NameElement { ID = (ulong)r, Name = RS232Settings.ArcherConfig.RoutingToString(r), Content = r }).ToList();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RS232Settings;
            // The byte array is cloned, so edits touch only _temp until Apply copies them into
            // _old.
            _temp = new RS232Settings((byte[])_old.Data.Clone());
            Refresh();
        }

        /// <summary>
        /// Показ данных _temp (после смены типа устройства данные модема и РРОП сбрасываются)
        /// </summary>
        private void Refresh()
        {
            _IsInit = true;
            // Clearing DataContext first makes every binding re-read, even though _temp may be the
            // same object as before.
            DataContext = null;
            DataContext = _temp;
            gbModem.Visibility = _temp.Type == RS232Settings.RS232_TYPE.RS232_TYPE_MODEM ? Visibility.Visible : Visibility.Collapsed;
            gbArcher.Visibility = _temp.Type == RS232Settings.RS232_TYPE.RS232_TYPE_ARCHER ? Visibility.Visible : Visibility.Collapsed;
            tbDns1.Text = _temp.Modem.DNS1.ToString();
            tbDns2.Text = _temp.Modem.DNS2.ToString();
            _IsInit = false;
        }

        public void Back()
        {
            Init(_old, false);
        }

        public void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
        }

        public void UnInit()
        {
            DataContext = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void tbDns_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_IsInit)
                return;
            IPAddress ip;
            // Only IPv4 is stored: an IPv6 text parses but yields 16 bytes, so it is reported
            // through BadData like unparsable text.
            if (!IPAddress.TryParse((sender as TextBox).Text, out ip) || ip.GetAddressBytes().Length != 4)
            {
                if (BadData != null)
                    BadData();
                return;
            }
            if (sender == tbDns1)
                _temp.Modem.DNS1 = ip;
            else
                _temp.Modem.DNS2 = ip;
            // Null event args make UserControl_SourceUpdated raise Changed without the cbType
            // check.
            UserControl_SourceUpdated(this, null);
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // A change of cbType is deferred with BeginInvoke, so Refresh runs after the current
            // binding update has finished and the visible group follows the new type.
            if (e != null && e.TargetObject == cbType && !_IsInit)
                Dispatcher.BeginInvoke(new Action(Refresh));
            if (Changed != null)
                Changed();
        }

        private void UserControl_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }
}
