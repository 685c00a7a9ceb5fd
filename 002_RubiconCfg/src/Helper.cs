/*
 * Binds data read from the device, a RubiconLink.RubiconContent, into the configuration tree of
 * RubiconVisualObject nodes, and enables the save button when the project changes. AddVisObjects
 * branches on the runtime type of a node's Content. For the root RubiconConfig node it finds or
 * creates one node per fixed section, then calls itself on each section so that section pulls its
 * data from rc. Other nodes either take the matching object from rc or merge their children by ID,
 * Number or FileID. Leaf nodes such as users, TCOs and IP devices call it again on their parent.
 * Whichever node rvo ends on is marked OS_WRITED.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using RubiconCfg.Properties;
using RubiconSrv;
using RubiconSrv.Data;
using RubiconSrv.Links;
using Area = RubiconSrv.Data.Area;
using TCO = RubiconSrv.Data.TCO;
using TimeZone = RubiconSrv.Data.TimeZone;
using System.Windows.Interop;

namespace RubiconCfg
{   
    static partial class Helper
    {
        #region Уникальные имена в дереве конфигурации: Имена узлов

        /// <summary>
        /// String names of tree nodes, kept together so the same name is spelled one way; each
        /// value is the constant's suffix written in CamelCase.
        /// </summary>
        internal const string NODE_NAME = "Name";
        internal const string NODE_COM = "COM";
        internal const string NODE_SPEED = "Speed";
        internal const string NODE_VERSION = "Version";
        internal const string NODE_CONTYPE = "ConType";
        internal const string NODE_HOSTNAME = "HostName";
        internal const string NODE_HOSTPORT = "HostPort";
        internal const string NODE_INCOMINGTYPE = "IncomingType";

        //Недоступен для чтения
        internal const string NODE_PROJECTAREAENABLENUMBERS = "ProjectAreaEnableNumbers";

        //Словарь сравнения элементов конфигурации с Rubicom
        internal const string NODE_PROJECTCOMPARECONFIG = "ProjectCompareConfig";

        //0-закгружаем целый проект в Рубикон;1-закгружаем только изменения в Рубикон
        internal const string NODE_PACKETLOADINGCONFIG = "PacketWriteConfig";

        //Дерево статистики для контроллера
        internal const string NODE_PROJECTVIEWSTATISTIC = "ProjectViewStatistic";

        //Дерево статистики для исполнительных устройств
        internal const string NODE_PROJECTVIEWAREASTATUS = "ProjectViewAreaStatus";

        #endregion

        //Тип оборудования, не отображаемый в дереве устаревшего объекта RS485Settings
        private const int AnyHardwareType = 240;

        #region ProjectViewModelEventHandler
        /// <summary>
        /// Only enables the save-all button through the static MainWindow._Window; nothing is
        /// written here, and because it sets a control property it must run on the thread that owns
        /// that control.
        /// </summary>
        public static void NewNotSaved()
        {
            MainWindow._Window.bSaveAll.IsEnabled = true;
        }

        #endregion
        #region Превращение объекта Rubicon в дерево
        //Процедура связки сруктуры rc.RubiconContent в RubiconVisualObject, очистка при необходимости.
        //Возможно добавление только при начальном заполнении дерева при старте
        
        internal static void AddVisObjects(RubiconLink.RubiconContent rc, RubiconVisualObject rvo, 
            bool clearOld = false, RubiconVisualObject.OBJECTSTATE defstate = RubiconVisualObject.OBJECTSTATE.OS_WRITED)
        {
            //ИП - Основные настройки
            if (rvo.Content is RubiconConfig)
            {
                // Root branch; rubiconConfigCurrent is read only when area link names are
                // refreshed after the areas section is filled.
                var rubiconConfigCurrent = rvo.Content as RubiconConfig;

                // One slot per fixed section; a slot still null after the scan below means that
                // section is missing under rvo and is created with default content.
                var visObjCommonSettings = (RubiconVisualObject)null;
                var visObjAISettings = (RubiconVisualObject)null;
                var visObjRS485Settings = (RubiconVisualObject)null;
                var visObjRS485Line1 = (RubiconVisualObject) null;
                var visObjRS485Line2 = (RubiconVisualObject) null;
                var visObjRS485Line3 = (RubiconVisualObject) null;
                var visObjAreasSettings = (RubiconVisualObject)null;
                var visObjCalendarSettings = (RubiconVisualObject)null;
                var visObjRS232Settings = (RubiconVisualObject)null;
                var visObjIpSettings = (RubiconVisualObject)null;
                var visObjSMSSettings = (RubiconVisualObject) null;
                var visObjScriptsSettings = (RubiconVisualObject)null;
                var visObjUdpSettings = (RubiconVisualObject)null;
                var visObjUsersSettings = (RubiconVisualObject)null;
                var visObjAlLevelsSettings = (RubiconVisualObject)null;
                var visObjPeripheryConf = (RubiconVisualObject)null;

                // A single pass over the existing children sorts them into the slots; if two
                // children match the same slot, the later one in Children wins.
                foreach (RubiconVisualObject visualObject in rvo.Children)
                {
                    // Section nodes without their own data object carry a VIRTOBJECTTYPE value as
                    // Content; VOT_RS232 and VOT_ETHERNET are skipped here because those sections
                    // are found by their settings object type below.
                    if (visualObject.Content is VIRTOBJECTTYPE)
                    {
                        var objectType = (VIRTOBJECTTYPE)visualObject.Content;
                        switch (objectType)
                        {
                            case VIRTOBJECTTYPE.VOT_RS232:
                                break;
                            case VIRTOBJECTTYPE.VOT_ETHERNET:
                                break;
                            case VIRTOBJECTTYPE.VOT_AREAS:
                                visObjAreasSettings = visualObject;
                                break;
                            case VIRTOBJECTTYPE.VOT_AL:
                                visObjAlLevelsSettings = visualObject;
                                break;
                            case VIRTOBJECTTYPE.VOT_USERS:
                                visObjUsersSettings = visualObject;
                                break;
                            case VIRTOBJECTTYPE.VOT_SCRIPTS:
                                visObjScriptsSettings = visualObject;
                                break;
                            case VIRTOBJECTTYPE.VOT_SMS:
                                visObjSMSSettings = visualObject;
                                break;
                        }
                    }

                    // Tested outside the else-if chain, so a PeripheryConf child is detected
                    // whatever the later type tests find.
                    if (visualObject.Content is PeripheryConf)
                    {
                        visObjPeripheryConf = visualObject;
                    }

                    if (visualObject.Content is RS485Settings)
                    {
                        visObjRS485Settings = visualObject;
                    }
                    else if (visualObject.Content is AISettings)
                    {
                        visObjAISettings = visualObject;
                    }
                    else if (visualObject.Content is Calendar)
                    {
                        visObjCalendarSettings = visualObject;
                    }
                    else if (visualObject.Content is CommonSettings)
                    {
                        visObjCommonSettings = visualObject;
                    }
                    else if (visualObject.Content is IPDeviceSettings)
                    {
                        visObjIpSettings = visualObject;
                    }
                    else if (visualObject.Content is RS232Settings)
                    {
                        visObjRS232Settings = visualObject;
                    }
                    else if (visualObject.Content is SMSCommands)
                    {
                        // SMS can be matched both by the enum VOT_SMS above and by an SMSCommands
                        // object here; whichever such child comes later keeps the slot.
                        visObjSMSSettings = visualObject;
                    }
                    else if (visualObject.Content is UDPServerSettings)
                    {
                        visObjUdpSettings = visualObject;
                    }
                    else if (visualObject.Content is RS485Line)
                    {
                        // Only Line values 1, 2 and 3 fill a slot; a child with any other Line is
                        // left alone, and a missing line among 1..3 is created below.
                        var line = (visualObject.Content as RS485Line).Line;
                        switch (line)
                        {
                            case 1:
                                visObjRS485Line1 = visualObject;
                                break;
                            case 2:
                                visObjRS485Line2 = visualObject;
                                break;
                            case 3:
                                visObjRS485Line3 = visualObject;
                                break;
                        }
                    }
                }

                // Each section follows the same steps: create it with default content if missing,
                // append it, then recurse with clearOld false so rc can replace its content. The
                // order of these blocks sets the order in which missing sections are appended.
                if (visObjCommonSettings == null)
                {
                    // This is the only section whose constructor gets rvo.bPacketWriteConfig;
                    // every other section here passes false.
                    visObjCommonSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_DISPLAY), new CommonSettings(), rvo, rvo.bPacketWriteConfig);
                    rvo.Children.Add(visObjCommonSettings);
                }
                AddVisObjects(rc, visObjCommonSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjPeripheryConf == null)
                {
                    visObjPeripheryConf = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_PERIPHERY), new PeripheryConf(), rvo, false);
                    rvo.Children.Add(visObjPeripheryConf);
                }
                AddVisObjects(rc, visObjPeripheryConf, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjAISettings == null)
                {
                    visObjAISettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_AI), new AISettings(), rvo, false);
                    rvo.Children.Add(visObjAISettings);
                    // A new AI node gets exactly two wire children, because the calls below index
                    // Children[0] and Children[1] directly. An AI node that already exists must
                    // therefore already hold at least two children.
                    visObjAISettings.Children.Add(new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE1), new WireSettingsMerge(new WireSettings(), null), visObjAISettings, false));
                    visObjAISettings.Children.Add(new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE2), new WireSettingsMerge(new WireSettings(), null), visObjAISettings, false));
                }
                AddVisObjects(rc, visObjAISettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                // The wire children are recursed on their own; the WireSettingsMerge branch gives
                // them rc.WireSettings1 or rc.WireSettings2, chosen by whether the node name
                // contains Resources.Wire1 or Resources.Wire2.
                AddVisObjects(rc, visObjAISettings.Children[0], false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                AddVisObjects(rc, visObjAISettings.Children[1], false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                //Line0: RS - RS485Settings
                if (visObjRS485Settings == null)
                {
                    visObjRS485Settings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_RS485), new RS485Settings((ushort)0), rvo, false);
                    rvo.Children.Add(visObjRS485Settings);
                }
                AddVisObjects(rc, visObjRS485Settings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                //Line1: RS - 1
                if (visObjRS485Line1 == null)
                {
                    visObjRS485Line1 = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_RS485_1), new RS485Line(1), rvo, false);
                    rvo.Children.Add(visObjRS485Line1);
                }
                AddVisObjects(rc, visObjRS485Line1, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                //Line2: RS - 2
                if (visObjRS485Line2 == null)
                {
                    visObjRS485Line2 = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_RS485_2), new RS485Line(2), rvo, false);
                    rvo.Children.Add(visObjRS485Line2);
                }
                AddVisObjects(rc, visObjRS485Line2, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                //Line3: RS - 3
                if (visObjRS485Line3 == null)
                {
                    visObjRS485Line3 = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_RS485_3), new RS485Line(3), rvo, false);
                    rvo.Children.Add(visObjRS485Line3);
                }
                AddVisObjects(rc, visObjRS485Line3, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjRS232Settings == null)
                {
                    visObjRS232Settings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_RS232), new RS232Settings(), rvo, false);
                    rvo.Children.Add(visObjRS232Settings);
                }
                AddVisObjects(rc, visObjRS232Settings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjIpSettings == null)
                {
                    visObjIpSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_ETHERNET), new IPDeviceSettings(), rvo, false);
                    rvo.Children.Add(visObjIpSettings);
                }
                AddVisObjects(rc, visObjIpSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjUdpSettings == null)
                {
                    visObjUdpSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_UDP), new UDPServerSettings(), rvo, false);
                    rvo.Children.Add(visObjUdpSettings);
                }
                AddVisObjects(rc, visObjUdpSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjAreasSettings == null)
                {
                    // Areas, users, access levels and scripts keep the enum value itself as
                    // Content; their children hold the real data objects.
                    visObjAreasSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_AREAS), VIRTOBJECTTYPE.VOT_AREAS, rvo, false);
                    rvo.Children.Add(visObjAreasSettings);
                }
                AddVisObjects(rc, visObjAreasSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                // Runs only after the areas section has been filled from rc, so the link names are
                // computed over the area and TCO nodes just built.
                RefreshAreaLinkNames(visObjAreasSettings, rubiconConfigCurrent, 0);

                if (visObjUsersSettings == null)
                {
                    visObjUsersSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_USERS), VIRTOBJECTTYPE.VOT_USERS, rvo, false);
                    rvo.Children.Add(visObjUsersSettings);
                }
                AddVisObjects(rc, visObjUsersSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjAlLevelsSettings == null)
                {
                    visObjAlLevelsSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_AL), VIRTOBJECTTYPE.VOT_AL, rvo, false);
                    rvo.Children.Add(visObjAlLevelsSettings);
                }
                AddVisObjects(rc, visObjAlLevelsSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjCalendarSettings == null)
                {
                    visObjCalendarSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_CALENDAR), new Calendar(), rvo, false);
                    rvo.Children.Add(visObjCalendarSettings);
                }
                AddVisObjects(rc, visObjCalendarSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                if (visObjScriptsSettings == null)
                {
                    visObjScriptsSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_SCRIPTS), VIRTOBJECTTYPE.VOT_SCRIPTS, rvo, false);
                    rvo.Children.Add(visObjScriptsSettings);
                }
                AddVisObjects(rc, visObjScriptsSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                // Called after both the areas and scripts sections are loaded; it is given the
                // areas node, not the scripts node.
                RefreshScriptLinkNames(visObjAreasSettings);

                if (visObjSMSSettings == null)
                {
                    visObjSMSSettings = new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_SMS), new SMSCommands(), rvo, false);
                    rvo.Children.Add(visObjSMSSettings);
                }
                AddVisObjects(rc, visObjSMSSettings, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);

                //Скрываем несоответсвующие версии IP устройства дерево 
                ShowAndHideVisualTree(rvo, (rvo.Content as RubiconConfig).Version);
            }



            //Дом1 Cети
            if ((rvo.Content is PeripheryConf) && (rc.PeripheryConf != null)) { rvo.Content = rc.PeripheryConf; }

            //Общие
            if ((rvo.Content is CommonSettings) && (rc.CommonSettings != null)) { rvo.Content = rc.CommonSettings; }

            //СМС
            if ((rvo.Content is SMSCommands) && (rc.SMSCommands != null)) { rvo.Content = rc.SMSCommands; }

            //RS232
            if ((rvo.Content is RS232Settings) && (rc.RS232Settings != null)) { rvo.Content = rc.RS232Settings; }

            //Уровни доступа
            if ((rvo.Content is AccessLevel) && (rc.ListofAccLevels != null))
            {
                // Handles rvo being a single access level node: it takes the rc level with the
                // same ID, and the first match stops the search.
                foreach (var accLevel in rc.ListofAccLevels)
                {
                    if (accLevel.ID != (rvo.Content as AccessLevel).ID) continue;
                    rvo.Content = accLevel;
                    break;
                }
            }

            //Сценарии
            if ((rvo.Content is Script) && (rc.ListofScripts != null))
            {
                // A single script node takes the rc script with the same ID; the first match wins.
                foreach (var rubiconScript in rc.ListofScripts)
                {
                    if ((rubiconScript as Script).ID != (rvo.Content as Script).ID) continue;
                    rvo.Content = rubiconScript;
                    break;
                }
            }

            //Зоны времени
            if ((rvo.Content is TimeZone) && (rc.ListofTimeZone != null))
            {
                // A single time zone node is matched by Number rather than ID; the first match
                // wins.
                foreach (var zone in rc.ListofTimeZone)
                {
                    if ((zone as TimeZone).Number != (rvo.Content as TimeZone).Number) continue;
                    rvo.Content = zone;
                    break;
                }
            }

            //АЦП
            if ((rvo.Content is AISettings) && (rc.AISettings != null)) { rvo.Content = rc.AISettings; }

            // Only WireSettingsLocal inside the existing merge object is replaced; the merge
            // object and its second constructor argument stay as they were.
            if ((rvo.Content is WireSettingsMerge) && (rvo.Name.IndexOf(Resources.Wire1) >= 0) && (rc.WireSettings1 != null))
                { (rvo.Content as WireSettingsMerge).WireSettingsLocal = rc.WireSettings1; }

            if ((rvo.Content is WireSettingsMerge) && (rvo.Name.IndexOf(Resources.Wire2) >= 0) && (rc.WireSettings2 != null))
                { (rvo.Content as WireSettingsMerge).WireSettingsLocal = rc.WireSettings2; }


            //RS485Lines
            if ((rvo.Content is RS485Line) && (rc.RS485Lines != null))
            {
                // There is no break, so if several rc lines share the same Line number the last
                // one becomes the content.
                foreach (var tmpRs485Line in rc.RS485Lines)
                {
                    if ((tmpRs485Line as RS485Line).Line == (rvo.Content as RS485Line).Line)
                    {
                        rvo.Content = tmpRs485Line;
                    }
                }
            }

            //Работа со списком устройств!
            if ((rvo.Content is RS485Line) && (rc.NDevices != null))
            {
                // clearOld is the only way existing device nodes under a line are dropped. Without
                // it, devices from rc.NDevices are appended without looking for an existing node
                // for the same device, unlike the RS485Settings branch below.
                if (clearOld)
                {
                    rvo.Children.Clear();
                }
                foreach (var newDevice in rc.NDevices)
                {
                    var newVirtualObj = new RubiconVisualObject(newDevice.ToString(), newDevice, rvo, false);
                    newVirtualObj.State = defstate;
                    if ((rvo.Content as RS485Line).Line == newDevice.Line)
                    {
                        rvo.Children.Add(newVirtualObj);
                        // Each KA2 device gets two wire child nodes. They wrap the device's
                        // WireSetting1 and WireSetting2, or a fresh WireSettings when either is
                        // null, so the Hardware branch can index Children[0] and Children[1].
                        if (newDevice is KA2)
                        {
                            newVirtualObj.Children.Add(new RubiconVisualObject(
                                RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE1),
                                new WireSettingsMerge((newDevice as KA2).WireSetting1 != null ? 
                                    (newDevice as KA2).WireSetting1 : new WireSettings(), null), 
                                    newVirtualObj, false));
                            newVirtualObj.Children.Add(new RubiconVisualObject(
                                RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE2),
                                new WireSettingsMerge((newDevice as KA2).WireSetting2 != null ? 
                                    (newDevice as KA2).WireSetting2 : new WireSettings(), null), 
                                    newVirtualObj, false));
                        }
                    }
                }
            }

            //RS485Settings
            if ((rvo.Content is RS485Settings) && (rc.RS485Settings != null))
            {
                //Устаревший объект для совместимости со старыми версиями исполнительных
                rvo.Content = rc.RS485Settings;
                
                //Добавить виртуальные объекты каналов, если оборудование считывается в виде устаревшего объекта RS485Settings
                foreach (var newDevice in rc.RS485Settings.Devices)
                {
                    // Devices whose hardware type is 240 get no node under the legacy
                    // RS485Settings tree.
                    if ((int)newDevice.ID.HardwareType == AnyHardwareType) continue;
                    var existingVirtChildObj = (RubiconVisualObject)null;
                    foreach (var childVirObj in rvo.Children)
                    {
                        // Existing device nodes are matched by ComplexID. The cast assumes every
                        // child of this node holds Hardware content.
                        if ((childVirObj.Content as Hardware).ID.ComplexID != newDevice.ID.ComplexID) continue;
                        existingVirtChildObj = childVirObj;
                        break;
                    }

                    // An unseen device gets a new node, plus wire children for a KA2; defstate is
                    // set only after those children are added.
                    if (existingVirtChildObj == null)
                    {
                        var newVirtualObj = new RubiconVisualObject(newDevice.ToString(), newDevice, rvo, false);
                        rvo.Children.Add(newVirtualObj);
                        if (newDevice is KA2)
                        {
                            newVirtualObj.Children.Add(new RubiconVisualObject(
                                RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE1),
                                new WireSettingsMerge((newDevice as KA2).WireSetting1 != null ? 
                                    (newDevice as KA2).WireSetting1 : new WireSettings(), null), 
                                    newVirtualObj, false));
                            newVirtualObj.Children.Add(new RubiconVisualObject(
                                RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE2),
                                new WireSettingsMerge((newDevice as KA2).WireSetting2 != null ? 
                                    (newDevice as KA2).WireSetting2 : new WireSettings(), null), 
                                    newVirtualObj, false));
                        }
                        newVirtualObj.State = defstate;
                    }
                    else
                    {
                        // For a known device only Content is swapped; the node and its wire
                        // children are kept. Then every child of the line, not only this one, is
                        // given defstate.
                        existingVirtChildObj.Content = newDevice;
                        //Все дочерние элементы помечаем как прочитанные
                        foreach (var childVirObj in rvo.Children)
                        {
                            childVirObj.State = defstate;
                        }
                    }
                }
            }

            //ИП - Areas
            if ((rvo.Content is VIRTOBJECTTYPE) &&
                ((VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_AREAS) &&
                (rc.ListofAreaFiles != null))
            {
                //Добавляем каждый раздел в дочерний элемент ИП - Область
                foreach (var areaFile in rc.ListofAreaFiles)
                {
                    // One node per area file, named after the area. Each is recursed at once so
                    // the Area branch below fills in its TCOs. These nodes are appended without
                    // checking for area nodes already present.
                    var newVirtAreaObj = new RubiconVisualObject(areaFile.Area.Name, areaFile.Area, rvo, false);
                    rvo.Children.Add(newVirtAreaObj);
                    AddVisObjects(rc, newVirtAreaObj, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
                }
            }

            //ИП - Область: разделы
            if ((rvo.Content is Area) && (rc.ListofAreaFiles != null))
            {
                // An area node is always rebuilt from scratch. If no area file in rc has its
                // AreaID, it is left with no children.
                rvo.Children.Clear();

                #region Заполнеяем область

                //Поиск Radion из ИП - Области с соответствующим номером радиона которое содержит потомков-объекты ТСО
                var selAreaFile = (AreaFile)null;
                foreach (var areaFile in rc.ListofAreaFiles)
                {
                    // The area file is matched by AreaID; the first match wins.
                    if (areaFile.Area.AreaID != (rvo.Content as Area).AreaID) continue;
                    selAreaFile = areaFile;
                    break;
                }

                //Найден
                if (selAreaFile != null)
                {
                    // The node takes rc's Area object, so later edits act on the data just read.
                    rvo.Content = selAreaFile.Area;

                    foreach (var tco in selAreaFile.TCOs)
                    {
                        var newTCOVirObject = new RubiconVisualObject(tco.ToString(), tco, rvo, false);
                        // The address refresh runs while the new TCO node is not yet among rvo's
                        // children; only afterwards is it appended.
                        RefreshTCOSisAddr(tco, newTCOVirObject, rvo);
                        rvo.Children.Add(newTCOVirObject);
                    }
                    // rvo.Parent is the areas section here, so script link names are recomputed
                    // over every area after this one is rebuilt.
                    RefreshScriptLinkNames(rvo.Parent);
                }

                #endregion
            }

            // Users are merged by Number. A known user gets the new content and defstate. A new
            // user is appended with its constructor's default state. Nodes whose Number is missing
            // from rc stay in place.
            if ((rvo.Content is VIRTOBJECTTYPE) && ((VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_USERS) &&
                (rc.ListofUsers_v2 != null))
            {
                foreach (var tmpUserDb in rc.ListofUsers_v2)
                {
                    var existingVirtUserDBObj = (RubiconVisualObject)null;
                    foreach (var childVirObj in rvo.Children)
                    {
                        // The cast assumes every child of the users section holds a UserDB.
                        if ((childVirObj.Content as UserDB).Number != tmpUserDb.Number) continue;
                        existingVirtUserDBObj = childVirObj;
                        break;
                    }

                    if (existingVirtUserDBObj == null)
                    {
                        var newVirtUserDBObj = new RubiconVisualObject(tmpUserDb.Name, tmpUserDb, rvo, false);
                        rvo.Children.Add(newVirtUserDBObj);
                    }
                    else
                    {
                        existingVirtUserDBObj.Content = tmpUserDb;
                        existingVirtUserDBObj.State = defstate;
                    }
                }
            }

            // The calendar node takes rc.Calendar when present, and its children are merged with
            // rc.ListofTimeZone by Number, in the same way as users.
            if (rvo.Content is Calendar)
            {
                if (rc.Calendar != null) { rvo.Content = rc.Calendar; }

                if (rc.ListofTimeZone != null)
                {
                    foreach (var tmpCalendar in rc.ListofTimeZone)
                    {
                        var existingVirtTimeZoneObj = (RubiconVisualObject)null;
                        foreach (var childVirObj in rvo.Children)
                        {
                            // The cast assumes every child of the calendar node holds a TimeZone.
                            if ((childVirObj.Content as TimeZone).Number != tmpCalendar.Number) continue;
                            existingVirtTimeZoneObj = childVirObj;
                            break;
                        }

                        if (existingVirtTimeZoneObj == null)
                        {
                            var newVirtTimeZoneObj = new RubiconVisualObject(tmpCalendar.Name, tmpCalendar, rvo, false);
                            rvo.Children.Add(newVirtTimeZoneObj);
                        }
                        else
                        {
                            existingVirtTimeZoneObj.Content = tmpCalendar;
                            existingVirtTimeZoneObj.State = defstate;
                        }
                    }
                }
            }

            // Access levels are merged by ID. A matching child only has its Content replaced and
            // keeps its state; an unmatched rc level is appended.
            if (rvo.Content is VIRTOBJECTTYPE && (VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_AL)
            {
                var exist = false;
                if (rc.ListofAccLevels != null)
                {
                    foreach (var accLevel in rc.ListofAccLevels)
                    {
                        var found = false;
                        foreach (var childVirObj in rvo.Children)
                        {
                            if ((childVirObj.Content as AccessLevel).ID != accLevel.ID) continue;
                            childVirObj.Content = accLevel;
                            found = true;
                            break;
                        }
                        // exist records whether level ID 0 came from rc; if not, the children are
                        // searched for it below.
                        if (accLevel.ID == 0) exist = true;
                        if (found) continue;
                        var newVirtAccLevel = new RubiconVisualObject(accLevel.Name, accLevel, rvo, false);
                        rvo.Children.Add(newVirtAccLevel);
                    }
                }

                // A level 0 already in the tree also counts, so a second default level is never
                // inserted.
                if (!exist)
                {
                    foreach (var childVirObj in rvo.Children)
                    {
                        if ((childVirObj.Content as AccessLevel).ID != 0) continue;
                        exist = true;
                        break;
                    }
                }

                // When no level 0 exists anywhere, a default level is put first at index 0.
                // rvo.Parent must be the RubiconConfig root, whose Version selects 4 for PPKE9
                // firmware and 0 otherwise as the first constructor argument.
                if (!exist)
                {
                    var lvl = new AccessLevel((ushort)((rvo.Parent.Content as RubiconConfig).Version == RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9 ? 4 : 0), 0);
                    rvo.Children.Insert(0, new RubiconVisualObject(lvl.Name, lvl, rvo, false));
                }
            }

            // Scripts are merged by ID like users: a known script gets new content and defstate, a
            // new one is appended with its ToString text as its name.
            if ((rvo.Content is VIRTOBJECTTYPE) && ((VIRTOBJECTTYPE)rvo.Content == VIRTOBJECTTYPE.VOT_SCRIPTS) &&
                (rc.ListofScripts != null))
            {
                foreach (var rubiconScript in rc.ListofScripts)
                {
                    var existingVirtScriptObj = (RubiconVisualObject)null;
                    foreach (var childVirObj in rvo.Children)
                    {
                        if ((childVirObj.Content as Script).ID != rubiconScript.ID) continue;
                        existingVirtScriptObj = childVirObj;
                        break;
                    }

                    if (existingVirtScriptObj == null)
                    {
                        var newVirtScriptObj = new RubiconVisualObject(rubiconScript.ToString(), rubiconScript, rvo,
                            false);
                        rvo.Children.Add(newVirtScriptObj);
                    }
                    else
                    {
                        existingVirtScriptObj.Content = rubiconScript;
                        existingVirtScriptObj.State = defstate;
                    }
                }
            }
            
            // A single device node is refreshed. Where its rc data comes from depends on the
            // parent: the legacy RS485Settings container or an RS485Line.
            if (rvo.Content is Hardware)
            {
                if (rvo.Parent.Content is RS485Settings && rc.RS485Settings != null)
                {
                    foreach(var hardware in rc.RS485Settings.Devices)
                    {
                        // Devices are matched by FileID. oldHardware is kept so the same object
                        // can be found in the parent's Devices list.
                        if (hardware.FileID != (rvo.Content as Hardware).FileID) continue;
                        var oldHardware = rvo.Content;

                        // When the hardware type changed, the node is swapped for a new one built
                        // for that type. The new node is appended at the end of the parent's
                        // children, so its position changes. rvo now points to the new node for
                        // the rest of the method, including the final state.
                        if ((rvo.Content as Hardware).HWType != hardware.HWType)
                        {
                            //Замена визуального объекта
                            var parentObject = rvo.Parent;
                            parentObject.Children.Remove(rvo);
                            rvo = new RubiconVisualObject(hardware.ToString(), hardware, parentObject, false);
                            parentObject.Children.Add(rvo);
                            if (hardware is KA2)
                            {
                                rvo.Children.Add(new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE1),
                                    new WireSettingsMerge((hardware as KA2).WireSetting1 != null ? (hardware as KA2).WireSetting1 : new WireSettings(), null), rvo, false));
                                rvo.Children.Add(new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE2),
                                    new WireSettingsMerge((hardware as KA2).WireSetting2 != null ? (hardware as KA2).WireSetting2 : new WireSettings(), null), rvo, false));
                            }
                        }
                        //Замена программного объекта
                        for (var i = 0; i < (rvo.Parent.Content as RS485Settings).Devices.Count; i++)
                        {
                            // The parent's data list is updated by reference identity, so the
                            // RS485Settings object and the tree keep pointing at the same device
                            // instance.
                            if (oldHardware != (rvo.Parent.Content as RS485Settings).Devices[i]) continue;
                            (rvo.Parent.Content as RS485Settings).Devices[i] = hardware;
                            break;
                        }
                        //Замена объекта визуализации
                        rvo.Content = hardware;
                        // For a KA2 the two wire children take the new WireSetting1 and
                        // WireSetting2; this relies on Children[0] and Children[1] being those
                        // wire nodes.
                        if (!(hardware is KA2)) break;
                        (rvo.Children[0].Content as WireSettingsMerge).WireSettingsLocal = (hardware as KA2).WireSetting1;
                        (rvo.Children[1].Content as WireSettingsMerge).WireSettingsLocal = (hardware as KA2).WireSetting2;
                        break;
                    }
                }
                // Line devices live only in the tree, so no parent list is updated here. The loop
                // continues rather than breaking, so every rc device with this FileID is applied
                // in turn and the last one wins.
                if(rvo.Parent.Content is RS485Line && rc.NDevices != null)
                {
                    foreach (var hardware in rc.NDevices)
                    {
                        // After a swap, rvo.Content is the new device with the same FileID, so
                        // later matches in this loop still find it.
                        if (hardware.FileID != (rvo.Content as Hardware).FileID) continue;

                        if ((rvo.Content as Hardware).HWType != hardware.HWType)
                        {
                            //Замена визуального объекта
                            var parentObject = rvo.Parent;
                            parentObject.Children.Remove(rvo);
                            rvo = new RubiconVisualObject(hardware.ToString(), hardware, parentObject, false);
                            parentObject.Children.Add(rvo);
                            if (hardware is KA2)
                            {
                                rvo.Children.Add(new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE1),
                                    new WireSettingsMerge((hardware as KA2).WireSetting1 != null ? (hardware as KA2).WireSetting1 : new WireSettings(), null), rvo, false));
                                rvo.Children.Add(new RubiconVisualObject(RubiconVisualObject.ConvertVirtObjTypeToString(VIRTOBJECTTYPE.VOT_WIRE2),
                                    new WireSettingsMerge((hardware as KA2).WireSetting2 != null ? (hardware as KA2).WireSetting2 : new WireSettings(), null), rvo, false));
                            }
                        }
                        //Замена объекта визуализации
                        rvo.Content = hardware;
                        if (!(hardware is KA2)) continue;
                        (rvo.Children[0].Content as WireSettingsMerge).WireSettingsLocal = (hardware as KA2).WireSetting1;
                        (rvo.Children[1].Content as WireSettingsMerge).WireSettingsLocal = (hardware as KA2).WireSetting2;
                    }
                }
            }

            //Пользователи
            if ((rvo.Content is UserDB) && (rc.ListofUsers_v2 != null))
            {
                // A user node delegates to its users section, so the whole user list is merged
                // from rc; rvo itself is then marked OS_WRITED below.
                AddVisObjects(rc, rvo.Parent, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
            }

            //ИП: Область: ТСО
            if (rvo.Content is TCO || rvo.Content is AreaLink)
            {
                // A TCO or AreaLink reloads its parent. When that parent is an Area node and rc
                // has area files, the Area branch clears and rebuilds its children, so this rvo is
                // no longer among them afterwards.
                AddVisObjects(rc, rvo.Parent, false, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
            }

            //ИП - Основные настройки - Сеть Ethernet
            if ((rvo.Content is IPDeviceSettings) && (rc.IPDeviceSettings != null)) { rvo.Content = rc.IPDeviceSettings; }

            if (rvo.Content is IpHardware)
            {
                // An IP device reloads its parent with clearOld passed through, so the whole IP
                // device list is either rebuilt or merged.
                AddVisObjects(rc, rvo.Parent, clearOld, RubiconVisualObject.OBJECTSTATE.OS_WRITED);
            }
            else if ((rvo.Content is IPDeviceSettings) && (rc.IpDevices != null))
            {
                // With clearOld every IP device node is dropped and rebuilt from rc.IpDevices.
                // Otherwise nodes are matched by FileId, and IP devices absent from rc are kept.
                if (clearOld) { rvo.Children.Clear(); }
                foreach (var ipHardware in rc.IpDevices)
                {
                    var existingIpHardWareObj = (RubiconVisualObject)null;
                    foreach (var childVirObj in rvo.Children)
                        if (childVirObj.Content is IpHardware && (childVirObj.Content as IpHardware).FileId == ipHardware.FileId)
                        {
                            existingIpHardWareObj = childVirObj;
                            break;
                        }

                    if (existingIpHardWareObj == null)
                    {
                        existingIpHardWareObj = new RubiconVisualObject(ipHardware.ToString(), ipHardware, rvo, false);
                        rvo.Children.Add(existingIpHardWareObj);
                    }
                    else
                    {
                        // The name is refreshed along with Content because it comes from the
                        // device's ToString text, which can change when the device data changes.
                        existingIpHardWareObj.Name = ipHardware.ToString();
                        existingIpHardWareObj.Content = ipHardware;
                    }
                }
            }

            //ИП - Основные настройки - UDP
            if ((rvo.Content is UDPServerSettings) && (rc.UdpSettings != null)) { rvo.Content = rc.UdpSettings; }

            // Whichever node rvo ends on, including a replacement node from the Hardware branch,
            // is marked OS_WRITED whatever defstate is; defstate applies only to children set
            // above.
            if (rvo != null) { rvo.State = RubiconVisualObject.OBJECTSTATE.OS_WRITED; }
        }

        
        #endregion
    }
}
