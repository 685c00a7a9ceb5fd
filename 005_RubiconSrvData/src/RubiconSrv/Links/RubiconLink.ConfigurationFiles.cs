/*
 * Removes configuration files either from a folder under SDCardPath or from the controller over
 * its command link, and reads files back from either place. RemoveConfigurationFromOutSystem turns
 * a request kind and an optional numeric parameter into a list of IFilepackable entries, and then
 * deletes each entry by its path or by a delete command. Those entries come either from paged file
 * listings of the target by ID range (GetFilesFromTo, GetFilesFromToByLine) or from the in-memory
 * RubiconContent through the Get* builders. The builders wrap each present part of the content in
 * its file type and return an empty list when that part is null, and GetHardwareFile picks the
 * wrapper for a device by its runtime type. The reading half fetches raw bytes from a local path,
 * or in 240-byte chunks from the controller, and passes them to DeserializeObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using comserv;
using RubiconSrv.Data;

namespace RubiconSrv.Links
{
    public partial class RubiconLink
    {
        /// <summary>
        /// Returns an empty string on success, or the text of the first error, which stops the
        /// remaining deletions. A parameter of 0 usually means every file of the requested kind. A
        /// non-zero parameter, in the ID-range cases, selects exactly that one file ID, truncated
        /// to 16 bits by the cast.
        /// </summary>
        private string RemoveConfigurationFromOutSystem(
                                            CONFIGURATIONREQUEST request,
                                            UInt64 param,
                                            RubiconContent rc,
                                            OUTSYSTEM outSys,
                                            OnProgressChanged progress)
        {
            // filesToRemove collects entries found by listing the target itself, and temp collects
            // entries built from the in-memory content; both are merged at the end of the switch.
            List<IFilepackable> filesToRemove = new List<IFilepackable>();
            List<IFilepackable> temp = null;
            switch (request)
            {
                case CONFIGURATIONREQUEST.ALL_V2:
                case CONFIGURATIONREQUEST.ALL_V4:
                    {
                        // Lists every non-zero 16-bit ID, so all files the target reports are
                        // removed.
                        GetFilesFromTo(outSys, filesToRemove, 1, 65535);
                        break;
                    }
                case CONFIGURATIONREQUEST.ALL_AREAS_V2:
                    {
                        // With param 0 the whole area range Area.FirstID..Area.LastID is listed;
                        // otherwise only the single area file whose ID equals param.
                        GetFilesFromTo(outSys, filesToRemove, (param == 0) ? RubiconSrv.Data.Area.FirstID : (UInt16)param, (param == 0) ? RubiconSrv.Data.Area.LastID : (UInt16)param);
                        break;
                    }
                case CONFIGURATIONREQUEST.ALL_AREAS_V4:
                    {
                        // Same as the V2 case, but the upper bound is AreaFile.LastIndexV4.
                        GetFilesFromTo(outSys, filesToRemove, (param == 0) ? RubiconSrv.Data.Area.FirstID : (UInt16)param, (param == 0) ? AreaFile.LastIndexV4 : (UInt16)param);
                        break;
                    }
                case CONFIGURATIONREQUEST.ALL_USERS:
                    {
                        temp = GetUsersToWrite(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.COM_SETTINGS:
                    {
                        temp = GetComSettings(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.RS485_SETTINGS_1:
                    {
                        if (param == 0)
                        {
                            // The line value is passed to the listing so that only files of that
                            // RS485 line inside the V4 hardware range are collected; the same
                            // pattern repeats for the other two lines below with their own line
                            // values.
                            GetFilesFromToByLine(outSys, filesToRemove, HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, 6401);
                        }
                        else
                        {
                            // A non-zero param names one file ID directly, and the line filter is
                            // not applied.
                            GetFilesFromTo(outSys, filesToRemove, (UInt16)param, (UInt16)param);
                        }
                        break;
                    }
                case CONFIGURATIONREQUEST.RS485_SETTINGS_2:
                    {
                        if (param == 0)
                        {
                            GetFilesFromToByLine(outSys, filesToRemove, HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, 6402);
                        }
                        else
                        {
                            GetFilesFromTo(outSys, filesToRemove, (UInt16)param, (UInt16)param);
                        }
                        break;
                    }
                case CONFIGURATIONREQUEST.RS485_SETTINGS_3:
                    {
                        if (param == 0)
                        {
                            GetFilesFromToByLine(outSys, filesToRemove, HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, 6403);
                        }
                        else
                        {
                            GetFilesFromTo(outSys, filesToRemove, (UInt16)param, (UInt16)param);
                        }
                        break;
                    }
                case CONFIGURATIONREQUEST.RS485_SETTINGS:
                    {
                        if (param == 0)
                        {
                            // With param 0 the list holds both the device files built from the
                            // content and the files listed in the hardware range, so one ID can
                            // appear twice; the second delete then finds no file, which the loop
                            // below treats as success for both targets.
                            temp = GetRS485Settings(rc, param);
                            GetFilesFromTo(outSys, filesToRemove, HardwareFile.FirstIndex, HardwareFile.LastIndex);
                        }
                        else
                        {
                            GetFilesFromTo(outSys, filesToRemove, (UInt16)param, (UInt16)param);
                        }
                        break;
                    }
                case CONFIGURATIONREQUEST.AISETTINGSWITHWIRE:
                    {
                        // Both halves always run, even when the first one fails; wire settings are
                        // removed with param 0, so both wire files are included.
                        string aiErr = RemoveConfigurationFromOutSystem(CONFIGURATIONREQUEST.AISETTINGS, param, rc, outSys, progress);
                        string wireErr = RemoveConfigurationFromOutSystem(CONFIGURATIONREQUEST.WIRESETTINGS_V2, 0, rc, outSys, progress);
                        if (aiErr != "" || wireErr != "")
                        {
                            // The AI error wins when both fail; on success temp stays null and
                            // filesToRemove stays empty, so the loop below does nothing and "" is
                            // returned.
                            return aiErr != "" ? aiErr : wireErr;
                        }
                        break;
                    }
                case CONFIGURATIONREQUEST.AISETTINGS:
                    {
                        temp = GetAISettings(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.WIRESETTINGS_V2:
                    {
                        temp = GetWireSettings(rc, param);
                        break;
                    }
                case CONFIGURATIONREQUEST.IP_DEVICES:
                    {
                        // With param 0 the listing covers IDs 28673 through 32767 inclusive.
                        GetFilesFromTo(outSys, filesToRemove, (param == 0) ? (UInt16)28673 : (UInt16)param, (param == 0) ? (UInt16)32767 : (UInt16)param);
                        break;
                    }
                case CONFIGURATIONREQUEST.RS232_SETTINGS:
                    {
                        temp = GetRS232Settings(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.SMS:
                    {
                        temp = GetSms(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.USERS_V2:
                    {
                        temp = GetUsers_v2(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.USERS_V4:
                    {
                        temp = GetUsers_v4(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.ACCESSLEVELS:
                case CONFIGURATIONREQUEST.ACCESSLEVELS_V4:
                    {
                        temp = GetAccLevels(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.SCRIPTS:
                    {
                        temp = GetScripts(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.PERIPHERYCONF:
                    {
                        temp = GetPeripheryConf(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.RS485_NDEVICE:
                    {
                        // param is ignored here; passing 0 and -1 selects every device on every
                        // line.
                        temp = GetRS485LineDevices(rc, 0, -1);
                        break;
                    }
                case CONFIGURATIONREQUEST.CALENDAR:
                    {
                        temp = GetCalendar(rc);
                        break;
                    }
                case CONFIGURATIONREQUEST.TIMEZONE:
                    {
                        // With param 0 this covers the 16 IDs from 25089 through 25104; note that
                        // the condition here is written as param != 0, the reverse of the other
                        // cases.
                        GetFilesFromTo(outSys, filesToRemove, (param != 0) ? (UInt16)param : (UInt16)25089, (param != 0) ? (UInt16)param : (UInt16)25104);
                        break;
                    }
                case CONFIGURATIONREQUEST.IPSETTINGS:
                    {
                        temp = GetIPSettings(rc);
                        break;
                    }
                // Unknown request kinds build no list, so the method returns "" without deleting
                // anything.
                default:
                    break;
            }
            if (temp != null)
            {
                filesToRemove.AddRange(temp);
            }
            // i counts entries already processed, so progress is computed before the increment:
            // with 5 entries it reports 0, 20, 40, 60 and 80 percent and never reaches 100 inside
            // the loop.
            int i = 0;
            foreach (var fileToRemove in filesToRemove)
            {
                ShowProgress(progress, (byte)(i * 100.0 / filesToRemove.Count), "Удаление: "+fileToRemove.Description);
                i++;
                string filepath = "";
                // Only the out path is used here; an entry for which no path is produced is
                // skipped without an error.
                GetFileData(fileToRemove, out filepath);
                if (filepath == "")
                {
                    continue;
                }
                switch (outSys)
                {
                    case OUTSYSTEM.FILESYSTEM:
                        {
                            try
                            {
                                // A file that is already missing is skipped rather than reported,
                                // which keeps duplicate entries from failing the removal.
                                if (File.Exists(Path.Combine(SDCardPath, filepath)))
                                {
                                    File.Delete(Path.Combine(SDCardPath, filepath));
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                // The first exception ends the method; files deleted before it
                                // stay deleted.
                                return e.Message;
                            }
                            break;
                        }
                    case OUTSYSTEM.COMPORT:
                        {
                            byte[] buf;
                            // The file ID is sent as two bytes in BitConverter byte order, and
                            // only the ID of the entry is used, not its path.
                            var rc2 = DoBaseCommand(BASECOMMAND.BC_FILEDELETE, BitConverter.GetBytes((UInt16)fileToRemove.FileID), out buf);
                            switch (rc2)
                            {
                                // A missing file on the controller counts as removed, matching the
                                // file-system branch.
                                case RETCODE.RC_OK:
                                case RETCODE.RC_FILENOTFOUND:
                                    break;
                                default:
                                    // Any other return code stops the loop and is returned as
                                    // text.
                                    return ConvertRetCodeToString(rc2);
                            }
                        }
                        break;
                }
            }
            // An empty string is the success value that callers compare against, as the
            // AISETTINGSWITHWIRE case does.
            return "";
        }

        /// <summary>
        /// Appends one Filepackable per file the target reports in from..to, copying ID, version,
        /// header CRC and size from the listing. The listing is paged: after each batch, from moves
        /// just past the last ID returned, and the loop ends when a call returns no entries.
        /// Example: for 1..65535, a first batch with IDs 3 and 7 sets from to 8 for the next call.
        /// </summary>
        public void GetFilesFromTo(OUTSYSTEM outSys, List<IFilepackable> list, UInt16 from, UInt16 to)
        {
            List<RubiconFileInfo> filesInfo = null;
            do
            {
                filesInfo = GetFilesList(from, to, outSys == OUTSYSTEM.FILESYSTEM, 0);
                foreach (var fileInfo in filesInfo)
                {
                    list.Add(new Filepackable { FileID = (FILEIDS)fileInfo.ID, FileVersion = fileInfo.Version, hdrCRC = fileInfo.CRC16, hdrDatasize = fileInfo.Size });
                    // The 16-bit ID 65535 plus one would wrap to 0 and restart the listing, so the
                    // method stops as soon as that ID is seen.
                    if (fileInfo.ID == UInt16.MaxValue)
                    {
                        return;
                    }
                    from = (UInt16)(fileInfo.ID + 1);
                }
            } while (filesInfo != null && filesInfo.Count > 0);
        }


        /// <summary>
        /// Same paging as GetFilesFromTo, but the line value is forwarded to GetFilesList to
        /// restrict the listing to one line, and there is no stop at ID 65535.
        /// </summary>
        public void GetFilesFromToByLine(OUTSYSTEM outSys, List<IFilepackable> list, UInt16 from, UInt16 to, UInt16 line)
        {
            List<RubiconFileInfo> filesInfo = null;
            do
            {
                filesInfo = GetFilesList(from, to, outSys == OUTSYSTEM.FILESYSTEM,line);
                foreach (var fileInfo in filesInfo)
                {
                    list.Add(new Filepackable { FileID = (FILEIDS)fileInfo.ID, FileVersion = fileInfo.Version, hdrCRC = fileInfo.CRC16, hdrDatasize = fileInfo.Size });
                    from = (UInt16)(fileInfo.ID + 1);
                }
            } while (filesInfo != null && filesInfo.Count > 0);
        }

        /// <summary>
        /// A null list gives an empty result; otherwise each access level is wrapped in its own
        /// AccessLevelFile, in list order.
        /// </summary>
        private static List<IFilepackable> GetAccLevels(RubiconContent rc)
        {
            if (rc.ListofAccLevels == null)
            {
                return new List<IFilepackable>();
            }
            var res = new List<IFilepackable>();
            foreach (var element in rc.ListofAccLevels)
            {
                res.Add(new AccessLevelFile(element));
            }
            return res;
        }

        /// <summary>
        /// A null list gives an empty result; otherwise each script becomes one ScriptFile, in list
        /// order.
        /// </summary>
        private static List<IFilepackable> GetScripts(RubiconContent rc)
        {
            if (rc.ListofScripts == null)
            {
                return new List<IFilepackable>();
            }
            var res = new List<IFilepackable>();
            foreach (var element in rc.ListofScripts)
            {
                res.Add(new ScriptFile(element));
            }
            return res;
        }

        /// <summary>
        /// Checks are tried in order and the first match wins; because is also matches subclasses,
        /// a device type derived from an earlier listed type gets the earlier wrapper. Unknown
        /// device types give null, which the callers skip.
        /// </summary>
        public static IFilepackable GetHardwareFile(Hardware hw)
        {
            if (hw is KA2)
            {
                return new KA2File(hw as KA2);
            }
            if (hw is KD2)
            {
                return new KD2File(hw as KD2);
            }
            if (hw is SKIU01)
            {
                return new SKIU01File(hw as SKIU01);
            }
            if (hw is SKIU02)
            {
                return new SKIU02File(hw as SKIU02);
            }
            if (hw is SKIU06)
            {
                return new SKIU06File(hw as SKIU06);
            }
            if (hw is BISR)
            {
                return new BISRFile(hw as BISR);
            }
            if (hw is BIS01)
            {
                return new BIS01File(hw as BIS01);
            }
            if (hw is PPD)
            {
                return new PPDFile(hw as PPD);
            }
            if (hw is PU03)
            {
                return new PUO03File(hw as PU03);
            }
            if (hw is PUO03r)
            {
                return new PUO03rFile(hw as PUO03r);
            }
            if (hw is SKSHS01)
            {
                return new SKSHS01File(hw as SKSHS01);
            }
            if (hw is SKSHS02)
            {
                return new SKSHS02File(hw as SKSHS02);
            }
            if (hw is SKSHS04)
            {
                return new SKSHS04File(hw as SKSHS04);
            }
            if (hw is SKSHS16)
            {
                return new SKSHS16File(hw as SKSHS16);
            }
            if (hw is TI)
            {
                return new TIFile(hw as TI);
            }
            if (hw is RkLadoga)
            {
                return new RkLadogaFile(hw as RkLadoga);
            }
            if (hw is IBP)
            {
                return new IBPFile(hw as IBP);
            }
            if (hw is SKUP)
            {
                return new SKUPFile(hw as SKUP);
            }
            if (hw is PPO)
            {
                return new PPOFile(hw as PPO);
            }
            return null;
        }

        /// <summary>
        /// Builds one file per RS485 device, filtered by FileID when param is non-zero, followed by
        /// one RS485SettingsFile for the settings themselves. Devices without a FileID get
        /// consecutive IDs from 20481. num advances for every wrapped device, including those with
        /// their own ID. Example: devices with FileIDs 0, 20490 and 0 get 20481, 20490 and 20483.
        /// </summary>
        private static List<IFilepackable> GetRS485Settings(RubiconContent rc, UInt64 param)
        {
            var res = new List<IFilepackable>();
            UInt16 num = 20481;
            IFilepackable res2 = null;
            if (rc.RS485Settings != null)
            {
                foreach (var hw in rc.RS485Settings.Devices)
                {
                    if (param == 0 || hw.FileID == (Int64)param)
                    {
                        res2 = GetHardwareFile(hw);
                        if (res2 != null)
                        {
                            if (hw.FileID == 0)
                            {
                                res2.FileID = (FILEIDS)num;
                            }
                            else
                            {
                                res2.FileID = (FILEIDS)hw.FileID;
                            }
                            res.Add(res2);
                            num++;
                        }
                    }
                }
                // The settings file is added whenever RS485Settings is present, even when param
                // selected a single device.
                res.Add(new RS485SettingsFile(rc.RS485Settings));
            }
            return res;
        }

        /// <summary>
        /// A line of -1 returns a file for every RS485 line, and any other value only the lines
        /// whose Line equals it; param plays no part in the result.
        /// </summary>
        private static List<IFilepackable> GetRS485Lines(RubiconContent rc, UInt64 param, int line)
        {
            var res = new List<IFilepackable>();
            IFilepackable tempFilepack = null;
            if (rc.RS485Lines != null)
            {
                foreach (var p in rc.RS485Lines)
                {
                    if (line == -1 || p.Line == line)
                    {
                        tempFilepack = new RS485LineFile(p);
                        res.Add(tempFilepack);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Works like GetRS485Settings with automatic IDs starting at 32769, and additionally
        /// filters by line, where any negative line means all lines.
        /// </summary>
        private static List<IFilepackable> GetRS485LineDevices(RubiconContent rc, UInt64 param, int line)
        {
            var res = new List<IFilepackable>();
            UInt16 num = 32769;
            IFilepackable res2 = null;
            if (rc.NDevices != null)
            {
                foreach (var hw in rc.NDevices)
                {
                    if (param == 0 || hw.FileID == (Int64)param)
                    {
                        res2 = GetHardwareFile(hw);
                        if (res2 != null)
                        {
                            if (hw.FileID == 0)
                            {
                                res2.FileID = (FILEIDS)num;
                            }
                            else
                            {
                                res2.FileID = (FILEIDS)hw.FileID;
                            }
                            // num still advances for devices on other lines, so a device without a
                            // FileID gets the same automatic ID whichever line is requested.
                            if (hw.Line == line || line < 0)
                            {
                                res.Add(res2);
                            }
                            num++;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns at most one file; a null section gives an empty list instead of null, so callers
        /// can add the result directly.
        /// </summary>
        private static List<IFilepackable> GetPeripheryConf(RubiconContent rc)
        {
            if (rc.PeripheryConf == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new PeripheryConfFile(rc.PeripheryConf) };
        }

        private static List<IFilepackable> GetAISettings(RubiconContent rc)
        {
            if (rc.AISettings == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new AISettingsFile(rc.AISettings) };
        }

        /// <summary>
        /// param 0 returns both wire settings files; 1 or 2 returns only that one. Each file is
        /// given its number, 1 or 2, and a missing section is skipped.
        /// </summary>
        private static List<IFilepackable> GetWireSettings(RubiconContent rc, UInt64 param)
        {
            List<IFilepackable> res = new List<IFilepackable>();
            if (rc.WireSettings1 != null)
            {
                if (param == 0 || param == 1)
                {
                    res.Add(new WireSettingsFile(1, rc.WireSettings1));
                }
            }
            if (rc.WireSettings2 != null)
            {
                if (param == 0 || param == 2)
                {
                    res.Add(new WireSettingsFile(2, rc.WireSettings2));
                }
            }
            return res;
        }

        /// <summary>
        /// A null list gives an empty result; otherwise each time zone becomes one TimeZoneFile, in
        /// list order.
        /// </summary>
        private static List<IFilepackable> GetTimeZones(RubiconContent rc)
        {
            if (rc.ListofTimeZone == null)
            {
                return new List<IFilepackable>();
            }
            var res = new List<IFilepackable>();
            foreach (var element in rc.ListofTimeZone)
            {
                res.Add(new TimeZoneFile(element));
            }
            return res;
        }

        /// <summary>
        /// Each IP device becomes an IpHardwareFile; the Cast is needed to turn the sequence into
        /// IFilepackable entries.
        /// </summary>
        private static List<IFilepackable> GetIpDevices(RubiconContent rc)
        {
            if (rc.IpDevices == null)
            {
                return new List<IFilepackable>();
            }
            return rc.IpDevices.Select(x => new IpHardwareFile(x)).Cast<IFilepackable>().ToList();
        }

        private static List<IFilepackable> GetCalendar(RubiconContent rc)
        {
            if (rc.Calendar == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new CalendarFile(rc.Calendar) };
        }

        private static List<IFilepackable> GetSms(RubiconContent rc)
        {
            if (rc.SMSCommands == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new SMSCommandsFile(rc.SMSCommands) };
        }

        private static List<IFilepackable> GetRS232Settings(RubiconContent rc)
        {
            if (rc.RS232Settings == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new RS232SettingsFile(rc.RS232Settings) };
        }

        private static List<IFilepackable> GetComSettings(RubiconContent rc)
        {
            if (rc.CommonSettings == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new CommonSettingsFile(rc.CommonSettings) };
        }

        /// <summary>
        /// All users go into a single UserList file rather than one file per user.
        /// </summary>
        private static List<IFilepackable> GetUsersToWrite(RubiconContent rc)
        {
            if (rc.ListofUsers == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new UserList(rc.ListofUsers) };
        }

        private static List<IFilepackable> GetUsers_v2(RubiconContent rc)
        {
            if (rc.ListofUsers_v2 != null)
            {
                return new List<IFilepackable> { new UserDBFile(rc.ListofUsers_v2) };
            }
            return new List<IFilepackable>();
        }

        /// <summary>
        /// Builds its file from ListofUsers_v2, exactly as GetUsers_v2 does.
        /// </summary>
        private static List<IFilepackable> GetUsers_v4(RubiconContent rc)
        {
            if (rc.ListofUsers_v2 != null)
            {
                return new List<IFilepackable> { new UserDBFile(rc.ListofUsers_v2) };
            }
            return new List<IFilepackable>();
        }

        /// <summary>
        /// The area files are already IFilepackable and are added as they are without a wrapper, so
        /// the result holds the same objects as rc.ListofAreaFiles.
        /// </summary>
        private static List<IFilepackable> GetAreasToWrite(RubiconContent rc)
        {
            if (rc.ListofAreaFiles == null)
            {
                return new List<IFilepackable>();
            }
            var res = new List<IFilepackable>();

            foreach (var element in rc.ListofAreaFiles)
            {
                res.Add(element);
            }
            return res;
        }

        /// <summary>
        /// Returns IEnumerable rather than List, unlike the other builders; the result holds at
        /// most one file.
        /// </summary>
        private static IEnumerable<IFilepackable> GetUdpSettings(RubiconContent rc)
        {
            if (rc.UdpSettings == null)
            {
                return new List<IFilepackable>();
            }
            else
            {
                return new List<IFilepackable> { new UDPServerSettingsFile(rc.UdpSettings) };
            }
        }

        private static List<IFilepackable> GetIPSettings(RubiconContent rc)
        {
            if (rc.IPDeviceSettings == null)
            {
                return new List<IFilepackable>();
            }
            return new List<IFilepackable> { new IPDeviceSettingsFile(rc.IPDeviceSettings) };
        }

        /// <summary>
        /// Считать файл из относительной директории
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        /// <param name="type">Тип считываемого файла</param>
        /// <returns>Возвращает объект типа type, если считывание прошло успешно, null в противном случае</returns>
        static private object ReadFile(string filePath, Type type)
        {
            // Exceptions from DeserializeObject reach the caller here, unlike the controller
            // overload, which turns them into null.
            var result = ReadData(filePath);
            if (result != null)
            {
                return DeserializeObject(result, type);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist; a failure to open is rethrown as
        /// ApplicationException with the original exception inside.
        /// </summary>
        static private byte[] ReadData(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return null;
            }
            BinaryReader reader = null;
            try
            {
                reader = new BinaryReader(new FileStream(filePath, FileMode.Open));

            }
            catch (Exception e)
            {
                throw new ApplicationException("Ошибка чтения данных", e);
            }
            // Reads the whole stream in one call; the length is cast to int, so a file must fit
            // that size.
            byte[] rawData = reader.ReadBytes((int)reader.BaseStream.Length);
            reader.Close();
            return rawData;
        }

        /// <summary>
        /// Считать файл из контроллера
        /// </summary>
        /// <param name="fileID">Идентификатор файла</param>
        /// <param name="type">Тип файла</param>
        /// <param name="rc">Код ошибки, если возникнет</param>
        /// <param name="fromDisk">Указатель, считывать с компьютера, а не с контроллера</param>
        private object ReadFile(FILEIDS fileID, Type type, out RETCODE rc, bool fromDisk)
        {
            // rc is only changed by the controller path; a disk read leaves it as RC_OK even when
            // the file is missing.
            rc = RETCODE.RC_OK;
            byte[] rawData = null;
            if (fromDisk)
            {
                // The local name is the 16-bit ID in lowercase hex without padding, plus
                // FILEEXTENTION; for example, ID 255 gives "ff" followed by that extension.
                rawData = ReadData(Path.Combine(SDCardPath, ((UInt16)fileID).ToString("x") + FILEEXTENTION));
            }
            else
            {
                rawData = ReadData(fileID, ref rc);
            }
            if (rawData == null)
            {
                return null;
            }
            try
            {
                // A deserialization failure is turned into null, so the caller cannot tell it from
                // a missing file.
                return DeserializeObject(rawData, type);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the file from the controller in requests of up to 240 bytes, starting at address
        /// 0, and concatenates the data of every reply until the controller answers RC_EOF. Any
        /// other code, a missing reply or one shorter than 4 bytes returns null, with rc holding
        /// that last code.
        /// </summary>
        private byte[] ReadData(FILEIDS fileID, ref RETCODE rc)
        {
            rc = RETCODE.RC_OK;
            List<byte> result = new List<byte>();
            var req = new FileReadRequest
            {
                ID = fileID,
                AddrRead = 0,
            };

            while (rc != RETCODE.RC_EOF)
            {
                // Length is set on every pass because the request object is reused for each chunk.
                req.Length = 240;
                byte[] buf;
                rc = DoBaseCommand(BASECOMMAND.BC_FILEREAD, req.CommonData, out buf);
                if (((rc == RETCODE.RC_OK) || (rc == RETCODE.RC_EOF)) && (buf != null) && (buf.Length >= 4))
                {
                    // The first 4 bytes of each reply are skipped, and the rest is parsed as a
                    // FileReadReply.
                    var answ = new FileReadReply(buf.Skip(4).ToArray());
                    // The next read address is taken from the reply, as its AddrNextRead plus its
                    // Length.
                    req.AddrRead = answ.AddrNextRead + answ.Length;
                    if (answ.Data == null)
                    {
                        return null;
                    }
                    // The data of the final chunk, which arrives with RC_EOF, is also kept.
                    result.AddRange(answ.Data);
                }
                else
                {
                    return null;
                }
            }
            // On success rc is left as RC_EOF rather than RC_OK.
            return result.ToArray();
        }

        /// <summary>
        /// Переводит объект любого типа в байтовый массив
        /// </summary>
        /// <param name="str">Объект</param>
        /// <returns>Данные</returns>
        internal static byte[] StructToByteArray(object str)
        {
            if (str == null)
            {
                return null;
            }
            // Marshal.SizeOf gives the unmanaged layout size, which sets the array length and can
            // differ from the managed size of the object.
            int len = System.Runtime.InteropServices.Marshal.SizeOf(str);
            IntPtr mem = System.Runtime.InteropServices.Marshal.AllocHGlobal(len);
            // false is passed because the freshly allocated memory holds no earlier structure to
            // release.
            System.Runtime.InteropServices.Marshal.StructureToPtr(str, mem, false);
            byte[] arr = new byte[len];
            System.Runtime.InteropServices.Marshal.Copy(mem, arr, 0, len);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(mem);
            return arr;
        }

        ///<Summary>
        ///Переводит массив байт в оъект
        ///</Summary>
        ///<param name="array">Массив байт</param>
        ///<param name="strType">Тип объекта</param>
        internal static object ByteArrayToStruct(byte[] array, Type strType)
        {
            // Exactly SizeOf(strType) bytes are copied: extra bytes in the array are ignored, and
            // a shorter array makes Marshal.Copy throw.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(strType);
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(array, 0, buffer, size);
                return System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, strType);
            }
            finally
            {
                // The unmanaged buffer is freed even when the copy or the conversion throws.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
