/*
 * Implements the main WPF window of a device configurator. It loads one configuration tree per
 * numbered folder under the configured root path, shows an editor for the selected node, and runs
 * commands that save nodes locally and write, read, compare or remove them on a device. Loading
 * runs on a worker thread (CreateNewConf), which builds each tree and posts its root into the
 * static _objects collection through the Dispatcher. Changing the selection first commits the old
 * editor through ApplyObject and only then builds the new one in RefreshEditor, so m_IServerCtrl
 * always belongs to one node at a time. Link callbacks such as NewEvents and NewStatuses arrive
 * from other threads and reach the UI through Dispatcher.BeginInvoke. While m_WasChanged is set,
 * most CanExecute handlers refuse to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using RubiconSrv.Data;
using RubiconSrv.Links;
using RubiconServerCtrls;
using RubiconCfg.Properties;
using System.IO.Ports;
using System.Collections.ObjectModel;
using System.Threading;

namespace RubiconCfg
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the tree roots, one per loaded configuration folder; tv_Objects binds to it in
        /// Window_Loaded. It is static so the static DisconnectFromAll and other classes can reach
        /// the roots. DisconnectFromAll and NewEvents cast every root's Content to RubiconConfig,
        /// so only configuration nodes may be added at this level. LoadConfigurations clears it
        /// before CreateNewConf refills it.
        /// </summary>
        internal static ObservableCollection<RubiconVisualObject> _objects = new ObservableCollection<RubiconVisualObject>();
        /// <summary>
        /// Backs the log list bound to LogEventsView. NewEvents inserts at index 0, so the newest
        /// event is shown first. LoadConfigurations and LogClean_Executed clear it, and
        /// LogClean_CanExecuted enables the clean command only while it has entries.
        /// </summary>
        private ObservableCollection<RubiconEventObject> _events = new ObservableCollection<RubiconEventObject>();

        /// <summary>
        /// Says which action the bAction toolbar button performs. SetActionButton stores the value
        /// in bAction.Tag, and bAction_Click reads it back from there, so the two must stay in
        /// step.
        /// </summary>
        public enum ACTION
        {
            /// <summary>
            /// No action: SetActionButton collapses the button and clears its content and tooltip.
            /// </summary>
            NON,
            /// <summary>
            /// Refresh: the button shows an image, and a click disconnects all links and reloads
            /// every configuration from disk.
            /// </summary>
            REFRESH
        }

        /// <summary>
        /// Keeps one scanner window per configuration object. WireScannerCommand_Executed activates
        /// the existing window instead of opening a second one, and scannerWindow_Closed removes
        /// the entry so the command can open a new window later.
        /// </summary>
        Dictionary<RubiconConfig, Window> ScannerWindows = new Dictionary<RubiconConfig, Window>();
        /// <summary>
        /// Works like ScannerWindows but for oscilloscope windows. Entries are added in
        /// OscilloscopeCommand_Executed and removed in oscillWindow_Closed, keyed by the window's
        /// rubiconConfig.
        /// </summary>
        Dictionary<RubiconConfig, Window> OscilloscopeWindows = new Dictionary<RubiconConfig, Window>();

        /// <summary>
        /// Milliseconds after which ChangeStatus clears a status message and hides the progress
        /// bar. Callers pass it for success messages, so these go away on their own after four
        /// seconds.
        /// </summary>
        public const int OK_STATE_TIME = 4000;
        /// <summary>
        /// Passing -1 (or 0) as the duration to ChangeStatus starts no clearing timer, so the
        /// message stays until the next status call. It is used for errors and for progress that
        /// later calls will replace.
        /// </summary>
        public const int BAD_STATE_TIME = -1;

        FileSystemWatcher m_Watcher;
        /// <summary>
        /// While true, the CanExecute handlers for Add, Remove, Save, Undo, the device commands,
        /// the scanner and the oscilloscope all report false. m_Watcher_Changed sets it only while
        /// the window is inactive, and LoadConfigurations resets it, so a reload is the only way to
        /// clear it.
        /// </summary>
        bool m_WasChanged;
        /// <summary>
        /// The editor control now shown in borderCtrl, or null when nothing is selected or no
        /// editor fits the node. RefreshEditor replaces it. ApplyObject, Undo and BindingCompleted
        /// act on it, so it must always belong to the node it was built for.
        /// </summary>
        IServerCtrl m_IServerCtrl = null;

        /// <summary>
        /// Static handle to the single window, set in the constructor. Code on worker threads
        /// (NewEvents, NewStatuses, TCOCommand_Executed) uses it to reach the UI Dispatcher.
        /// </summary>
        internal static MainWindow _Window = null;

        /// <summary>
        /// The one pending status-clearing timer. ChangeStatus stops and replaces it whenever it
        /// starts a new timed message, so an older timer cannot blank a newer message early.
        /// </summary>
        private DispatcherTimer m_timer;

        /// <summary>
        /// The progress window opened by the latest PacketConfigOperation call. Output lines from
        /// the external tool are appended to its tbText while the tool runs.
        /// </summary>
        private PacketLoading window;
        /// <summary>
        /// Where the last left-button press happened, in tree coordinates. tv_Objects_MouseMove and
        /// tv_Objects_DragOver measure the 10-pixel drag threshold from this point.
        /// </summary>
        private Point _lastMouseDown;
        /// <summary>
        /// The node being dragged. tv_Objects_MouseMove sets it, tv_Objects_DragOver checks it
        /// through CheckDropTarget, and it is cleared after a successful copy or move.
        /// </summary>
        private RubiconVisualObject draggedItem;
        /// <summary>
        /// The drop target that tv_Objects_Drop records. tv_Objects_MouseMove reads it after
        /// DoDragDrop returns and passes it to CopyItem, then clears it.
        /// </summary>
        private RubiconVisualObject _target;

        #region constructor

        public MainWindow()
        {
            // InitializeComponent must come first, because tv_Objects and the other named controls
            // do not exist before it runs.
            InitializeComponent();

            // NeedUpdate marks a settings store that has not been migrated yet. Upgrade copies the
            // earlier user-scoped values into it, and clearing the flag and saving makes this
            // happen only once per fresh store.
            if (Properties.Settings.Default.NeedUpdate)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.NeedUpdate = false;
                Properties.Settings.Default.Save();
            }
            try
            {
                // The setting is cast to ushort unchecked, so a value above 65535 wraps instead of
                // failing; 70000 would become 4464. If reading the setting throws, the error is
                // shown, the window still finishes construction, and the link keeps its previous
                // port.
                RubiconLink.ListenTcpPort = (ushort)Properties.Settings.Default.ListenTcpPort;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // Publishes this window to RubiconVisualObject and to the static _Window. Node code
            // and link callbacks can then reach the UI as soon as construction ends, before
            // Window_Loaded.
            RubiconVisualObject.m_ParentWindow = this;
            _Window = this;
        }
        #endregion

        #region form event

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The item sources are bound before loading starts, so roots that the loading thread
            // posts into _objects appear in the tree as they arrive.
            tv_Objects.ItemsSource = _objects;

            LogEventsView.ItemsSource = _events;
            // An empty Path means no catalog has been chosen. The tree is disabled and a status
            // message that never times out is shown. The early return skips both loading and the
            // Title assignment below.
            if (Properties.Settings.Default.Path == "")
            {
                tv_Objects.IsEnabled = false;
                ChangeStatus(100, Properties.Resources.CatalogNotSet, "", BAD_STATE_TIME);
                return;
            }
            else
            {
                LoadConfigurations();
            }

            // Runs after LoadConfigurations has started the worker thread. It replaces the
            // "(path)" suffix that LoadConfigurations put into Title with the bare program name.
            Title = RubiconLink.ProgramName;
        }
        #endregion

        #region загрузка конфигурации

        // внести все поправки связанные с конкретный версией
        void RefreshNdidNames(RubiconVisualObject ppk)
        {
            // Version-specific corrections run only for configurations with the PPKE9 base
            // version. Every hardware element is passed as both its old and its new identity, so
            // RefreshAllTCODevice rebuilds the names of the TCO entries under the areas folder
            // without changing which device they point to.
            if (ppk != null && ppk.Content != null && ppk.Content is RubiconConfig && (ppk.Content as RubiconConfig).Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
            {
                List<Hardware> hardList = Helper.GetHardware(ppk);

                RubiconVisualObject refVo = null;
                // The areas folder is the child whose Content is the VOT_AREAS value of
                // VIRTOBJECTTYPE, not a data object. The same search is repeated in several places
                // in this window.
                foreach (RubiconVisualObject area_root in ppk.Children)
                {
                    if (area_root.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(area_root.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                    {
                        refVo = area_root;
                        break;
                    }
                }
                if (refVo != null)
                {
                    foreach (Hardware hardElem in hardList)
                    {
                        Helper.RefreshAllTCODevice(hardElem, hardElem, refVo, true);
                    }
                }
            }

            // This loop runs for every version and refreshes the area-link names under the first
            // areas folder it finds. Only the first such folder is handled, because of the break.
            foreach (RubiconVisualObject area_root in ppk.Children)
            {
                if (area_root.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(area_root.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                {
                    Helper.RefreshAreaLinkNames(area_root, (ppk.Content as RubiconConfig), 0);

                    break;
                }
            }
        }


        /// <summary>
        /// отчищаем и считываем конфигурацию из файлов
        /// </summary>
        void LoadConfigurations()
        {
            // Links are closed before _objects is cleared. Once the roots are gone,
            // DisconnectFromAll could no longer reach their connections.
            DisconnectFromAll();

            _objects.Clear();
            _events.Clear();

            // The shared name dictionaries are reset before any configuration is read, so names
            // from an earlier catalog cannot mix with the new one.
            RubiconVisualObject.ResetNameDictonaries();
            tv_Objects.IsEnabled = true;

            Title = RubiconLink.ProgramName + " (" + Properties.Settings.Default.Path + ")";
            // Clearing the flag here re-enables the commands that an external change had blocked,
            // and SetActionButton hides the refresh button that goes with that state.
            m_WasChanged = false;
            SetActionButton(ACTION.NON);
            

            // If the stored path no longer exists, the user is asked for a new folder and it is
            // saved to settings. Cancelling leaves the tree empty with a status message that does
            // not time out, and no worker thread starts.
            if (!Directory.Exists(Properties.Settings.Default.Path))
            {
                MessageBox.Show(Properties.Resources.DirectoryNotExist, Title, MessageBoxButton.OK, MessageBoxImage.Information);
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.SelectedPath = Properties.Settings.Default.Path;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Properties.Settings.Default.Path = dlg.SelectedPath;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    ChangeStatus(100, Properties.Resources.CatalogNotSet, "", BAD_STATE_TIME);
                    return;
                }
            }

            if (m_Watcher != null)
            {
                m_Watcher = null;
            }      
            // Reading runs on a worker thread. IsBackground means an unfinished load will not keep
            // the process alive after the window closes. CreateNewConf reports its progress
            // through ChangeStatus, which marshals to the UI.
            Thread thr = new Thread(new ThreadStart(CreateNewConf));
            ChangeStatus(5, "numbers end---- ", "", BAD_STATE_TIME);
            thr.IsBackground = true;
            thr.Name = "Loading...";
            thr.Start();
        }

        #region мониторинг  FileSystem
        void m_Watcher_Deleted(object sender, FileSystemEventArgs e)
        {

        }

        void m_Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // A change seen while the window is active is ignored. A change that arrives while the
            // window is in the background sets m_WasChanged, which blocks editing commands until
            // the catalog is reloaded.
            if (InvokeIsFocused()) return;
            m_WasChanged = true;
        }

        delegate bool boolDelegate();

        /// <summary>
        /// File-system events arrive on worker threads, but IsActive has to be read on the UI
        /// thread. Dispatcher.Invoke is synchronous, so the caller waits for the answer.
        /// </summary>
        bool InvokeIsFocused()
        {
            return (bool)Dispatcher.Invoke(new boolDelegate(() => { return IsActive; }), null);
        }
        #endregion
        #endregion


        #region вспомогательные методы
        /// <summary>
        /// Lazily yields the numbers of folders whose short name is the FolderName resource
        /// followed by one or more digits. Each enumeration scans the array and runs the regex
        /// again, so every Count() call in CreateNewConf repeats the whole scan.
        /// </summary>
        private IEnumerable<uint> GetCorrectNumbers(string[] dirs)
        {
            // The pattern is anchored at both ends, so extra characters before the prefix or after
            // the digits cause the folder to be skipped.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^" + Properties.Resources.FolderName + "[0-9]{1,}$");

            for (int i = 0; i < dirs.Length; i++)
            {
                string shortName = Path.GetFileName(dirs[i]);
                if (reg.IsMatch(shortName))
                {
                    uint num = 0;
                    // Substring(3) takes everything after the first three characters. The number
                    // is therefore recovered only when the prefix is exactly three characters
                    // long; with a prefix "XYZ", the name "XYZ0042" yields 42. If TryParse fails,
                    // for example on more digits than a uint can hold, the folder is skipped.
                    if (UInt32.TryParse(shortName.Substring(3, shortName.Length - 3), out num))
                        yield return num;
                }

            }
        }

        #endregion

        #region статус

        /// <summary>
        /// Callable from any thread. All work is queued with BeginInvoke, so the call returns
        /// before the status bar changes. The add argument is never displayed; it only keeps the
        /// progress bar visible. isImportant switches the text to bold red.
        /// </summary>
        internal void ChangeStatus(double pers, string txt, string add = "", int duration = OK_STATE_TIME, bool isImportant=false)
        {
            Dispatcher.BeginInvoke(
                                    new Action<double, string, int,bool>((p, t, dur,isImp) =>
                                        {
                                            status_State.Text = t;
                                            status_State.ToolTip = t;
                                            if (isImp)
                                            {
                                                status_State.FontWeight = FontWeights.Bold;
                                                status_State.Foreground=Brushes.Red;
                                            }
                                            else
                                            {
                                                status_State.FontWeight = FontWeights.Normal;
                                                status_State.Foreground = Brushes.Black;
                                            }
                                            // The bar hides only when progress has reached 100 and
                                            // add is empty. For example, ChangeStatus(40, "x")
                                            // shows the bar at 40, while ChangeStatus(100, "done")
                                            // hides it.
                                            if (p >= 100 && String.IsNullOrEmpty(add))
                                                status_Value.Visibility = Visibility.Collapsed;
                                            else
                                                status_Value.Visibility = Visibility.Visible;

                                            status_Value.Value = p;
                                            // Durations of -1 and 0 start no timer. Any positive
                                            // value replaces the pending timer. For example, 4000
                                            // clears the text and hides the bar four seconds
                                            // later.
                                            if (dur != -1 && dur != 0)
                                            {
                                                if (m_timer != null)
                                                {
                                                    m_timer.Stop();
                                                    m_timer = null;
                                                }
                                                // This DispatcherTimer constructor starts the timer
                                                // right away. The tick handler stops the timer and
                                                // drops the reference, so each timer fires only
                                                // once.
                                                m_timer = new DispatcherTimer(TimeSpan.FromMilliseconds(dur), DispatcherPriority.Background, (s, e) => 
                                                { 

                                                    status_Additional.Text = "";
                                                    status_Value.Visibility = Visibility.Collapsed;
                                                    status_State.Text = "";
                                                    m_timer.Stop();
                                                    m_timer = null;
                                                }, this.Dispatcher);
                                                
                                            }
                                        }
                                    ),
                                    pers, txt, duration, isImportant);
        }
        #endregion
        #region COMMANDS

        /// <summary>
        /// Adds a child to the selected node. With an Area selected, the call is handed to
        /// AddTCOCommand. With nothing selected, the chosen base version becomes the parameter.
        /// With the areas folder selected, the chosen area ID becomes the parameter.
        /// Helper.SaveObjectToDisk then fills conf by ref, and its content is added under the
        /// selection as written.
        /// </summary>
        private void AddCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvoTRee = tv_Objects.SelectedItem as RubiconVisualObject;
            RubiconVisualObject pRvo = null;
            string error = "";
            //
            //  должен придти тип конфигурации убкф или убк
            //

            if (rvoTRee != null && rvoTRee.Content is Area)
            {

                Command.AddTCOCommand.Execute(null, this);
                return;
            }

            string param = (e.Parameter != null ? e.Parameter.ToString() : "");




            // With no selection, the user picks a base version for a new configuration. NONE means
            // the dialog was cancelled, and nothing is created.
            if (rvoTRee == null)
            {
                SelectPPKVersionWindow w = new SelectPPKVersionWindow();
                w.Owner = this;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                RubiconLink.FirmwareVersion.HW_BASE_VERSION ver = w.ShowDialogExt();
                if (ver == RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE)
                    return;
                param = ver.ToString();
            }
            else if (rvoTRee.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(rvoTRee.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
            {
                // AreaSelectWindow returns 0 when cancelled, so area ID 0 can never be chosen as a
                // new area.
                ushort areaID = AreaSelectWindow.ShowDialog(this, Helper.GetAreasName(rvoTRee.Parent));
                if (areaID == 0)
                    return;
                param = areaID.ToString();
            }

           
            // Casting -1 to HW_BASE_VERSION gives a content object with no particular version. The
            // same pattern appears wherever a RubiconContent is only a container that helpers fill
            // by ref.
            RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));

            error = Helper.SaveObjectToDisk(pRvo, rvoTRee, null, ref conf, param);


            {
                // A non-empty error from the save is shown modally, and nothing is added to the
                // tree.
                if (error != "")
                {
                    MessageBox.Show(this, error, Properties.Resources.ProgramName, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                if (pRvo != null && pRvo.Parent == null)
                {
                    _objects.Add(pRvo);
                }
                else if(conf!=null && rvoTRee!=null)
                {
                    // The objects that SaveObjectToDisk returned in conf are added as written
                    // nodes under the selection, and the parent is expanded so the new entry can
                    // be seen.
                    Helper.AddVisObjects(conf, rvoTRee, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                    rvoTRee.IsExpanded = true;
                }
                    
                updateTotalItemsText(rvoTRee);

                ChangeStatus(100, Properties.Resources.ObjectAdded+".","", OK_STATE_TIME);
            }
        }


        private void AddCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF can query CanExecute while InitializeComponent is still running, when tv_Objects
            // is null. Returning early leaves CanExecute at its default of false.
            if (tv_Objects == null) return;

            if (Properties.Settings.Default.Path == "" || m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            // Settings nodes, leaf objects and configuration roots cannot receive children. Any
            // other selection, including none (which creates a configuration), enables Add.
            if (rvo != null && (rvo.Content is CommonSettings || rvo.Content is AISettings || (rvo.Content is WireSettingsMerge) || rvo.Content is TCO || rvo.Content is AreaLink ||
                                rvo.Content is AccessLevel || rvo.Content is RubiconSrv.Data.TimeZone || rvo.Content is UserDB || rvo.Content is Hardware ||
                                rvo.Content is RS232Settings || rvo.Content is SMSCommands||rvo.Content is RubiconConfig))
                e.CanExecute = false;
            else
                e.CanExecute = true;
        }

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // CancelSaveAll returns true only when the user cancelled the save prompt, and then
            // the current catalog stays loaded.
            if (CancelSaveAll())
                return;
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = Properties.Settings.Default.Path;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder is saved in settings before LoadConfigurations runs, because
                // LoadConfigurations reads the path from settings.
                Properties.Settings.Default.Path = dlg.SelectedPath;
                Properties.Settings.Default.Save();
                LoadConfigurations();
            }
        }

        /// <summary>
        /// Collects the hardware list, the target areas and the TCOs already present, then shows
        /// the TCO picker. From an Area, the configuration is two levels up and only that area is
        /// offered. From the areas folder, every area is offered. Each chosen TCO becomes a node
        /// marked OS_NOTSAVED under its area; nothing is written to disk here.
        /// </summary>
        private void AddTCOCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            List<Hardware> hList = null;
            List<Area> areaList = null;

            List<TCOElement> allTCOList = null;

            RubiconVisualObject root=null;
            RubiconLink link=null;

            if (rvo.Content is Area)
            {
                hList = Helper.GetHardware(rvo.Parent.Parent);
                areaList = new List<Area>();
                areaList.Add((Area)(rvo.Content));

                allTCOList = Helper.GetAllreadyTCO(rvo.Parent);

                root = rvo.Parent;
                link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
            }            
            else if (rvo.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)rvo.Content == (int)VIRTOBJECTTYPE.VOT_AREAS)
            {
                hList = Helper.GetHardware(rvo.Parent);
                areaList = Helper.GetAreas(rvo);
                allTCOList = Helper.GetAllreadyTCO(rvo);

                root = rvo;
                link = ((ConfigObject)(rvo.Parent.Content as RubiconConfig)).Rubicon;
            }
            AddTCOWindow w = new AddTCOWindow();
            w.Owner = this;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // With no areas there is nowhere to attach a TCO, so a warning is shown before the
            // dialog opens.
            if (areaList.Count == 0)
            {
                MessageBox.Show(this, Properties.Resources.AreasListFree + ".", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            w.Init(hList, areaList, allTCOList, false);

            if (root != null && link!=null)
            {
                if (w.ShowDialog().Value)
                {
                    IEnumerable<TCOElement> newTCOs = w.SelectedTCOs;
                    List<ushort> areasNums = new List<ushort>();

                    foreach (TCOElement newElem in newTCOs)
                    {
                        foreach (RubiconVisualObject area_root in root.Children)
                        {
                            // Each child of the areas folder is cast to Area, so this loop relies
                            // on that folder holding only areas. A TCO is attached to every area
                            // node whose AreaID equals its own.
                            if ((area_root.Content as RubiconSrv.Data.Area).AreaID == newElem.AreaID)
                            {
                                area_root.Children.Add(new RubiconVisualObject(newElem.TCO.ToString(), newElem.TCO, area_root, false) { State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED });
                                area_root.IsExpanded = true;
                                // The area is marked as unsaved as well, because its TCO list has
                                // changed and Save must rewrite it.
                                area_root.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                                Helper.NewNotSaved();
                                ChangeStatus(100, newElem.TCO.ToString() + ". "+Properties.Resources.ObjectAdded+".", "", 1000);
                                // Records each affected area ID once. The list then selects which
                                // areas go into the AreaFile list built below.
                                if (!areasNums.Contains(newElem.AreaID))
                                    areasNums.Add(newElem.AreaID);
                            }
                        }
                    }

                    RubiconVisualObject ppkVo = Helper.FindPpkRvo(rvo);
                    // New TCO nodes can refer to hardware, so their names are rebuilt from the
                    // configuration that owns the selection.
                    RefreshNdidNames(ppkVo);

                    RubiconLink.RubiconContent content = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    content.ListofAreaFiles = new List<AreaFile>();

                    foreach (RubiconVisualObject rvoArea in root.Children)
                    {

                        if (areasNums.Contains((rvoArea.Content as Area).AreaID))
                            content.ListofAreaFiles.Add(new AreaFile(rvoArea.Content as Area, Helper.GetTCOs(rvoArea)));
                    }

                }
            }
        }

        /// <summary>
        /// Works only on Area nodes. It gathers this area's link choices and the links available in
        /// other areas of the same configuration, lets the user tick them, and applies the result
        /// to the area node through Helper.RefreshLinks.
        /// </summary>
        private void AddLinkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;

            if (rvo.Content is Area)
            {
                List<CheckNameElement> locList = Helper.GetLinksSelected(rvo);
                // The configuration node is the area's grandparent (area, then areas folder, then
                // configuration). The remote list is grouped by name element.
                Dictionary<NameElement, List<CheckNameElement>> remList = Helper.GetLinksSelectedRemote((rvo as RubiconVisualObject).Parent.Parent, (rvo as RubiconVisualObject));
                WindowSelectAreas w = new WindowSelectAreas();
                w.Title = Title;
                w.Owner = this;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (w.ShowDialog(locList, remList))
                {

                    Helper.RefreshLinks(locList, remList, (rvo as RubiconVisualObject));

                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    ChangeStatus(100, RubiconCfg.Properties.Resources.ObjectSaved, "", OK_STATE_TIME);
                }
            }


        }

        /// <summary>
        /// Does the same for script links: the area's script-link choices are edited in
        /// ScriptSelectWindow and applied to the area node through Helper.RefreshScriptLinks.
        /// </summary>
        private void AddScriptLinkCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;

            if (rvo.Content is Area)
            {
                List<CheckNameElement> locList = Helper.GetScriptLinksSelected(rvo);
                ScriptSelectWindow w = new ScriptSelectWindow();
                w.Title = Title;
                w.Owner = this;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (w.ShowDialog(locList))
                {

                    Helper.RefreshScriptLinks(locList, rvo);

                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));                    
                    ChangeStatus(100, RubiconCfg.Properties.Resources.ObjectSaved, "", OK_STATE_TIME);
                }
            }


        }

        private void LogClean_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _events.Clear();
        }

        private void LogClean_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clearing the log makes sense only when it holds at least one event.
            if (_events.Count > 0)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Script links can be added only to an Area whose configuration (two levels up) exists and
        /// has a Version other than 0. Every other selection leaves the command disabled.
        /// </summary>
        private void AddScriptLinkCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (tv_Objects.SelectedItem is RubiconVisualObject && (tv_Objects.SelectedItem as RubiconVisualObject).Content is Area)
            {
                RubiconConfig conf = (tv_Objects.SelectedItem as RubiconVisualObject).Parent.Parent.Content as RubiconConfig;

                if (conf == null || conf.Version == 0)
                    return;

                e.CanExecute = true;
            }
                
        }
        

        /// <summary>
        /// Removes the selected node from local storage. The store call depends on the node's type.
        /// err means: null when nothing was done, empty on success, and a message on failure. The
        /// tree changes only in the success case.
        /// </summary>
        private void RemoveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            string err = null;

            if (rvo != null)
            {
                if (System.Windows.MessageBox.Show("Вы уверены, что хотите удалить \"" + rvo.Name + "\" из конфигурации?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return;

                // If the parent has unsaved edits, a second confirmation is asked. Calendar
                // parents are exempt.
                if (rvo.Parent != null && rvo.Parent.State == RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED &&!(rvo.Parent.Content is RubiconSrv.Data.Calendar))
                {
                    if (System.Windows.MessageBox.Show(this, RubiconCfg.Properties.Resources.RemoveLocalWarning + ": \"" + rvo.Parent.Name + "\". "+Properties.Resources.Continuous+ "?", Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                        return;
                }

                // Removing a configuration root closes its connection and recursively deletes its
                // SDCardPath folder. If the user declines or the folder is missing, err stays null
                // and the node remains in the tree.
                if (rvo.Content is RubiconConfig)
                {
                    if (System.Windows.MessageBox.Show(this,
                        rvo.Name + ". "+Properties.Resources.RemoveAskPermanently+"?",
                        Properties.Resources.ProgramName,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                    {
                        RubiconConfig conf = rvo.Content as RubiconConfig;
                        if (conf.Rubicon.Connected)
                            conf.Rubicon.DisConnect();

                        if (Directory.Exists(conf.SDCardPath))
                        {
                            try
                            {
                                Directory.Delete(conf.SDCardPath, true);
                                err = "";
                            }
                            catch (Exception ex)
                            {
                                err = ex.Message;
                            }
                        }
                    }
                }
                else if (rvo.Content is Area)
                {
                    RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;

                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    // An area is removed by asking the link to delete it from disk with the
                    // ALL_AREAS_V2 request and the area's ID.
                    err = link.RemoveConfigurationFromDisk(RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V2, (rvo.Content as Area).AreaID, conf);
                }
                else if (rvo.Content is UserDB)
                {
                    RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    // Users are saved as one list. The list is rebuilt from the folder, this user
                    // is taken out, the node is detached, and the parent folder is saved again.
                    conf.ListofUsers_v2 = Helper.GetUserList(rvo.Parent);
                    conf.ListofUsers_v2.Remove(rvo.Content as UserDB);
                    rvo.Parent.Children.Remove(rvo);

                    err = Helper.SaveObjectToDisk(rvo.Parent,rvo.Parent.Parent,rvo.Parent.Content,ref conf,"");
                }
                else if (rvo.Content is AccessLevel)
                {
                    RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    conf.ListofAccLevels = new List<AccessLevel>();
                    conf.ListofAccLevels.Add(rvo.Content as AccessLevel);
                    // Access levels, scripts and time zones are removed by handing the link a
                    // one-item list. Only the time-zone request carries an ID.
                    err = link.RemoveConfigurationFromDisk(RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS, 0, conf);
                }
                else if (rvo.Content is Script)
                {
                    RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    conf.ListofScripts = new List<Script>();
                    conf.ListofScripts.Add(rvo.Content as Script);
                    err = link.RemoveConfigurationFromDisk(RubiconLink.CONFIGURATIONREQUEST.SCRIPTS, 0, conf);
                }
                else if(rvo.Content is RubiconSrv.Data.TimeZone)
                {
                    RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    conf.ListofTimeZone = new List<RubiconSrv.Data.TimeZone>();
                    conf.ListofTimeZone.Add(rvo.Content as RubiconSrv.Data.TimeZone);
                    // The time-zone ID is the number ORed into 0x6200; for example, time zone 5
                    // gives 0x6205.
                    err = link.RemoveConfigurationFromDisk(RubiconLink.CONFIGURATIONREQUEST.TIMEZONE, (ulong)(0x6200 | (rvo.Content as RubiconSrv.Data.TimeZone).Number), conf);
                }
                else if (rvo.Content is Hardware)
                {
                    // A device directly under RS485Settings lives in that object's Devices list.
                    // The list entry is removed, SetDataByDevices rebuilds the settings from the
                    // list, and the parent is saved.
                    if (rvo.Parent.Content is RS485Settings)
                    {
                        RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                        RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                        conf.RS485Settings = rvo.Parent.Content as RS485Settings;
                        conf.RS485Settings.Devices.Remove(rvo.Content as Hardware);
                        conf.RS485Settings.SetDataByDevices();
                        rvo.Parent.Children.Remove(rvo);
                        err = Helper.SaveObjectToDisk(rvo.Parent, rvo.Parent.Parent, rvo.Parent.Content, ref conf, "");
                    }
                    // A device under an RS485Line is removed as a single RS485_NDEVICE entry
                    // through the link.
                    if (rvo.Parent.Content is RS485Line)
                    {
                        RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                        RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                        conf.NDevices = new List<Hardware>();
                        conf.NDevices.Add(rvo.Content as Hardware);
                        rvo.Parent.Children.Remove(rvo);
                        err = link.RemoveConfigurationFromDisk(RubiconLink.CONFIGURATIONREQUEST.RS485_NDEVICE, 0, conf);
                    }
                }
                else if (rvo.Content is TCO ||
                        rvo.Content is AreaLink ||
                        rvo.Content is ScriptLink)
                {
                    // These entries are stored with their parent area. The node is detached and
                    // the area is saved without it.
                    rvo.Parent.Children.Remove(rvo);
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    rvo.Parent.Children.Remove(rvo);
                    err = Helper.SaveObjectToDisk(rvo.Parent, rvo.Parent.Parent, rvo.Parent.Content, ref conf, "");
                }
                else if (rvo.Content is IpHardware)
                {
                    RubiconLink link = ((ConfigObject)(rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    conf.IpDevices = new List<IpHardware>();
                    conf.IpDevices.Add(rvo.Content as IpHardware);
                    // An IP device is removed through the link by its FileId.
                    err = link.RemoveConfigurationFromDisk(RubiconLink.CONFIGURATIONREQUEST.IP_DEVICES, (rvo.Content as IpHardware).FileId, conf);
                }

                if (!String.IsNullOrEmpty(err))
                {
                    MessageBox.Show(this, err, RubiconCfg.Properties.Resources.ProgramName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    if (rvo != null && err!=null)
                    {
                        // A root is a configuration. Its link events are unhooked from the Helper
                        // handlers before the root leaves _objects, so the unhooked link no longer
                        // calls into the tree.
                        if (rvo.Parent == null)
                        {
                            ((RubiconConfig)(rvo.Content as RubiconConfig)).Rubicon.ConnectStateChanged -= Helper.link_ConnectStateChanged;
                            ((RubiconConfig)(rvo.Content as RubiconConfig)).Rubicon.NewLogEvent -= Helper.link_NewLogEvent;
                            _objects.Remove(rvo);
                        }
                        else
                        {                            
                            // The selection moves to a neighbouring node before the removal. The
                            // Contains check is needed because several branches above already took
                            // the node out of Children.
                            HardSelectObject(rvo,false);
                            if (rvo.Parent.Children.Contains(rvo))
                                rvo.Parent.Children.Remove(rvo);
                        }
                        ChangeStatus(100,rvo.Name + ". " + Properties.Resources.ObjectRemoved + ".","", OK_STATE_TIME );
                    }
                    
                }
            }
        }

        /// <summary>
        /// Selects a sibling of rvo through the TreeView item containers. pos is rvo's index, or
        /// the child count when rvo is no longer in the list. The target is Children[pos-1], or
        /// Children[pos] when sameObj is true. When pos is 0 nothing happens.
        /// </summary>
        private void HardSelectObject(RubiconVisualObject rvo, bool sameObj)
        {
            int pos = 0;
            foreach (RubiconVisualObject child in rvo.Parent.Children)
            {
                if (child == rvo)
                    break;
                pos++;
            }           
                if (pos != 0)
                {
                    // The target and all its ancestors are pushed so they pop root-first. Each pop
                    // then resolves the next TreeViewItem from the previous item's generator,
                    // which works only while that path is expanded and its containers exist.
                    Stack<RubiconVisualObject> stack = new Stack<RubiconVisualObject>();
                    for (RubiconVisualObject o = rvo.Parent.Children[pos - (sameObj?0:1)]; o != null; o = o.Parent)
                        stack.Push(o);

                    var node = tv_Objects.ItemContainerGenerator.ContainerFromItem(stack.Pop()) as TreeViewItem;
                    while (node != null && stack.Count > 0)
                        node = node.ItemContainerGenerator.ContainerFromItem(stack.Pop()) as TreeViewItem;
                    node.IsSelected = true;
                    node.Focus();
                }
        }

        /// <summary>
        /// Fixed settings nodes, virtual folders and the access level with ID 0 cannot be removed.
        /// Removal is also blocked when no catalog is set or an external change is pending.
        /// </summary>
        private void RemoveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tv_Objects == null) return;
            if (Properties.Settings.Default.Path == "" || m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null || rvo.Content is CommonSettings || rvo.Content is AISettings ||
                rvo.Content is RS485Line || rvo.Content is RS485Settings ||
                rvo.Content is WireSettingsMerge || rvo.Content is VIRTOBJECTTYPE ||
                rvo.Content is IPDeviceSettings || rvo.Content is RS232Settings ||
                rvo.Content is SMSCommands || rvo.Content is RubiconSrv.Data.Calendar ||
                (rvo.Content is AccessLevel && (rvo.Content as AccessLevel).ID == 0)
                 )
                e.CanExecute = false;
            else
                e.CanExecute = true;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selected node's editor is applied first, so its pending edits reach the content.
            // FindNotSaved then writes every OS_NOTSAVED node in the whole tree, not just the
            // selection.
            bSaveAll.IsEnabled = false;
            ApplyObject(tv_Objects.SelectedItem as RubiconVisualObject);
            FindNotSaved(_objects);
        }

        /// <summary>
        /// Commits the editor into rvo's content and spreads the effects. rvo must be the node this
        /// editor was built for, which is why SelectedItemChanged passes e.OldValue. Hardware and
        /// configuration identities are captured before m_IServerCtrl.Apply() overwrites them, so
        /// TCO references can be moved from the old identity to the new one afterwards.
        /// </summary>
        void ApplyObject(RubiconVisualObject rvo)
        {
            if (m_IServerCtrl != null && rvo != null)
            {
                Hardware oldHid = null;
                Hardware hid = null;
                RubiconVisualObject rvoPPK = null;
                // The device's old identity is rebuilt from a copy of its header bytes taken
                // before Apply. Without this copy, the old and new IDs would be the same object's
                // values, and TCO references would never be redirected.
                if (rvo != null && rvo.Content is Hardware)
                {
                    hid = (rvo.Content as Hardware);
                    byte[] data = new byte[hid.HeaderSize];
                    Array.Copy(((ConfigObject)hid).Data, 0, data, 0, data.Length);
                    oldHid = new Hardware(data,hid.HandlerID);
               
                    // The areas folder is found among the children of the configuration that owns
                    // the device (rvo.Parent.Parent).
                    foreach (RubiconVisualObject root in rvo.Parent.Parent.Children)
                    {
                        if (root.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(root.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                        {
                            rvoPPK = root;
                            break;
                        }
                    }
                }


                if (rvo.Content is RubiconConfig)
                {
                    // A configuration's own identity is a HardwareID made from a fixed type value
                    // and its serial number, cast to ushort. It is captured here and again after
                    // Apply, and RefreshAreaNodes compares the two.
                    oldHid = new Hardware() {ID = new HardwareID((HARDWARETYPE)34, (ushort)(rvo.Content as RubiconConfig).SerialNumber) };
                    foreach (RubiconVisualObject root in rvo.Children)
                    {
                        if (root.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(root.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                        {
                            rvoPPK = root;
                            break;
                        }
                    }
                    // The version may have been edited, so the nodes that do not apply to the
                    // configuration's Version are shown or hidden before Apply runs.
                    Helper.ShowAndHideVisualTree(rvo, (rvo.Content as RubiconConfig).Version);
                    // скрыть объекты или разкрыть при смене версии                                        
                }


                // Copies the editor's values into the content object. Every step below sees the
                // edited values.
                m_IServerCtrl.Apply();

                if (rvo.Content is RubiconConfig)
                    hid = new Hardware() {ID = new HardwareID((HARDWARETYPE)34, (ushort)(rvo.Content as RubiconConfig).SerialNumber) };

                // When an areas folder was found, TCOs that referred to the old identity are
                // pointed at the new one.
                if (rvoPPK != null)
                {
                    Helper.RefreshAllTCODevice(oldHid, hid, rvoPPK, false);
                }
                   
                if(rvo==null)
                    return;


                // ApplyPPKSettings and RefreshAreaNodes get the pre-Apply ID, so a changed serial
                // number can be detected and carried into the TCO entries.
                if (rvo.Content is RubiconConfig)
                {
                    Helper.ApplyPPKSettings(rvo.Content as RubiconConfig, oldHid.ID);
                    RefreshAreaNodes(oldHid.ID, rvo);
                }


                if (rvo.Content is WireSettingsMerge)
                {
                    Helper.RefreshAllTCOSisAddr(rvo);

                    // A wire under a KA2 keeps a merged copy, so the edited local settings are
                    // copied back into the KA2's WireSetting1 or WireSetting2. The choice depends
                    // on whether the node name contains the Wire1 or the Wire2 resource string.
                    if (rvo.Parent.Content is KA2 && rvo.Name.IndexOf(Properties.Resources.Wire1) >= 0)
                    {
                        (rvo.Parent.Content as KA2).WireSetting1 = (rvo.Content as WireSettingsMerge).WireSettingsLocal;
                    }
                    else if (rvo.Parent.Content is KA2 && rvo.Name.IndexOf(Properties.Resources.Wire2) >= 0)
                    {
                        (rvo.Parent.Content as KA2).WireSetting2 = (rvo.Content as WireSettingsMerge).WireSettingsLocal;
                    }
                }

                // An area's name may have changed, so the link names shown under all areas of the
                // parent folder are rebuilt.
                if (rvo.Content is Area)
                    Helper.RefreshAreaLinkNames(rvo.Parent, null, 0);

                // A script's name may have changed, so the script-link names under the
                // configuration's areas folder are rebuilt.
                if (rvo.Content is Script)
                {
                    RubiconVisualObject rvoScriptFolder = null;
                    foreach (RubiconVisualObject ppk in rvo.Parent.Parent.Children)
                    {
                        if (ppk.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(ppk.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                        {
                            rvoScriptFolder = ppk;
                            break;
                        }
                    }

                    if (rvoScriptFolder != null)
                    {
                        Helper.RefreshScriptLinkNames(rvoScriptFolder);                       
                    }
                }

                // The Devices list of RS485Settings is updated too: the entry with the same FileID
                // is replaced by the edited object, so the list and the tree refer to the same
                // instance.
                if(rvo.Content is Hardware && rvo.Parent.Content is RS485Settings)
                {
                    RS485Settings rs485 = rvo.Parent.Content as RS485Settings;
                    if (rs485 != null)
                    {
                        for (int i = 0; i < rs485.Devices.Count; ++i)
                        {
                            Hardware device = rs485.Devices[i];
                            if (device.FileID == (rvo.Content as Hardware).FileID)
                            {
                                rs485.Devices[i] = (rvo.Content as Hardware);
                                break;
                            }
                        }
                    }
                }

                RefreshName(rvo);
            }
        }

        // внести все поправки связанные с изменением сисадреса контроллера
        // все tco у которых sn без идентификатора
        void RefreshAreaNodes(HardwareID oldHID, RubiconVisualObject rvoPPK)
        {
            HardwareID newHID = new HardwareID((HARDWARETYPE)34, (ushort)(rvoPPK.Content as RubiconConfig).SerialNumber);
            if (newHID.ComplexID == oldHID.ComplexID)
                return;

            TCO newTCO;
            foreach (RubiconVisualObject area_root in rvoPPK.Children)
            {
                if (area_root.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(area_root.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                {
                    foreach (RubiconVisualObject area in area_root.Children)
                    {
                        foreach (RubiconVisualObject tco in area.Children)
                        {
                            if (tco.Content is TCO)
                            {
                                newTCO = tco.Content as TCO;
                                if (newTCO.WithoutSnid)
                                {
                                    if (newTCO.ND == 0)
                                    {
                                        newTCO.LastName = newHID.ToString();
                                        tco.Name = newTCO.ToString();
                                        tco.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                                        tco.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                                        Helper.NewNotSaved();
                                    }
                                }
                                else
                                {
                                    if (newTCO.DeviceID.ComplexID == oldHID.ComplexID)
                                    {
                                        newTCO.DeviceID = newHID;
                                        tco.Name = newTCO.ToString();
                                        tco.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                                        tco.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                                        Helper.NewNotSaved();
                                    }
                                }
                            }
                        }
                    }
                    // Only the first areas folder is processed.
                    break;
                }
            }
   
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tv_Objects == null) return;
            // While an external change is pending, Save stays disabled even for unsaved nodes.
            if (m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;

            // Save is enabled for an unsaved selection, or whenever a parameter is passed. The
            // "all" parameter from Write and from the save prompt is therefore always accepted.
            if (rvo != null && rvo.State == RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED)
                e.CanExecute = true;
            else
            {
                if (e.Parameter == null)
                    e.CanExecute = false;
                else
                    e.CanExecute = true;
            }
        }

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reverts the selected node by reading it back from disk. For Hardware, TCO and UserDB the
        /// parent is reverted along with it, so the user confirms first. For Hardware and TCO the
        /// editor and name are then left as they are, while a UserDB gets both rebuilt.
        /// </summary>
        private void UndoCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;

            bool changeEditors = true;

            if (rvo.Content is Hardware || rvo.Content is TCO || rvo.Content is UserDB)
            {
                if (System.Windows.MessageBox.Show(
                    this,
                    Properties.Resources.CancelToCancelParent + ": "+rvo.Parent+". "+Properties.Resources.Continuous+"?",
                    Title,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;
                else
                {
                    if (!(rvo.Content is UserDB))
                        changeEditors = false;
                }
            }

            
            
            {
                RubiconLink.RubiconContent content = null;
                // An empty error string means success. On success the nodes read from disk are
                // added as written. The third argument is true only when an RS485Line is being
                // reverted.
                string err = Helper.ReadObjectFromDisk(rvo,out content);
                if (err == "")
                {
                    Helper.AddVisObjects(content, rvo, rvo.Content is RS485Line, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                    if (m_IServerCtrl != null)
                    {
                        // The editor itself is rolled back with Back before it is rebuilt from the
                        // restored content.
                        m_IServerCtrl.Back();
                        if (changeEditors)
                        {
                            RefreshEditor(rvo);
                            RefreshName(rvo);
                        }
                    }
                }
                else
                    ChangeStatus(100, err, "",BAD_STATE_TIME, true);
            }
        }

        private void UndoCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tv_Objects == null || tv_Objects.SelectedItem == null || m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;

            // Undo is offered only for nodes whose state is OS_NOTSAVED.
            e.CanExecute = (rvo.State == RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED);

        }

        /// <summary>
        /// Sets state on rvo and every descendant, depth first. The property is assigned only when
        /// it differs from the new value.
        /// </summary>
        private void RecursiveUpdateRvoState(RubiconVisualObject rvo, RubiconVisualObject.OBJECTSTATE state)
        {                       
            if (rvo.State != state)
                rvo.State = state;

            foreach (RubiconVisualObject i in rvo.Children)
            {
                RecursiveUpdateRvoState(i, state);
            }
        }

        /// <summary>
        /// Writes the selected node to the device. Edits are first saved locally through the Save
        /// command. Then the owning configuration's PacketWriteConfig decides between the external
        /// packet tool and a write over the link on a worker thread. The configuration root asks
        /// for confirmation first.
        /// </summary>
        private void WriteDevCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;

            if (rvo.Content is RubiconConfig)
                if (System.Windows.MessageBox.Show(this,
                    Properties.Resources.WriteWarning+". "+Properties.Resources.Continuous+"?",
                    Title,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;

           
            // For a configuration, "all" makes SaveCommand_CanExecute return true, so the local
            // save runs even when the root itself is already saved.
            if (rvo.Content is RubiconConfig)
                ApplicationCommands.Save.Execute("all", this);
            else
                ApplicationCommands.Save.Execute(null, this);

            bool bUsepacketWrite = false;

            // Walks up from the selection to the nearest configuration and reads its packet-write
            // flag.
            for (RubiconVisualObject tmpRvo=rvo;tmpRvo!=null;tmpRvo=tmpRvo.Parent)
            {
                if (tmpRvo.Content is RubiconConfig)
                {                   
                    RubiconConfig conf = tmpRvo.Content as RubiconConfig;
                    string path = conf.SDCardPath;
                    string ip = conf.HostName;
                    int port = conf.HostPort;
                    RubiconLink link = ((ConfigObject)(tmpRvo.Content as RubiconConfig)).Rubicon;
                    bool packetWrite = conf.PacketWriteConfig;
                    bUsepacketWrite = packetWrite;
                    break;
                }
            }

           

            if (bUsepacketWrite)
            {
                // Packet mode runs the external tool synchronously on the UI thread (operation 0,
                // write) and skips the link-based write entirely.
                PacketConfigOperation(rvo, 0);
                return;
            }

            string parameter = e.Parameter != null ? e.Parameter.ToString() : "";
            new System.Threading.Thread(delegate()
            {
                bool result = true;

                // удалить предыдущую конфигурацию


                // рекурсивно поменять все состояния
                ChangeStatus(100, rvo.Name + ": "+Properties.Resources.WriteStart, "",BAD_STATE_TIME);
                // Configuration roots, RS485 lines, calendars and every virtual folder except the
                // users folder are cleared on the device before writing. If the clear fails,
                // nothing is written, and RemoveRemoteConfiguration has already reported the
                // error.
                if (rvo.Content is RubiconConfig || rvo.Content is RS485Line ||
                    rvo.Content is RubiconSrv.Data.Calendar || (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)(rvo.Content) != VIRTOBJECTTYPE.VOT_USERS))
                {
                    result = RemoveRemoteConfiguration(rvo);
                }
                if (result)
                {

                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    // Progress from the link goes through ChangeProgress to the status bar. A
                    // non-empty result is shown as an important message that does not time out.
                    string err = Helper.SaveObjectToDevice(rvo, rvo.Parent, rvo.Content, ref conf, parameter, new RubiconLink.OnProgressChanged(ChangeProgress));
                    if (err != "")
                    {
                        ChangeStatus(100, err, "",BAD_STATE_TIME, true);
                    }
                    else
                    {
                        ChangeStatus(100, rvo.Name + ": " + Properties.Resources.WriteCompleted+"!", "",OK_STATE_TIME);
                        // Node states belong to the UI thread, so the subtree is marked as written
                        // through the Dispatcher.
                        Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                RecursiveUpdateRvoState(rvo, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                            }
                        ));
                    }
                }
            }) { IsBackground = true }.Start();
        }


        /// <summary>
        /// Runs dldr.exe against the owning configuration's SDCardPath and host. what selects the
        /// operation: 0 writes (u), 1 reads (d), anything else compares (c). The node and up to
        /// three levels below are listed in a progress window, and the smallest and largest FileIDs
        /// are collected as the range. If no FileID is found and the node is not user-related,
        /// nothing runs.
        /// </summary>
        private void PacketConfigOperation(RubiconVisualObject rvo, int what)
        {
            string folder = null;
            string host = null;
            int port = 2000;
            int nod=-1;
            RubiconVisualObject tmpRvo=rvo;
            RubiconLink link = null;

            for ( ;tmpRvo != null; tmpRvo = tmpRvo.Parent)
            {
                if (tmpRvo.Content is RubiconConfig)
                {
                    RubiconConfig conf = tmpRvo.Content as RubiconConfig;
                    folder = conf.SDCardPath;
                    host = conf.HostName;
                    port = conf.HostPort;
                    link = ((ConfigObject)(tmpRvo.Content as RubiconConfig)).Rubicon;
                    bool packetWrite = conf.PacketWriteConfig;
                    break;
                }
            }
            // With no configuration above the node there is no folder or host, so the method
            // returns before anything is shown.
            if (folder == null) return;
            // The relative path is resolved against the process's current directory, not against
            // the executable's folder.
            String dldrPath = "dldr.exe";
            bool dldrExists = System.IO.File.Exists(dldrPath);
            if (!dldrExists)
            {
                System.Windows.MessageBox.Show(this, "Файл dldr.exe не нвйден в рабочей директории.", "Ошибка ", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The host is pasted into the argument string without quotes, so names containing
            // spaces, tabs, line breaks or quotes are rejected.
            if (host != null && host.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '"' }) >= 0)
            {
                System.Windows.MessageBox.Show(this, "Недопустимое имя хоста.", "Ошибка ", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            window = new PacketLoading();
            window.tbText.Clear();
            // Запускаем процесс

            string s = "";
            switch (what)
            {
                case 0: { s = "      Загрузка "; break; }
                case 1: { s = "       Чтение "; break; }
                case 2: { s = "       Cравнение "; break; }
            }

            s += rvo.Name;
            // Starting values are 0x00FFFFFF for the minimum and 0 for the maximum, so a maximum
            // still at 0 after the walk means no packable file was found.
            int FileIDmin = 0x00FFFFFF;
            int FileIDmax = 0;
            bool isFilepackable = rvo.isFilepackable();
            if (isFilepackable)
            {
                IFilepackable file = rvo.file;
                // FileIDs are cast to ushort, which keeps only the low 16 bits; 0x12345 would
                // count as 0x2345.
                ushort fileID = (ushort)file.FileID;
                s += " id= 0x" + fileID.ToString("X");
                if (fileID > FileIDmax) FileIDmax = fileID;
                if (fileID < FileIDmin) FileIDmin = fileID;
            }
            window.tbText.AppendText(s);

            // Lists the children, grandchildren and great-grandchildren with numbers such as "1.",
            // "1.2." and "1.2. 3.", and widens the FileID range with each packable one.
            for (int i = 0; i < rvo.Children.Count; i++)
            {
                s = "\n";
                s += (i + 1) + ".    ";
                s += rvo.Children[i].Name;
                isFilepackable = rvo.Children[i].isFilepackable();
                if (isFilepackable)
                {
                    IFilepackable file = rvo.Children[i].file;
                    ushort fileID = (ushort)file.FileID;
                    s += " id = 0x" + fileID.ToString("X");
                    if (fileID > FileIDmax) FileIDmax = fileID;
                    if (fileID < FileIDmin) FileIDmin = fileID;
                }
                window.tbText.AppendText(s);

                for (int j = 0; j < rvo.Children[i].Children.Count; j++)
                {
                    s = "\n  ";
                    s += (i + 1) + "." + (j + 1) + ".    ";
                    s += rvo.Children[i].Children[j].Name;
                    isFilepackable = rvo.Children[i].Children[j].isFilepackable();
                    if (isFilepackable)
                    {
                        IFilepackable file = rvo.Children[i].Children[j].file;
                        ushort fileID = (ushort)file.FileID;
                        s += " id = 0x" + fileID.ToString("X");
                        if (fileID > FileIDmax) FileIDmax = fileID;
                        if (fileID < FileIDmin) FileIDmin = fileID;
                    }
                    window.tbText.AppendText(s);

                    for (int k = 0; k < rvo.Children[i].Children[j].Children.Count; k++)
                    {
                        s = "\n  ";
                        s += (i + 1) + "." + (j + 1) + ". " + (k + 1) + ".   ";
                        s += rvo.Children[i].Children[j].Children[k].Name;
                        isFilepackable = rvo.Children[i].Children[j].Children[k].isFilepackable();
                        if (isFilepackable)
                        {
                            IFilepackable file = rvo.Children[i].Children[j].Children[k].file;
                            ushort fileID = (ushort)file.FileID;
                            s += " id = 0x" + fileID.ToString("X");
                            if (fileID > FileIDmax) FileIDmax = fileID;
                            if (fileID < FileIDmin) FileIDmin = fileID;
                        }
                        window.tbText.AppendText(s);
                    }
                }

            }



            window.tbText.AppendText("\n---------------------------------------------\n");

            window.Show();


            // No packable file was found. The users folder and single users fall back to the fixed
            // range 0x1040..0x1040, and a single user also passes its number through the x
            // argument. Anything else only gets a message in the window.
            if (FileIDmax == 0)
            {

                if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)(rvo.Content) == VIRTOBJECTTYPE.VOT_USERS)
                {
                    FileIDmax = 0x00001040;
                    FileIDmin = 0x00001040;
                }
                else if (rvo.Content is UserDB)
                {
                    UserDB user = rvo.Content as UserDB;
                    nod = user.Number;
                    FileIDmax = 0x00001040;
                    FileIDmin = 0x00001040;
                }
                else
                {
                    window.tbText.AppendText("Запись не производится \n");
                    return;
                }

            }

            // переключили режим
            bool isOnlyConfigMode = (link.IsOnlyConfigMode);
            // The link's config-only mode is switched on while the tool runs and restored to its
            // previous value afterwards.
            link.IsOnlyConfigMode = true;

            System.Diagnostics.Process process = new System.Diagnostics.Process();    //создаем новый загрузочный процесс
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;//не создавать окна
            startInfo.FileName = dldrPath;

            // For example, writing files 0x1200 through 0x1210 to host h on port 2000 gives "ih
            // p2000 u  o0x1200  m0x1210".
            string parameters = "i" + host + "  p" + port.ToString();
            if (what == 0)
                parameters += " u";
            else if (what == 1)
                parameters += " d";
            else
                parameters += " c";
            parameters += "  o0x" + FileIDmin.ToString("X") + "  m0x" + FileIDmax.ToString("X");
            if(nod> 0 )
                parameters+="    x"+nod.ToString();
            startInfo.Arguments = parameters;
            // The tool runs inside the configuration's SD-card folder, so it sees that
            // configuration's files.
            startInfo.WorkingDirectory = folder;
            process.StartInfo = startInfo;

            bool running;
            running = process.Start();    //запускамем процесс
            if (!running)
            {
                System.Windows.MessageBox.Show(this, "Ошибка при запуске программы dldr.exe. Проверьте наличие файла в рабочей директории.", "Ошибка ", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            string output = "";
            // Output is read line by line on the UI thread. DoEvents keeps the progress window
            // painting. The loop ends only when the process has exited and ReadLine has returned
            // null, which means all output has been read.
            do
            {
                output = process.StandardOutput.ReadLine();     //читаем строку вывода

                System.Console.WriteLine(output);


                window.tbText.AppendText("\n");
                window.tbText.AppendText(output);

                System.Windows.Forms.Application.DoEvents();
                window.InvalidateVisual();

            }
            while (!process.WaitForExit(1) || output != null);      //пока процесс не закроется


            //нарисовать на экран блок с возвращаемым сообщением
            int ret = process.ExitCode;

            window.tbText.AppendText("\n   Код завершения  = ");
            window.tbText.AppendText(ret.ToString());


            // The link's earlier mode is restored once the exit code is shown.
            link.IsOnlyConfigMode = isOnlyConfigMode;
            return;

        }

        /// <summary>
        /// Deletes a node's local configuration before a fresh read. GetObjectToSave works out the
        /// link, request, ID and objects for the node, and the link then removes them from disk. On
        /// success the tree nodes under rvo are cleared. On failure a status message that does not
        /// time out is shown and false is returned.
        /// </summary>
        bool RemoveLocalConfiguration(RubiconVisualObject rvo)
        {
            RubiconLink link = null;
            ulong ID = 0;
            RubiconLink.CONFIGURATIONREQUEST request = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;          
            RubiconLink.RubiconContent desiredObjects = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
            string errMess = "";
            Helper.GetObjectToSave(ref rvo, rvo.Parent, rvo.Content, ref desiredObjects, "", ref link, ref errMess, ref request, ref ID);
            errMess = link.RemoveConfigurationFromDisk(request, ID, desiredObjects);
            if (errMess != "")
            {
                ChangeStatus(100, errMess, "",BAD_STATE_TIME, true);
                return false;
            }
            else
            {
                Helper.ClearConfigurationRecurcive(new ObservableCollection<RubiconVisualObject> { rvo });
                return true;
            }
        }

        /// <summary>
        /// Removes a node's configuration from the device. A configuration root whose link was
        /// initialised as PPKE9 starts from ALL_V4 instead of ALL_V2, and GetObjectToSave can
        /// narrow the request and set the ID. Users stored with USERS_V4 are deleted one at a time
        /// through DoDelete. Everything else goes through link.RemoveConfiguration with progress
        /// reporting.
        /// </summary>
        bool RemoveRemoteConfiguration(RubiconVisualObject rvo)
        {
            RubiconLink link = null;
            ulong ID = 0;
            RubiconLink.CONFIGURATIONREQUEST request = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;
            if (rvo != null && rvo.Content is RubiconConfig)
            {
                link = (rvo.Content as RubiconConfig).Rubicon;
                if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                {
                    request = RubiconLink.CONFIGURATIONREQUEST.ALL_V4;
                }
            }
            RubiconLink.RubiconContent desiredObjects = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
            string errMess="";
            Helper.GetObjectToSave(ref rvo, rvo.Parent, rvo.Content, ref desiredObjects, "", ref link, ref errMess, ref request, ref ID);
            if (rvo != null && rvo.Content is UserDB && request == RubiconLink.CONFIGURATIONREQUEST.USERS_V4)
            {
                RETCODE ret = (rvo.Content as UserDB).DoDelete(link);
                // The device's return code is turned into text, so, as with the other branch, an
                // empty string means success.
                errMess = RubiconLink.ConvertRetCodeToString(ret);
            }
            else
            {
                errMess = link.RemoveConfiguration(request, ID, desiredObjects, new RubiconLink.OnProgressChanged(ChangeProgress));
            }
            if (errMess != "")
            {
                ChangeStatus(100, errMess, "", BAD_STATE_TIME, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Enables a device command only while the link of the owning configuration is connected.
        /// The owner is found at a fixed depth for each content type: the node itself, its parent,
        /// or its grandparent. A TCO is allowed only for control commands (isCommand), without a
        /// connection check.
        /// </summary>
        private void DeviceOnline_CanExecuted(object sender, CanExecuteRoutedEventArgs e, bool isCommand)
        {
            if (tv_Objects == null || tv_Objects.SelectedItem == null || m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            // Direct children of a configuration use their parent's link. Wires under AISettings,
            // and areas, devices, users and similar entries, use their grandparent's link.
            if (rvo.Content is RubiconConfig)
                e.CanExecute = (rvo.Content as RubiconConfig).Rubicon.Connected;
            else if (rvo.Content is AISettings || rvo.Content is IPDeviceSettings || rvo.Content is RS232Settings || rvo.Content is SMSCommands ||
                        rvo.Content is RS485Line || rvo.Content is RS485Settings || rvo.Content is CommonSettings || rvo.Content is PeripheryConf || 
                        rvo.Content is RubiconSrv.Data.Calendar || rvo.Content is VIRTOBJECTTYPE || rvo.Content is UDPServerSettings)
                e.CanExecute = (rvo.Parent.Content as RubiconConfig).Rubicon.Connected;
            else if (rvo.Content is WireSettingsMerge && rvo.Parent.Content is AISettings)
                e.CanExecute = (rvo.Parent.Parent.Content as RubiconConfig).Rubicon.Connected;
            else if (rvo.Content is Area || rvo.Content is RubiconSrv.Data.TimeZone || rvo.Content is AccessLevel || rvo.Content is Script ||
                    rvo.Content is Hardware||rvo.Content is IpHardware || rvo.Content is UserDB)
                e.CanExecute = (rvo.Parent.Parent.Content as RubiconConfig).Rubicon.Connected;
            else if (rvo.Content is TCO)    // при команде в тко не проверяем возможность записи
            {
                if (isCommand)
                {
                    e.CanExecute = true;
                    return;
                }
                e.CanExecute = false;
            }
            else
                e.CanExecute = false;
        }


        private void WriteDevCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // When the current editor is a RubiconCtrl whose configuration uses packet write, the
            // command is always enabled, because the external tool makes its own connection. This
            // test looks at the current editor, not at the selection.
            if (m_IServerCtrl != null && (m_IServerCtrl is RubiconCtrl) && (m_IServerCtrl as RubiconCtrl).pRubiconConfig.PacketWriteConfig)
            {
                e.CanExecute = true;
            }
            else
                DeviceOnline_CanExecuted(sender, e, false);
        }

        /// <summary>
        /// Reads the selected node from the device. Packet-mode configurations use the external
        /// tool (operation 1). Otherwise the link must be connected. Roots, calendars and virtual
        /// folders are cleared locally first. The device is then read on a worker thread, and the
        /// result is merged into the tree, saved to disk and marked as written on the UI thread.
        /// </summary>
        private void ReadDevCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {


            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;

            if (rvo.Content is RubiconConfig)
                if (System.Windows.MessageBox.Show(this,
                Properties.Resources.ReadWarning + ". " + Properties.Resources.Continuous + "?",
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;

            bool bUsepacketWrite = false;
            RubiconLink link1 = null;
            for (RubiconVisualObject tmpRvo = rvo; tmpRvo != null; tmpRvo = tmpRvo.Parent)
            {
                if (tmpRvo.Content is RubiconConfig)
                {
                    RubiconConfig conf = tmpRvo.Content as RubiconConfig;
                    string path = conf.SDCardPath;
                    string ip = conf.HostName;
                    int port = conf.HostPort;
                    link1 = ((ConfigObject)(tmpRvo.Content as RubiconConfig)).Rubicon;
                    bool packetWrite = conf.PacketWriteConfig;
                    bUsepacketWrite = packetWrite;
                    break;
                }
            }


            if (bUsepacketWrite)
            {
                PacketConfigOperation(rvo,1);
                return;
            }


            #region
            ulong ID = 0;
            RubiconLink.CONFIGURATIONREQUEST request = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;
            // GetObjectToRead supplies the link, request and ID. The connection is checked on this
            // link, not on the one found during the walk above.
            Helper.GetObjectToRead(rvo, out link1, ref request, ref ID, "");
            if (!link1.Connected)
            {
                System.Windows.MessageBox.Show(this, Properties.Resources.DevNotConnected, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The "all" parameter replaces objects wholesale, so the user must confirm the loss
            // first.
            bool allRead = (e.Parameter != null && e.Parameter.ToString() == "all");
            if (allRead)
            {
                if (System.Windows.MessageBox.Show(this, Properties.Resources.ObjectsWilBeRemoved, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }
            bool remove = true;
            if (rvo.Content is RubiconConfig || rvo.Content is RubiconSrv.Data.Calendar || rvo.Content is VIRTOBJECTTYPE)
            {
                // If the local clear fails, the read does not start, and RemoveLocalConfiguration
                // has already shown the error.
                remove = RemoveLocalConfiguration(rvo);
            }
            
            if (remove)
            {
                RubiconLink.RubiconContent rc = null;
                new System.Threading.Thread(() =>
                {
                    // rc is assigned by the worker before the BeginInvoke below, so the UI
                    // callback sees the content that was read.
                    string err = Helper.ReadObjectFromDevice(rvo, out rc, new RubiconLink.OnProgressChanged(ChangeProgress), (e.Parameter != null ? e.Parameter.ToString() : ""));
                    if (err != "")
                    {
                        ChangeStatus(100, rvo.Name + ". " + Properties.Resources.Error + "! " + err, "",BAD_STATE_TIME, true);
                    }
                    else
                    {
                        RubiconVisualObject ppk = Helper.FindPpkRvo(rvo);
                        Dispatcher.BeginInvoke(
                            new Action(() =>
                            {

                                // allRead tells AddVisObjects whether an "all" read is merging.
                                // Names are then rebuilt, and the merged content is saved to disk
                                // with the same parameter.
                                Helper.AddVisObjects(rc, rvo, allRead, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                                RefreshNdidNames(ppk);
                                string newParam = (e.Parameter != null ? e.Parameter.ToString() : "");
                                err = Helper.SaveObjectToDisk(rvo, rvo.Parent, rvo.Content, ref rc, newParam);
                                if (err != "")
                                    ChangeStatus(100, err, "",BAD_STATE_TIME, true);
                                else
                                {
                                    ChangeStatus(100, rvo.Name + ". " + Properties.Resources.ObjectReaded, "",OK_STATE_TIME);
                                    // The editor is rebuilt for any node except a configuration
                                    // root, so it shows the values just read.
                                    if (!(rvo.Content is RubiconConfig))
                                        RefreshEditor(rvo);

                                    RecursiveUpdateRvoState(rvo, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                                }
                            }
                            ),
                            null
                        );
                    }
                }) { IsBackground = true }.Start();
            }
            #endregion

        }

        /// <summary>
        /// Adapts the link's progress callback to ChangeStatus. The byte percentage is shown in a
        /// message that does not time out, so each report replaces the previous one.
        /// </summary>
        void ChangeProgress(byte p, string txt)
        {
            ChangeStatus(p, txt, "",BAD_STATE_TIME);
        }

        private void ReadDevCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_IServerCtrl != null && (m_IServerCtrl is RubiconCtrl) && (m_IServerCtrl as RubiconCtrl).pRubiconConfig.PacketWriteConfig)
            {
                e.CanExecute = true;
            }
            else
                DeviceOnline_CanExecuted(sender, e, false);
        }

        /// <summary>
        /// Only packet-mode configurations support Compare. It runs the external tool with
        /// operation 2, and for other nodes the handler does nothing after the confirmation.
        /// </summary>
        private void CompareDevCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;

            if (rvo.Content is RubiconConfig)
                if (System.Windows.MessageBox.Show(this,
                    "Сравнить конфигурации в приборе и в конфигураторе ?",
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;

            bool bUsepacketWrite = false;
            for (RubiconVisualObject tmpRvo = rvo; tmpRvo != null; tmpRvo = tmpRvo.Parent)
            {
                if (tmpRvo.Content is RubiconConfig)
                {
                    RubiconConfig conf = tmpRvo.Content as RubiconConfig;
                    string path = conf.SDCardPath;
                    string ip = conf.HostName;
                    int port = conf.HostPort;
                    RubiconLink link = ((ConfigObject)(tmpRvo.Content as RubiconConfig)).Rubicon;
                    bool packetWrite = conf.PacketWriteConfig;
                    bUsepacketWrite = packetWrite;
                    break;
                }
            }


            if (bUsepacketWrite)
            {
                PacketConfigOperation(rvo, 2);
                return;
            }

        }

        /// <summary>
        /// Enabled for a packet-mode RubiconCtrl editor. Otherwise, when an editor exists, it
        /// follows the selected node's bPacketWriteConfig. Every other case is disabled.
        /// </summary>
        private void CompareDevCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (m_IServerCtrl != null && (m_IServerCtrl is RubiconCtrl) && (m_IServerCtrl as RubiconCtrl).pRubiconConfig.PacketWriteConfig)
            {
                e.CanExecute = true;
            }
            else
                if (m_IServerCtrl != null && tv_Objects != null && tv_Objects.SelectedItem is RubiconVisualObject)
                {
                    bool enabled = (tv_Objects.SelectedItem as RubiconVisualObject).bPacketWriteConfig;
                    e.CanExecute = enabled;
                    return;
                }
                e.CanExecute = false;
        }

        /// <summary>
        /// Removes the node's configuration from the device on a worker thread after one or two
        /// confirmations. Success shows a message that clears itself. Failure is reported inside
        /// RemoveRemoteConfiguration.
        /// </summary>
        private void RemoveDevCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;

            if (System.Windows.MessageBox.Show("Вы уверены, что хотите удалить \"" + rvo.Name + "\" из прибора?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            if (rvo.Content is RubiconConfig)
                if (System.Windows.MessageBox.Show(this,
                    Properties.Resources.RemoveWarning+". "+Properties.Resources.Continuous+"?",
                    Title,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;




            new System.Threading.Thread(() =>
            {
                bool result = false;
                result = RemoveRemoteConfiguration(rvo);
                if (result)
                {
                    ChangeStatus(100, rvo.Name + ": " + Properties.Resources.DeleteCompleted+"!", "",OK_STATE_TIME);
                }

            }) { IsBackground = true }.Start();
        }


        private void RemoveDevCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            DeviceOnline_CanExecuted(sender, e, false);
        }



        /// <summary>
        /// The scanner is offered only for configuration roots. It does not require a connected
        /// link.
        /// </summary>
        private void WireScannerCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tv_Objects == null || tv_Objects.SelectedItem == null || m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo.Content is RubiconConfig)
            {
                e.CanExecute = true;
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Sends a control command to a TCO's device. The parameter is mapped to a CMDCODE.
        /// CMDCODE_STATUS_CHANGED serves as "no command", so unknown or missing parameters send
        /// nothing. The try/catch covers only code on the UI thread, not code inside the started
        /// threads.
        /// </summary>
        private void TCOCommand_Executed(object sender, ExecutedRoutedEventArgs e)	
        {
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo.Content is TCO)
                {
                    TCO tco = rvo.Content as TCO;

                    new System.Threading.Thread(() =>
                    {
                        // The configuration is three levels above a TCO: the TCO's area, then the
                        // areas folder, then the configuration.
                        RubiconConfig cfg = rvo.Parent.Parent.Parent.Content as RubiconConfig;
                        string param = e.Parameter as string;
                        CMDCODE cmd = CMDCODE.CMDCODE_STATUS_CHANGED;
                        if (param != null)
                        {
                            switch (param)
                            {
                                case "Reset":
                                    cmd = CMDCODE.CMDCODE_RESET;
                                    break;
                                case "On":
                                    cmd = CMDCODE.CMDCODE_TURN_ON;
                                    break;
                                case "Off":
                                    cmd = CMDCODE.CMDCODE_TURN_OFF;
                                    break;
                                case "Disable":
                                    cmd = CMDCODE.CMDCODE_DISABLE;
                                    break;
                                case "Enable":
                                    cmd = CMDCODE.CMDCODE_ENABLE;
                                    break;
                                case "Open":
                                    cmd = CMDCODE.ACCODE_OPEN_DOOR;
                                    break;
                                case "Block":
                                    cmd = CMDCODE.ACCODE_BLOCK;
                                    break;
                                case "Release":
                                    cmd = CMDCODE.ACCODE_RELEASE;
                                    break;
                            }
                        }
                        if (cfg != null && cmd != CMDCODE.CMDCODE_STATUS_CHANGED)
                        {
                            // Turning on an output whose Usecase is extinguishing is refused. The
                            // warning is shown on the UI thread, and the command is not sent.
                            if (tco.Usecase == Usecase.ID_USECASE_OUT_EXTINGUISHING && cmd == CMDCODE.CMDCODE_TURN_ON)
                            {
                                _Window.Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        MessageBox.Show(Application.Current.MainWindow, "Запрещен запуск АСПТ в ручном режиме!", "Внимание!", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    }
                                ));
                                return;
                            }
                            tco.Rubicon = cfg.Rubicon;
                            // DoAction runs on a separate, non-background thread after the link
                            // has been assigned to the TCO.
                            ThreadStart ts = delegate()
                            {
                                tco.DoAction(0, cmd);

                            };
                            new System.Threading.Thread(ts).Start();
                           
                        }
                    }) { IsBackground = true }.Start();
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, err.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Sends a control command to an area. The parameter is mapped as in TCOCommand_Executed,
        /// and the configuration is the grandparent of the area.
        /// </summary>
        private void AreaCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo.Content is Area)
                {
                    Area area = rvo.Content as Area;
                    RubiconConfig cfg = rvo.Parent.Parent.Content as RubiconConfig;
                    string param = e.Parameter as string;
                    CMDCODE cmd = CMDCODE.CMDCODE_STATUS_CHANGED;
                    if (param != null)
                    {
                        switch (param)
                        {
                            case "Reset":
                                cmd = CMDCODE.CMDCODE_RESET;
                                break;
                            case "Arm":
                                cmd = CMDCODE.CMDCODE_ARM;
                                break;
                            case "Disarm":
                                cmd = CMDCODE.CMDCODE_DISARM;
                                break;
                            case "Bypass":
                                cmd = CMDCODE.CMDCODE_DISABLE_ALL_NONNORM;
                                break;
                            case "Onduty":
                                cmd = CMDCODE.CMDCODE_ENABLE_ALL_DISABLED;
                                break;
                        }
                    }
                    if (cfg != null && cmd != CMDCODE.CMDCODE_STATUS_CHANGED)
                    {
                        area.Rubicon = cfg.Rubicon;
                       
                        // For an area that carries an SNID, its serial number is set from the
                        // configuration's serial before sending, so the command is addressed to
                        // this configuration.
                        if (area.WithSnid)
                        {
                            area.ObjSNID.SerialNumber = new HardwareID((HARDWARETYPE)(0x22), (ushort)(cfg.SerialNumber)).ComplexID;
                        }

                        ThreadStart ts = delegate()
                        {
                            area.DoAction(0, cmd);

                        };
                        new System.Threading.Thread(ts).Start();
                       
                    }
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, err.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        


        /// <summary>
        /// Control commands use the online check with isCommand set, so TCOs are allowed as well.
        /// </summary>
        private void CanControlCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            DeviceOnline_CanExecuted(sender, e, true);
        }


        private void OscilloscopeCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tv_Objects == null || tv_Objects.SelectedItem == null || m_WasChanged)
            {
                e.CanExecute = false;
                return;
            }
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo.Content is RubiconConfig)
            {
                e.CanExecute = true;
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Opens, or brings to the front, the oscilloscope for the selected configuration. Wire
        /// settings and KA2 devices are collected from the tree, and the window is added to
        /// OscilloscopeWindows before it is shown.
        /// </summary>
        private void OscilloscopeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo.Content is RubiconConfig)
                {
                    RubiconConfig rubicon = rvo.Content as RubiconConfig;
                    if (OscilloscopeWindows.ContainsKey(rubicon))
                    {
                        OscilloscopeWindows[rubicon].Activate();
                        return;
                    }
                    WireSettings wire1 = null;
                    WireSettings wire2 = null;
                    List<KA2> ka2s = null;

                    GetAddressWireForScanner(rvo, out wire1, out wire2, out ka2s);
                    OscilloscopeWindow wnd = new OscilloscopeWindow();
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    wnd.Owner = this;
                    wnd.InitOscilloscope(rubicon, wire1, wire2, ka2s);
                    OscilloscopeWindows.Add(rubicon, wnd);
                    wnd.Closed += new EventHandler(oscillWindow_Closed);
                    wnd.Show();
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, err.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Opens, or brings to the front, the address-wire scanner for the selected configuration.
        /// It collects the same inputs as the oscilloscope and keeps the window in ScannerWindows.
        /// </summary>
        private void WireScannerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo.Content is RubiconConfig)
                {
                    RubiconConfig rubicon = rvo.Content as RubiconConfig;
                    if (ScannerWindows.ContainsKey(rubicon))
                    {
                        ScannerWindows[rubicon].Activate();
                        return;
                    }
                    WireSettings wire1 = null;
                    WireSettings wire2 = null;
                    List<KA2> ka2s = null;

                    GetAddressWireForScanner(rvo, out wire1, out wire2, out ka2s);
                    AddressWireScannerWindow wnd = new AddressWireScannerWindow();
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    wnd.Owner = this;
                    wnd.InitScanner(rubicon, wire1, wire2, ka2s);
                    ScannerWindows.Add(rubicon, wnd);
                    wnd.Closed += new EventHandler(scannerWindow_Closed);
                    wnd.Show();
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, err.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Drops the closed window from the dictionary, using the configuration it was opened for,
        /// and unhooks this handler. Any exception here is ignored.
        /// </summary>
        void oscillWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                OscilloscopeWindow wnd = sender as OscilloscopeWindow;
                if (OscilloscopeWindows.ContainsKey(wnd.rubiconConfig))
                {
                    wnd.Closed -= oscillWindow_Closed;
                    OscilloscopeWindows.Remove(wnd.rubiconConfig);                    
                }
            }
            catch
            {
            }
        }

        void scannerWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                AddressWireScannerWindow wnd = sender as AddressWireScannerWindow;
                if (ScannerWindows.ContainsKey(wnd.rubiconConfig))
                {
                    wnd.Closed -= scannerWindow_Closed;
                    ScannerWindows.Remove(wnd.rubiconConfig);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scans only the configuration's direct children. Wires under AISettings are chosen by
        /// whether the node name contains the Wire1 or the Wire2 resource text, with Wire1 tested
        /// first. KA2 devices directly under RS485Settings are collected. Without an AISettings
        /// child, both wires stay null.
        /// </summary>
        private void GetAddressWireForScanner(RubiconVisualObject rubicon, out WireSettings wire1, out WireSettings wire2, out List<KA2> ka2s)
        {
            try
            {
                wire1 = null;
                wire2 = null;
                ka2s = new List<KA2>();
                foreach (RubiconVisualObject p in rubicon.Children)
                {
                    if (p.Content is AISettings)
                    {
                        foreach (RubiconVisualObject pp in p.Children)
                        {
                            if (pp.Content is WireSettingsMerge && pp.Name.IndexOf(Properties.Resources.Wire1) >= 0)
                            {
                                wire1 = (pp.Content as WireSettingsMerge).WireSettingsLocal;
                            }
                            else if (pp.Content is WireSettingsMerge && pp.Name.IndexOf(Properties.Resources.Wire2) >= 0)
                            {
                                wire2 = (pp.Content as WireSettingsMerge).WireSettingsLocal;
                            }
                        }
                    }
                    if (p.Content is RS485Settings)
                    {
                        foreach (RubiconVisualObject pp in p.Children)
                        {
                            if (pp.Content is KA2)
                            {
                                ka2s.Add(pp.Content as KA2);
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                throw er;
            }
        }

        /// <summary>
        /// Saves every unsaved node depth first, so a parent is written before its children. Each
        /// save reports through ChangeStatus, and each status message replaces the last one.
        /// </summary>
        private void FindNotSaved(ObservableCollection<RubiconVisualObject> collection)
        {
            foreach (RubiconVisualObject rvo in collection)
            {

                if (rvo.State == RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED)
                {
                    RubiconLink.RubiconContent conf = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                    string tmp = Helper.SaveObjectToDisk(rvo, rvo.Parent,rvo.Content, ref  conf, "");

                    if (tmp != "")
                    {
                        ChangeStatus(100, tmp, "", BAD_STATE_TIME, true);
                    }
                    else
                    {
                        ChangeStatus(100, String.Format("{0}. {1}!", rvo.Name, Properties.Resources.ObjectSaved), "", OK_STATE_TIME);
                    }
                }


                FindNotSaved(rvo.Children);
            }
        }
        #endregion

        #region save when need

        /// <summary>
        /// Remembers where a left press happened, for the drag threshold. A click on an empty Grid
        /// area deselects the current node. A click on a node's text when nothing is selected
        /// selects that node through the ContentPresenter the text belongs to.
        /// </summary>
        private void tv_Objects_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastMouseDown = e.GetPosition(tv_Objects);
            }

            if (e.OriginalSource != null && e.OriginalSource is Grid && tv_Objects.SelectedItem is RubiconVisualObject)
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                rvo.IsSelected = false;
            }
            else if 
            (e.OriginalSource != null && e.OriginalSource is TextBlock && tv_Objects.SelectedItem == null && 
            (e.OriginalSource as TextBlock).TemplatedParent != null && (e.OriginalSource as TextBlock).TemplatedParent is ContentPresenter)
            {
                RubiconVisualObject rvo = ((e.OriginalSource as TextBlock).TemplatedParent as ContentPresenter).Content as RubiconVisualObject;
                rvo.IsSelected = true;
            }

        }


        /// <summary>
        /// A right click selects the node under it, so context-menu commands act on that node and
        /// not on the old selection.
        /// </summary>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseEventArgs e)
        {
            TreeViewItem node = sender as TreeViewItem;
            if (node != null)
            {
                if (e.Source is ContentPresenter)
                    node.IsSelected = true;
                
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Closes every connected link. Each root's Content is cast to RubiconConfig, so every root
        /// must be a configuration.
        /// </summary>
        static void DisconnectFromAll()
        {
            foreach (RubiconVisualObject rvo in _objects)
            {
                if ((rvo.Content as RubiconConfig).Rubicon.Connected)
                    (rvo.Content as RubiconConfig).Rubicon.DisConnect();
            }
        }


        private void Window_Activated(object sender, EventArgs e)
        {
        }

        #region ACTION BUTTON
        /// <summary>
        /// Shows or hides the toolbar action button and stores the action in its Tag for
        /// bAction_Click. REFRESH loads its image from the relative path Images\refresh.png.
        /// </summary>
        void SetActionButton(ACTION action)
        {
            bAction.Tag = action;
            switch (action)
            {
                case ACTION.NON:
                    bAction.Visibility = Visibility.Collapsed;
                    bAction.Content = null;
                    bAction.ToolTip = null;
                    break;
                case ACTION.REFRESH:
                    bAction.Visibility = Visibility.Visible;
                    bAction.Content = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri(@"Images\refresh.png", UriKind.Relative)) };
                    bAction.Tag = action;
                    bAction.ToolTip = Properties.Resources.Refresh;
                    break;
            }
        }

        /// <summary>
        /// Runs the action stored in the button's Tag. Refresh disconnects and reloads the whole
        /// catalog.
        /// </summary>
        private void bAction_Click(object sender, RoutedEventArgs e)
        {
            ACTION param = (ACTION)bAction.Tag;
            switch (param)
            {
                case ACTION.REFRESH:
            DisconnectFromAll();
            LoadConfigurations();
                    break;
            }
        }
        #endregion

        // загрузить и расставить по меню список файлов
        private void CreateNewConf()
        {
            ChangeStatus(5, Properties.Resources.LoadCfgBegin, "", BAD_STATE_TIME);
            IEnumerable<uint> numbers = GetCorrectNumbers(Directory.GetDirectories(Properties.Settings.Default.Path));


            ChangeStatus(5, "numbers ", "", BAD_STATE_TIME);

            int pericent = 1;

            foreach (uint n in numbers)
            {
                RubiconConfig tmp = Helper.CreateNewConfig(n);
                RubiconLink.RubiconContent context = new RubiconLink.RubiconContent(tmp.Version);
                RubiconLink.CONFIGURATIONREQUEST request = RubiconLink.CONFIGURATIONREQUEST.ALL_V2;
                if (tmp.Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                    request = RubiconLink.CONFIGURATIONREQUEST.ALL_V4;

                string error = tmp.Rubicon.ReadConfigurationFromDisk(request, 0, context);

                if (error != "")
                    Dispatcher.Invoke(new Action(() => MessageBox.Show(this, error, Properties.Resources.ProgramName, MessageBoxButton.OK, MessageBoxImage.Stop)));
                else
                {                       
                    // The visual tree is built on this thread. Only adding the root to the bound
                    // collection is sent to the UI thread.
                    RubiconVisualObject vo = new RubiconVisualObject(tmp.Name, tmp, null,tmp.PacketWriteConfig);

                    Helper.AddVisObjects(context, vo, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                    RefreshNdidNames(vo);
                    
                    Dispatcher.BeginInvoke(new System.Action(() =>
                                            {
                                                _objects.Add(vo);
                                            }), null);

                    // Progress is (loaded+1)*100/(N+1). With N=3 folders, the three successful
                    // loads report 50, 75 and 100. Folders that fail to load do not advance the
                    // count.
                    ChangeStatus((++pericent) * 100 / (numbers.Count() + 1), RubiconCfg.Properties.Resources.LoadConfigs, tmp.Name, BAD_STATE_TIME);
                }
            }


            // The final step can exceed 100: with N=3 it is 125, and with no folders (N=0) it is
            // 200. Either way the bar hides, and the message clears after three seconds.
            if (pericent > 1)
            {
                ChangeStatus((++pericent) * 100 / (numbers.Count() + 1), RubiconCfg.Properties.Resources.LoadConfigsComplete,"", 3000);
            }
            else
            {
                ChangeStatus((++pericent) * 100 / (numbers.Count() + 1), Properties.Resources.ConfigurationNotFound, "", 3000);
            }
        }

        /// <summary>
        /// Shows a count only for a direct child of a configuration that has children. The label
        /// depends on the kind: devices for RS485 and IP settings, schedules for a calendar, and a
        /// plain total otherwise. A null node leaves the label as it is.
        /// </summary>
        void updateTotalItemsText(RubiconVisualObject rvo)
        {
            if (rvo != null)
            {
                if (rvo.Children.Count > 0  && rvo.Parent !=null && rvo.Parent.Content is RubiconConfig)
                {
                    if (rvo.Content is RS485Settings || rvo.Content is RS485Line || rvo.Content is IPDeviceSettings)
                        tbTotal.Text = "Подключеных устройств ";
                    else if (rvo.Content is RubiconSrv.Data.Calendar)
                    {
                        tbTotal.Text = "Временных графиков ";
                    }
                    else
                        tbTotal.Text = "Всего ";

                    tbTotal.Text += rvo.Children.Count.ToString();
                    tbTotal.Visibility = Visibility.Visible;
                }
                else
                {
                    tbTotal.Text = "";
                    tbTotal.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Switching nodes first unhooks the old editor's events and commits its edits to the old
        /// node through ApplyObject. This must happen while m_IServerCtrl still holds the old
        /// editor, before RefreshEditor replaces it.
        /// </summary>
        private void tv_Objects_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_objects == null || _objects.Count == 0) return;
            tbName.Text = null;
            tbTotal.Text = null;

            RubiconVisualObject newRvo = null;

            if (m_IServerCtrl != null)
            {
                if (m_IServerCtrl is WireSettingsMergeCtrl)
                {
                    (m_IServerCtrl as WireSettingsMergeCtrl).ButtonFindClick -= new EventHandler(MainWindow_ButtonFindClick);
                    (m_IServerCtrl as WireSettingsMergeCtrl).ButtonAddressWireStatusClick -= new EventHandler(MainWindow_ButtonAddressWireStatusClick);
                }
                if (m_IServerCtrl is RubiconCtrl)
                {
                    (m_IServerCtrl as RubiconCtrl).NeedApplyObject -= new OnChanged(RubiconCtrl_NeedApplyObject);
                }
                if (m_IServerCtrl is UserDBCtrl)
                {
                    (m_IServerCtrl as UserDBCtrl).CommonSettingsChanged -= new OnChanged(MainWindow_CommonSettingsChanged);
                }
                // Removal works with a new delegate because delegates with the same target and
                // method are equal, so the handler added in RefreshEditor is the one removed.
                m_IServerCtrl.Changed -= new OnChanged(m_IServerCtrl_Changed);
            }

            if ((m_IServerCtrl != null && e.OldValue != null))
            {
                ApplyObject(e.OldValue as RubiconVisualObject);
                m_IServerCtrl.UnInit();                
            }

            borderCtrl.Child = null;

            newRvo = (tv_Objects.SelectedItem as RubiconVisualObject);
            // With no node selected, the editor pane is emptied and no editor stays active.
            if (newRvo == null)
            {
                m_IServerCtrl = null;
                borderCtrl.Child = null;
                return;
            }

           
           string fullName = newRvo.FullName;
           
           tbName.Text = newRvo.FullName;
            updateTotalItemsText(newRvo);
            RefreshEditor(newRvo);
        }

        /// <summary>
        /// Picks the editor control for rvo's content type, fills it from the surrounding tree, and
        /// shows it in borderCtrl. Most checks are independent ifs, so a later match replaces an
        /// earlier one. The device types form an else-if chain that ends with Hardware, so a
        /// specific device editor is chosen first. An editor is shown only when both the control
        /// and conf end up non-null.
        /// </summary>
        internal void RefreshEditor(RubiconVisualObject rvo)
        {
            ConfigObject conf = null;

            System.Windows.HorizontalAlignment align = HorizontalAlignment.Left;
            System.Windows.VerticalAlignment verAlign = VerticalAlignment.Top;
            
            if (rvo.Content is RubiconConfig)
            {
                // The configuration editor gets the serial ports present on this machine and the
                // first IPDeviceSettings child. It also raises NeedApplyObject when it wants its
                // values applied.
                m_IServerCtrl = new RubiconCtrl();
                (m_IServerCtrl as RubiconCtrl).NeedApplyObject += new OnChanged(RubiconCtrl_NeedApplyObject);
                (m_IServerCtrl as RubiconCtrl).Rs232Elements = GetRS232List();
                (m_IServerCtrl as RubiconCtrl).VisualObject = rvo;
                foreach (RubiconVisualObject child in rvo.Children)
                {
                    if(child.Content is IPDeviceSettings)
                    {
                        (m_IServerCtrl as RubiconCtrl).IPDeviceSettings = child.Content as IPDeviceSettings;
                        break;
                    }
                }
                conf = rvo.Content as RubiconConfig;
            }
            if (rvo.Content is CommonSettings)
            {
                // The display option is hidden for the PPKE, PPKTEBOX and PPKE9 base versions, and
                // shown for every other version.
                m_IServerCtrl = new CommonSettingsCtrl();
                (m_IServerCtrl as CommonSettingsCtrl).ShowDisplay = ((rvo.Parent.Content as RubiconConfig).Version != RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE &&
                                                                    (rvo.Parent.Content as RubiconConfig).Version != RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKTEBOX &&
                                                                    !((rvo.Parent.Content as RubiconConfig).Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9));
                (m_IServerCtrl as CommonSettingsCtrl).TMList = Helper.GetTMList(rvo.Parent);
                (m_IServerCtrl as CommonSettingsCtrl).WiegandList = Helper.GetWiegandList(rvo.Parent);
                conf = rvo.Content as CommonSettings;
            }
            if (rvo.Content is PeripheryConf)
            {
                m_IServerCtrl = new PeripheryConfCtrl();
                conf = rvo.Content as PeripheryConf;
            }
            if (rvo.Content is RS485Settings)
            {
                m_IServerCtrl = new RS485SettingsCtrl();
                conf = rvo.Content as RS485Settings;
            }
            if (rvo.Content is RS485Line)
            {
                m_IServerCtrl = new RS485LineCtrl();
                conf = rvo.Content as RS485Line;
            }
            if (rvo.Content is RS232Settings)
            {
                m_IServerCtrl = new RS232SettingsCtrl();
                conf = rvo.Content as RS232Settings;
            }
            if (rvo.Content is SMSCommands)
            {
                m_IServerCtrl = new SMSCommandsCtrl();
                (m_IServerCtrl as SMSCommandsCtrl).AreaList = Helper.GetAreasName(rvo.Parent);
                // SMS commands need the TCOs of the configuration's areas folder and the
                // configuration's hardware for their selection lists.
                RubiconVisualObject areaRoot = null;
                foreach (RubiconVisualObject area_root in rvo.Parent.Children)
                {
                    if (area_root.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(area_root.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
                    {
                        areaRoot = area_root;
                        break;
                    }
                }
                (m_IServerCtrl as SMSCommandsCtrl).TCOList = Helper.GetAllreadyTCO(areaRoot);
                (m_IServerCtrl as SMSCommandsCtrl).HardwareList = Helper.GetHardware(rvo.Parent);
                conf = rvo.Content as SMSCommands;
            }
            if (rvo.Content is AISettings)
            {
                m_IServerCtrl = new AISettingsCtrl();
                (m_IServerCtrl as AISettingsCtrl).Version = 2;
                conf = rvo.Content as AISettings;
            }
            // A wire editor fills the pane (Stretch) and can search the wire and request its
            // status; both actions are handled in this window.
            if (rvo.Content is WireSettingsMerge && rvo.Name.IndexOf(Properties.Resources.Wire1) >= 0)
            {
                align = HorizontalAlignment.Stretch;
                verAlign = VerticalAlignment.Stretch;
                m_IServerCtrl = new WireSettingsMergeCtrl();
                (m_IServerCtrl as WireSettingsMergeCtrl).LineNumber = 1;
                (m_IServerCtrl as WireSettingsMergeCtrl).FindMode = true;
                (m_IServerCtrl as WireSettingsMergeCtrl).ButtonFindClick += new EventHandler(MainWindow_ButtonFindClick);
                (m_IServerCtrl as WireSettingsMergeCtrl).ButtonAddressWireStatusClick += new EventHandler(MainWindow_ButtonAddressWireStatusClick);
                conf = rvo.Content as WireSettingsMerge;
            }
            if (rvo.Content is WireSettingsMerge && rvo.Name.IndexOf(Properties.Resources.Wire2) >= 0)
            {
                AISettings ais = null;
                if (rvo.Parent.Content is AISettings)
                {
                    ais = rvo.Parent.Content as AISettings;
                }
                if (rvo.Parent.Content is KA2)
                {
                    ais = (rvo.Parent.Content as KA2).AISettings;
                }
                align = HorizontalAlignment.Stretch;
                verAlign = VerticalAlignment.Stretch;
                // The second wire gets a real editor only when its AISettings uses a two-ray
                // topology or cannot be found. Otherwise ErrorCtrl is shown in its place.
                if (ais == null || ais.Topology == AISettings.TOPOLOGY.AI_TOPOLOGY_2RAYS || ais.Topology == AISettings.TOPOLOGY.AI_TOPOLOGY_2RAYS_CURRENT)
                {
                    m_IServerCtrl = new WireSettingsMergeCtrl();
                    (m_IServerCtrl as WireSettingsMergeCtrl).LineNumber = 2;
                    (m_IServerCtrl as WireSettingsMergeCtrl).FindMode = true;
                    (m_IServerCtrl as WireSettingsMergeCtrl).ButtonFindClick += new EventHandler(MainWindow_ButtonFindClick);
                    (m_IServerCtrl as WireSettingsMergeCtrl).ButtonAddressWireStatusClick += new EventHandler(MainWindow_ButtonAddressWireStatusClick);
                }
                else
                {
                    m_IServerCtrl = new ErrorCtrl();
                }
                conf = rvo.Content as WireSettingsMerge;
            }
            if (rvo.Content is Area)
            {
                m_IServerCtrl = new AlarmAreaCtrl();
                conf = rvo.Content as Area;
            }
            if (rvo.Content is TCO)
            {
                m_IServerCtrl = new AnalogTCOCtrl();
                TCO tco = rvo.Content as TCO;
                int num = 0;
                // Before the editor opens, the TCO siblings are renumbered 1..n in tree order.
                // With three TCO nodes under an area, they become 1, 2 and 3, whatever their
                // stored numbers were.
                foreach (RubiconVisualObject v in rvo.Parent.Children)
                {
                    if (v.Content is TCO)
                    {
                        num++;
                        (v.Content as TCO).Number = num;
                    }
                }
                conf = tco;
            }
            if (rvo.Content is RubiconSrv.Data.Calendar)
            {
                m_IServerCtrl = new CalendarCtrl();
                conf = rvo.Content as RubiconSrv.Data.Calendar;
            }
            if (rvo.Content is VIRTOBJECTTYPE && (int)(VIRTOBJECTTYPE)(rvo.Content) == (int)VIRTOBJECTTYPE.VOT_AREAS)
            {
                m_IServerCtrl = new AreasCtrl();
                // Virtual folders have no data object, so an empty VirtualConfig lets the final
                // conf check pass.
                conf = new VirtualConfig();
            }

            if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)(rvo.Content) == VIRTOBJECTTYPE.VOT_AL)
            {
                m_IServerCtrl = new AccessLevelsCtrl();
                conf = new VirtualConfig();
            }
            if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)(rvo.Content) == VIRTOBJECTTYPE.VOT_SCRIPTS)
            {
                m_IServerCtrl = new ScriptsCtrl();
                conf = new VirtualConfig();
            }
            if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)(rvo.Content) == VIRTOBJECTTYPE.VOT_USERS)
            {
                m_IServerCtrl = new UsersCtrl();
                conf = new VirtualConfig();
            }
            if (rvo.Content is RubiconSrv.Data.TimeZone)
            {
                m_IServerCtrl = new TimeZoneCtrl();
                conf = rvo.Content as RubiconSrv.Data.TimeZone;
            }
            if (rvo.Content is AccessLevel)
            {
                m_IServerCtrl = new AccessLevelCtrl();
                (m_IServerCtrl as AccessLevelCtrl).Areas = Helper.GetAreasName(rvo.Parent.Parent);
                (m_IServerCtrl as AccessLevelCtrl).TimeZones = Helper.GetTimeZonesNames(rvo.Parent.Parent);
                conf = rvo.Content as AccessLevel;
            }
            if (rvo.Content is Script)
            {
                m_IServerCtrl = new ScriptCtrl();
                (m_IServerCtrl as ScriptCtrl).AreaList = Helper.GetAreasName(rvo.Parent.Parent);
                (m_IServerCtrl as ScriptCtrl).HardwareList = Helper.GetHardware(rvo.Parent.Parent);
                (m_IServerCtrl as ScriptCtrl).ScriptList = Helper.GetScriptNames(rvo.Parent.Parent);
                conf = rvo.Content as Script;
            }
            if (rvo.Content is ScriptLink)
            {
                m_IServerCtrl = new AnalogTCOCtrl();
                // Links are edited with the TCO editor. conf becomes null unless the content is
                // also a TCO, and then no editor is shown.
                conf = rvo.Content as TCO;
            }
            if (rvo.Content is AreaLink)
            {
                m_IServerCtrl = new AnalogTCOCtrl();
                conf = rvo.Content as TCO;
            }
            if (rvo.Content is UserDB)
            {
                m_IServerCtrl = new UserDBCtrl();               
                (m_IServerCtrl as UserDBCtrl).AccessLevels = Helper.GetAccessLevelsNames(rvo.Parent.Parent, true);
                (m_IServerCtrl as UserDBCtrl).CommonSettings = (from x in rvo.Parent.Parent.Children where x.Content is CommonSettings select x.Content as CommonSettings).First();
                (m_IServerCtrl as UserDBCtrl).WiegandList = Helper.GetWiegandList(rvo.Parent.Parent);
                (m_IServerCtrl as UserDBCtrl).TMList = Helper.GetTMList(rvo.Parent.Parent);
                (m_IServerCtrl as UserDBCtrl).CommonSettingsChanged += new OnChanged(MainWindow_CommonSettingsChanged);

                conf = rvo.Content as UserDB;
            }
            if (rvo.Content is KA2)
            {
                m_IServerCtrl = new KA2Ctrl();
                conf = rvo.Content as KA2;
            }
            else if (rvo.Content is KD2)
            {
                m_IServerCtrl = new KD2Ctrl();
                conf = rvo.Content as KD2;
            }
            else if (rvo.Content is SKIU01)
            {
                m_IServerCtrl = new SKIU01Ctrl();
                conf = rvo.Content as SKIU01;
            }
            else if (rvo.Content is SKIU06)
            {
                m_IServerCtrl = new SKIU06Ctrl();
                conf = rvo.Content as SKIU06;
            }
            else if (rvo.Content is SKIU02)
            {
                m_IServerCtrl = new SKIU02Ctrl();
                conf = rvo.Content as SKIU02;
            }
            else if (rvo.Content is BISR)
            {
                m_IServerCtrl = new BISRCtrl(); 
                conf = rvo.Content as BISR;
            }
            else if (rvo.Content is BIS01)
            {
                 m_IServerCtrl = new BIS01Ctrl(); 
                conf = rvo.Content as BIS01;
            }
            else if (rvo.Content is PPD)
            {
                 m_IServerCtrl = new PPD01Ctrl(); 
                conf = rvo.Content as PPD;
            }
            else if (rvo.Content is PU03)
            {
                 m_IServerCtrl = new PUO03Ctrl();
                 (m_IServerCtrl as PUO03Ctrl).AccessLevels = Helper.GetAccessLevelsNames(rvo.Parent.Parent, false);
                 (m_IServerCtrl as PUO03Ctrl).Users = Helper.GetUserNames(rvo.Parent.Parent);
                conf = rvo.Content as PU03;
            }
            else if (rvo.Content is PUO03r)
            {
                m_IServerCtrl = new PUO03rCtrl();
                (m_IServerCtrl as PUO03rCtrl).AccessLevels = Helper.GetAccessLevelsNames(rvo.Parent.Parent, false);
                (m_IServerCtrl as PUO03rCtrl).Users = Helper.GetUserNames(rvo.Parent.Parent);
                conf = rvo.Content as PUO03r;
            }
            else if (rvo.Content is SKSHS01)
            {
                 m_IServerCtrl = new SKSHS01Ctrl(); 
                conf = rvo.Content as SKSHS01;
            }
            else if (rvo.Content is SKSHS16)
            {
                m_IServerCtrl = new SKSHS16Ctrl(); 
                conf = rvo.Content as SKSHS16;
            }
            else if (rvo.Content is TI)
            {
                 m_IServerCtrl = new TICtrl();
                 (m_IServerCtrl as TICtrl).AccessLevels = Helper.GetAccessLevelsNames(rvo.Parent.Parent, false);
                conf = rvo.Content as TI;
            }
            else if (rvo.Content is IBP)
            {
                m_IServerCtrl = new IBPCtrl(); 
                conf = rvo.Content as IBP;
            }
            else if (rvo.Content is SKUP)
            {
                m_IServerCtrl = new SKUP01Ctrl(); 
                conf = rvo.Content as SKUP;
            }
            else if (rvo.Content is PPO)
            {
                m_IServerCtrl = new PPO01Ctrl(); 
                conf = rvo.Content as PPO;
            }
            else if (rvo.Content is RkLadoga)
            {
                // The radio-channel editor gets the other devices of the same type under the same
                // parent. Its binding buttons call the handlers below.
                List<RkLadoga> otherDeviceList = new List<RkLadoga>();
                foreach (RubiconVisualObject rvo1 in rvo.Parent.Children)
                {
                    if (rvo1.Content is RkLadoga && rvo.Content != rvo1.Content)
                    {
                        otherDeviceList.Add(rvo1.Content as RkLadoga);
                    }
                }

                m_IServerCtrl = new RkCtrl(otherDeviceList);
                (m_IServerCtrl as RkCtrl).StartBindClick += new RkCtrl.RkCtrlRoutedEventHandler(MainWindow_StartBindClick);
                (m_IServerCtrl as RkCtrl).StopBindClick += new RkCtrl.RkCtrlRoutedEventHandler(MainWindow_StopBindClick);
                (m_IServerCtrl as RkCtrl).RemoveDeviceClick += new RkCtrl.RkCtrlRoutedEventHandler(MainWindow_RemoveDeviceClick);
                (m_IServerCtrl as RkCtrl).ClearClick += new RkCtrl.RkCtrlRoutedEventHandler(MainWindow_ClearClick);

                conf = rvo.Content as RkLadoga;
            }
            else if (rvo.Content is Hardware)
            {
                m_IServerCtrl = new HardwareCtrl(false);
                conf = rvo.Content as Hardware;
            }
            if (rvo.Content is IPDeviceSettings)
            {
                m_IServerCtrl = new IpDeviceSettingsCtrl();
                conf = rvo.Content as IPDeviceSettings;
            }
            if (rvo.Content is UDPServerSettings)
            {
                m_IServerCtrl = new UdpServerSettingsCtrl();
                conf = rvo.Content as UDPServerSettings;
            }
            if (rvo.Content is IpHardware)
            {
                conf = rvo.Content as IpHardware;
                if (rvo.Content is IpPpk)
                {
                    m_IServerCtrl = new IpPpkCtrl();
                    // An IP control panel gets a serial-to-address map and area lists built from
                    // every loaded configuration, not only the owning one.
                    Dictionary<ushort, string> ips = Helper.GetPpkIps(rvo.Parent.Parent, _objects);
                    (m_IServerCtrl as IpPpkCtrl).PpkSerials = ips.Keys.ToList();
                    (m_IServerCtrl as IpPpkCtrl).PpkIps = ips;
                    (m_IServerCtrl as IpPpkCtrl).PpkAreas = Helper.GetPpkAreas(rvo.Parent.Parent, _objects);
                }
                else
                {
                    m_IServerCtrl = new IpHardwareCtrl();
                }
            }

            if (m_IServerCtrl != null && conf != null)
            {
                (m_IServerCtrl as UserControl).HorizontalAlignment = align;
                (m_IServerCtrl as UserControl).VerticalAlignment = verAlign;
                borderCtrl.Child = (m_IServerCtrl as UserControl);
                try
                {
                    // Devices and AISettings get the link of the configuration two levels up. The
                    // catch ignores failures, so the editor opens even when no link can be found.
                    if (conf is Hardware || conf is AISettings)
                    {
                        conf.Rubicon = ((rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;                        
                    }                    
                    else if (conf is WireSettingsMerge)
                    {
                        WireSettingsMerge wire = conf as WireSettingsMerge;
                        // A wire under a device is addressed by that device's complex ID, with the
                        // link three levels up. A wire directly under AISettings is addressed by
                        // an ID made from the configuration's serial number.
                        if (rvo.Parent.Content is Hardware)
                        {
                            conf.Rubicon = ((rvo.Parent.Parent.Parent.Content as RubiconConfig)).Rubicon;
                            wire.ComplexID = (rvo.Parent.Content as Hardware).ID.ComplexID;
                        }
                        else
                        {
                            conf.Rubicon = ((rvo.Parent.Parent.Content as RubiconConfig)).Rubicon;
                            wire.ComplexID = new RubiconSrv.Data.HardwareID((RubiconSrv.Data.HARDWARETYPE)(0x22), (ushort)(rvo.Parent.Parent.Content as RubiconConfig).SerialNumber).ComplexID;
                        }
                    }
                }
                catch (Exception)
                {
                    // не обязательно
                }
                // Init comes before Changed is subscribed. Any change notification raised while
                // the editor is being filled therefore does not mark the node as unsaved.
                m_IServerCtrl.Init(conf, false);
                
                m_IServerCtrl.Changed += new OnChanged(m_IServerCtrl_Changed);
            }
            else
            {
                m_IServerCtrl = null;
                borderCtrl.Child = null;
            }
        }

        /// <summary>
        /// Erases the selected radio-channel device through its configuration's link, reporting
        /// progress to the editor and finishing in BindingCompleted. Errors are thrown again to the
        /// caller.
        /// </summary>
        void MainWindow_ClearClick(object sender, RkCtrl.RkCtrlRoutedEventArgs e)
        {
            RkCtrl rkCtrl = sender as RkCtrl;
            if (rkCtrl == null) return;
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo == null)
                    return;

                if(!(rvo.Content is RkLadoga))
                    return;

                RubiconLink rubiconLink = (rvo.Parent.Parent.Content as RubiconConfig).Rubicon;
                e.Rk.AsyncErase(rubiconLink, new Action<int, string>(rkCtrl.BindProgress), BindingCompleted);

            }
            catch (Exception ex)
            {

                throw ex;
            }
            
        }


        /// <summary>
        /// Removes the device at e.DeviceAddress from the selected radio-channel device. It uses
        /// the same progress and completion path as erasing, and errors are thrown again.
        /// </summary>
        void MainWindow_RemoveDeviceClick(object sender, RkCtrl.RkCtrlRoutedEventArgs e)
        {
            RkCtrl rkCtrl = sender as RkCtrl;
            if (rkCtrl == null) return;
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo == null)
                    return;

                if(!(rvo.Content is RkLadoga))
                    return;

                RubiconLink rubiconLink = (rvo.Parent.Parent.Content as RubiconConfig).Rubicon;
                e.Rk.AsyncRemoveDevice(e.DeviceAddress, rubiconLink, new Action<int, string>(rkCtrl.BindProgress), BindingCompleted);                
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Stops binding at e.DeviceAddress. Instead of being thrown, any error is passed to the
        /// editor as a failed completion.
        /// </summary>
        void MainWindow_StopBindClick(object sender, RkCtrl.RkCtrlRoutedEventArgs e)
        {
            RkCtrl rkCtrl = sender as RkCtrl;
            if (rkCtrl == null) return;
            try
            {
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo == null)
                    return;

                if(!(rvo.Content is RkLadoga))
                    return;

                RubiconLink rubiconLink = (rvo.Parent.Parent.Content as RubiconConfig).Rubicon;
                e.Rk.AsyncStopBindDevice(e.DeviceAddress, rubiconLink);
            }
            catch (Exception ex)
            {
                rkCtrl.BindCompleted(false, ex.Message);
            }
        }

        /// <summary>
        /// Starts binding a device of e.DeviceType at e.DeviceAddress. e.DeviceType.Value throws
        /// when no type was chosen, and like any other error that ends up in the editor as a failed
        /// completion.
        /// </summary>
        void MainWindow_StartBindClick(object sender, RkCtrl.RkCtrlRoutedEventArgs e)
        {
            RkCtrl rkCtrl = sender as RkCtrl;
            if (rkCtrl == null) return;
            try
            {
                
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo == null)
                    return;
                
                if(!(rvo.Content is  RkLadoga))
                    return;
                
                RubiconLink rubiconLink = (rvo.Parent.Parent.Content as RubiconConfig).Rubicon;;
                e.Rk.AsyncStartBindDevice(e.DeviceAddress, e.DeviceType.Value, rubiconLink, new Action<int, string>(rkCtrl.BindProgress), BindingCompleted);
            }
            catch (Exception ex)
            {                
                rkCtrl.BindCompleted(false, ex.Message);
            }
        }

        /// <summary>
        /// Finishes a radio-channel operation. The editor is told the result and, on success,
        /// applies it. The selected node is then saved to disk and marked as written on the UI
        /// thread.
        /// </summary>
        private void BindingCompleted(bool state, string error)
        {
            RkCtrl rkCtrl = m_IServerCtrl as RkCtrl;
            if (rkCtrl != null)
            {
                rkCtrl.BindCompleted(state, error);
                if (state)
                    rkCtrl.Apply();
            }
            if (state)
            {
                this.Dispatcher.BeginInvoke(
                    new System.Action(
                        ()=>                        
                        {
                           
                            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                            if (rvo == null)
                                return;
                            RubiconLink.RubiconContent context=new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                            Helper.SaveObjectToDisk(rvo, rvo.Parent, rvo.Content, ref context, null);
                            rvo.State = RubiconVisualObject.OBJECTSTATE.OS_WRITED;
                        }
                        )
                );
            }
        }

        /// <summary>
        /// A user editor can change common settings, so the configuration's CommonSettings node is
        /// marked as unsaved. Any exception, such as a missing CommonSettings node, is ignored.
        /// </summary>
        void MainWindow_CommonSettingsChanged()
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;
            try
            {
                (from x in rvo.Parent.Parent.Children where x.Content is CommonSettings select x).First().State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                Helper.NewNotSaved();
            }
            catch { }
        }

        /// <summary>
        /// The configuration editor asks for its own node to be applied. The node comes from the
        /// editor's VisualObject, not from the current selection.
        /// </summary>
        private void RubiconCtrl_NeedApplyObject()
        {
            ApplyObject((m_IServerCtrl as RubiconCtrl).VisualObject);
        }

        /// <summary>
        /// Here sender is the list of status requests, not the control. The configuration is two
        /// levels up for a wire under AISettings, or three levels up for a wire under a KA2. Any
        /// other parent is ignored.
        /// </summary>
        void MainWindow_ButtonAddressWireStatusClick(object sender, EventArgs e)
        {
            if (sender is List<RubiconLink.RequestStruct>)
            {
                List<RubiconLink.RequestStruct> requests = sender as List<RubiconLink.RequestStruct>;
                RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
                if (rvo == null)
                    return;
                RubiconConfig conf = null;
                ulong sisId = 0;
                if (rvo.Parent.Content is AISettings)
                {
                    conf = (rvo.Parent.Parent.Content as RubiconConfig);
                    sisId = new RubiconSrv.Data.HardwareID((RubiconSrv.Data.HARDWARETYPE)(0x22), (ushort)conf.SerialNumber).ComplexID;
                }
                else if (rvo.Parent.Content is KA2)
                {
                    conf = (rvo.Parent.Parent.Parent.Content as RubiconConfig);
                    sisId = (rvo.Parent.Content as KA2).ID.ComplexID;
                }
                else
                    return;

                RubiconGetStatusWin win = new RubiconGetStatusWin();
                win.Init(conf, requests, 0);
                win.Show();
            }
        }

        /// <summary>
        /// Searches a wire for addressable units and merges the results into its serial list.
        /// Onboard wires are searched by the configuration's ID with ND 0. KA2 wires use the KA2's
        /// serial number and FileID.
        /// </summary>
        void MainWindow_ButtonFindClick(object sender, EventArgs e)
        {
            FindElement el = new FindElement();
            el.Wire = (sender as WireSettingsMergeCtrl).LineNumber;
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null)
                return;
            RubiconConfig conf = null;

            if (rvo.Parent.Content is AISettings)
            {
                conf = (rvo.Parent.Parent.Content as RubiconConfig);
                el.HID = new RubiconSrv.Data.HardwareID((RubiconSrv.Data.HARDWARETYPE)(0x22), (ushort)conf.SerialNumber);
                el.ND = 0;
            }
            else if (rvo.Parent.Content is KA2)
            {
                conf = (rvo.Parent.Parent.Parent.Content as RubiconConfig);
                el.HID = new RubiconSrv.Data.HardwareID((RubiconSrv.Data.HARDWARETYPE)(0x24), (ushort)(rvo.Parent.Content as KA2).SerialNumber);
                el.ND = (rvo.Parent.Content as KA2).FileID;
            }
            else
                return;

            WireSettingsMerge wire = (sender as WireSettingsMergeCtrl).CurrentWireSettingsMerge;

            List<RubiconSrv.Data.WireSettings.SNElement> sis = wire.WireSettingsLocal.SerialNumbers;
            RubiconFindSerialsWin win = new RubiconFindSerialsWin();
            
            bool ret= win.Init(conf, el, sis);
            if (!ret) return;

            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Owner = Application.Current.MainWindow;
            bool? res = win.ShowDialog();
            // When the dialog ends without success and reports an exception text, the error is
            // shown and nothing is merged.
            if (!res.HasValue || res.Value == false)
            {
                if (!String.IsNullOrEmpty(win.Exception))
                {
                    MessageBox.Show(Application.Current.MainWindow, win.Exception, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            if (res.Value == false)
                return;


            // A found unit that matches an existing entry by serial number and type updates that
            // entry's address. A unit with no match is appended. The editor then redraws the list.
            foreach (SNIDElement xId in win.FindEl.AUs)
            {
                bool mark = false;
                foreach (RubiconSrv.Data.WireSettings.SNElement s in sis)
                {
                    if (xId.SN == s.SerialNumber && s.Type == RubiconSrv.Data.WireSettings.getSisType(xId.snid.SerialNumber))
                    {
                        mark = true;
                        s.Address = RubiconSrv.Data.TCO.addrGetAddress(xId.snid.ID);
                    }
                }
                if (!mark)
                {
                    sis.Add(new RubiconSrv.Data.WireSettings.SNElement() { Address = RubiconSrv.Data.TCO.addrGetAddress(xId.snid.ID), Type = RubiconSrv.Data.WireSettings.getSisType(xId.snid.SerialNumber), SerialNumber = xId.SN });
                }
            }
            (sender as WireSettingsMergeCtrl).RefreshWireSettings();

        }

        
        /// <summary>
        /// Copies the display name from the content after an edit. Configurations, areas, access
        /// levels, time zones and users use Name. TCOs, scripts and devices use ToString. Other
        /// node kinds keep their current name.
        /// </summary>
        static void RefreshName(RubiconVisualObject rvo)
        {
            if (rvo.Content is RubiconConfig)
                rvo.Name = (rvo.Content as RubiconConfig).Name;
            else if (rvo.Content is Area)
                rvo.Name = (rvo.Content as Area).Name;
            else if (rvo.Content is TCO)
                rvo.Name = (rvo.Content as TCO).ToString();
            else if (rvo.Content is AccessLevel)
                rvo.Name = (rvo.Content as AccessLevel).Name;
            else if (rvo.Content is Script)
                rvo.Name = (rvo.Content as Script).ToString();
            else if (rvo.Content is RubiconSrv.Data.TimeZone)
                rvo.Name = (rvo.Content as RubiconSrv.Data.TimeZone).Name;
            else if (rvo.Content is UserDB)
                rvo.Name = (rvo.Content as UserDB).Name;
            else if (rvo.Content is Hardware)
                rvo.Name = (rvo.Content as Hardware).ToString();
            else if (rvo.Content is IpHardware)
                rvo.Name = (rvo.Content as IpHardware).ToString();
        }

        /// <summary>
        /// Marks the selection as unsaved after an editor change. TCO edits and wire edits under a
        /// device mark the parent, which holds their state. Configuration roots are skipped here,
        /// since their editor applies through NeedApplyObject.
        /// </summary>
        void m_IServerCtrl_Changed()
        {
            RubiconVisualObject rvo = tv_Objects.SelectedItem as RubiconVisualObject;
            if (rvo == null || rvo.Content is RubiconConfig)
                return;
            if (rvo.Content is TCO)
            {
                rvo.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
            }
            else if (rvo.Content is WireSettingsMerge && rvo.Parent.Content is Hardware)
            {
                rvo.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
            }
            else
            {
                rvo.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;                
            }
            Helper.NewNotSaved();
        }

        /// <summary>
        /// Lists the machine's serial ports at 9600 baud, with the list index as ID. The port
        /// number is parsed from everything after the first three characters, so "COM7" gives 7. A
        /// name in another form makes int.Parse throw.
        /// </summary>
        List<RubiconServerCtrls.RubiconConfigCtrl.ComElement> GetRS232List()
        {
            List<RubiconServerCtrls.RubiconConfigCtrl.ComElement> list = new List<RubiconServerCtrls.RubiconConfigCtrl.ComElement>();
            string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
            for (int i = 0; i < portNames.Length; i++)
            {
                list.Add(new RubiconServerCtrls.RubiconConfigCtrl.ComElement() { BoudRate = 9600, ID = (ulong)i, Port = int.Parse(portNames[i].Substring(3)) });
            }
            return list;
        }

        /// <summary>
        /// Returns true only when the user cancels. Yes saves everything through the Save command
        /// with "all" and returns false. No discards the pending edits and returns false. With
        /// nothing to save, no dialog is shown.
        /// </summary>
        public bool CancelSaveAll()
        {
            List<string> list = Helper.IsNeedSaved(_objects);

            if (list.Count > 0)
            {
                WindowToSave w = new WindowToSave();
                w.Owner = this;
                w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                w.Title = this.Title;

                switch (w.ShowDialog(list))
                {
                    case MessageBoxResult.Cancel:
                        return true;

                    case MessageBoxResult.No:
                        return false;
                    case MessageBoxResult.Yes:
                        ApplicationCommands.Save.Execute("all", this);
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Closing is cancelled exactly when the save prompt is cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = CancelSaveAll();
        }
        #endregion

        /// <summary>
        /// Pressing Enter inside the editor applies it to the selected node at once, without
        /// waiting for the selection to change.
        /// </summary>
        private void borderCtrl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyObject(tv_Objects.SelectedItem as RubiconVisualObject);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutBox dlg = new AboutBox();
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Opens the first PDF that Directory.GetFiles returns from the documentation folder next
        /// to the executable. The same message is shown when the folder is missing and when it
        /// holds no PDF.
        /// </summary>
        private void HelpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string strExeFilePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            string strWorkPath = Path.GetDirectoryName(strExeFilePath);

            string strPatch = Path.Combine(strWorkPath, Properties.Resources.DocumentationCatalog);

            if (!Directory.Exists(strPatch))
            {
                MessageBox.Show(this, Properties.Resources.DocumentationNotFound, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            string[] fileList = Directory.GetFiles(strPatch, "*.pdf");
            if (fileList == null || fileList.Length == 0)
            {
                MessageBox.Show(this, Properties.Resources.DocumentationNotFound, Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileList[0]) { UseShellExecute = true });
        }

        #region link events

        internal void RefreshCommands()
        {
            // вызывается из потока связи: обновление команд в потоке окна
            Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>
        /// Called from the link with new log events for the configuration whose link ID is id. The
        /// events are inserted at the top of the log on the UI thread, so the last event of a batch
        /// ends up first. While a user editor is open, the first event from its current reader is
        /// turned into a read code or an error message, and OnReadCode receives it. All exceptions
        /// are ignored.
        /// </summary>
        internal void NewEvents(ulong id, LogEvent[] evt)
        {
            try
            {
                _Window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    for (int i = 0; i < evt.Length; ++i)
                    {
                        // The source ID for each event is a HardwareID made from the fixed type
                        // value and id truncated to ushort.
                        ulong id1 = new HardwareID((HARDWARETYPE)(0x22), (ushort)id).ComplexID;
                        _events.Insert(0, new RubiconEventObject(evt[i], RubiconVisualObject.AllUsersNames, RubiconVisualObject.AllDevicesNames, id1));
                    }
                }));
                if (m_IServerCtrl is RubiconServerCtrls.UserDBCtrl)
                {
                    RubiconServerCtrls.UserDBCtrl ctrl = m_IServerCtrl as RubiconServerCtrls.UserDBCtrl;
                    if (ctrl == null)
                        return;
                    RubiconVisualObject area = _objects.Where(x => (x.Content as RubiconConfig).Rubicon.ID == id).FirstOrDefault();
                    if (area == null)
                        return;
                    RubiconVisualObject usersNode=(from x in area.Children where x.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)(x.Content) == VIRTOBJECTTYPE.VOT_USERS select x).First();
                    for (int i = 0; i < evt.Length; ++i)
                    {
                        LogEvent le = evt[i];
                        ulong snidSrc = 0;
                        string error=string.Empty;
                        RubiconSrv.Data.KD2.KD2_AP.READERINTERFACE ifc=RubiconSrv.Data.KD2.KD2_AP.READERINTERFACE.TOUCHMEMORY;
                        // Only events from the reader that the user editor is waiting on are
                        // considered, and the first matching event ends the scan.
                        if (le.snidSrc.ID == ctrl.CurrentReader.ID && le.snidSrc.SerialNumber == ctrl.CurrentReader.SerialNumber)
                        {
                            byte[] wiegadData = new byte[8];
                            Array.Copy(le.AdditionParams, 0, wiegadData, 0, (wiegadData.Length <= le.AdditionParams.Length) ? wiegadData.Length : le.AdditionParams.Length);
                            string uwl;
                            switch(le.Command)
                            {
                                case RubiconSrv.Data.CMDCODE.ACCODE_IBUTTON_READ:
                                    ifc = RubiconSrv.Data.KD2.KD2_AP.READERINTERFACE.TOUCHMEMORY;
                                    snidSrc = le.GetIButtonFromAdditional(out uwl);
                                    break;
                                case RubiconSrv.Data.CMDCODE.ACCODE_WIEGAND26_READ:
                                    ifc = RubiconSrv.Data.KD2.KD2_AP.READERINTERFACE.WIEGAND26;
                                    snidSrc = le.GetWiegandFromAdditional(out uwl);
                                    break;
                                case RubiconSrv.Data.CMDCODE.ACCODE_WIEGAND44_READ:
                                    ifc = RubiconSrv.Data.KD2.KD2_AP.READERINTERFACE.WIEGAND34;
                                    snidSrc = le.GetWiegandFromAdditional(out uwl);
                                    break;
                                default:
                                    // For any other command, status changes and user numbers
                                    // outside 1..0xFFFE are skipped. Otherwise the matching user
                                    // is looked up and described in the error.
                                    if (le.Command == RubiconSrv.Data.CMDCODE.CMDCODE_STATUS_CHANGED || le.UserNum <= 0x00 || le.UserNum >= 0xFFFF)
                                        continue;
                                    else 
                                    {
                                        UserDB foundUser = null;
                                        foreach (RubiconVisualObject rvoUser in usersNode.Children)
                                        {
                                            if ((rvoUser.Content as UserDB).Number == le.UserNum)
                                            {
                                                foundUser = rvoUser.Content as UserDB;
                                                break;
                                            }
                                        }
                                        error = GetUserError(error, foundUser);
                                    }
                                    break;
                            }
                            ctrl.OnReadCode(ifc, snidSrc, error);
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finds the configuration root whose SerialNumber equals id, copies the statuses into a
        /// list, and posts them to Helper.ShowConfigurationStatuses on the UI thread. Only the
        /// first match is used, and exceptions are ignored.
        /// </summary>
        internal void NewStatuses(ulong id, RubiconSrv.Data.RequestedStatus[] statuses)
        {
            try
            {
                foreach (RubiconVisualObject rvo in _objects)
                {
                    if (rvo.Content is RubiconConfig)
                    {
                        RubiconConfig x = (RubiconConfig)(rvo.Content);
                        if (x.SerialNumber == id)
                        {
                            List<RubiconSrv.Data.RequestedStatus> reqlist = new List<RubiconSrv.Data.RequestedStatus>();
                            foreach (RubiconSrv.Data.RequestedStatus status in statuses)
                            {
                                reqlist.Add(status);
                            }
                            _Window.Dispatcher.BeginInvoke(new Action(() => { Helper.ShowConfigurationStatuses(rvo, reqlist); }));
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Same as NewStatuses, but for the V4 status format, which goes to
        /// ShowConfigurationStatusesV4.
        /// </summary>
        internal void NewStatusesV4(ulong id, RubiconSrv.Data.RequestedStatusV4[] statuses)
        {
            try
            {
                foreach (RubiconVisualObject rvo in _objects)
                {
                    if (rvo.Content is RubiconConfig)
                    {
                        RubiconConfig x = (RubiconConfig)(rvo.Content);
                        if (x.SerialNumber == id)
                        {
                            List<RubiconSrv.Data.RequestedStatusV4> reqlist = new List<RubiconSrv.Data.RequestedStatusV4>();
                            foreach (RubiconSrv.Data.RequestedStatusV4 status in statuses)
                            {
                                reqlist.Add(status);
                            }
                            _Window.Dispatcher.BeginInvoke(new Action(() => { Helper.ShowConfigurationStatusesV4(rvo, reqlist); }));
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Returns a message built from the user's name and number. The incoming error text is
        /// replaced, not appended to.
        /// </summary>
        private static string GetUserError(string error, UserDB user)
        {
                error = string.Format("Ошибка чтения кода! Идентификатор уже привязан к пользователю {1}: '{0}'.", user.Name, user.Number);
            return error;
        }
        #endregion

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            
        }

        #region Copy & Paste
        /// <summary>
        /// Decides during dragging whether dest may take source. An area may drop on another area
        /// of the same configuration. A wire may drop on any other wire. A device may move between
        /// two different RS485 lines, or between two different RS485Settings nodes. A node can
        /// never be dropped on itself.
        /// </summary>
        bool CheckDropTarget(RubiconVisualObject source, RubiconVisualObject dest)
        {
            if (dest != null && source!=null)
            {
                if (source == dest) 
                    return false;
                if (source.Content is Area && dest.Content is Area && source.Parent.Parent == dest.Parent.Parent)
                {
                    ushort sourceVersion = (source.Content as Area).Version;
                    ushort destVersion = (dest.Content as Area).Version;
                        return true;
                }
                else if (source.Content is WireSettingsMerge && dest.Content is WireSettingsMerge)
                {
                    return true;
                }
                else if (source.Content is Hardware) // перенести устройство из рс в рсдью или из рс в рс
                {
                    if (dest.Content is RS485Line && source.Parent.Content is RS485Line && source.Parent != dest)
                    {
                        return true;
                    }
                    if (dest.Content is RS485Settings && source.Parent.Content is RS485Settings && source.Parent != dest)
                        return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Walks up at most six visual parents from the element under the pointer. It returns the
        /// data of the first TreeViewItem if that data is a node, and null otherwise.
        /// </summary>
        private RubiconVisualObject GetNearestContainer(UIElement el)
        {
            if (el != null)
            {
                int count = 0;
                // Walk up the element tree to the nearest tree view item.
                UIElement tmp = VisualTreeHelper.GetParent(el) as UIElement;
                for (; tmp != null; tmp = VisualTreeHelper.GetParent(tmp) as UIElement)
                {
                    count++;
                    if (tmp is TreeViewItem)
                    {
                        TreeViewItem item = (tmp as TreeViewItem);
                        if (item.DataContext is RubiconVisualObject)
                        {
                            return item.DataContext as RubiconVisualObject;
                        }
                        else
                            return null;
                    }
                    if (count > 5)
                        break;
                }
                return null;
            }
            return null;

        }

        /// <summary>
        /// Performs a drop that has been confirmed. A wire copy clones the source's settings bytes
        /// into a new object and marks it as unsaved. A device dropped on a line is copied with a
        /// fresh FileID when the line belongs to another configuration, or moved when it is in the
        /// same one. A device dropped on RS485Settings is copied only across configurations.
        /// </summary>
        private void CopyItem(RubiconVisualObject source, RubiconVisualObject dest)
        {
            if (dest != null && source != null)
            {
                if (source == dest)
                    return;
                if (source.Content is Area && dest.Content is Area)
                {
                    ushort sourceVersion = (source.Content as Area).Version;
                    ushort destVersion = (dest.Content as Area).Version;
                }
                else if (source.Content is WireSettingsMerge && dest.Content is WireSettingsMerge)
                {
                    if (MessageBox.Show("Вы уверены, что хотите заменить конфигурацию " + dest.Parent.Name + " \\ " + dest.Name + " на конфигурацию " + source.Parent.Name + " \\ " + source.Name + "?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        return;

                    WireSettingsMerge merge=source.Content as WireSettingsMerge;
                    // The bytes are copied so the destination does not share the source's buffer,
                    // and later edits to one wire do not affect the other.
                    byte[] data = new byte[merge.WireSettingsLocal.Data.Length];
                    Array.Copy(merge.WireSettingsLocal.Data, 0, data, 0, data.Length);
                    dest.Content = new WireSettingsMerge(new WireSettings(data), null);
                    if (dest.Parent.Content is Hardware)
                        dest.Parent.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                    else
                        dest.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                    Helper.NewNotSaved();
                }
                else if (source.Content is Hardware)
                {
                    Hardware sourceHard = source.Content as Hardware;
                    if (dest.Content is RS485Line)   // перетащить рсдью или рс на линию рс
                    {
                        // mark is true when the destination belongs to a different configuration
                        // than the source's line, and only then is a copy made.
                        bool mark = !(dest.Parent == source.Parent.Parent);
                        if (sourceHard.WithoutSnid)
                        {
                            if (mark)
                            {
                                if (MessageBox.Show("Вы уверены, что хотите скопировать " + source.Name + " в " + dest.Parent.Name + " \\ " + dest.Name + "?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    return;
                                Hardware copyHard = Hardware.DoubleObject(sourceHard);
                                copyHard.Line = (dest.Content as RS485Line).Line;
                                // The copy gets a free FileID from the destination configuration,
                                // so it cannot collide with a file already there.
                                copyHard.FileID = Helper.FindEmptyHardFileID(dest.Parent);
                                if (copyHard != null)
                                {
                                    RubiconLink.RubiconContent cont = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                                    cont.NDevices = new List<Hardware>();
                                    cont.NDevices.Add(copyHard);
                                    Helper.AddVisObjects(cont, dest, false, RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED);
                                    Helper.NewNotSaved();
                                }
                            }
                            else
                            {
                                if (MessageBox.Show("Вы уверены, что хотите переместить " + source.Name + " на линию " + dest.Name + "?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    return;
                                // Within one configuration the node is moved: it is detached,
                                // re-parented, given the new line number, and marked as unsaved so
                                // Save writes it.
                                source.State = RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED;
                                source.Parent.Children.Remove(source);
                                dest.Children.Add(source);
                                sourceHard.Line = (dest.Content as RS485Line).Line;
                                source.Parent = dest;
                                Helper.NewNotSaved();
                            }
                            dest.IsExpanded = true;
                        }
                    }
                    if (dest.Content is RS485Settings)   // перетащить обычный кд2 из рсдью на рс
                    {
                        bool mark = !(dest.Parent == source.Parent.Parent);
                        if (!sourceHard.WithoutSnid)
                        {
                            if (mark)
                            {
                                if (MessageBox.Show("Вы уверены, что хотите скопировать " + source.Name + " в " + dest.Parent.Name + " \\ " + dest.Name + "?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    return;
                                Hardware copyHard = Hardware.DoubleObject(sourceHard);
                                // A copy into RS485Settings gets Line -1 and a fresh FileID, and
                                // is added to that object's Devices list before the tree is
                                // updated.
                                copyHard.Line = -1;
                                copyHard.FileID = Helper.FindEmptyHardFileID(dest.Parent);
                                if (copyHard != null)
                                {
                                    RubiconLink.RubiconContent cont = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                                    cont.RS485Settings = dest.Content as RS485Settings;
                                    cont.RS485Settings.Devices.Add(copyHard);
                                    Helper.AddVisObjects(cont, dest, false, RubiconVisualObject.OBJECTSTATE.OS_NOTSAVED);
                                    Helper.NewNotSaved();
                                    dest.IsExpanded = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A drag starts once the left button is held and the pointer has moved more than 10 pixels
        /// on either axis since the press. Only devices and wires can be dragged. DoDragDrop blocks
        /// until the drop finishes, and the copy runs after it returns.
        /// </summary>
        private void tv_Objects_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentPosition = e.GetPosition(tv_Objects);
                    if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 10.0) ||
                        (Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 10.0))
                    {
                        draggedItem = (RubiconVisualObject)tv_Objects.SelectedItem;
                        if (draggedItem != null)
                        {
                            if (draggedItem.Content is Hardware || draggedItem.Content is WireSettingsMerge)
                            {
                                DragDropEffects finalDropEffect = DragDrop.DoDragDrop(tv_Objects,
                                                     tv_Objects.SelectedValue,
                                                     DragDropEffects.Move);
                                // The copy runs only when Drop reported Move and recorded a
                                // target, so any confirmation dialogs appear after the drag loop
                                // has ended.
                                if ((finalDropEffect == DragDropEffects.Move) && (_target != null))
                                {
                                    CopyItem(draggedItem, _target);
                                    _target = null;
                                    draggedItem = null;
                                }
                            }
                            else
                                draggedItem = null;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, er.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Past the threshold, the cursor shows Move only over a valid target according to
        /// CheckDropTarget. Marking the event handled stops the tree from applying its own drag
        /// effects.
        /// </summary>
        private void tv_Objects_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                Point currentPosition = e.GetPosition(tv_Objects);
                if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 10.0) ||
                    (Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 10.0))
                {
                    RubiconVisualObject target = GetNearestContainer(e.OriginalSource as UIElement);
                    if (CheckDropTarget(draggedItem, target))
                        e.Effects = DragDropEffects.Move;
                    else
                        e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
            catch (Exception er)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, er.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Only records the target and reports Move. The actual work happens in
        /// tv_Objects_MouseMove once DoDragDrop returns.
        /// </summary>
        private void tv_Objects_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                RubiconVisualObject target = GetNearestContainer(e.OriginalSource as UIElement);
                if (target != null && draggedItem != null)
                {
                    _target = target;
                    e.Effects = DragDropEffects.Move;
                }
            }
            catch (Exception er)
            {
                System.Windows.MessageBox.Show(Application.Current.MainWindow, er.Message, "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }        
        #endregion
    }
}
