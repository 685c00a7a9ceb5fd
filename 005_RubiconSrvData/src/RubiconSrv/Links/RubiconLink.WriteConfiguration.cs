/*
 * Writes a RubiconContent configuration either to a connected device over RS485 or Ethernet or as
 * files under SDCardPath, and routes removal of a configuration to the same two targets. The
 * public entry points check their preconditions and return an error string, or an empty string on
 * success, before delegating to WriteConfigurationToOutSystem or RemoveConfigurationFromOutSystem.
 * GetConfigurationFiles turns a request into an ordered list of IFilepackable items, expanding
 * composite requests recursively into their parts. The write loop then saves each item as a whole
 * file or streams it to the device in chunks of up to 240 bytes through DoBaseCommand, taking the
 * next device address from each reply.
 */
#define TRACE


using RubiconSrv.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RubiconSrv.Links
{
    public partial class RubiconLink
    {
        #region Запись в прибор
        /// <summary>
        /// Overload for callers that need no progress reporting; it passes a null callback on to
        /// the write loop.
        /// </summary>
        public string WriteConfiguration(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            return WriteConfiguration(request, param, rc, null);
        }

        /// <summary>
        /// Checks run in a fixed order: content present, version compatibility, connection kind,
        /// then proxy connection. The first check that fails returns its message, and nothing is
        /// sent.
        /// </summary>
        public string WriteConfiguration(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc, OnProgressChanged progress)
        {
            if (rc == null)
            {
                return "Не задан RubiconContent";
            }

            // Because this check comes before the connection check, an incompatible version is
            // reported as a version conflict even when the device is not connected.
            if (!VersionCompatibility)
            {
                return $"Ошибка записи: {ConvertRetCodeToString(RETCODE.RC_VERSIONCONFLICT)}";
            }

            // RS485 and Ethernet both use the COMPORT output path, so they differ only in the
            // proxy underneath. Any other connection kind is rejected with a message.
            switch (ConnectionKind)
            {
                case CONNECTIONKIND.CN_RS485:
                case CONNECTIONKIND.CN_ETHERNET:
                    if (!m_CRProxy.Connected)
                    {
                        return "Прибор не подключен";
                    }
                    return WriteConfigurationToOutSystem(request, param, rc, OUTSYSTEM.COMPORT, progress);
                default:
                    return "Способ передачи конфигурации не задан";
            }
        }

        /// <summary>
        /// Порядок записи важен так как при записи области или пользователя может потребоваться указать ссылку на другую область и пользователя
        /// </summary>
        public string WriteConfigurationToDisk(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            // A missing directory is created on demand, and a failure to create it returns the
            // exception message instead of throwing.
            if (!Directory.Exists(SDCardPath))
            {
                try { Directory.CreateDirectory(SDCardPath); }
                catch (System.Exception ex) { return ex.Message; }
            }

            // Checked again after creation, so the directory must exist before any file is
            // written.
            if (!Directory.Exists(SDCardPath))
            {
                return $"На данном компьютере директория: {SDCardPath} не существует";
            }

            // Disk writes report no progress.
            return WriteConfigurationToOutSystem(request, param, rc, OUTSYSTEM.FILESYSTEM, null);
        }

        /// <summary>
        /// Порядок записи важен так как при записи области или пользователя может потребоваться указать ссылку на другую область и пользователя
        /// </summary>
        string WriteConfigurationToOutSystem(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc, OUTSYSTEM outSys, OnProgressChanged progress)
        {
            // The list order is the write order, and items may refer to areas or users written
            // earlier.
            var files = GetConfigurationFiles(request, param, rc);

            if (files == null)
                return "";

            if (rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKE && request == CONFIGURATIONREQUEST.AISETTINGS)
            {
                var files2 = GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, 1, rc);
                var files3 = GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, 2, rc);
            }

            // A full V2 write, or an RS485_SETTINGS write with param 0, first removes the existing
            // RS485 configuration with param 0. The removal result is ignored, so a failed removal
            // does not stop the write.
            if (request == CONFIGURATIONREQUEST.ALL_V2 || (request == CONFIGURATIONREQUEST.RS485_SETTINGS && param == 0))
            {
                RemoveConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS485_SETTINGS, 0, rc, outSys, progress);
            }

            // An IP_DEVICES write with param 0 likewise removes existing IP devices first, also
            // ignoring the result.
            if (request == CONFIGURATIONREQUEST.IP_DEVICES && param == 0)
            {
                RemoveConfigurationFromOutSystem(CONFIGURATIONREQUEST.IP_DEVICES, 0, rc, outSys, progress);
            }

            // Each item's share of 100 percent. For example, 8 items give 12.5, the cast adds 12
            // per item, and progress reads 1, 13, 25, and so on up to 85.
            double onePercentVal = (double)100 / files.Count;
            byte percentVal = 1;

            foreach (var item in files)
            {
                ShowProgress(progress, percentVal, $"Запись: {item.Description}...");
                // Truncation to byte drops the fraction, so the last reported value can fall short
                // of 100.
                percentVal += (byte)onePercentVal;

                string fileName = "";
                // GetFileData supplies both the bytes and the target name. An item with an empty
                // name is skipped without writing, although its progress step has already been
                // counted.
                byte[] fileData = GetFileData(item, out fileName);

                if (fileName == "")
                {
                    continue;
                }

                switch (outSys)
                {
                    case OUTSYSTEM.FILESYSTEM:
                        try
                        {
                            // File.Create replaces any file of the same name. On success, continue
                            // moves to the next item. The first exception returns its message and
                            // ends the loop, and files already written stay on disk.
                            FileStream fs = File.Create(Path.Combine(SDCardPath, fileName));
                            fs.Write(fileData, 0, fileData.Length);
                            fs.Flush();
                            fs.Close();
                            continue;
                        }
                        catch (System.Exception ex)
                        {
                            return ex.Message;
                        }
                    case OUTSYSTEM.COMPORT:

                        // startIndex is the read offset into fileData. addrWrite is the
                        // device-side address, which starts at 0 for every file and is afterwards
                        // taken from each reply.
                        int startIndex = 0;
                        uint addrWrite = 0;

                        bool EOF = false;

                        // A single request object is reused for all chunks of one file, and every
                        // field is overwritten before each send.
                        FileWriteRequest fwr = new FileWriteRequest();
                        while (EOF == false)
                        {
                            byte[] chun;
                            // A full 240-byte chunk is sent while at least 240 bytes remain;
                            // otherwise the remainder goes with EOF set. For a 500-byte file this
                            // gives 240, 240 and then 20 bytes with EOF. A 480-byte file sends two
                            // full chunks followed by a zero-length chunk with EOF.
                            if (fileData.Length >= startIndex + 240)
                            {
                                chun = new byte[240];
                                EOF = false;
                            }
                            else
                            {
                                chun = new byte[fileData.Length - startIndex];
                                EOF = true;
                            }

                            Array.Copy(fileData, startIndex, chun, 0, chun.Length);


                            fwr.AddrWrite = addrWrite;
                            fwr.EOF = EOF;
                            fwr.ID = item.FileID;
                            // The cast cannot overflow because a chunk is at most 240 bytes.
                            fwr.Length = (byte)chun.Length;
                            fwr.Data = chun;

                            byte[] bytesReply2 = null;
                            // CommonData is the serialized form of the request, built from the
                            // fields set above.
                            RETCODE ret = DoBaseCommand(BASECOMMAND.BC_FILEWRITE, fwr.CommonData, out bytesReply2);

                            if (ret == RETCODE.RC_OK)
                            {
                                // The first 4 bytes of the reply are skipped before FileWriteReply
                                // parses it. The offset and the next address are updated only from
                                // a reply of at least 4 bytes.
                                if (bytesReply2 != null && bytesReply2.Length >= 4)
                                {
                                    FileWriteReply fileWriteReply = new FileWriteReply(bytesReply2.Skip(4).ToArray());
                                    addrWrite = fileWriteReply.AddrNextWrite;
                                    startIndex += chun.Length;
                                }
                            }
                            else
                            {
                                // Any return code other than RC_OK ends the whole write with its
                                // text. Items and chunks already sent remain on the device.
                                return ConvertRetCodeToString(ret);
                            }
                        }
                        break;
                }
            }
            // An empty string signals success to every caller in this class.
            return "";
        }

        /// <summary>
        /// Always returns a new list, which is empty for requests that map to nothing. Composite
        /// requests call this method again for their parts, so the order of the calls is the order
        /// of the list.
        /// </summary>
        public static List<IFilepackable> GetConfigurationFiles(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            List<IFilepackable> filesForWrite = new List<IFilepackable>();
            switch (request)
            {
                // The V2 and V4 area requests share one builder.
                case CONFIGURATIONREQUEST.ALL_AREAS_V2:
                case CONFIGURATIONREQUEST.ALL_AREAS_V4:
                    filesForWrite.AddRange(GetAreasToWrite(rc));
                    break;
                case CONFIGURATIONREQUEST.ALL_USERS:
                    filesForWrite.AddRange(GetUsersToWrite(rc));
                    break;
                case CONFIGURATIONREQUEST.COM_SETTINGS:
                    filesForWrite.AddRange(GetComSettings(rc));
                    break;
                case CONFIGURATIONREQUEST.RS485_SETTINGS_1:
                    filesForWrite.AddRange(GetRS485LineDevices(rc, param, 1));
                    filesForWrite.AddRange(GetRS485Lines(rc, param, 1));
                    break;
                case CONFIGURATIONREQUEST.RS485_SETTINGS_2:
                    filesForWrite.AddRange(GetRS485LineDevices(rc, param, 2));
                    filesForWrite.AddRange(GetRS485Lines(rc, param, 2));
                    break;
                case CONFIGURATIONREQUEST.RS485_SETTINGS_3:
                    filesForWrite.AddRange(GetRS485LineDevices(rc, param, 3));
                    filesForWrite.AddRange(GetRS485Lines(rc, param, 3));
                    break;
                case CONFIGURATIONREQUEST.RS485_SETTINGS:
                    filesForWrite.AddRange(GetRS485Settings(rc, param));
                    break;
                // Combines AI settings and wire settings, in that order, for the same param.
                case CONFIGURATIONREQUEST.AISETTINGSWITHWIRE:
                    filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.AISETTINGS, param, rc));
                    filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc));
                    break;
                case CONFIGURATIONREQUEST.AISETTINGS:
                    filesForWrite.AddRange(GetAISettings(rc));
                    break;
                case CONFIGURATIONREQUEST.WIRESETTINGS_V2:
                    filesForWrite.AddRange(GetWireSettings(rc, param));
                    break;
                case CONFIGURATIONREQUEST.SMS:
                    filesForWrite.AddRange(GetSms(rc));
                    break;
                case CONFIGURATIONREQUEST.PERIPHERYCONF:
                    filesForWrite.AddRange(GetPeripheryConf(rc));
                    break;
                case CONFIGURATIONREQUEST.USERS_V2:
                    filesForWrite.AddRange(GetUsers_v2(rc));
                    break;
                case CONFIGURATIONREQUEST.USERS_V4:
                    filesForWrite.AddRange(GetUsers_v4(rc));
                    break;
                // ONE_AREA adds nothing, so writing it sends no files and returns an empty string.
                case CONFIGURATIONREQUEST.ONE_AREA:
                    break;
                case CONFIGURATIONREQUEST.ACCESSLEVELS:
                case CONFIGURATIONREQUEST.ACCESSLEVELS_V4:
                    filesForWrite.AddRange(GetAccLevels(rc));
                    break;
                case CONFIGURATIONREQUEST.RS232_SETTINGS:
                    filesForWrite.AddRange(GetRS232Settings(rc));
                    break;
                case CONFIGURATIONREQUEST.RS485_NDEVICE:
                    // -1 is passed as the line argument, unlike the per-line requests, which pass
                    // 1 to 3.
                    filesForWrite.AddRange(GetRS485LineDevices(rc, param, -1));
                    break;
                case CONFIGURATIONREQUEST.IP_DEVICES:
                    filesForWrite.AddRange(GetIpDevices(rc));
                    break;
                case CONFIGURATIONREQUEST.SCRIPTS:
                    filesForWrite.AddRange(GetScripts(rc));
                    break;
                case CONFIGURATIONREQUEST.CALENDAR:
                    filesForWrite.AddRange(GetCalendar(rc));
                    break;
                // Both full requests add areas, COM settings, access levels, users and RS485
                // settings in that order. V2 uses one RS485_SETTINGS request with the caller's
                // param, while V4 adds all three lines. Both then add the time zones, followed by
                // version-specific groups.
                case CONFIGURATIONREQUEST.ALL_V2:
                case CONFIGURATIONREQUEST.ALL_V4:
                    if (request == CONFIGURATIONREQUEST.ALL_V2)
                    {
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.ALL_AREAS_V2, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.COM_SETTINGS, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.ACCESSLEVELS, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.USERS_V2, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS485_SETTINGS, param, rc));
                    }

                    if (request == CONFIGURATIONREQUEST.ALL_V4)
                    {
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.ALL_AREAS_V4, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.COM_SETTINGS, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.ACCESSLEVELS_V4, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.USERS_V4, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS485_SETTINGS_1, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS485_SETTINGS_2, param, rc));
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS485_SETTINGS_3, param, rc));
                    }

                    filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.TIMEZONE, param, rc));
                    // The firmware base version picks the extra groups. For example, PPK adds only
                    // AI and wire settings, while PPKE adds nine groups ending with IP settings.
                    // PPKE9 and PPKTEBOX get no AI or wire settings, and any other version gets
                    // nothing beyond the common part.
                    switch (rc.Version)
                    {
                        case FirmwareVersion.HW_BASE_VERSION.NONE:
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.AISETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SCRIPTS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SMS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS232_SETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.IPSETTINGS, param, rc));
                            break;
                        case FirmwareVersion.HW_BASE_VERSION.PPK:
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.AISETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc));
                            break;
                        case FirmwareVersion.HW_BASE_VERSION.PPKM:
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.AISETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SCRIPTS, param, rc));
                            break;
                        case FirmwareVersion.HW_BASE_VERSION.PPKE:
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.AISETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SCRIPTS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SMS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.PERIPHERYCONF, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS232_SETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.UDPSETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.IP_DEVICES, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.IPSETTINGS, param, rc));
                            break;
                        case FirmwareVersion.HW_BASE_VERSION.PPKE9:
                        case FirmwareVersion.HW_BASE_VERSION.PPKTEBOX:
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SCRIPTS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.SMS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.RS232_SETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.UDPSETTINGS, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.IP_DEVICES, param, rc));
                            filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.IPSETTINGS, param, rc));
                            break;
                        default:
                            break;
                    }
                    break;
                case CONFIGURATIONREQUEST.IPSETTINGS:
                    filesForWrite.AddRange(GetIPSettings(rc));
                    break;
                case CONFIGURATIONREQUEST.UDPSETTINGS:
                    filesForWrite.AddRange(GetUdpSettings(rc));
                    break;
                // The calendar is attached to the time-zone request only when rc.Calendar is set,
                // which is how full writes pick up the calendar.
                case CONFIGURATIONREQUEST.TIMEZONE:
                    filesForWrite.AddRange(GetTimeZones(rc));
                    if (rc.Calendar != null)
                        filesForWrite.AddRange(GetConfigurationFiles(CONFIGURATIONREQUEST.CALENDAR, param, rc));
                    break;
                // Any request without its own case, such as ACCESSLEVELS variants not listed
                // above, yields the access-level files.
                default:
                    filesForWrite.AddRange(GetAccLevels(rc));
                    break;
            }
            return filesForWrite;
        }


        #endregion

        #region Удаление с прибора или диска
        /// <summary>
        /// Uses the same directory preparation as WriteConfigurationToDisk: create if missing,
        /// return the exception message on failure, and re-check existence before delegating.
        /// </summary>
        public string RemoveConfigurationFromDisk(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            if (!Directory.Exists(SDCardPath))
            {
                try { Directory.CreateDirectory(SDCardPath); }
                catch (System.Exception ex) { return ex.Message; }
            }

            if (!Directory.Exists(SDCardPath))
            {
                return $"На данном компьютере директория: {SDCardPath} не существует";
            }

            // Removal from disk uses the FILESYSTEM path with no progress callback.
            return RemoveConfigurationFromOutSystem(request, param, rc, OUTSYSTEM.FILESYSTEM, null);
        }

        public string RemoveConfiguration(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc)
        {
            // Overload without progress reporting, mirroring the write overload.
            return RemoveConfiguration(request, param, rc, null);
        }

        /// <summary>
        /// Applies the same precondition order as WriteConfiguration, and only the prefix of the
        /// version-conflict message differs.
        /// </summary>
        public string RemoveConfiguration(CONFIGURATIONREQUEST request, ulong param, RubiconContent rc, OnProgressChanged progress)
        {
            if (rc == null)
            {
                return "Не задан RubiconContent";
            }

            if (!VersionCompatibility)
            {
                return $"Ошибка удаления: {ConvertRetCodeToString(RETCODE.RC_VERSIONCONFLICT)}";
            }

            // As with writing, only RS485 and Ethernet are accepted. Both go through the COMPORT
            // path once the proxy reports a connection.
            switch (ConnectionKind)
            {
                case CONNECTIONKIND.CN_RS485:
                case CONNECTIONKIND.CN_ETHERNET:
                    if (!m_CRProxy.Connected)
                    {
                        return "Прибор не подключен";
                    }
                    return RemoveConfigurationFromOutSystem(request, param, rc, OUTSYSTEM.COMPORT, progress);
                default:
                    return "Способ передачи конфигурации не задан";
            }
        }

        #endregion


    }
}
