/*
 * Prepares one configuration write for a Rubicon device: from a tree node rvo, its parent and an
 * optional edited object, it fills the shared RubiconContent rc and sets the link, the request
 * kind req and, for single records, the record number parametr. Which of rvo and parent are null
 * selects the case: neither means a new configuration from a file, only parent null means the
 * whole device from the tree, and both set means one section or record. Some children and Hardware
 * nodes are handled by recursive calls that add to the same rc. A few branches write straight to
 * disk and return text in res.
 */
using System;
using System.Collections.Generic;
using RubiconCfg.Properties;
using RubiconSrv;
using RubiconSrv.Data;
using RubiconSrv.Links;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconCfg
{
    static partial class Helper
    {
        /// <summary>
        /// Формирует запрос для записи объектов client-server
        /// </summary>
        /// <param name="rvo">Объект записи</param>
        /// <param name="parent">Родительский объект записи</param>
        /// <param name="content">Доп. объект записи</param>
        /// <param name="rc">Список формируемых LIRA объектов</param>
        /// <param name="prm">Доп. строка, индетификатор добавляемого устройства и пр.</param>
        /// <param name="link">Канал связи</param>
        /// <param name="res">Строка-результат</param>
        /// <param name="req">Формируемый запрос записи</param>
        /// <param name="parametr">ID-файла формируемого объекта</param>
        internal static void GetObjectToSave(ref RubiconVisualObject rvo, RubiconVisualObject parent, object content,
                                                    ref RubiconLink.RubiconContent rc, string prm, ref RubiconLink link, ref string res,
                                                    ref RubiconLink.CONFIGURATIONREQUEST req, ref UInt64 parametr)
        {
            // Reused for two unrelated numbers: the PPK complex ID stamped on an area, and the
            // RS485 line number of a line node.
            UInt32 id;
            // With no node and no parent, nothing is read from the tree; prm, when given, must
            // name a HW_BASE_VERSION member.
            if (parent == null && rvo == null) // Запись конфигурации прибора из файла
            {
                RubiconConfig rub_conf;
                // The number comes from FindEmptyNumber over MainWindow._objects, the same shared
                // list the new node is added to below.
                rub_conf = CreateNewConfig(FindEmptyNumber(MainWindow._objects));
                if (prm != null)
                {
                    // Enum.Parse throws ArgumentException when prm is not a member name or numeric
                    // value of HW_BASE_VERSION; a null prm skips this and keeps the version
                    // CreateNewConfig set.
                    var version = (RubiconLink.FirmwareVersion.HW_BASE_VERSION) Enum.Parse(typeof (RubiconLink.FirmwareVersion.HW_BASE_VERSION), prm);
                    rub_conf.Version = version;
                }

                // The visual node wraps the new config and has no parent node; AddVisObjects then
                // receives a content built only from the config's version, marked with the
                // OS_WRITED state.
                rvo = new RubiconVisualObject(rub_conf.Name, rub_conf, null, false);
                AddVisObjects(new RubiconLink.RubiconContent(rub_conf.Version), rvo, false,
                                    RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                // No request is prepared on this path: res is emptied, rc, req and parametr are
                // left as they came, and the caller gets only the new link.
                res = "";
                link = rub_conf.Rubicon;
                // The node joins the shared object list before the settings are saved to disk, and
                // the return keeps the tree branches below from running.
                MainWindow._objects.Add(rvo);
                SavePPKSettingsToDisk(rub_conf);
                return;
            }

            // Whole-device write: rvo.Content must be a RubiconConfig, and rc must already exist
            // because its fields are assigned without creating it. req is read here, never
            // written, so the caller's choice of ALL_V2 or ALL_V4 decides how RS485 children are
            // taken.
            if (parent == null)
            {
                //Запись прибора из дерева
                link = (rvo.Content as RubiconConfig).Rubicon;
                // Each child is tested against every type in turn rather than through else-if; a
                // later child of the same type replaces an earlier one in rc, since each match
                // overwrites the field.
                foreach (var item in rvo.Children)
                {
                    if (item.Content is CommonSettings)
                    {
                        rc.CommonSettings = item.Content as CommonSettings;
                    }

                    if (item.Content is PeripheryConf)
                    {
                        rc.PeripheryConf = item.Content as PeripheryConf;
                    }

                    if (item.Content is RS232Settings)
                    {
                        rc.RS232Settings = item.Content as RS232Settings;
                    }

                    // IP settings go through the single-object path so IPDeviceSettings and the
                    // IpHardware list under it are filled the same way as a separate write;
                    // req_tmp absorbs the IPSETTINGS kind that path sets, leaving the caller's req
                    // unchanged.
                    if (item.Content is IPDeviceSettings)
                    {
                        var rvo_tmp = item;
                        var req_tmp = RubiconLink.CONFIGURATIONREQUEST.IPSETTINGS;
                        GetObjectToSave(ref rvo_tmp, rvo_tmp.Parent, rvo_tmp.Content, ref rc,
                                        prm, ref link, ref res, ref req_tmp, ref parametr);
                    }

                    if (item.Content is UDPServerSettings)
                    {
                        rc.UdpSettings = item.Content as UDPServerSettings;
                    }

                    if (item.Content is SMSCommands)
                    {
                        rc.SMSCommands = item.Content as SMSCommands;
                    }
                    if (item.Content is AISettings)
                    {
                        // The analog-input node must have at least two children holding
                        // WireSettingsMerge, read by position: index 0 becomes wire 1 and index 1
                        // wire 2. Fewer children throw an index error, and other content makes the
                        // cast null and throws on the property read.
                        rc.AISettings = item.Content as AISettings;
                        rc.WireSettings1 = (item.Children[0].Content as WireSettingsMerge).WireSettingsLocal;
                        rc.WireSettings2 = (item.Children[1].Content as WireSettingsMerge).WireSettingsLocal;
                        // A wire with no serial numbers is left out of the request by nulling its
                        // field; for example an empty SerialNumbers list on child 0 sends only
                        // wire 2.
                        if (rc.WireSettings1.SerialNumbers.Count == 0) rc.WireSettings1 = null;

                        if (rc.WireSettings2.SerialNumbers.Count == 0) rc.WireSettings2 = null;
                    }
                    // Under ALL_V2 the whole RS485Settings block is sent after SetDataByDevices
                    // refreshes its data from its device list; under ALL_V4 it is skipped and the
                    // per-line nodes below are used instead.
                    if (req == RubiconLink.CONFIGURATIONREQUEST.ALL_V2 && item.Content is RS485Settings)
                    {
                        var devset = item.Content as RS485Settings;
                        devset.SetDataByDevices();
                        rc.RS485Settings = devset;
                    }
                    // Under ALL_V4 each RS485Line node goes through the single-object path, which
                    // appends the line to rc.RS485Lines and its Hardware children to rc.NDevices.
                    // The switch result only goes into req_tmp, which that path may overwrite and
                    // which is then dropped.
                    if (req == RubiconLink.CONFIGURATIONREQUEST.ALL_V4 && item.Content is RS485Line)
                    {
                        var rvo_tmp = item;
                        RubiconLink.CONFIGURATIONREQUEST req_tmp;
                        switch ((item.Content as RS485Line).Line)
                        {
                            case 1:
                                req_tmp = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1;
                                break;
                            case 2:
                                req_tmp = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_2;
                                break;
                            case 3:
                                req_tmp = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_3;
                                break;
                            default:
                                req_tmp = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1;
                                break;
                        }
                        GetObjectToSave(ref rvo_tmp, rvo_tmp.Parent, rvo_tmp.Content, ref rc,
                                        prm, ref link, ref res, ref req_tmp, ref parametr);
                    }

                    // Group nodes carry a VIRTOBJECTTYPE value as Content; each group type fills
                    // its rc list from the node's children through the matching Get helper.
                    if ((item.Content is VIRTOBJECTTYPE) && ((VIRTOBJECTTYPE)item.Content == VIRTOBJECTTYPE.VOT_AREAS))
                    {
                        rc.ListofAreaFiles = GetAreaFiles(item);
                    }

                    if ((item.Content is VIRTOBJECTTYPE) && ((VIRTOBJECTTYPE)item.Content == VIRTOBJECTTYPE.VOT_USERS))
                    {
                        rc.ListofUsers_v2 = GetUserList(item);
                    }
                    if ((item.Content is VIRTOBJECTTYPE) && ((VIRTOBJECTTYPE)item.Content == VIRTOBJECTTYPE.VOT_AL))
                    {
                        rc.ListofAccLevels = GetAccessLevels(item);
                    }

                    if ((item.Content is VIRTOBJECTTYPE) && ((VIRTOBJECTTYPE)item.Content == VIRTOBJECTTYPE.VOT_SCRIPTS))
                    {
                        rc.ListofScripts = GetScripts(item);
                    }

                    if (item.Content is Calendar)
                    {
                        // Time zones are copied from the calendar node's children in tree order
                        // with an as-cast, so a child of another type adds a null entry to the
                        // list.
                        rc.Calendar = item.Content as Calendar;
                        rc.ListofTimeZone = new List<TimeZone>();
                        foreach (var timeZone in item.Children)
                        {
                            rc.ListofTimeZone.Add(timeZone.Content as TimeZone);
                        }
                    }
                }
                
            }
            else
            {
                //Запись созданного устройства
                if (parent.Content is VIRTOBJECTTYPE)
                {
                    // A group node as parent means one record is added to or changed in that
                    // group: content null means a new record with an ID picked from the free IDs
                    // under the group, otherwise content is the edited record. The device config
                    // is read from parent.Parent, so the group must sit directly under the device
                    // node.
                    switch ((VIRTOBJECTTYPE)parent.Content)
                    {
                        // RS232 and Ethernet groups set nothing here; rc, link and req stay as
                        // passed unless one of the checks after the whole chain matches rvo.
                        case VIRTOBJECTTYPE.VOT_RS232:
                        case VIRTOBJECTTYPE.VOT_ETHERNET:
                            break;
                        
                        
                        case VIRTOBJECTTYPE.VOT_AREAS: //добавление/изменение области
                            ushort nd;
                            // prm carries the area number as text; when it is null, not numeric or
                            // outside 0..65535, the first free area ID under the group is used. nd
                            // only matters when content is null and a new Area is created.
                            if (!ushort.TryParse(prm, out nd))
                            {
                                nd = FindEmptyAreaID(parent);
                            }                            
                            link = (parent.Parent.Content as RubiconConfig).Rubicon;
                            /* Определяем АТД - области в зависимости от версии прибора */
                            ushort atd = (ushort)(link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9
                                ? 4
                                : 3);
                            Area ar = content == null
                                    ? new Area(atd, nd)
                                    : content as Area;
                            // An area bound to a serial number gets the complex ID of a PPK
                            // HardwareID built from the device serial number cast to ushort; an
                            // area flagged WithoutSnid instead has its ND set to 0.
                            if (!ar.WithoutSnid)
                            {
                                id = new HardwareID(HARDWARETYPE.HT_PPK, (ushort)(parent.Parent.Content as RubiconConfig).SerialNumber).ComplexID;
                                ar.ObjSNID.SerialNumber = id;
                            }
                            else ar.ObjNDID.ND = 0;

                            // Only this one area is sent, with the TCOs read from its node; a new
                            // area with no node yet gets an empty TCO list.
                            rc.ListofAreaFiles = new List<AreaFile> { new AreaFile(ar, rvo != null ? GetTCOs(rvo) : new List<TCO>()) };
                            if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                            {
                                req = RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V4;
                            }
                            else
                            {
                                req = RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V2;
                            }
                            // parametr tells the caller which area record the request is for.
                            parametr = ar.AreaID;
                            break;

                        case VIRTOBJECTTYPE.VOT_AL:
                            // The first AccessLevel argument is 4 when the config's Version is
                            // PPKE9 and 0 otherwise; this reads the config's Version property,
                            // while the request kind below checks link.InitVersion.
                            AccessLevel al = content == null
                                    ? new AccessLevel((ushort)((parent.Parent.Content as RubiconConfig).Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9 ? 4 : 0), FindEmptyALID(parent))
                                    : content as AccessLevel;
                            link = (parent.Parent.Content as RubiconConfig).Rubicon;
                            rc.ListofAccLevels = new List<AccessLevel> { al };
                            
                            req = link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9
                                ? RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS_V4
                                : RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS;
                            break;

                        case VIRTOBJECTTYPE.VOT_USERS:

                            // The link is read before the user is built because the new UserDB
                            // needs to know whether the firmware is PPKE9.
                            link = (parent.Parent.Content as RubiconConfig).Rubicon;
                            UserDB us = content == null
                                    ? new UserDB(FindEmptyUsID(parent), link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                                    : content as UserDB;
                            // Users are sent as the whole list under the group node; a new user
                            // (rvo null) is appended to it, while for an existing node nothing is
                            // appended and the list from the tree is sent as it stands.
                            rc.ListofUsers_v2 = GetUserList(parent);
                            if (rvo == null)
                            {
                                rc.ListofUsers_v2.Add(us);
                            }
                            if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                                req = RubiconLink.CONFIGURATIONREQUEST.USERS_V4;
                            else
                                req = RubiconLink.CONFIGURATIONREQUEST.USERS_V2;
                            break;

                        case VIRTOBJECTTYPE.VOT_SCRIPTS:

                            // Only this one script is sent, with the same request kind for every
                            // firmware version.
                            Script sc = content == null
                                    ? new Script(FindEmptyScriptID(parent))
                                    : content as Script;
                            link = (parent.Parent.Content as RubiconConfig).Rubicon;
                            rc.ListofScripts = new List<Script> { sc };
                            req = RubiconLink.CONFIGURATIONREQUEST.SCRIPTS;
                            break;

                    }
                }
                else
                {
                    // Outside group parents, the object is recognised by the type of rvo.Content
                    // or parent.Content; the checks run in this order and the first match wins, so
                    // a node that would pass two tests takes the earlier branch.
                    if (rvo != null && rvo.Content is PeripheryConf)
                    {
                        // Periphery, common, RS232, SMS, IP and UDP settings hang directly under
                        // the device node, so their link comes from parent rather than
                        // parent.Parent.
                        link = (parent.Content as RubiconConfig).Rubicon;
                        PeripheryConf pr = rvo.Content as PeripheryConf;
                        rc.PeripheryConf = pr;
                        req = RubiconLink.CONFIGURATIONREQUEST.PERIPHERYCONF;
                    }
                    else
                    {
                        // An edited record under an area node is not sent as a request: the area
                        // itself is written to its file, res carries SaveObjectToDisk's result,
                        // and link and req are left unchanged.
                        if (parent.Content is Area && content != null)
                        {
                            //обновление области - записывается сразу в файл
                            res = SaveObjectToDisk(parent, parent.Parent, parent.Content, ref rc, prm);
                        }
                        else
                        {
                            if (parent.Content is Calendar)
                            {
                                // A new time zone takes the first free number under the calendar
                                // node.
                                TimeZone tm = content == null
                                        ? new TimeZone(FindEmptyTZID(parent))
                                        : content as TimeZone;
                                link = (parent.Parent.Content as RubiconConfig).Rubicon;
                                rc.ListofTimeZone = new List<TimeZone> { tm };
                                req = RubiconLink.CONFIGURATIONREQUEST.TIMEZONE;
                                // The zone number is OR-ed into the low bits of parametr, for
                                // example Number 5 gives 0x6200 | 5 = 0x6205.
                                parametr = (ulong)(0x6200 | tm.Number);
                            }
                            else
                            {
                                if (parent.Content is RS485Settings || parent.Content is RS485Line)
                                {
                                    // RS485 devices live under an RS485Settings node (rs set, line
                                    // stays -1) or under an RS485Line node (line set, rs stays
                                    // null); these two values tell the later steps which parent
                                    // holds the device.
                                    RS485Settings rs = null;
                                    int line = -1;
                                    if (parent.Content is RS485Settings)
                                    {
                                        rs = parent.Content as RS485Settings;
                                    }
                                    if (parent.Content is RS485Line)
                                    {
                                        line = (parent.Content as RS485Line).Line;
                                    }
                                    if (content == null) // Add new device
                                    {
                                        // prm is a device type name from Resources; a matching
                                        // name creates the device and reserves an ID or serial
                                        // number of that hardware type under the parent. A name
                                        // that matches none leaves ha null, and nothing is added.
                                        Hardware ha = null;
                                        if (prm == Resources.Device_BIS)
                                        {
                                            // The BIS variants get a full HardwareID, while the
                                            // others only get a SerialNumber.
                                            ha = new BISR(line)
                                            {
                                                ID = new HardwareID(HARDWARETYPE.HT_BISR, FindEmptyHardID(parent, HARDWARETYPE.HT_BISR))
                                            };
                                        }

                                        if (prm == Resources.Device_BIS01)
                                        {
                                            ha = new BIS01(line)
                                            {
                                                ID = new HardwareID(HARDWARETYPE.HT_BIS01, FindEmptyHardID(parent, HARDWARETYPE.HT_BIS01))
                                            };
                                        }
                                        else if (prm == Resources.Device_KA2)
                                        {
                                            ha = new KA2(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_KA2) };
                                        }
                                        else if (prm == Resources.Device_SKAU01)
                                        {
                                            ha = new KA2(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_KA2) };
                                        }
                                        else if (prm == Resources.Device_KD2)
                                        {
                                            ha = new KD2(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_KD2) };
                                        }
                                        else if (prm == Resources.Device_NCED)
                                        {
                                            ha = new SKIU01(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKIU01) };
                                        }
                                        else if (prm == Resources.Device_NCED02)
                                        {
                                            ha = new SKIU02(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKIU02) };
                                        }
                                        else if (prm == Resources.Device_NCED06)
                                        {
                                            ha = new SKIU06(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKIU06) };
                                        }
                                        else if (prm == Resources.Device_PPD)
                                        {
                                            ha = new PPD(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_PPD01_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_PUO03)
                                        {
                                            ha = new PU03(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_PUO3_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_PUO03R)
                                        {
                                            ha = new PUO03r(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_PUO3R_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_SKSHS01)
                                        {
                                            ha = new SKSHS01(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKSHS01_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_SKSHS02)
                                        {
                                            ha = new SKSHS02(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKSHS02_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_SKSHS04)
                                        {
                                            ha = new SKSHS04(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKSHS04_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_SKSHS16)
                                        {
                                            ha = new SKSHS16(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKSHS16_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_TI)
                                        {
                                            ha = new TI(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_TI_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_Rk)
                                        {
                                            ha = new RkLadoga(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_RK_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_IBP)
                                        {
                                            ha = new IBP(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_IBP_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_SKUP)
                                        {
                                            ha = new SKUP(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_SKUP01_DEVICE) };
                                        }
                                        else if (prm == Resources.Device_PPO)
                                        {
                                            ha = new PPO(line) { SerialNumber = FindEmptyHardID(parent, HARDWARETYPE.HT_PPO01_DEVICE) };
                                        }

                                        // Under RS485Settings a new device gets a file ID reserved
                                        // under the device node (parent.Parent) and joins
                                        // rs.Devices, which is sent whole below.
                                        if (rs != null && ha != null)
                                        {
                                            ha.FileID = FindEmptyHardFileID(parent.Parent);
                                            rs.Devices.Add(ha);
                                        }

                                        // Under an RS485Line the new device goes into rc.NDevices
                                        // instead; parametr is not set for it here.
                                        if (parent.Content is RS485Line && ha != null)
                                        {
                                            // rc.NDevices may already hold devices from an earlier
                                            // step, so it is only created when still null.
                                            if (rc.NDevices == null)
                                                rc.NDevices = new List<Hardware>();

                                            ha.FileID = FindEmptyHardFileID(parent.Parent);
                                            rc.NDevices.Add(ha);
                                        }
                                    }
                                    else
                                        if (content is Hardware && rs != null)
                                        {
                                            // An edited device replaces the entry with the same
                                            // FileID in rs.Devices, stopping at the first match;
                                            // if no entry has that FileID the list stays as it
                                            // was, and parametr still holds the FileID.
                                            parametr = (content as Hardware).FileID;
                                            for (int i = 0; i < rs.Devices.Count; i++)
                                            {
                                                if (rs.Devices[i].FileID == parametr)
                                                {
                                                    rs.Devices[i] = content as Hardware;
                                                    break;
                                                }
                                            }
                                        }

                                    // Both kinds of RS485 parent sit directly under the device
                                    // node, so its config supplies the link.
                                    link = (parent.Parent.Content as RubiconConfig).Rubicon;
                                    if (rs != null)
                                    {
                                        // SetDataByDevices runs after any add or replace so the
                                        // settings data follows the changed device list.
                                        rs.SetDataByDevices();
                                        rc.RS485Settings = rs;
                                    }
                                    // An edited device on a line is sent alone in rc.NDevices;
                                    // line is -1 under RS485Settings, so this applies only to line
                                    // parents.
                                    if (content is Hardware && line > 0)
                                    {
                                        var ha = content as Hardware;
                                        if (rc.NDevices == null)
                                            rc.NDevices = new List<Hardware>();

                                        rc.NDevices.Add(ha);
                                        parametr = ha.FileID;
                                    }
                                    if (parent.Content is RS485Line)
                                    {
                                        switch (line)
                                        {
                                            case 1: req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1; break;
                                            case 2: req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_2; break;
                                            case 3: req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_3; break;
                                        }
                                    }
                                    else
                                    {
                                        req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS;
                                    }
                                }
                                else if (rvo != null && rvo.Content is CommonSettings)
                                {
                                    // Common, RS232, SMS and UDP settings are each sent alone with
                                    // their own request kind.
                                    link = (parent.Content as RubiconConfig).Rubicon;
                                    var cs = rvo.Content as CommonSettings;
                                    rc.CommonSettings = cs;
                                    req = RubiconLink.CONFIGURATIONREQUEST.COM_SETTINGS;
                                }
                                else if (rvo != null && rvo.Content is RS232Settings)
                                {
                                    link = (parent.Content as RubiconConfig).Rubicon;
                                    var rss = rvo.Content as RS232Settings;
                                    rc.RS232Settings = rss;
                                    req = RubiconLink.CONFIGURATIONREQUEST.RS232_SETTINGS;
                                }
                                else if (rvo != null && rvo.Content is SMSCommands)
                                {
                                    link = (parent.Content as RubiconConfig).Rubicon;
                                    var sms = rvo.Content as SMSCommands;
                                    rc.SMSCommands = sms;
                                    req = RubiconLink.CONFIGURATIONREQUEST.SMS;
                                }
                                else if (rvo != null && rvo.Content is IPDeviceSettings)
                                {
                                    link = (parent.Content as RubiconConfig).Rubicon;
                                    var ipS = rvo.Content as IPDeviceSettings;
                                    rc.IPDeviceSettings = ipS;
                                    req = RubiconLink.CONFIGURATIONREQUEST.IPSETTINGS;
                                    // IP settings are sent together with every IpHardware child of
                                    // the node, gathered in tree order into a new list that
                                    // replaces rc.IpDevices.
                                    var ipHardware = new List<IpHardware>();
                                    foreach (var item in rvo.Children) 
                                    {
                                        if (item.Content is IpHardware)
                                        {
                                            ipHardware.Add(item.Content as IpHardware);
                                        }
                                    }
                                    rc.IpDevices = ipHardware;
                                }
                                else if (rvo != null && rvo.Content is UDPServerSettings)
                                {
                                    link = (parent.Content as RubiconConfig).Rubicon;
                                    var udpS = rvo.Content as UDPServerSettings;
                                    rc.UdpSettings = udpS;
                                    req = RubiconLink.CONFIGURATIONREQUEST.UDPSETTINGS;
                                }
                                else if (parent.Content is IPDeviceSettings)
                                {
                                    // rc.IpDevices is kept when already filled, so new or edited
                                    // IP devices are appended to whatever an earlier step put
                                    // there.
                                    if (rc.IpDevices == null)
                                        rc.IpDevices = new List<IpHardware>();

                                    if (content == null) // Add new device
                                    {
                                        IpHardware ha = null;
                                        // Only a PPK can be added as an IP device; any other prm
                                        // leaves ha null and adds nothing, but req is still set to
                                        // IP_DEVICES below.
                                        if (prm == Resources.Device_PPK)
                                        {
                                            var newHa = new IpPpk();
                                            newHa.Serial = FindEmptyIpSerial(parent, HARDWARETYPE.HT_PPK);
                                            ha = newHa;
                                        }

                                        if (ha != null)
                                        {
                                            // The file ID is reserved under the IPDeviceSettings
                                            // node itself, and parametr tells the caller which IP
                                            // device file the request is for.
                                            ha.FileId = FindEmptyIpHardFileID(parent);
                                            rc.IpDevices.Add(ha);
                                            parametr = ha.FileId;
                                        }
                                    }
                                    else
                                        if (content is IpHardware)
                                        {
                                            // An edited IP device is appended, not matched against
                                            // existing entries, and parametr takes its FileId.
                                            parametr = (content as IpHardware).FileId;
                                            rc.IpDevices.Add(content as IpHardware);
                                        }

                                    link = (parent.Parent.Content as RubiconConfig).Rubicon;
                                    req = RubiconLink.CONFIGURATIONREQUEST.IP_DEVICES;
                                }
                                else
                                    if (rvo != null && rvo.Content is Hardware)
                                    {
                                        // A Hardware node not caught by the parent checks above
                                        // hands off to the node that holds it: the method runs
                                        // again with that container as rvo, so the container's
                                        // whole section is sent. For example, a device on an RS485
                                        // line node under the device node sends that line and all
                                        // its devices.
                                        var parent1 = rvo.Parent;

                                        GetObjectToSave(ref parent1, parent1.Parent, parent1.Content,
                                            ref rc, prm, ref link, ref res, ref req, ref parametr);
                                    }
                                    else
                                        if (rvo != null && rvo.Content is RS485Settings)
                                        {
                                            // The link is taken from rvo.Parent, not from parent,
                                            // so this branch needs the device node to be the
                                            // settings node's tree parent.
                                            link = (rvo.Parent.Content as RubiconConfig).Rubicon;
                                            rc.RS485Settings = rvo.Content as RS485Settings;
                                            req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS;
                                        }
                                        else
                                            if (rvo != null && rvo.Content is RS485Line)
                                            {
                                                // The line number is kept in id to pick the request
                                                // kind after the line and its devices are added.
                                                id = (uint)(rvo.Content as RS485Line).Line;

                                                link = (rvo.Parent.Content as RubiconConfig).Rubicon;
                                                if (rc.RS485Lines == null)
                                                    rc.RS485Lines = new List<RS485Line>();

                                                rc.RS485Lines.Add(rvo.Content as RS485Line);
                                                // Every Hardware child of the line goes into
                                                // rc.NDevices, so the whole line is rewritten;
                                                // children of other types are skipped.
                                                if (rvo.Children.Count > 0)
                                                {
                                                    if (rc.NDevices == null)
                                                        rc.NDevices = new List<Hardware>();

                                                    foreach (var obj in rvo.Children)
                                                    {
                                                        if (obj.Content is Hardware)
                                                            rc.NDevices.Add(obj.Content as Hardware);
                                                    }
                                                }

                                                switch ((int)id)
                                                {
                                                    case 1: req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_1; break;
                                                    case 2: req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_2; break;
                                                    case 3: req = RubiconLink.CONFIGURATIONREQUEST.RS485_SETTINGS_3; break;
                                                }
                                            }
                                            else
                                                if (rvo != null && rvo.Content is AISettings)
                                                {
                                                    link = (parent.Content as RubiconConfig).Rubicon;
                                                    var dt = rvo.Content as AISettings;
                                                    rc.AISettings = dt;
                                                    req = RubiconLink.CONFIGURATIONREQUEST.AISETTINGS;
                                                }
                                                else
                                                    if (rvo != null && rvo.Content is WireSettingsMerge && rvo.Name.IndexOf(Resources.Wire1) >= 0 &&
                                                        rvo.Parent.Content is AISettings)
                                                    {
                                                        // Wire settings under an analog-input node are told
                                                        // apart by whether the node name contains the Wire1
                                                        // or the Wire2 resource text, tested in that order.
                                                        // parametr 1 or 2 tells which wire the
                                                        // WIRESETTINGS_V2 request carries, and the AI node
                                                        // is parent, so the device config is parent.Parent.
                                                        link = (parent.Parent.Content as RubiconConfig).Rubicon;
                                                        var ws = (rvo.Content as WireSettingsMerge).WireSettingsLocal;
                                                        rc.WireSettings1 = ws;
                                                        req = RubiconLink.CONFIGURATIONREQUEST.WIRESETTINGS_V2;
                                                        parametr = 1;
                                                    }
                                                    else
                                                        if (rvo != null && rvo.Content is WireSettingsMerge && rvo.Name.IndexOf(Resources.Wire2) >= 0 &&
                                                            rvo.Parent.Content is AISettings)
                                                        {
                                                            link = (parent.Parent.Content as RubiconConfig).Rubicon;
                                                            var ws = (rvo.Content as WireSettingsMerge).WireSettingsLocal;
                                                            rc.WireSettings2 = ws;
                                                            req = RubiconLink.CONFIGURATIONREQUEST.WIRESETTINGS_V2;
                                                            parametr = 2;
                                                        }
                                                        else
                                                            if (rvo != null && rvo.Content is WireSettingsMerge && rvo.Name.IndexOf(Resources.Wire1) >= 0 && rvo.Parent.Content is KA2)
                                                            {
                                                                // Wire settings under a KA2 device are not sent as a
                                                                // request: the KA2 node is saved to disk with its
                                                                // own parent and null content, and res carries the
                                                                // result.
                                                                res = SaveObjectToDisk(rvo.Parent, rvo.Parent.Parent, null, ref rc, prm);
                                                            }
                                                            else
                                                                if (rvo != null && rvo.Content is WireSettingsMerge && rvo.Name.IndexOf(Resources.Wire2) >= 0 && rvo.Parent.Content is KA2)
                                                                {
                                                                    res = SaveObjectToDisk(rvo.Parent, rvo.Parent.Parent, null, ref rc, prm);
                                                                }
                            }
                        }
                    }
                }

                // These checks run after the whole chain for every call with a parent, so when rvo
                // is a group or calendar node they replace whatever link, rc field and req the
                // chain set. Each one expects that node to sit directly under the device node.
                if (rvo != null && rvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)rvo.Content) == VIRTOBJECTTYPE.VOT_AREAS)
                {
                    //запись списка областей и контроллера
                    link = (parent.Content as RubiconConfig).Rubicon;
                    // Every area under the group is sent, not just one, with the request kind
                    // chosen by firmware version.
                    rc.ListofAreaFiles = GetAreaFiles(rvo);
                    req = link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9
                        ? RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V4
                        : RubiconLink.CONFIGURATIONREQUEST.ALL_AREAS_V2;
                }

                if (rvo != null && rvo.Content is Calendar)
                {
                    link = (parent.Content as RubiconConfig).Rubicon;
                    rc.Calendar = rvo.Content as Calendar;
                    // The calendar is sent with all its zones, which here come from GetTimeZones
                    // rather than from a loop over the children.
                    rc.ListofTimeZone = GetTimeZones(rvo);
                    req = RubiconLink.CONFIGURATIONREQUEST.TIMEZONE;
                }

                if (rvo != null && rvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)rvo.Content) == VIRTOBJECTTYPE.VOT_USERS)
                {
                    link = (parent.Content as RubiconConfig).Rubicon;
                    // The full user list of the group is sent; PPKE9 firmware uses USERS_V4 and
                    // any other version USERS_V2.
                    rc.ListofUsers_v2 = GetUserList(rvo);
                    if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                    {
                        req = RubiconLink.CONFIGURATIONREQUEST.USERS_V4;
                    }
                    else
                    {
                        req = RubiconLink.CONFIGURATIONREQUEST.USERS_V2;
                    }
                }
                if (rvo != null && rvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)rvo.Content) == VIRTOBJECTTYPE.VOT_AL)
                {
                    link = (parent.Content as RubiconConfig).Rubicon;
                    // All access levels of the group are sent; PPKE9 firmware selects the V4
                    // request kind.
                    rc.ListofAccLevels = GetAccessLevels(rvo);
                    if (link.InitVersion == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9)
                    {
                        req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS_V4;
                    }
                    else
                    {
                        req = RubiconLink.CONFIGURATIONREQUEST.ACCESSLEVELS;
                    }
                }

                if (rvo != null && rvo.Content is VIRTOBJECTTYPE && ((VIRTOBJECTTYPE)rvo.Content) == VIRTOBJECTTYPE.VOT_SCRIPTS)
                {
                    link = (parent.Content as RubiconConfig).Rubicon;
                    // Scripts are sent as the full list from the group, with one request kind for
                    // every firmware version.
                    rc.ListofScripts = GetScripts(rvo);
                    req = RubiconLink.CONFIGURATIONREQUEST.SCRIPTS;
                }
            }
        }
    }
}
