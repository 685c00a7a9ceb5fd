/*
 * Holds one node of the configuration tree: a configuration object with its name, state, icon,
 * hint and visibility, raising PropertyChanged for bindings. Setting Name also records the node's
 * name in static dictionaries used to label event-log entries, keyed by the owning device's serial
 * number found at the tree root. The file property maps the content type to a configuration
 * request and asks RubiconLink for the matching file. CompareConfiguration walks the tree of the
 * device whose serial matches a configuration read from the device and marks areas, access levels
 * and users as written or saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using RubiconCfg.Properties;
using RubiconSrv.Data;
using RubiconSrv.Links;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconCfg
{
    /// <summary>
    /// Узел дерева конфигурации: объект конфигурации (Content), его состояние, значок, подсказка и видимость
    /// </summary>
    public class RubiconVisualObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Состояние объекта: записан в прибор, сохранен на диск, изменен и не сохранен
        /// </summary>
        public enum OBJECTSTATE { OS_WRITED, OS_SAVED, OS_NOTSAVED }

        /// <summary>Главное окно (владелец сообщений)</summary>
        public static Window m_ParentWindow;

        /// <summary>Имена пользователей для журнала событий: ключ (номер пользователя &lt;&lt; 32) | ид. прибора</summary>
        public static Dictionary<ulong, string> AllUsersNames = new Dictionary<ulong, string>();

        /// <summary>Имена областей, ТКО и устройств для журнала событий: ключ (ID &lt;&lt; 48) | SNID.SerialNumber или (ID &lt;&lt; 48) | (ND &lt;&lt; 32) | ид. прибора</summary>
        public static Dictionary<ulong, string> AllDevicesNames = new Dictionary<ulong, string>();

        string m_Name;
        string m_ImgUri;
        string m_Hint;
        string m_StatusString;
        /// <summary>
        /// New nodes start in the written state; CompareObjects only moves them between written and
        /// saved.
        /// </summary>
        OBJECTSTATE m_State = OBJECTSTATE.OS_WRITED;
        bool m_IsExpanded;
        bool m_IsSelected;
        Visibility m_Visible = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Children, Parent and Content are set before Name because the Name setter walks to the
        /// root and reads Content to register the name.
        /// </summary>
        public RubiconVisualObject(string name, object content, RubiconVisualObject parent, bool packetWriteConfig = false)
        {
            Children = new ObservableCollection<RubiconVisualObject>();
            Parent = parent;
            Content = content;
            bPacketWriteConfig = packetWriteConfig;
            Name = name;
        }

        /// <summary>
        /// The name defaults to the content's text, or an empty string when there is no content.
        /// </summary>
        public RubiconVisualObject(RubiconVisualObject parent, object content)
            : this(content != null ? content.ToString() : "", content, parent)
        {
        }

        public ObservableCollection<RubiconVisualObject> Children { get; private set; }

        public RubiconVisualObject Parent { get; set; }

        public object Content { get; set; }

        public object Custom
        {
            get { return Content; }
        }

        /// <summary>Пакетная загрузка конфигурации (разрешает сравнение)</summary>
        public bool bPacketWriteConfig { get; private set; }

        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                // Each assignment writes again under keys derived from the content and root, so a
                // rename replaces the earlier entry for the same keys.
                AddToNameDictonaries();
                OnPropertyChanged("Name");
            }
        }

        /// <summary>Путь от корня дерева</summary>
        public string FullName
        {
            // Example: root "PPK", child "Areas" and this node "Area 1" give "PPK \ Areas \ Area
            // 1".
            get { return Parent == null ? Name : Parent.FullName + " \\ " + Name; }
        }

        public OBJECTSTATE State
        {
            get { return m_State; }
            set { m_State = value; OnPropertyChanged("State"); }
        }

        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set { m_IsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public Visibility Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; OnPropertyChanged("Visible"); }
        }

        public string Hint
        {
            // An empty hint is returned as null, so bindings get no value instead of an empty
            // string.
            get { return String.IsNullOrEmpty(m_Hint) ? null : m_Hint; }
            set { m_Hint = value; OnPropertyChanged("Hint"); }
        }

        public string StatusString
        {
            get { return m_StatusString; }
            set { m_StatusString = value; OnPropertyChanged("StatusString"); }
        }

        /// <summary>Значок узла: значок статуса или значок типа объекта</summary>
        public string ImgUri
        {
            get { return "pack://application:,,,/" + (m_ImgUri ?? DefaultImageUri).Replace('\\', '/'); }
        }

        string DefaultImageUri
        {
            get
            {
                // The device icon depends on the live connection state, which is read only when
                // the property is read, so a connection change needs ChangeProperty("ImgUri") to
                // show.
                if (Content is RubiconConfig)
                    return ((Content as RubiconConfig).Rubicon != null && (Content as RubiconConfig).Rubicon.Connected) ? "Images\\PpkConnected.png" : "Images\\PpkDisconnected.png";
                // Checks run in order and the first matching type wins; unknown content gets the
                // folder icon.
                if (Content is Area) return "Images\\Area.png";
                if (Content is AreaLink) return "Images\\AreaLink.png";
                if (Content is ScriptLink) return "Images\\ScriptLink.png";
                if (Content is TCO) return "Images\\Tco.png";
                if (Content is Hardware || Content is IpHardware) return "Images\\Device.png";
                if (Content is WireSettingsMerge) return "Images\\AddressWire.png";
                if (Content is UserDB) return "Images\\User.png";
                if (Content is AccessLevel) return "Images\\AccessLevel.png";
                if (Content is TimeZone) return "Images\\TimeZone.png";
                if (Content is Script) return "Images\\Script.png";
                return "Images\\Folder.png";
            }
        }

        public void SetNewImageUri(string relPath)
        {
            // A null path restores the content-based default icon.
            m_ImgUri = relPath;
            OnPropertyChanged("ImgUri");
        }

        public void ResetImageUri()
        {
            SetNewImageUri(null);
        }

        public void ChangeContent(object content)
        {
            // Unlike the Content setter, this also notifies bindings.
            Content = content;
            OnPropertyChanged("Content");
        }

        public void ChangeProperty(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>Файл конфигурации, который хранит объект узла</summary>
        public IFilepackable file
        {
            get
            {
                // rc receives only the part of the configuration this node holds, and req selects
                // which file to build from it.
                RubiconLink.RubiconContent rc = new RubiconLink.RubiconContent((RubiconLink.FirmwareVersion.HW_BASE_VERSION)(-1));
                RubiconLink.CONFIGURATIONREQUEST req;
                ulong prm = 0;
                if (Content is Area)
                    return new AreaFile(Content as Area, Helper.GetTCOs(this));
                if (Content is Hardware)
                {
                    IFilepackable hw = RubiconLink.GetHardwareFile(Content as Hardware);
                    // A nonzero FileID on the hardware overrides the one RubiconLink assigned.
                    if (hw != null && (Content as Hardware).FileID != 0)
                        hw.FileID = (FILEIDS)(Content as Hardware).FileID;
                    return hw;
                }
                if (Content is CommonSettings) { rc.CommonSettings = Content as CommonSettings; req = RubiconLink.CONFIGURATIONREQUEST.COM_SETTINGS; }
                else if (Content is PeripheryConf) { rc.PeripheryConf = Content as PeripheryConf; req = RubiconLink.CONFIGURATIONREQUEST.PERIPHERYCONF; }
                else if (Content is AISettings) { rc.AISettings = Content as AISettings; req = RubiconLink.CONFIGURATIONREQUEST.AISETTINGS; }
                else if (Content is WireSettingsMerge && Parent != null && Parent.Content is AISettings)
                {
                    // The line number comes from the node name: a name containing Resources.Wire1
                    // gives 1, any other gives 2. Both line slots get the same settings, so
                    // whichever one prm selects is filled.
                    prm = Name.IndexOf(Resources.Wire1) >= 0 ? 1UL : 2UL;
                    rc.WireSettings1 = rc.WireSettings2 = (Content as WireSettingsMerge).WireSettingsLocal;
                    req = RubiconLink.CONFIGURATIONREQUEST.WIRESETTINGS_V2;
                }
                else if (Content is RS485Settings) { rc.RS485Settings = Content as RS485Settings; req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS; }
                else if (Content is RS485Line) { rc.RS485Lines = new List<RS485Line> { Content as RS485Line }; req = (RubiconLink.CONFIGURATIONREQUEST)((int)RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS + (Content as RS485Line).Line); }
                else if (Content is RS232Settings) { rc.RS232Settings = Content as RS232Settings; req = RubiconLink.CONFIGURATIONREQUEST.RS232_SETTINGS; }
                else if (Content is IPDeviceSettings) { rc.IPDeviceSettings = Content as IPDeviceSettings; req = RubiconLink.CONFIGURATIONREQUEST.IPSETTINGS; }
                else if (Content is IpHardware) { rc.IpDevices = new List<IpHardware> { Content as IpHardware }; req = RubiconLink.CONFIGURATIONREQUEST.IP_DEVICES; }
                else if (Content is UDPServerSettings) { rc.UdpSettings = Content as UDPServerSettings; req = RubiconLink.CONFIGURATIONREQUEST.UDPSETTINGS; }
                else if (Content is SMSCommands) { rc.SMSCommands = Content as SMSCommands; req = RubiconLink.CONFIGURATIONREQUEST.SMS; }
                else if (Content is Calendar) { rc.Calendar = Content as Calendar; req = RubiconLink.CONFIGURATIONREQUEST.CALENDAR; }
                else if (Content is TimeZone) { rc.ListofTimeZone = new List<TimeZone> { Content as TimeZone }; req = RubiconLink.CONFIGURATIONREQUEST.TIMEZONE; }
                else if (Content is AccessLevel) { rc.ListofAccLevels = new List<AccessLevel> { Content as AccessLevel }; req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS; }
                else if (Content is Script) { rc.ListofScripts = new List<Script> { Content as Script }; req = RubiconLink.CONFIGURATIONREQUEST.SCRIPTS; }
                else
                    return null;
                List<IFilepackable> files = RubiconLink.GetConfigurationFiles(req, prm, rc);
                // When several files are produced, the last one is taken; an empty list gives
                // null.
                return files.Count > 0 ? files[files.Count - 1] : null;
            }
        }

        public bool isFilepackable()
        {
            // Builds the whole file on each call just to test for null.
            return file != null;
        }

        public override string ToString()
        {
            return Name;
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Имя узла виртуальной области</summary>
        public static string ConvertVirtObjTypeToString(VIRTOBJECTTYPE type)
        {
            switch (type)
            {
                case VIRTOBJECTTYPE.VOT_AREAS: return Resources.Areas;
                case VIRTOBJECTTYPE.VOT_AI: return "Шлейфы";
                case VIRTOBJECTTYPE.VOT_RS485: return "Порт RS485";
                case VIRTOBJECTTYPE.VOT_DISPLAY: return "Дисплеи и клавиатура";
                case VIRTOBJECTTYPE.VOT_WIRE1: return Resources.Wire1;
                case VIRTOBJECTTYPE.VOT_WIRE2: return Resources.Wire2;
                case VIRTOBJECTTYPE.VOT_CALENDAR: return "Календарь";
                case VIRTOBJECTTYPE.VOT_AL: return "Уровни доступа";
                case VIRTOBJECTTYPE.VOT_USERS: return "Пользователи";
                case VIRTOBJECTTYPE.VOT_RS232: return "Порт RS232";
                case VIRTOBJECTTYPE.VOT_ETHERNET: return "Ethernet";
                case VIRTOBJECTTYPE.VOT_SCRIPTS: return "Сценарии";
                case VIRTOBJECTTYPE.VOT_SMS: return "SMS";
                case VIRTOBJECTTYPE.VOT_PERIPHERY: return "Периферийные устройства";
                case VIRTOBJECTTYPE.VOT_UDP: return "UDP";
                case VIRTOBJECTTYPE.VOT_RS485_1: return "Линия RS485-1";
                case VIRTOBJECTTYPE.VOT_RS485_2: return "Линия RS485-2";
                case VIRTOBJECTTYPE.VOT_RS485_3: return "Линия RS485-3";
            }
            // Types not listed fall back to the enum member's name.
            return type.ToString();
        }

        #region Имена для журнала событий

        public static void ResetNameDictonaries()
        {
            // New instances replace the old ones, so code holding the previous dictionaries keeps
            // their contents.
            AllUsersNames = new Dictionary<ulong, string>();
            AllDevicesNames = new Dictionary<ulong, string>();
        }

        void AddToNameDictonaries()
        {
            RubiconVisualObject ppk = this;
            // Only nodes whose root holds a RubiconConfig are registered, and only once they have
            // a name.
            while (ppk.Parent != null)
                ppk = ppk.Parent;
            RubiconConfig cfg = ppk.Content as RubiconConfig;
            if (cfg == null || m_Name == null)
                return;
            // sn packs the device serial number, truncated to 16 bits, with a fixed hardware type
            // into one identifier that forms the low part of most keys.
            ulong sn = new HardwareID((HARDWARETYPE)(0x22), (ushort)cfg.SerialNumber).ComplexID;
            // Only the first matching branch runs, so content that is a UserDB or Hardware is
            // never handled by the RubiconConfigObject branch.
            if (Content is UserDB)
                AllUsersNames[((ulong)(Content as UserDB).Number << 32) | sn] = m_Name;
            else if (Content is Hardware)
            {
                AllDevicesNames[(Content as Hardware).ID.ComplexID] = m_Name;
                // Hardware is registered under two keys: its own complex ID and its file ID
                // combined with the device identifier.
                AllDevicesNames[((ulong)(Content as Hardware).FileID << 32) | sn] = m_Name;
            }
            else if (Content is RubiconConfigObject)
            {
                RubiconConfigObject obj = Content as RubiconConfigObject;
                if (obj.ObjSNID != null)
                    AllDevicesNames[((ulong)obj.ObjSNID.ID << 48) | obj.ObjSNID.SerialNumber] = m_Name;
                if (obj.ObjNDID != null)
                    AllDevicesNames[((ulong)obj.ObjNDID.ID << 48) | ((ulong)obj.ObjNDID.ND << 32) | sn] = m_Name;
            }
        }

        #endregion

        /// <summary>
        /// Сравнение конфигурации, прочитанной из прибора (RubiconLink.SDKReloadFullConfig), с узлами прибора в конфигураторе:
        /// область, уровень доступа или пользователь с теми же данными в приборе - записан, с другими или отсутствующий - не записан
        /// </summary>
        public static void CompareConfiguration(T38Visitors config, string packetFileName, out string error)
        {
            // error is set only when there is no configuration; a configuration matching no device
            // leaves it null and changes nothing.
            error = null;
            if (config == null)
            {
                error = "нет конфигурации прибора" + (packetFileName != null ? " (" + packetFileName + ")" : "");
                return;
            }
            foreach (RubiconVisualObject ppk in MainWindow._objects)
            {
                // Devices match by the decimal text of their serial number against config.Name,
                // and every matching root is compared.
                if (ppk.Content is RubiconConfig && (ppk.Content as RubiconConfig).SerialNumber.ToString() == config.Name)
                    ppk.CompareObjects(config.Content);
            }
        }

        void CompareObjects(List<RubiconSrv.Data.Object> objects)
        {
            // Only areas, access levels and users have keys; other nodes are skipped, but their
            // children are still visited.
            string key = ObjectKey(Content);
            if (key != null)
            {
                RubiconSrv.Data.Object obj = objects.Find(o => ObjectKey(o) == key);
                // Equal bytes mark the node written; a missing or different object only demotes a
                // written node to saved, so a node that was not saved stays so.
                if (obj != null && System.Linq.Enumerable.SequenceEqual(obj.Data, (Content as ConfigObject).Data))
                    State = OBJECTSTATE.OS_WRITED;
                else if (State == OBJECTSTATE.OS_WRITED)
                    State = OBJECTSTATE.OS_SAVED;
            }
            foreach (RubiconVisualObject child in Children)
                child.CompareObjects(objects);
        }

        static string ObjectKey(object obj)
        {
            // Each key is prefixed with the kind of object, so area 5 and user 5 do not match each
            // other.
            if (obj is Area)
                return "area " + (obj as Area).AreaID;
            if (obj is AccessLevel)
                return "level " + (obj as AccessLevel).ID;
            if (obj is UserDB)
                return "user " + (obj as UserDB).Number;
            return null;
        }
    }
}
