/*
 * Turns device status reports into what the configuration tree shows: an image, a hint and a
 * status suffix for each node, plus a written/saved state from comparing files.
 * ShowConfigurationStatuses and its V4 counterpart walk the root's direct children and route area
 * groups, RS-485 groups and the analog-input group to per-kind Show methods. Those methods match
 * tree nodes against the status list by identifiers and write the mapped results onto each
 * matching node. Images, hints and colors come from side-effect-free Get methods, each ranking the
 * ExtendedStatus flags in its own fixed priority. The two paths differ in key: ID/serial-number
 * pairs versus node ID/ND pairs. ResetConfigurationStatuses clears everything the Show methods
 * wrote, because they only touch nodes that find a match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconCfg
{
    static partial class Helper
    {
        /// <summary>
        /// Walks the whole subtree depth-first and sets each node's write state by comparing its
        /// own file with the device's file list. A file with the same FileID, the same size and the
        /// same CRC marks the node OS_WRITED. A mismatch, or no entry with that FileID, only
        /// demotes OS_WRITED to OS_SAVED; nodes in any other state keep it. Example: state
        /// OS_WRITED, entry with the same ID but a different CRC gives OS_SAVED. With duplicate
        /// FileIDs, each match is applied in list order.
        /// </summary>
        public static void ShowConfigurationDifferences(RubiconVisualObject rvo, List<IFilepackable> realFiles)
        {
            IFilepackable file=rvo.file;
            if(file!=null)
            {
                // Stays true only if no entry in realFiles shares this FileID; the check after the
                // loop uses it to catch a file the device does not hold.
                bool git=true;
                foreach(IFilepackable filepackable in realFiles)
                {
                    if(file.FileID==filepackable.FileID)
                    {
                        if(filepackable.FileDataSize==file.FileData.Length&&filepackable.CRC==file.CRC)
                        {
                            rvo.State=RubiconVisualObject.OBJECTSTATE.OS_WRITED;
                        }
                        else
                        {
                            if(rvo.State==RubiconVisualObject.OBJECTSTATE.OS_WRITED)
                            {
                                rvo.State=RubiconVisualObject.OBJECTSTATE.OS_SAVED;
                            }
                        }
                        git=false;
                    }
                }
                if(git&&rvo.State==RubiconVisualObject.OBJECTSTATE.OS_WRITED)
                {
                    rvo.State=RubiconVisualObject.OBJECTSTATE.OS_SAVED;
                }
            }
            // Children are visited even when this node has no file, so group nodes without a file
            // still pass the comparison down to their children.
            foreach(RubiconVisualObject rvo1 in rvo.Children)
            {
                Helper.ShowConfigurationDifferences(rvo1, realFiles);
            }
        }
        /// <summary>
        /// Builds the area tooltip as a comma-separated list in a fixed order: extinguishing, fire,
        /// alarm, trouble, automatics, armed, tamper, not ready, reset and bypass. A configuration
        /// error returns its own message at once and hides every other flag. With no flag set the
        /// text is "Норма" (normal). Example: FireState FS_ATTENTION and AlarmEnabled give "Пожар 1
        /// (Внимание), На охране".
        /// </summary>
        public static string GetAreaHint(ExtendedStatus Status)
        {
            string result = "";
            if(Status.ErrorStatus)
            {
                return "Ошибка конфигурации (попробуйте записать область)";
            }
            if(Status.ExtinguichingState!=ExtendedStatus.EXTINGUISHINGSTATE.FS_AUTO_OFF)
            {
                // The separator goes in only when some text is already present, so the list never
                // starts with a comma; each later section repeats this check.
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_END_OF_EXTINGUICHING)
                {
                    result+="Пожаротушение закончено";
                }
                else if(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_EVACUATION)
                {
                    result+="Идет эвакуация";
                }
                else if(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_EXTINGUICHING)
                {
                    result+="Идет пожаротушение";
                }
            }
            if(Status.FireState!=ExtendedStatus.FIRESTATE.FS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
                {
                    result+="Пожар 1 (Внимание)";
                }
                else
                {
                    result+="Пожар 2 (Пожар)";
                }
            }
            if(Status.AlarmState!=ExtendedStatus.ALARMSTATE.AS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_BURGLARY)
                {
                    result+="Проникновение";
                }
                else if(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_ALARM)
                {
                    result+="Тревога";
                }
                else if(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_SILENTALARM)
                {
                    result+="Тихая тревога";
                }
            }
            // Every non-normal trouble kind gives the same generic text here; GetTCOHint and
            // GetNDHint spell out the kind instead.
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Есть неисправности";
            }
            if(Status.AutomaticsOn)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Автоматика Включена";
            }
            if(Status.AlarmEnabled)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="На охране";
            }
            if(Status.Tampered)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Технологический сигнал";
            }
            if(Status.Not_Ready)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Не готова";
            }
            if(Status.Wait)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Сброс (попытка восстановления)";
            }
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Есть в ремонте (обходе)";
            }
            // An empty result means no flag matched, so the hint falls back to the normal text
            // rather than staying blank.
            if(result=="")
            {
                return "Норма";
            }
            return result;
        }
        /// <summary>
        /// Chooses the color for a device object by fixed priority; the first matching rule wins.
        /// Order: configuration error, bypass, fire, alarm, trouble, access point not normal,
        /// switched on, armed, not ready, default. For a device, bypass outranks fire and alarm;
        /// GetAreaColorType ranks bypass last.
        /// </summary>
        public static RubiconEventObject.COLORTYPE GetTCOColorType(ExtendedStatus Status)
        {
            if(Status.ErrorStatus)
            {
                return RubiconEventObject.COLORTYPE.COLOR_FAULT;
            }
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                return RubiconEventObject.COLORTYPE.COLOR_BYPASS;
            }
            if(Status.FireState!=ExtendedStatus.FIRESTATE.FS_NORME)
            {
                // Both fire levels give the same color here; the attention/fire difference shows
                // only in the hint and image.
                if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
                {
                    return RubiconEventObject.COLORTYPE.COLOR_FIRE;
                }
                return RubiconEventObject.COLORTYPE.COLOR_FIRE;
            }
            if(Status.AlarmState!=ExtendedStatus.ALARMSTATE.AS_NORME)
            {
                return RubiconEventObject.COLORTYPE.COLOR_ALARM;
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                return RubiconEventObject.COLORTYPE.COLOR_FAULT;
            }
            if(Status.APState!=ExtendedStatus.ACCPOINTSTATE.NORM)
            {
                return RubiconEventObject.COLORTYPE.COLOR_TECH;
            }
            if(Status.OnOff)
            {
                return RubiconEventObject.COLORTYPE.COLOR_ON;
            }
            if(Status.AlarmEnabled)
            {
                return RubiconEventObject.COLORTYPE.COLOR_ARMED;
            }
            if(Status.Not_Ready)
            {
                return RubiconEventObject.COLORTYPE.COLOR_NOT_READY;
            }
            return RubiconEventObject.COLORTYPE.COLOR_DEFAULT;
        }
        /// <summary>
        /// Chooses an area's color by fixed priority: configuration error, any extinguishing state
        /// other than automatic-off, fire, alarm, trouble, automatics on or armed, tamper, not
        /// ready or waiting, bypass, default. Example: an armed area with a trouble shows
        /// COLOR_FAULT, because trouble is checked before armed.
        /// </summary>
        public static RubiconEventObject.COLORTYPE GetAreaColorType(ExtendedStatus Status)
        {
            if(Status.ErrorStatus)
            {
                return RubiconEventObject.COLORTYPE.COLOR_FAULT;
            }
            // Every extinguishing stage (evacuation, extinguishing, finished) counts as fire, even
            // when FireState is still normal.
            if(Status.ExtinguichingState!=ExtendedStatus.EXTINGUISHINGSTATE.FS_AUTO_OFF)
            {
                return RubiconEventObject.COLORTYPE.COLOR_FIRE;
            }
            if(Status.FireState!=ExtendedStatus.FIRESTATE.FS_NORME)
            {
                if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
                {
                    return RubiconEventObject.COLORTYPE.COLOR_FIRE;
                }
                return RubiconEventObject.COLORTYPE.COLOR_FIRE;
            }
            if(Status.AlarmState!=ExtendedStatus.ALARMSTATE.AS_NORME)
            {
                return RubiconEventObject.COLORTYPE.COLOR_ALARM;
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                return RubiconEventObject.COLORTYPE.COLOR_FAULT;
            }
            if(Status.AutomaticsOn)
            {
                return RubiconEventObject.COLORTYPE.COLOR_ARMED;
            }
            if(Status.AlarmEnabled)
            {
                return RubiconEventObject.COLORTYPE.COLOR_ARMED;
            }
            if(Status.Tampered)
            {
                return RubiconEventObject.COLORTYPE.COLOR_TECH;
            }
            if(Status.Not_Ready)
            {
                return RubiconEventObject.COLORTYPE.COLOR_NOT_READY;
            }
            if(Status.Wait)
            {
                return RubiconEventObject.COLORTYPE.COLOR_NOT_READY;
            }
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                return RubiconEventObject.COLORTYPE.COLOR_BYPASS;
            }
            return RubiconEventObject.COLORTYPE.COLOR_DEFAULT;
        }
        /// <summary>
        /// Builds the device tooltip in the same comma-joined way as GetAreaHint, but with the
        /// device flags. It names the exact trouble kind, the access-point lock state and the
        /// bypass kind, and adds switched-on. A configuration error again short-circuits, and no
        /// flags give "Норма".
        /// </summary>
        public static string GetTCOHint(ExtendedStatus Status)
        {
            string result="";
            if(Status.ErrorStatus)
            {
                return "Ошибка конфигурации (попробуйте записать область)";
            }
            if(Status.FireState!=ExtendedStatus.FIRESTATE.FS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                // For devices, attention reads plain "Пожар" and any other non-normal fire state
                // reads "Пожар 2"; area hints word these two levels differently.
                if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
                {
                    result+="Пожар";
                }
                else
                {
                    result+="Пожар 2";
                }
            }
            if(Status.AlarmState!=ExtendedStatus.ALARMSTATE.AS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_BURGLARY)
                {
                    result+="Проникновение";
                }
                else if(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_ALARM)
                {
                    result+="Тревога";
                }
                else if(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_SILENTALARM)
                {
                    result+="Тихая тревога";
                }
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_WARNING)
                {
                    result+="Предупреждение";
                }
                else if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_TROUBLE)
                {
                    result+="Неисправность";
                }
                else if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_LOSTCONNECTION)
                {
                    result+="Нет связи";
                }
            }
            if(Status.APState!=ExtendedStatus.ACCPOINTSTATE.NORM)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.APState==ExtendedStatus.ACCPOINTSTATE.BLOCKED)
                {
                    result+="Заблокирована";
                }
                else if(Status.APState==ExtendedStatus.ACCPOINTSTATE.DEBLOCKED)
                {
                    result+="Разблокирована";
                }
            }
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.Bypass==ExtendedStatus.BYPASSSTATE.DISABLE)
                {
                    result+="В ремонте";
                }
                else if(Status.Bypass==ExtendedStatus.BYPASSSTATE.DISABLE_BY_ARM)
                {
                    result+="Обойден до снятия";
                }
                else if(Status.Bypass==ExtendedStatus.BYPASSSTATE.DISABLE_BY_RESTORE)
                {
                    result+="Обойден до восстановления";
                }
            }
            if(Status.OnOff)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Включено";
            }
            if(Status.AlarmEnabled)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="На охране";
            }
            if(Status.Not_Ready)
            {
                if(result!="")
                {
                    result+=", ";
                }
                result+="Не готов";
            }
            if(Status.Wait)
            {
                if(result!="")
                {
                    result+=", ";
                }
                // The Wait flag reads as waiting to start for a device; the area hint uses the
                // same flag for a reset attempt.
                result+="Ожидание старта";
            }
            if(result=="")
            {
                return "Норма";
            }
            return result;
        }
        /// <summary>
        /// Wire tooltips come from the error code, not from ExtendedStatus: CODE_NOT_USED reads as
        /// normal and every other code uses the library's text for that code.
        /// </summary>
        private static string GetWireHintString(ERRORCODE ErrorCode)
        {
            if(ErrorCode==ERRORCODE.CODE_NOT_USED)
            {
                return "Норма";
            }
            return RubiconLink.ConvertErrorCodeToString(ErrorCode);
        }
        /// <summary>
        /// Tooltip for a network device: only the trouble state is reported. The
        /// configuration-error text refers to writing the network device instead of the area.
        /// </summary>
        private static string GetNDHint(ExtendedStatus Status)
        {
            string result="";
            if(Status.ErrorStatus)
            {
                return "Ошибка конфигурации (попробуйте записать сетевое устройство)";
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                if(result!="")
                {
                    result+=", ";
                }
                if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_WARNING)
                {
                    result+="Предупреждение";
                }
                else if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_TROUBLE)
                {
                    result+="Неисправность";
                }
                else if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_LOSTCONNECTION)
                {
                    result+="Нет связи";
                }
            }
            if(result=="")
            {
                return "Норма";
            }
            return result;
        }
        /// <summary>
        /// Returns an empty string for any status, so an area's status suffix stays blank and all
        /// area detail appears in the hint.
        /// </summary>
        private static string GetAreaStatusString(ExtendedStatus Status)
        {
            return "";
        }
        /// <summary>
        /// Status suffix shared by devices, wires and network devices: empty for CODE_NOT_USED,
        /// otherwise the code's text in parentheses with a leading space, e.g. " (text)".
        /// </summary>
        private static string GetTCOStatusString(ERRORCODE ErrorCode)
        {
            if(ErrorCode==ERRORCODE.CODE_NOT_USED)
            {
                return "";
            }
            return " (" + RubiconLink.ConvertErrorCodeToString(ErrorCode) + ")";
        }
        /// <summary>
        /// Picks the area icon by priority: fire or any active extinguishing stage, attention, any
        /// alarm kind, any trouble, armed or automatics on, not ready, bypass, otherwise disarmed.
        /// ErrorStatus, Tampered and Wait do not affect the icon. Paths are relative image paths
        /// with backslash separators.
        /// </summary>
        private static string GetAreaImageStatus(ExtendedStatus Status)
        {
            if((Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_END_OF_EXTINGUICHING)||(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_EVACUATION)||(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_EXTINGUICHING)||(Status.FireState==ExtendedStatus.FIRESTATE.FS_FIRE))
            {
                return "Images\\AreaFire.png";
            }
            if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
            {
                return "Images\\AreaAttention.png";
            }
            if((Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_ALARM)||(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_SILENTALARM)||(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_BURGLARY))
            {
                return "Images\\AreaAlarm.png";
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                return "Images\\AreaFault.png";
            }
            if(Status.AutomaticsOn||Status.AlarmEnabled)
            {
                return "Images\\AreaArmed.png";
            }
            if(Status.Not_Ready)
            {
                return "Images\\AreaNotReady.png";
            }
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                return "Images\\AreaBypass.png";
            }
            return "Images\\AreaDisarmed.png";
        }
        /// <summary>
        /// Same ranking as GetAreaImageStatus, but returns the Link variant of each icon for
        /// area-link objects shown among an area's children.
        /// </summary>
        private static string GetAreaLinkImageStatus(ExtendedStatus Status)
        {
            if((Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_END_OF_EXTINGUICHING)||(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_EVACUATION)||(Status.ExtinguichingState==ExtendedStatus.EXTINGUISHINGSTATE.FS_EXTINGUICHING)||(Status.FireState==ExtendedStatus.FIRESTATE.FS_FIRE))
            {
                return "Images\\AreaFireLink.png";
            }
            if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
            {
                return "Images\\AreaAttentionLink.png";
            }
            if((Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_ALARM)||(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_SILENTALARM)||(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_BURGLARY))
            {
                return "Images\\AreaAlarmLink.png";
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                return "Images\\AreaFaultLink.png";
            }
            if(Status.AutomaticsOn||Status.AlarmEnabled)
            {
                return "Images\\AreaArmedLink.png";
            }
            if(Status.Not_Ready)
            {
                return "Images\\AreaNotReadyLink.png";
            }
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                return "Images\\AreaBypassLink.png";
            }
            return "Images\\AreaDisarmedLink.png";
        }
        /// <summary>
        /// Device icon priority: bypass first, then fire, attention, alarm, trouble, not ready,
        /// switched on, access point, normal. Example: a bypassed device that is also in fire shows
        /// the bypass icon.
        /// </summary>
        private static string GetTCOImageStatus(ExtendedStatus Status)
        {
            if(Status.Bypass!=ExtendedStatus.BYPASSSTATE.NOT)
            {
                return "Images\\TcoBypass.png";
            }
            if(Status.FireState==ExtendedStatus.FIRESTATE.FS_FIRE)
            {
                return "Images\\TcoFire.png";
            }
            if(Status.FireState==ExtendedStatus.FIRESTATE.FS_ATTENTION)
            {
                return "Images\\TcoAttention.png";
            }
            if((Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_ALARM)||(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_SILENTALARM)||(Status.AlarmState==ExtendedStatus.ALARMSTATE.AS_BURGLARY))
            {
                return "Images\\TcoAlarm.png";
            }
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                // Lost connection gets its own icon; every other trouble kind shares the generic
                // fault icon.
                if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_LOSTCONNECTION)
                {
                    return "Images\\TcoDisconnected.png";
                }
                return "Images\\TcoFault.png";
            }
            if(Status.Not_Ready)
            {
                return "Images\\TcoNotReady.png";
            }
            if(Status.OnOff)
            {
                return "Images\\TcoOn.png";
            }
            // Any access-point state other than NORM and BLOCKED shows the released icon.
            if(Status.APState!=ExtendedStatus.ACCPOINTSTATE.NORM)
            {
                if(Status.APState==ExtendedStatus.ACCPOINTSTATE.BLOCKED)
                {
                    return "Images\\TcoBlocked.png";
                }
                return "Images\\TcoReleased.png";
            }
            return "Images\\TcoNorm.png";
        }
        /// <summary>
        /// Script links have only two icons: started when OnOff is set, otherwise normal; every
        /// other flag is ignored.
        /// </summary>
        private static string GetScriptImageStatus(ExtendedStatus Status)
        {
            if(Status.OnOff)
            {
                return "Images\\ScriptLinkStarted.png";
            }
            return "Images\\ScriptLinkNorm.png";
        }
        /// <summary>
        /// Network-device icon: lost connection and other trouble get separate icons, anything else
        /// is normal.
        /// </summary>
        private static string GetNDImageStatus(ExtendedStatus Status)
        {
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                if(Status.TroubleState==ExtendedStatus.TROUBLESTATE.TS_LOSTCONNECTION)
                {
                    return "Images\\Rs485DeviceDisconnected.png";
                }
                return "Images\\Rs485DeviceFault.png";
            }
            return "Images\\Rs485DeviceNorm.png";
        }
        /// <summary>
        /// Wire icon: any non-normal trouble state is a fault; no other flag counts.
        /// </summary>
        private static string GetWireImageStatus(ExtendedStatus Status)
        {
            if(Status.TroubleState!=ExtendedStatus.TROUBLESTATE.TS_NORME)
            {
                return "Images\\AddressWireFault.png";
            }
            return "Images\\AddressWireNorm.png";
        }
        /// <summary>
        /// Applies the status whose ObjSNID matches this object's ID and serial number; both must
        /// be equal. Only nodes holding a TCO are handled, and children are not visited. If several
        /// statuses match, each is applied in turn and the last one stays.
        /// </summary>
        private static void ShowTCOStatuses(RubiconVisualObject rvo, List<RequestedStatus> statuses, UInt16 AreaID)
        {
            if(rvo.Content is TCO)
            {
                TCO tco=(TCO)rvo.Content;
                foreach(RequestedStatus requestedStatus in statuses)
                {
                    if((requestedStatus.ObjSNID.ID==((RubiconConfigObject)tco).ObjSNID.ID)&&(requestedStatus.ObjSNID.SerialNumber==((RubiconConfigObject)tco).ObjSNID.SerialNumber))
                    {
                        // Within the TCO branch, content that is also an AreaLink or ScriptLink
                        // gets that kind's icon; the hint and status suffix still use the device
                        // rules.
                        if(rvo.Content is AreaLink)
                        {
                            rvo.SetNewImageUri(Helper.GetAreaLinkImageStatus(requestedStatus.Status));
                        }
                        else if(rvo.Content is ScriptLink)
                        {
                            rvo.SetNewImageUri(Helper.GetScriptImageStatus(requestedStatus.Status));
                        }
                        else
                        {
                            rvo.SetNewImageUri(Helper.GetTCOImageStatus(requestedStatus.Status));
                        }
                        rvo.Hint=Helper.GetTCOHint(requestedStatus.Status);
                        rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                    }
                }
            }
        }
        /// <summary>
        /// Finds the area's own status, marked by an area ID of zero and an object ID equal to
        /// AreaID, and applies it. Then it passes the status list to the area's direct children,
        /// one level only, to update the devices and links inside the area.
        /// </summary>
        private static void ShowAreaStatuses(RubiconVisualObject rvo, List<RequestedStatus> statuses)
        {
            if(!(rvo.Content is Area))
            {
                return;
            }
            Area area=(Area)rvo.Content;
            foreach(RequestedStatus requestedStatus in statuses)
            {
                if(requestedStatus.AreaSNID.ID==0&&requestedStatus.ObjSNID.ID==area.AreaID)
                {
                    rvo.SetNewImageUri(Helper.GetAreaImageStatus(requestedStatus.Status));
                    rvo.Hint = Helper.GetAreaHint(requestedStatus.Status);
                    rvo.StatusString=Helper.GetAreaStatusString(requestedStatus.Status);
                }
            }
            foreach(RubiconVisualObject rvo1 in rvo.Children)
            {
                Helper.ShowTCOStatuses(rvo1, statuses, area.AreaID);
            }
        }
        /// <summary>
        /// Updates one wire node of a device, identified by sn. The node's display name decides
        /// which wire it is: a name containing the Wire1 resource text matches object ID 40960, one
        /// containing Wire2 matches 45056. The area ID must be zero and the serial number must
        /// equal sn.
        /// </summary>
        private static void ShowWireStatuses(RubiconVisualObject rvo, List<RequestedStatus> statuses, uint sn)
        {
            if(!(rvo.Content is WireSettingsMerge))
            {
                return;
            }
            if(rvo.Name.IndexOf(Properties.Resources.Wire1)>=0)
            {
                foreach(RequestedStatus requestedStatus in statuses)
                {
                    if((requestedStatus.AreaSNID.ID==0)&&(requestedStatus.ObjSNID.ID==40960)&&(sn==requestedStatus.ObjSNID.SerialNumber))
                    {
                        rvo.SetNewImageUri(Helper.GetWireImageStatus(requestedStatus.Status));
                        rvo.Hint=Helper.GetWireHintString(requestedStatus.ErrorCode);
                        rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                    }
                }
                // Returning here means a name that contains both resource texts is treated only as
                // wire 1.
                return;
            }
            if(rvo.Name.IndexOf(Properties.Resources.Wire2)>=0)
            {
                foreach(RequestedStatus requestedStatus in statuses)
                {
                    if((requestedStatus.AreaSNID.ID==0)&&(requestedStatus.ObjSNID.ID==45056)&&(sn==requestedStatus.ObjSNID.SerialNumber))
                    {
                        rvo.SetNewImageUri(Helper.GetWireImageStatus(requestedStatus.Status));
                        rvo.Hint=Helper.GetWireHintString(requestedStatus.ErrorCode);
                        rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                    }
                }
            }
        }
        /// <summary>
        /// A network device's own status has both area ID and object ID zero, and its serial number
        /// equals the device's ComplexID. Only HT_KA2 devices then update their wire children,
        /// passing that same ComplexID as the serial to match.
        /// </summary>
        private static void ShowNdStatuses(RubiconVisualObject rvo, List<RequestedStatus> statuses)
        {
            if(!(rvo.Content is Hardware))
            {
                return;
            }
            Hardware hardware=(Hardware)rvo.Content;
            foreach(RequestedStatus requestedStatus in statuses)
            {
                if(requestedStatus.AreaSNID.ID==0&&requestedStatus.ObjSNID.ID==0&&hardware.ID.ComplexID==requestedStatus.ObjSNID.SerialNumber)
                {
                    rvo.SetNewImageUri(Helper.GetNDImageStatus(requestedStatus.Status));
                    rvo.Hint=Helper.GetNDHint(requestedStatus.Status);
                    rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                }
            }
            if(hardware.HWType==HARDWARETYPE.HT_KA2)
            {
                foreach(RubiconVisualObject rvo1 in rvo.Children)
                {
                    Helper.ShowWireStatuses(rvo1, statuses, hardware.ID.ComplexID);
                }
            }
        }
        /// <summary>
        /// Clears image, status suffix and hint on the given node and on every node below it,
        /// including nodes that no status would reach. The Show methods write only nodes that find
        /// a match, so without this pass unmatched nodes keep values from an earlier status read.
        /// </summary>
        public static void ResetConfigurationStatuses(RubiconVisualObject parent)
        {
            parent.ResetImageUri();
            parent.StatusString="";
            parent.Hint="";
            foreach(RubiconVisualObject rvo in parent.Children)
            {
                Helper.ResetConfigurationStatuses(rvo);
            }
        }
        /// <summary>
        /// Walks only the root's direct children and dispatches each group by its content. The
        /// VOT_AREAS virtual group sends its areas to ShowAreaStatuses. Both RS-485 settings and
        /// RS-485 line groups send their devices to ShowNdStatuses. The analog-input group sends
        /// its wires to ShowWireStatuses. Virtual groups of other kinds, and any other content, are
        /// skipped.
        /// </summary>
        public static void ShowConfigurationStatuses(RubiconVisualObject parent, List<RequestedStatus> statuses)
        {
            foreach(RubiconVisualObject rvo in parent.Children)
            {
                // Virtual group content is a boxed enum, so the exact type is checked first;
                // unboxing a value of another type with the cast would throw InvalidCastException.
                if(rvo.Content.GetType() == typeof(VIRTOBJECTTYPE))
                {
                    if(((VIRTOBJECTTYPE) rvo.Content) == VIRTOBJECTTYPE.VOT_AREAS)
                    {
                        foreach(RubiconVisualObject rvo2 in rvo.Children)
                        {
                            Helper.ShowAreaStatuses(rvo2, statuses);
                        }
                    }
                }
                else if(rvo.Content is RS485Settings)
                {
                    foreach(RubiconVisualObject rvo2 in rvo.Children)
                    {
                        Helper.ShowNdStatuses(rvo2, statuses);
                    }
                }
                else if(rvo.Content is RS485Line)
                {
                    foreach(RubiconVisualObject rvo2 in rvo.Children)
                    {
                        Helper.ShowNdStatuses(rvo2, statuses);
                    }
                }
                else if(rvo.Content is AISettings)
                {
                    foreach(RubiconVisualObject rvo2 in rvo.Children)
                    {
                        try
                        {
                            // The main unit's wire serial is built as a HardwareID of type HT_PPK
                            // from the root's serial number, cast to ushort. In an unchecked
                            // context that keeps only the low 16 bits, so 65537 becomes 1. The
                            // value is rebuilt for each child.
                            uint normaId=(new HardwareID(HARDWARETYPE.HT_PPK,
                                                         (ushort)((RubiconConfig)parent.Content).SerialNumber)).ComplexID;
                            Helper.ShowWireStatuses(rvo2, statuses, normaId);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
        }

        #region V4.7
        /// <summary>
        /// V4 version of ShowTCOStatuses: a status matches when its Node ID and ND equal the
        /// object's ObjNDID pair instead of the ID/serial-number pair. Icon, hint and suffix rules
        /// are the same, and children are not visited.
        /// </summary>
        private static void ShowTCOStatusesV4(RubiconVisualObject rvo, List<RequestedStatusV4> statuses,
                                            UInt16 AreaID)
        {
            if(rvo.Content is TCO)
            {
                TCO tco=(TCO)rvo.Content;
                foreach(RequestedStatusV4 requestedStatus in statuses)
                {
                    if((requestedStatus.Node.ID==((RubiconConfigObject)tco).ObjNDID.ID)&&(requestedStatus.Node.ND==((RubiconConfigObject)tco).ObjNDID.ND))
                    {
                        if(rvo.Content is AreaLink)
                        {
                            rvo.SetNewImageUri(Helper.GetAreaLinkImageStatus(requestedStatus.Status));
                        }
                        else if(rvo.Content is ScriptLink)
                        {
                            rvo.SetNewImageUri(Helper.GetScriptImageStatus(requestedStatus.Status));
                        }
                        else
                        {
                            rvo.SetNewImageUri(Helper.GetTCOImageStatus(requestedStatus.Status));
                        }
                        rvo.Hint=Helper.GetTCOHint(requestedStatus.Status);
                        rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                    }
                }
            }
        }
        /// <summary>
        /// V4 version of ShowAreaStatuses: the area's own status has Area.ID zero and Node.ID equal
        /// to AreaID. The list is then passed to the area's direct children through
        /// ShowTCOStatusesV4.
        /// </summary>
        private static void ShowAreaStatusesV4(RubiconVisualObject rvo, List<RequestedStatusV4> statuses)
        {
            if(!(rvo.Content is Area))
            {
                return;
            }
            Area area=(Area)rvo.Content;
            foreach(RequestedStatusV4 requestedStatus in statuses)
            {
                if(requestedStatus.Area.ID==0&&requestedStatus.Node.ID==area.AreaID)
                {
                    rvo.SetNewImageUri(Helper.GetAreaImageStatus(requestedStatus.Status));
                    rvo.Hint = Helper.GetAreaHint(requestedStatus.Status);
                    rvo.StatusString=Helper.GetAreaStatusString(requestedStatus.Status);
                }
            }
            foreach(RubiconVisualObject rvo1 in rvo.Children)
            {
                Helper.ShowTCOStatusesV4(rvo1, statuses, area.AreaID);
            }
        }
        /// <summary>
        /// V4 wire matching uses the same name test and object IDs 40960 and 45056 as
        /// ShowWireStatuses. The device is identified by the node's ND value instead of a serial
        /// number.
        /// </summary>
        private static void ShowWireStatusesV4(RubiconVisualObject rvo, List<RequestedStatusV4> statuses, ushort nd)
        {
            if(!(rvo.Content is WireSettingsMerge))
            {
                return;
            }
            if(rvo.Name.IndexOf(Properties.Resources.Wire1)>=0)
            {
                foreach(RequestedStatusV4 requestedStatus in statuses)
                {
                    if((requestedStatus.Area.ID==0)&&(requestedStatus.Node.ID==40960)&&(nd==requestedStatus.Node.ND))
                    {
                        rvo.SetNewImageUri(Helper.GetWireImageStatus(requestedStatus.Status));
                        rvo.Hint=Helper.GetWireHintString(requestedStatus.ErrorCode);
                        rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                    }
                }
                return;
            }
            if(rvo.Name.IndexOf(Properties.Resources.Wire2)>=0)
            {
                foreach(RequestedStatusV4 requestedStatus in statuses)
                {
                    if((requestedStatus.Area.ID==0)&&(requestedStatus.Node.ID==45056)&&(nd==requestedStatus.Node.ND))
                    {
                        rvo.SetNewImageUri(Helper.GetWireImageStatus(requestedStatus.Status));
                        rvo.Hint=Helper.GetWireHintString(requestedStatus.ErrorCode);
                        rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                    }
                }
            }
        }
        /// <summary>
        /// V4 network devices are matched on their FileID against Node.ND, with both area ID and
        /// node ID zero. HT_KA2 devices pass the same FileID to their wire children as the ND
        /// value.
        /// </summary>
        private static void ShowNdStatusesV4(RubiconVisualObject rvo, List<RequestedStatusV4> statuses)
        {
            if(!(rvo.Content is Hardware))
            {
                return;
            }
            Hardware hardware=(Hardware)rvo.Content;
            foreach(RequestedStatusV4 requestedStatus in statuses)
            {
                if(requestedStatus.Area.ID==0&&requestedStatus.Node.ID==0&&hardware.FileID==requestedStatus.Node.ND)
                {
                    rvo.SetNewImageUri(Helper.GetNDImageStatus(requestedStatus.Status));
                    rvo.Hint=Helper.GetNDHint(requestedStatus.Status);
                    rvo.StatusString=Helper.GetTCOStatusString(requestedStatus.ErrorCode);
                }
            }
            if(hardware.HWType==HARDWARETYPE.HT_KA2)
            {
                foreach(RubiconVisualObject rvo1 in rvo.Children)
                {
                    Helper.ShowWireStatusesV4(rvo1, statuses, hardware.FileID);
                }
            }
        }
        /// <summary>
        /// Same group dispatch as ShowConfigurationStatuses, but with V4 statuses keyed by node ID
        /// and ND.
        /// </summary>
        public static void ShowConfigurationStatusesV4(RubiconVisualObject parent, List<RequestedStatusV4> statuses)
        {
            foreach(RubiconVisualObject rvo in parent.Children)
            {
                if(rvo.Content.GetType() == typeof(VIRTOBJECTTYPE))
                {
                    if(((VIRTOBJECTTYPE) rvo.Content) == VIRTOBJECTTYPE.VOT_AREAS)
                    {
                        foreach(RubiconVisualObject rvo2 in rvo.Children)
                        {
                            Helper.ShowAreaStatusesV4(rvo2, statuses);
                        }
                    }
                }
                else if(rvo.Content is RS485Settings)
                {
                    foreach(RubiconVisualObject rvo2 in rvo.Children)
                    {
                        Helper.ShowNdStatusesV4(rvo2, statuses);
                    }
                }
                else if(rvo.Content is RS485Line)
                {
                    foreach(RubiconVisualObject rvo2 in rvo.Children)
                    {
                        Helper.ShowNdStatusesV4(rvo2, statuses);
                    }
                }
                else if(rvo.Content is AISettings)
                {
                    foreach(RubiconVisualObject rvo2 in rvo.Children)
                    {
                        try
                        {
                            // Analog-input wires on the main unit are matched with ND 0 instead of
                            // a value derived from the root's serial number. Exceptions for a
                            // child are dropped just as in the non-V4 path.
                            Helper.ShowWireStatusesV4(rvo2, statuses, 0);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
        }
        #endregion
    }
}
