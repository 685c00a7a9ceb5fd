/*
 * Edits an instrument's own settings on a working copy of RubiconConfig: name, serial number,
 * hardware version, connection and project flags. Reset builds _temp for the original's version,
 * fills it with Copy, binds the view and prints usage statistics. Apply runs Copy in the other
 * direction. A version change must be confirmed in ChangeVersionWindow; if it is declined, the
 * combo box is set back. When the connection type becomes Ethernet and no host is set, the address
 * and port are taken from IPDeviceSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Собственные настройки ППК: название, серийный номер, версия, подключение, настройки проекта
    /// </summary>
    public partial class RubiconConfigCtrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// COM-порт компьютера
        /// </summary>
        public class ComElement : NameElement
        {
            public int Port { get; set; }
            public int BoudRate { get; set; }

            public override string ToString()
            {
                // A port entry with Port 3 is shown as "COM3".
                return "COM" + Port;
            }
        }

        RubiconConfig _old;
        RubiconConfig _temp;
        /// <summary>
        /// True while Reset or a declined version change writes cbVersion, so
        /// cbVersion_SelectionChanged does not treat that write as a user choice.
        /// </summary>
        bool m_IsInit;
        List<ComElement> m_Rs232Elements;

        public RubiconConfigCtrl()
        {
            InitializeComponent();

            // Distinct drops enum names that share a value, and negative values are left out of
            // the list; the ID is the non-negative sbyte widened to ulong.
            cbVersion.ItemsSource = (from v in Enum.GetValues(typeof(RubiconLink.FirmwareVersion.HW_BASE_VERSION)).Cast<RubiconLink.FirmwareVersion.HW_BASE_VERSION>().Distinct()
                                     where (sbyte)v >= 0
                                     select new NameElement { ID = (ulong)(sbyte)v, Name = RubiconLink.FirmwareVersion.ConvertHwVersionToString(v), Content = v }).ToList();
            cbConnType.ItemsSource = new List<NameElement>
            {
                new NameElement { ID = (ulong)RubiconLink.CONNECTIONKIND.CN_RS485, Name = "RS-485 (COM-порт)", Content = RubiconLink.CONNECTIONKIND.CN_RS485 },
                new NameElement { ID = (ulong)RubiconLink.CONNECTIONKIND.CN_ETHERNET, Name = "Ethernet", Content = RubiconLink.CONNECTIONKIND.CN_ETHERNET }
            };
            cbIncomingType.ItemsSource = new List<NameElement>
            {
                new NameElement { ID = (ulong)RubiconLink.INTERNETCONNECTIONKIND.OFF, Name = "Выключено", Content = RubiconLink.INTERNETCONNECTIONKIND.OFF },
                new NameElement { ID = (ulong)RubiconLink.INTERNETCONNECTIONKIND.ON, Name = "Включено", Content = RubiconLink.INTERNETCONNECTIONKIND.ON },
                new NameElement { ID = (ulong)RubiconLink.INTERNETCONNECTIONKIND.ONLY_INCOMING, Name = "Только входящее", Content = RubiconLink.INTERNETCONNECTIONKIND.ONLY_INCOMING }
            };
            // Only these two baud rates are offered.
            cbBoudRate.ItemsSource = new int[] { 9600, 19200 };
        }

        /// <summary>
        /// Версия прибора изменена (после проверки в ChangeVersionWindow)
        /// </summary>
        public event OnChanged VersionChanged;
        public event OnChanged Changed;
        public event OnChanged BadData;

        /// <summary>
        /// Текущие значения конфигурации для проверки условий смены версии
        /// </summary>
        public ChangeVersionWindow.OnGetCurrentParam GetCurrentParamDelegate { get; set; }

        /// <summary>
        /// Сетевые настройки прибора: из них берутся адрес и порт для подключения по Ethernet
        /// </summary>
        public IPDeviceSettings IPDeviceSettings { get; set; }

        /// <summary>
        /// COM-порты компьютера
        /// </summary>
        public List<ComElement> Rs232Elements
        {
            get { return m_Rs232Elements; }
            set
            {
                m_Rs232Elements = value;
                // Assigning a new list also replaces the port combo box items, so the view updates
                // at once.
                cbPort.ItemsSource = value;
            }
        }

        /// <summary>
        /// false - редактирование настроек прибора и подключения запрещено (прибор подключен)
        /// </summary>
        public bool IsCtrlEnabled
        {
            get { return gbConnection.IsEnabled; }
            // The setter enables or disables both groups together; the getter reads only the
            // connection group.
            set { gbDevice.IsEnabled = gbConnection.IsEnabled = value; }
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RubiconConfig;
            Reset();
        }

        private void Reset()
        {
            m_IsInit = true;
            // _temp is created with the original's version, so Copy normally finds the versions
            // equal and skips the Version setter.
            _temp = new RubiconConfig(_old.Version);
            Copy(_old, _temp);
            DataContext = _temp;
            // This runs under m_IsInit, so selecting the stored version opens no dialog.
            cbVersion.SelectedValue = _temp.Version;
            RubiconConfig.Statistic s = _old.Stats; // заполнена Helper.GetStatistic
            // Builds one line per condition in a fixed order of seven, each as the condition name,
            // then "value из max".
            tbStatistic.Text = string.Join(Environment.NewLine, new (RubiconManager.Condition, RubiconConfig.MaxMinObject)[]
                { (RubiconManager.Condition.CFG, s.Cfg), (RubiconManager.Condition.NET, s.Nets), (RubiconManager.Condition.KA, s.KA2), (RubiconManager.Condition.AREA, s.Area),
                  (RubiconManager.Condition.FILE, s.File), (RubiconManager.Condition.NODE, s.Node), (RubiconManager.Condition.USER, s.User) }
                .Select(e => RubiconManager.GetConditionName(e.Item1) + ": " + e.Item2.Value + " из " + e.Item2.Max));
            m_IsInit = false;
        }

        private static void Copy(RubiconConfig from, RubiconConfig to)
        {
            // A name equal to DefaultName is copied as null. This holds in both directions, since
            // Apply also uses Copy.
            to.Name = from.Name == from.DefaultName ? null : from.Name;
            to.SerialNumber = from.SerialNumber;
            // Version is assigned only when it differs, so an unchanged version never goes through
            // its setter.
            if (to.Version != from.Version)
                to.Version = from.Version;
            to.ConnType = from.ConnType;
            to.PortNumber = from.PortNumber;
            to.BoudRate = from.BoudRate;
            to.HostName = from.HostName;
            to.HostPort = from.HostPort;
            to.IncomingType = from.IncomingType;
            to.ProjectAreaEnableNumbers = from.ProjectAreaEnableNumbers;
            to.ProjectCompareConfig = from.ProjectCompareConfig;
            to.ProjectViewStatistic = from.ProjectViewStatistic;
            to.ProjectViewAreaStatus = from.ProjectViewAreaStatus;
            to.PacketWriteConfig = from.PacketWriteConfig;
            to.PacketFile = from.PacketFile;
            to.PacketFileSrcVar = from.PacketFileSrcVar;
            to.PacketWriteConfigAreaI = from.PacketWriteConfigAreaI;
            to.PacketWriteConfigClear = from.PacketWriteConfigClear;
            to.PacketWriteConfigArea = from.PacketWriteConfigArea;
            to.PacketWriteConfigUser = from.PacketWriteConfigUser;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // This is the same field copy as Reset, reversed, so a version accepted in the dialog
            // reaches _old only here.
            Copy(_temp, _old);
        }

        public void UnInit()
        {
            DataContext = null;
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }

        private void UserControl_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Only newly added validation errors raise BadData; removing an error raises nothing.
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }

        private void cbVersion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_IsInit || cbVersion.SelectedValue == null)
                return;
            RubiconLink.FirmwareVersion.HW_BASE_VERSION newVersion = (RubiconLink.FirmwareVersion.HW_BASE_VERSION)cbVersion.SelectedValue;
            // Choosing the version already held in _temp opens no dialog.
            if (newVersion == _temp.Version)
                return;

            ChangeVersionWindow w = new ChangeVersionWindow(newVersion, GetCurrentParamDelegate);
            w.Owner = Window.GetWindow(this);
            // ShowDialog returns a nullable bool; only an explicit true accepts the new version,
            // and false or null leads to the revert branch.
            if (w.ShowDialog() == true)
            {
                _temp.Version = newVersion;
                if (Changed != null)
                    Changed();
                if (VersionChanged != null)
                    VersionChanged();
            }
            else
            {
                // The old version is restored under m_IsInit, so this handler does not run again
                // for its own write.
                m_IsInit = true;
                cbVersion.SelectedValue = _temp.Version;
                m_IsInit = false;
            }
        }

        private void cbConnType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // при переходе на Ethernet адрес и порт берутся из сетевых настроек прибора
            if (m_IsInit || _temp == null || IPDeviceSettings == null || _temp.ConnType != RubiconLink.CONNECTIONKIND.CN_ETHERNET || !string.IsNullOrEmpty(_temp.HostName))
                return;
            // The values are written to the text boxes, not to _temp directly.
            tbHostName.Text = IPDeviceSettings.Ip.ToString();
            tbHostPort.Text = IPDeviceSettings.Server.Port.ToString();
        }
    }
}
