/*
 * Wraps the settings editor for one Rubicon device (rubCtrl) and adds connection handling. Init
 * binds a RubiconConfig, subscribes to its link's connect-state event and configures rubCtrl, and
 * UnInit removes that subscription. Connecting applies the edits, rejects a duplicate device, then
 * opens the link. State changes come back through Rubicon_ConnectStateChanged, which queues
 * SetButtons on the UI thread to redraw indicators and, when connected, read firmware version and
 * device clock in the background. rubCtrl's Changed and BadData are relayed outward, and a version
 * change runs Apply, UnInit, Init and then NeedApplyObject.
 */
using RubiconServerCtrls;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

namespace RubiconCfg
{
    /// <summary>
    /// Логика взаимодействия для RubiconCtrl.xaml
    /// </summary>
    public partial class RubiconCtrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// Bound by Init and null until then; SetButtons returns early while it is null.
        /// </summary>
        private RubiconSrv.Data.RubiconConfig _cfg = null;
        /// <summary>
        /// True only while Init runs; the connect and disconnect handlers do nothing while it is
        /// set.
        /// </summary>
        private bool _initMode = false;
        public RubiconVisualObject VisualObject { get; set; }

        public RubiconCtrl()
        {
            this.InitializeComponent();
        }

        public RubiconSrv.Data.IPDeviceSettings IPDeviceSettings
        {
            get { return this.rubCtrl.IPDeviceSettings; }
            set { this.rubCtrl.IPDeviceSettings = value; }
        }

        public List<RubiconServerCtrls.RubiconConfigCtrl.ComElement> Rs232Elements
        {
            get { return this.rubCtrl.Rs232Elements; }
            set { this.rubCtrl.Rs232Elements = value; }
        }

        public RubiconSrv.Data.RubiconConfig pRubiconConfig
        {
            get { return this._cfg; }
        }

        private void bConnect_Click(object sender, RoutedEventArgs e)
        {
            if (this._initMode)
                return;
            // Read before Apply so it can be restored if the edited settings duplicate an existing
            // device; the hardware ID given to ApplyPPKSettings is also built from this pre-edit
            // value.
            uint serialNumber = this._cfg.SerialNumber;
            this.Apply();
            // The duplicate check sees the already-applied settings; on a match the serial is put
            // back and rubCtrl.Back reverts the editor.
            if (Helper.IsExistPPK(MainWindow._objects, this._cfg))
            {
                MessageBox.Show(Application.Current.MainWindow, RubiconCfg.Properties.Resources.DeviceAllreadyExist + ".", Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this._cfg.SerialNumber = serialNumber;
                this.Back();
            }
            else
            {
                Helper.ApplyPPKSettings(this._cfg, new RubiconSrv.Data.HardwareID(RubiconSrv.Data.HARDWARETYPE.HT_PPK, (ushort)serialNumber));
                this.rubCtrl.Init(this._cfg, false);
                this.lError.Content = this._cfg.LastError;
                this._cfg.Rubicon.ChangeConnectionProperties(this._cfg);
                // Shows the waiting indicator and locks editing at once; SetButtons corrects both
                // when the link reports its state.
                this.tConn.Visibility = Visibility.Collapsed;
                this.tDisc.Visibility = Visibility.Visible;
                this.rubCtrl.IsCtrlEnabled = false;
                try
                {
                    // A failure here is only shown to the user; the indicators set above stay
                    // until a state change arrives.
                    this._cfg.Rubicon.Connect();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Application.Current.MainWindow, ex.Message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void bDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if (this._initMode)
                return;
            // Editing is re-enabled before disconnecting, even if DisConnect then throws.
            this.rubCtrl.IsCtrlEnabled = true;
            try
            {
                this._cfg.Rubicon.DisConnect();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.Message, Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void Apply()
        {
            this.rubCtrl.Apply();
            // rubCtrl.Apply has already written the edits into _cfg, so the link ID follows the
            // possibly changed serial, and Active follows the checkbox.
            this._cfg.Rubicon.ID = (ulong)this._cfg.SerialNumber;
            this._cfg.Active = this.cbConnect.IsChecked.Value;
        }

        public void Back()
        {
            this.rubCtrl.Back();
        }

        public event OnChanged Changed;

        public event OnChanged BadData;
        public event OnChanged NeedApplyObject;

        /// <summary>
        /// obj must be a RubiconConfig, because the as-cast result is used without a null check.
        /// VisualObject is read here for statistics and the parameter counter. Each call adds a
        /// ConnectStateChanged handler, so UnInit must run before the config is initialised again.
        /// </summary>
        public void Init(RubiconSrv.Data.ConfigObject obj, bool isCreateNew)
        {
            this._initMode = true;
            this._cfg = obj as RubiconSrv.Data.RubiconConfig;
            this.cbConnect.IsChecked = new bool?(this._cfg.Active);
            this.lError.Content = this._cfg.LastError;
            this.SetButtons();
            this._cfg.Rubicon.ConnectStateChanged += new RubiconSrv.Links.RubiconLink.delegate_ConnectStateChanged(this.Rubicon_ConnectStateChanged);
            Helper.GetStatistic(this.VisualObject);
            this.rubCtrl.GetCurrentParamDelegate = new ChangeVersionWindow.OnGetCurrentParam(new RubiconCounter(this.VisualObject).OnGetCurrentParam);
            this.rubCtrl.Init(obj, isCreateNew);
            this._initMode = false;
        }

        private void SetButtons()
        {
            if (this._cfg == null)
                return;
            this.lError.Content = this._cfg.LastError;
            if (this._cfg.Rubicon.Connected)
            {
                this.iConn.Visibility = Visibility.Visible;
                this.iDisc.Visibility = Visibility.Collapsed;
                this.tConn.Visibility = Visibility.Visible;
                this.tDisc.Visibility = Visibility.Collapsed;
                this.bSyncTime.IsEnabled = true;
                this.rubCtrl.IsCtrlEnabled = false;
                // Version and clock are read on separate threads so the UI thread never waits on
                // the device; each result goes back through BeginInvoke because WPF controls may
                // only be touched on their own thread.
                new Thread(() =>
                {
                    RubiconSrv.Links.RubiconLink.FirmwareVersion version = this._cfg.Rubicon.Version;
                    // With no serial in the reply, tbVers keeps its current text.
                    if (version.Serial == null)
                        return;
                    Dispatcher dispatcher = this.Dispatcher;
                    Action action = () =>
                    {
                        // {2} is the serial and {1} the build, so the text reads name, serial,
                        // then build.
                        this.tbVers.Text = string.Format("{0} с/н {2}, сборка {1}", version.Hardware_Name, version.Build, version.Serial.SerialNumber);
                    };

                    object[] objArray = new object[0];

                    dispatcher.BeginInvoke(action, objArray);
                }).Start();
                new Thread(() =>
                {
                    DateTime datetime;
                    RubiconSrv.Data.RETCODE rc = this._cfg.Rubicon.DoRequestSystemTime(out datetime);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // On a failed request the return code's text is shown in place of the
                        // time.
                        if (rc == RubiconSrv.Data.RETCODE.RET_OK)
                            this.tbTime.Text = datetime.ToString("dd.MM.yyyy HH:mm:ss");
                        else
                            this.tbTime.Text = RubiconSrv.Links.RubiconLink.ConvertRetCodeToString(rc);
                    }), new object[0]);
                }).Start();
            }
            else
            {
                this.iConn.Visibility = Visibility.Collapsed;
                this.iDisc.Visibility = Visibility.Visible;
                this.tConn.Visibility = Visibility.Collapsed;
                // Disconnected but marked active means a connection is pending, so the waiting
                // indicator shows and editing stays locked; unchecked leaves the device editable.
                if (this.cbConnect.IsChecked.Value)
                {
                    this.tDisc.Visibility = Visibility.Visible;
                    this.rubCtrl.IsCtrlEnabled = false;
                }
                else
                {
                    this.tDisc.Visibility = Visibility.Collapsed;
                    this.rubCtrl.IsCtrlEnabled = true;
                }
                this.bSyncTime.IsEnabled = false;
                this.tbVers.Text = string.Empty;
                this.tbTime.Text = string.Empty;
            }
        }

        /// <summary>
        /// BeginInvoke queues SetButtons on this control's dispatcher and returns without waiting,
        /// whatever thread raises the event.
        /// </summary>
        private void Rubicon_ConnectStateChanged(bool state, ulong id, string err)
        {
            this.Dispatcher.BeginInvoke(new Action(this.SetButtons), new object[0]);
        }

        /// <summary>
        /// Relays rubCtrl's event to this control's subscribers; the null check skips the call when
        /// none are attached.
        /// </summary>
        private void rubCtrl_BadData()
        {
            if (this.BadData == null)
                return;

            this.BadData();
        }

        /// <summary>
        /// Same relay for Changed.
        /// </summary>
        private void rubCtrl_Changed()
        {
            if (this.Changed == null)
                return;
            else
                this.Changed();
        }

        public void UnInit()
        {
            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            this._cfg.Rubicon.ConnectStateChanged -= new RubiconSrv.Links.RubiconLink.delegate_ConnectStateChanged(this.Rubicon_ConnectStateChanged);
            this.rubCtrl.UnInit();
        }

        private void bSyncTime_Click(object sender, RoutedEventArgs e)
        {
            // Writes the PC's local time to the device; on success SetButtons re-reads the device
            // clock, so tbTime shows the new value.
            RubiconSrv.Data.RETCODE rc = this._cfg.Rubicon.DoSetSystemTime(DateTime.Now);
            if (rc == RubiconSrv.Data.RETCODE.RET_OK)
                this.SetButtons();
            else
                MessageBox.Show(Application.Current.MainWindow, RubiconSrv.Links.RubiconLink.ConvertRetCodeToString(rc), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void bReset_Click(object sender, RoutedEventArgs e)
        {
            // Success needs no feedback; only a failed return code is reported.
            RubiconSrv.Data.RETCODE rc = this._cfg.Rubicon.DoResetSystem(0);
            if (rc == RubiconSrv.Data.RETCODE.RET_OK)
                return;
            MessageBox.Show(Application.Current.MainWindow, RubiconSrv.Links.RubiconLink.ConvertRetCodeToString(rc), Application.Current.MainWindow.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Apply saves the edits before UnInit drops the old subscription, and Init then rebinds
        /// the same _cfg, so only one ConnectStateChanged handler stays attached; NeedApplyObject
        /// is raised last.
        /// </summary>
        private void rubCtrl_VersionChanged()
        {
            this.Apply();
            this.UnInit();
            this.Init(this._cfg, false);
            if (this.NeedApplyObject == null)
                return;
            this.NeedApplyObject();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
