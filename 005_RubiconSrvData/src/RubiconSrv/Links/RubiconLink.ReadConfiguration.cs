/*
 * Reads a controller's configuration from an out-system into a RubiconContent object through one
 * recursive dispatcher keyed by CONFIGURATIONREQUEST. Composite requests (ALL_V2, ALL_V4, the area
 * requests, IPSETTINGS, CALENDAR, AISETTINGSWITHWIRE) call the method again for narrower requests.
 * Every nested call writes into the same rc instance, so a later read can depend on what an
 * earlier one stored; for example, RS485_SETTINGS_LIGHT does nothing once rc.RS485Settings is set.
 * Each leaf request fetches numbered files through ReadFile or GetFilesList, passing true when
 * outSys is FILESYSTEM, and copies the parsed payload into a property of rc. Progress is reported
 * through ShowProgress, and the result is an error string that is empty on success.
 */
using System;
using System.Collections.Generic;

using System.Net.Sockets;


#region Usings
using RubiconSrv.Data;
using System.IO.Ports;
#endregion

namespace RubiconSrv.Links
{
    public partial class RubiconLink
    {
        /// <summary>
        /// param selects what to read. A value of 0 means every file of the request's kind, and a
        /// nonzero value is cast to UInt16 and used as the one file ID to read. For WIRESETTINGS_V2
        /// only, 1 or 2 picks a single wire. The same param is forwarded unchanged into every
        /// nested call, so a nonzero value given to ALL_V2 or ALL_V4 picks that one ID in each
        /// list-based sub-read as well. The method returns the first kept sub-request error, else
        /// an empty string when ret is RC_OK or RC_EOF, else the text for ret.
        /// </summary>
        private string ReadConfigurationFromOutSystem(
            CONFIGURATIONREQUEST request, ulong param,
            RubiconContent rc, OUTSYSTEM outSys,  OnProgressChanged progress)
        {
            // Every branch below writes into rc, so a null rc is rejected before any file is read.
            if(rc == null)
                return "Не задан RubiconContent";

            // ret holds the code of the most recent ReadFile in this call that writes to it, and
            // the final return depends on it. ALL_V2, ALL_V4 and AISETTINGSWITHWIRE never assign
            // it, so in those cases it stays RC_OK and only subError can turn their result into an
            // error.
            RETCODE ret = RETCODE.RC_OK;
            // This is a byte that each stage sets to a rising percentage. The per-file loops add
            // truncated steps to it, and ShowProgress always receives its current value.
            byte progressValue = 1;
            string subError = "";
            // This keeps only the first error text from nested calls. It ignores empty results,
            // ignores the file-not-found text, and ignores everything when outSys is FILESYSTEM.
            // For example, if the menu read returns the not-found text and the area read later
            // returns an area error, subError becomes the area error, and any further errors are
            // dropped.
            Action<string> keepSubError = e => { if (subError == "" && outSys != OUTSYSTEM.FILESYSTEM && e != ConvertRetCodeToString(RETCODE.RC_FILENOTFOUND)) subError = e; };

            // Requests with no matching case fall through to the end with ret still RC_OK, so they
            // report 100 and return an empty string.
            switch (request)
            {
                // This reads a whole configuration by calling the method once per part, in a fixed
                // order. ALL_V4 differs from ALL_V2 in its RS-485 lines, its areas, its access
                // levels and its users. Nested calls that receive progress end with their own
                // ShowProgress of 100, so the shown value can drop back when the next stage sets a
                // lower one.
                case CONFIGURATIONREQUEST.ALL_V2:
                case CONFIGURATIONREQUEST.ALL_V4:
                    {
                        //виды связей
                        progressValue = 1;
                        
                        if(request == CONFIGURATIONREQUEST.ALL_V4)
                        {
                            // For V4 each line request reads its own line file and the device
                            // files tagged for that line. Each call appends to rc.RS485Lines and
                            // rc.NDevices, so the three calls build those lists up one after
                            // another.
                            ShowProgress(progress, progressValue, "Чтение устройств RS485-1...");
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS485_SETTINGS_1, param, rc, outSys, progress));
                            ShowProgress(progress, progressValue, "Чтение устройств RS485-2...");
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS485_SETTINGS_2, param, rc, outSys, progress));
                            ShowProgress(progress, progressValue, "Чтение устройств RS485-3...");
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS485_SETTINGS_3, param, rc, outSys, progress));
                        }
                        else
                        {
                            // For V2, RS485_SETTINGS reads the shared settings file first, then
                            // fills both rc.RS485Settings.Devices and rc.NDevices from the legacy
                            // device range.
                            ShowProgress(progress, progressValue, "Чтение устройств RS-485...");
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS485_SETTINGS, param, rc, outSys, progress));
                        }

                        progressValue = 16;
                        ShowProgress(progress, progressValue, "Чтение настроек меню...");
                        // The menu settings read and the later single-file reads get null as their
                        // callback. Only the RS-485, area, calendar and IP-device paths receive
                        // the caller's progress.
                        keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.COM_SETTINGS, param, rc, outSys, null));

                        progressValue = 32;
                        ShowProgress(progress, progressValue, "Чтение областей...");

                        // ALL_AREAS_V2 first asks for RS485_SETTINGS_LIGHT, which finds
                        // rc.RS485Settings already filled by the read above and returns at once.
                        if(request == CONFIGURATIONREQUEST.ALL_V2)
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.ALL_AREAS_V2, param, rc, outSys, progress));

                        if (request == CONFIGURATIONREQUEST.ALL_V4)
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.ALL_AREAS_V4, param, rc, outSys, progress));

                        // Only the listed hardware versions (NONE, UNKNOWN, PPK, PPKM, PPKE) read
                        // the addressable loop settings file. Every other version leaves
                        // rc.AISettings untouched.
                        if( rc.Version == FirmwareVersion.HW_BASE_VERSION.NONE
                            || rc.Version == FirmwareVersion.HW_BASE_VERSION.UNKNOWN
                            || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPK
                            || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKM
                            || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKE)
                        {
                            progressValue = 48;
                            ShowProgress(progress, progressValue, "Чтение настроек адресных шлейфов...");
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.AISETTINGS, param, rc, outSys, null));
                        }

                        // Inside this case request is always ALL_V2 or ALL_V4, so this block
                        // always runs. The version checks inside it decide which groups are read.
                        if (request == CONFIGURATIONREQUEST.ALL_V2 || request == CONFIGURATIONREQUEST.ALL_V4)
                        {
                            if (rc.Version == FirmwareVersion.HW_BASE_VERSION.NONE
                                || rc.Version == FirmwareVersion.HW_BASE_VERSION.UNKNOWN
                                || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPK
                                || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKM
                                || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKE)
                            {
                                // This uses the same version group as the loop settings check
                                // above. It reads wire files 1 and 2 with param forwarded, so
                                // param 0 reads both.
                                progressValue = 52;
                                ShowProgress(progress, progressValue, "Чтение адресных шлейфов прибора...");
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc, outSys, null));
                            }

                            // PPKE belongs to both version groups, so a PPKE device reads the
                            // addressable loop and wire files and also this network group.
                            if (rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKTEBOX
                                || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKE
                                || rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKE9)
                            {
                                progressValue = 52;
                                ShowProgress(progress, progressValue, "Чтение настроек Ethernet...");
                                // IPSETTINGS itself calls IP_DEVICES when its file exists, so the
                                // IP_DEVICES call a few steps later rebuilds rc.IpDevices a second
                                // time from the same files.
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.IPSETTINGS, param, rc, outSys, null));
                                progressValue = 56;
                                ShowProgress(progress, progressValue, "Чтение настроек Udp сервера...");
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.UDPSETTINGS, param, rc, outSys, null));
                                progressValue = 58;
                                ShowProgress(progress, progressValue, "Чтение настроек RS-232...");
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS232_SETTINGS, param, rc, outSys, null));
                                progressValue = 62;
                                ShowProgress(progress, progressValue, "Чтение смс команд");
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.SMS, param, rc, outSys, null));
                                progressValue = 63;
                                ShowProgress(progress, progressValue, "Чтение ip устройств");
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.IP_DEVICES, param, rc, outSys, null));
                            }

                            // The periphery mode file is read only for PPKE.
                            if (rc.Version == FirmwareVersion.HW_BASE_VERSION.PPKE)
                            {
                                progressValue = 68;
                                ShowProgress(progress, progressValue, "Чтение режима периферии");
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.PERIPHERYCONF, param, rc, outSys, null));
                            }

                            progressValue = 69;
                            ShowProgress(progress, progressValue, "Чтение списка уровней доступа...");
                            // V4 reads access level files from the 0x9000 range, while V2 reads
                            // them from the 0x6000 range.
                            if (request == CONFIGURATIONREQUEST.ALL_V4)
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.ACCESSLEVELS_V4, param, rc, outSys, null));
                            else
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.ACCESSLEVELS, param, rc, outSys, null));

                            progressValue = 72;
                            ShowProgress(progress, progressValue, "Чтение списка пользователей...");
                            // Both user requests read the same file 0x1040 into rc.ListofUsers_v2.
                            // The V4/V2 choice here changes only which case label is taken.
                            if (request == CONFIGURATIONREQUEST.ALL_V4)
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.USERS_V4, param, rc, outSys, null));
                            else
                                keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.USERS_V2, param, rc, outSys, null));


                            progressValue = 86;
                            ShowProgress(progress, progressValue, "Чтение календаря и временных графиков...");
                            // CALENDAR goes on to read the time zone files through TIMEZONE, but
                            // only when the calendar file itself exists.
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.CALENDAR, param, rc, outSys, null));
                            

                            progressValue = 96;
                            ShowProgress(progress, progressValue, "Чтение скриптов...");
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.SCRIPTS, param, rc, outSys, null));
                            

                        }

                        // Since ret is never set in this case, ALL_V2 or ALL_V4 returns the first
                        // kept sub-error or an empty string.
                        break; //case CONFIGURATIONREQUEST.ALL_V2:
                    }


                // ALL_AREAS_V2 and ONE_AREA use the range FirstIndex to LastIndex, and
                // ALL_AREAS_V4 widens the upper bound to LastIndexV4. When param is nonzero, all
                // three read just that one ID.
                case CONFIGURATIONREQUEST.ALL_AREAS_V2:
                case CONFIGURATIONREQUEST.ALL_AREAS_V4:
                case CONFIGURATIONREQUEST.ONE_AREA:
                    {
                        UInt16 firstId = AreaFile.FirstIndex;
                        UInt16 lastIdEx = AreaFile.LastIndex;

                        // The non-V4 area requests make sure the RS-485 settings are loaded before
                        // any areas are read. LIGHT skips the read when they are already in rc.
                        if (request == CONFIGURATIONREQUEST.ALL_AREAS_V4)
                            lastIdEx = AreaFile.LastIndexV4;
                        else
                        {
                            keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.RS485_SETTINGS_LIGHT, param, rc, outSys, progress));
                        }

                        //все области
                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение областей...");
                        // The old list is replaced before reading. If a later area fails, the
                        // method returns early and leaves rc.ListofAreaFiles holding only the
                        // areas read so far.
                        rc.ListofAreaFiles = new List<AreaFile>();
                        if (param == 0)
                        {
                            List<RubiconFileInfo> finfo = GetFilesList(firstId, lastIdEx, outSys == OUTSYSTEM.FILESYSTEM);
                            progressValue = 1;
                            // The step is truncated to a byte on each add. With 3 files it is
                            // 33.33, so progress goes 34, 67, 100. With 200 files it is 0.5, which
                            // truncates to 0, so progress stays at 1. With no files the loop does
                            // not run.
                            double progressStep = 100.0 / finfo.Count;
                            foreach (RubiconFileInfo f in finfo)
                            {
                                progressValue += (byte)progressStep;
                                ShowProgress(progress, progressValue, "Чтение файла области 0x" + f.ID.ToString("x") + "...");
                                // Both bounds are exclusive here. A file whose ID equals firstId
                                // or lastIdEx is listed and reported but never read.
                                if (f.ID > firstId && f.ID < lastIdEx)
                                {
                                    AreaFile af = null;
                                    af = (AreaFile)this.ReadFile((FILEIDS)f.ID, typeof(AreaFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                                    // A missing area file is skipped. Any other outcome must give
                                    // a parsed area, or the whole request aborts with an area
                                    // error.
                                    if (ret != RETCODE.RC_FILENOTFOUND)
                                    {
                                        if (af == null || af.Area == null) return "Ошибка при чтении области";
                                        rc.ListofAreaFiles.Add(af);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The single-area path reports a fixed 50 and reads the ID taken from
                            // param. It does not check the ID against the area bounds.
                            ShowProgress(progress, 50, "Чтение файла области 0x" + ((UInt16)param).ToString("x") + "...");
                            AreaFile af = (AreaFile)this.ReadFile((FILEIDS)(UInt16)param, typeof(AreaFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            // A failed single read leaves the freshly emptied list, and whatever
                            // code ReadFile put in ret decides the result.
                            if (af == null || af.Area == null) break;
                            rc.ListofAreaFiles.Add(af);
                        }
                        break; // case CONFIGURATIONREQUEST.ALL_AREAS_V2:
                    }

                case CONFIGURATIONREQUEST.ALL_USERS:
                    {
                        // This reads the user list file 0x1030. A missing file leaves
                        // rc.ListofUsers unchanged, while a present file replaces it with a new
                        // list copied item by item.
                        UserList ul = (UserList)this.ReadFile((FILEIDS)0x1030, typeof(UserList), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (ul == null) return "Ошибка при чтении пользователей";
                        rc.ListofUsers = new List<User>();
                        foreach (User u in ul.Users)
                            rc.ListofUsers.Add(u);
                        break; //case CONFIGURATIONREQUEST.ALL_USERS:
                    }

                case CONFIGURATIONREQUEST.COM_SETTINGS:
                    {
                        // This reads the common settings file 0x1010. A missing file is not an
                        // error and leaves rc.CommonSettings as it was, but a parse failure
                        // returns an error.
                        CommonSettingsFile  ul = (CommonSettingsFile)this.ReadFile((FILEIDS)0x1010, typeof(CommonSettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (ul == null) return "Ошибка при чтении основных настроек";

                        rc.CommonSettings = ul.CommonSettings;
                        
                        break; //case CONFIGURATIONREQUEST.COM_SETTINGS:
                    }

                // These requests share the device-file loop below. RS485_SETTINGS_LIGHT returns at
                // once when rc.RS485Settings is already set, and otherwise it only loads that
                // settings object.
                case CONFIGURATIONREQUEST.RS485_SETTINGS:
                case CONFIGURATIONREQUEST.RS485_SETTINGS_1:
                case CONFIGURATIONREQUEST.RS485_SETTINGS_2:
                case CONFIGURATIONREQUEST.RS485_SETTINGS_3:
                case CONFIGURATIONREQUEST.RS485_SETTINGS_LIGHT:
                case CONFIGURATIONREQUEST.RS485_NDEVICE:
                    {
                        //подключенные через RS485 устройства
                        if(request == CONFIGURATIONREQUEST.RS485_SETTINGS_LIGHT && rc.RS485Settings != null) break;

                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение настроек RS-485...");

                        // The shared settings file 0x1800 is read only for RS485_SETTINGS and
                        // LIGHT. If it is missing, the case ends with ret at RC_FILENOTFOUND and
                        // no device files are listed.
                        if (request == CONFIGURATIONREQUEST.RS485_SETTINGS || request == CONFIGURATIONREQUEST.RS485_SETTINGS_LIGHT)
                        {
                            RS485SettingsFile rss485 = (RS485SettingsFile)
                                this.ReadFile((FILEIDS)0x1800, typeof(RS485SettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            if (ret == RETCODE.RC_FILENOTFOUND) break;
                            if (rss485 == null) return "Ошибка при чтении настроек RS-485";
                            rc.RS485Settings = rss485.RS485Settings;
                            // LIGHT stops once the settings are stored. RS485_SETTINGS empties the
                            // Devices list loaded from 0x1800 so that the loop can refill it from
                            // the device files.
                            if (request == CONFIGURATIONREQUEST.RS485_SETTINGS_LIGHT) break;
                            else
                                rc.RS485Settings.Devices.Clear();
                        }

                        //если param==0 то обрабатываем все файлы  RS-485 устройств
                        //если param==FILEINFO.ID то обрабатываем только конкретно указанный файл
                        List<RubiconFileInfo> finfo = null;

                        // From this point the request can only be RS485_SETTINGS, RS485_SETTINGS_1
                        // to 3 or RS485_NDEVICE, because every LIGHT path has already left the
                        // case.
                        if (param == 0)
                        {
                          //если выбран ввод списка устройств для отдельной линии
                           if (request == CONFIGURATIONREQUEST.RS485_SETTINGS_1 || request == CONFIGURATIONREQUEST.RS485_SETTINGS_2 || request == CONFIGURATIONREQUEST.RS485_SETTINGS_3)
                           {

                                // Each line request reads its own line file (0x1801 to 0x1803). It
                                // then lists the V4 device range with an extra argument for that
                                // line (0x1901 to 0x1903). A line file that fails to parse is
                                // skipped without an error, and the device listing still runs.
                                RS485LineFile rs_485_line = null; 
                                //читаем информацию о линиях если заказали любую линию
                                if (request == CONFIGURATIONREQUEST.RS485_SETTINGS_1)
                                {
                                    rs_485_line = ((RS485LineFile)this.ReadFile((FILEIDS)0x1801, typeof(RS485LineFile), out ret, outSys == OUTSYSTEM.FILESYSTEM));
                                    if (rs_485_line != null)
                                    {
                                        if (rc.RS485Lines == null)
                                            rc.RS485Lines = new List<RS485Line>();
                                        rc.RS485Lines.Add(rs_485_line.RS485Line);
                                    }
                                    finfo = GetFilesList(HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, outSys == OUTSYSTEM.FILESYSTEM, 0x1901);
                                }
                                if (request == CONFIGURATIONREQUEST.RS485_SETTINGS_2)
                                {
                                    rs_485_line = ((RS485LineFile)this.ReadFile((FILEIDS)0x1802, typeof(RS485LineFile), out ret, outSys == OUTSYSTEM.FILESYSTEM));
                                    if (rs_485_line != null)
                                    {
                                        if (rc.RS485Lines == null)
                                            rc.RS485Lines = new List<RS485Line>();
                                        rc.RS485Lines.Add(rs_485_line.RS485Line);
                                    }
                                    finfo = GetFilesList(HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, outSys == OUTSYSTEM.FILESYSTEM, 0x1902);
                                }
                                if (request == CONFIGURATIONREQUEST.RS485_SETTINGS_3)
                                {
                                    rs_485_line = ((RS485LineFile)this.ReadFile((FILEIDS)0x1803, typeof(RS485LineFile), out ret, outSys == OUTSYSTEM.FILESYSTEM));
                                    if (rs_485_line != null)
                                    {
                                        if (rc.RS485Lines == null)
                                            rc.RS485Lines = new List<RS485Line>();
                                        rc.RS485Lines.Add(rs_485_line.RS485Line);
                                    }
                                    finfo = GetFilesList(HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, outSys == OUTSYSTEM.FILESYSTEM, 0x1903);
                                }

                           }

                           else
                           {
                               // RS485_NDEVICE lists the V4 device range without a line argument.
                               // RS485_SETTINGS lists the legacy range FirstIndex to LastIndex.
                               if (request == CONFIGURATIONREQUEST.RS485_NDEVICE)
                                   finfo = GetFilesList(HardwareFile.FirstIndexV4, HardwareFile.LastIndexV4, outSys == OUTSYSTEM.FILESYSTEM);
                               else
                                   finfo = GetFilesList(HardwareFile.FirstIndex, HardwareFile.LastIndex, outSys == OUTSYSTEM.FILESYSTEM);
                           }
                           

                           // A null listing aborts the request with an RS-485 device error, while
                           // an empty listing simply reads nothing.
                           if (finfo == null) return "Ошибка при чтении файлов устройств RS-485";
                        }
                        else
                        {
                            // With a nonzero param only that ID is listed, and no line file is
                            // read even for RS485_SETTINGS_1 to 3. An empty result returns the
                            // not-found text, which keepSubError ignores when a composite request
                            // is the caller.
                            finfo = GetFilesList((UInt16)param, (UInt16)param, outSys == OUTSYSTEM.FILESYSTEM);
                            if (finfo == null) return "Ошибка при чтении файлов устройств RS-485";
                            if (finfo.Count == 0)
                                return ConvertRetCodeToString(RETCODE.RC_FILENOTFOUND);
                        }
                        progressValue = 10;
                        // This has the same truncation as the area loop, but starts at 10 and
                        // spreads 90. With 4 files the step is 22.5, which truncates to 22, so
                        // progress goes 32, 54, 76, 98.
                        double step = 90.0 / finfo.Count;

                        foreach (RubiconFileInfo f in finfo)
                        {
                            progressValue += (byte)step;
                            ShowProgress(progress, progressValue, "Чтение файла устройства 0x" + f.ID.ToString("x") + "...");


                            // Both bounds are inclusive here. The V4 requests accept only IDs
                            // inside the V4 range and RS485_SETTINGS only IDs inside the legacy
                            // range, so stray IDs are reported in the progress messages but
                            // skipped.
                            if (request == CONFIGURATIONREQUEST.RS485_SETTINGS_1 || request == CONFIGURATIONREQUEST.RS485_SETTINGS_2 ||
                                request == CONFIGURATIONREQUEST.RS485_SETTINGS_3 || request == CONFIGURATIONREQUEST.RS485_NDEVICE)
                            {
                                    if (f.ID < HardwareFile.FirstIndexV4 || f.ID > HardwareFile.LastIndexV4)
                                        continue;
                            }

                            else 
                            {
                                    if (f.ID < HardwareFile.FirstIndex || f.ID > HardwareFile.LastIndex)
                                        continue;
                            }

                            // A file that fails to parse or has no HID is skipped silently. Its
                            // ReadFile code still stays in ret, though.
                            RubiconSrv.Data.HardwareFile hf = (RubiconSrv.Data.HardwareFile)this.ReadFile((FILEIDS)f.ID, typeof(RubiconSrv.Data.HardwareFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            if (hf != null && hf.HID != null)
                            {
                                RubiconSrv.Data.Hardware hw = null;

                                // A device is accepted only when the runtime class of hf.Hardware
                                // matches the class expected for the HardwareType stated in its
                                // HID. A mismatch, or a type with no case here, leaves hw null and
                                // drops the device.
                                switch (hf.HID.HardwareType)
                                {
                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKSHS01_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKSHS01)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKIU01:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKIU01)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKSHS02_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKSHS02)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_KA2:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.KA2)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_KD2:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.KD2)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKIU02:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKIU02)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKIU06:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKIU06)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_BISR:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.BISR)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_BIS01:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.BIS01)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_PPD01_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.PPD)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                    case RubiconSrv.Data.HARDWARETYPE.HT_PUO3_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.PU03)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_PUO3R_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.PUO03r)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKSHS04_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKSHS04)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKSHS16_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKSHS16)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_TI_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.TI)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_RK_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.RkLadoga)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_SKUP01_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.SKUP)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_PPO01_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.PPO)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }

                                    case RubiconSrv.Data.HARDWARETYPE.HT_IBP_DEVICE:
                                        {
                                            if (!(hf.Hardware is RubiconSrv.Data.IBP)) break;
                                            hw = (RubiconSrv.Data.Hardware)hf.Hardware;
                                            break;
                                        }
                                }

                                if (hw != null)
                                    if (hf.FileHID == HardwareFile.FirstIndex)
                                    {
                                        if (request == CONFIGURATIONREQUEST.RS485_SETTINGS)
                                        {
                                        rc.RS485Settings.Devices.Add(hw);
                                        }
                                    }
                                    else
                                        if  (request == CONFIGURATIONREQUEST.RS485_SETTINGS_1  &&  hw.Line == 1 ||
                                           (request == CONFIGURATIONREQUEST.RS485_SETTINGS_2  &&  hw.Line == 2 ||
                                           (request == CONFIGURATIONREQUEST.RS485_SETTINGS_3  &&  hw.Line == 3 ||
                                           (request == CONFIGURATIONREQUEST.RS485_SETTINGS  || request == CONFIGURATIONREQUEST.RS485_NDEVICE))))
                                    
                                    {
                                        if (rc.NDevices == null)
                                            rc.NDevices = new List<Hardware>();
                                        rc.NDevices.Add(hw);
                                    }
                            }
                        }
                        // ret now holds the code of the last device file read, and that code
                        // decides the result when no sub-error was kept.
                        break; //case CONFIGURATIONREQUEST.RS485_SETTINGS:
                    }

                // Both nested results are dropped and ret is never set, so this request always
                // ends with an empty string whatever the two reads did.
                case CONFIGURATIONREQUEST.AISETTINGSWITHWIRE:
                    {
                        ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.AISETTINGS, param, rc, outSys, null);
                        ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.WIRESETTINGS_V2, param, rc, outSys, null);
                        break;
                    }
                case CONFIGURATIONREQUEST.AISETTINGS:
                    {
                        // This reads the addressable loop settings file 0x1100. A missing file is
                        // not an error, while a parse failure returns an error.
                        AISettingsFile ais = (AISettingsFile)this.ReadFile((FILEIDS)0x1100, typeof(AISettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (ais == null) return "Ошибка при чтении настроек адресных шлейфов";
                        rc.AISettings = ais.AISettings;
                        break;
                    }

                // param 0 reads both wire files, 1 reads only 0x1201 and 2 reads only 0x1202. Any
                // other value reads neither, so ret stays RC_OK.
                case CONFIGURATIONREQUEST.WIRESETTINGS_V2:
                    {
                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение настройки шлейфа 1...");
                        WireSettingsFile wsf = null;
                        if (param == 0 || param == 1)
                            wsf = (WireSettingsFile)this.ReadFile((FILEIDS)0x1201, typeof(WireSettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);

                        progressValue = 50;
                        ShowProgress(progress, progressValue, "Чтение настройки шлейфа 2...");
                        WireSettingsFile wsf2 = null;
                        if (param == 0 || param == 2)
                            wsf2 = (WireSettingsFile)this.ReadFile((FILEIDS)0x1202, typeof(WireSettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);

                        // WireIndex is set on each file object before its WireSettings are copied
                        // into rc.WireSettings1 or rc.WireSettings2. A wire that was not read
                        // keeps its previous value in rc.
                        if (wsf != null)
                            wsf.WireIndex = 1;
                        if (wsf2 != null)
                            wsf2.WireIndex = 2;

                        if (wsf != null)
                        {
                            rc.WireSettings1 = wsf.WireSettings;
                        }
                        if (wsf2 != null)
                        {
                            rc.WireSettings2 = wsf2.WireSettings;
                        }
                        // ret holds the code of the last wire read performed. A not-found code is
                        // reset to RC_OK so that a missing wire file is not reported. For example,
                        // with param 0, a failed first read followed by a successful second read
                        // ends with RC_OK.
                        if (ret != RETCODE.RC_FILENOTFOUND)
                            break;
                        ret = RETCODE.RC_OK;
                        break; //case CONFIGURATIONREQUEST.WIRESETTINGS_V2:
                    }

                case CONFIGURATIONREQUEST.SMS:
                    {
                        // This reads the SMS command file 0x1300. A missing file is not an error,
                        // while a parse failure returns an error.
                        SMSCommandsFile ss = (SMSCommandsFile)this.ReadFile((FILEIDS)0x1300, typeof(SMSCommandsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (ss == null) return "Ошибка при чтении смс команд";
                        rc.SMSCommands = ss.SMSCommands;

                        break; //case CONFIGURATIONREQUEST.SMS:
                    }

                case CONFIGURATIONREQUEST.RS232_SETTINGS:
                    {
                        // This reads the RS-232 settings file 0x1700 with the same handling for
                        // missing and unparsable files.
                        RS232SettingsFile ss = (RS232SettingsFile)this.ReadFile((FILEIDS)0x1700, typeof(RS232SettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (ss == null) return "Ошибка при чтении настроек RS-232";
                        rc.RS232Settings = ss.RS232Settings;

                        break; //case CONFIGURATIONREQUEST.RS232_SETTINGS:
                    }

                case CONFIGURATIONREQUEST.UDPSETTINGS:
                    {
                        // This reads the UDP server settings file 0x1620. A missing file skips the
                        // assignment, and any other null result returns an error.
                        UDPServerSettingsFile us = (UDPServerSettingsFile)this.ReadFile((FILEIDS)0x1620, typeof(UDPServerSettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret != RETCODE.RC_FILENOTFOUND)
                        {
                            if (us == null) return "Ошибка при чтении настроек udp сервера";
                            rc.UdpSettings = us.UDPServerSettings;
                        }
                        break; //case CONFIGURATIONREQUEST.UDPSETTINGS:
                    }
                   
                case CONFIGURATIONREQUEST.IP_DEVICES:
                    {
                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение списка Ip устройств...");
                        // The list is replaced at the start, so even a failed or empty read leaves
                        // rc.IpDevices empty rather than stale.
                        rc.IpDevices = new List<IpHardware>();

                        List<RubiconFileInfo> finfo = null;

                        if (param == 0) //прочитать все
                        {
                            // param 0 lists IDs 0x7001 to 0x7FFF. Unlike the RS-485 loop, this
                            // loop applies no extra range filter and does not advance
                            // progressValue.
                            finfo = GetFilesList(0x7001, 0x7FFF, outSys == OUTSYSTEM.FILESYSTEM);
                            if (finfo == null) return "Ошибка при чтении файлов Ip устройств";
                        }
                        else
                        {
                            finfo = GetFilesList((UInt16)param,(UInt16)param, outSys == OUTSYSTEM.FILESYSTEM);
                            if (finfo == null) return "Ошибка при чтении файлов Ip устройств";
                            // A nonzero param that lists no file returns the not-found text, which
                            // keepSubError ignores inside composite requests.
                            if (finfo.Count==0)
                               return ConvertRetCodeToString(RETCODE.RC_FILENOTFOUND);
                        }
                        progressValue = 10;
                        double step = 90.0 / finfo.Count;

                        foreach (RubiconFileInfo f in finfo)
                        {
                            RubiconSrv.Data.IpHardwareFile hf = 
                                (RubiconSrv.Data.IpHardwareFile)this.ReadFile((FILEIDS)f.ID, typeof(RubiconSrv.Data.IpHardwareFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            // Files that fail to parse or have no IpHardware are skipped, and ret
                            // keeps their ReadFile code.
                            if (hf != null && hf.IpHardware!=null)
							{
							     IpHardware ih = null;
                                // Only HT_PPK entries are turned into device objects, by building
                                // an IpPpk from the raw Data. Every other hardware type leaves ih
                                // null and is dropped.
                                switch (hf.IpHardware.Hid.HardwareType)
                                {
                                    case RubiconSrv.Data.HARDWARETYPE.HT_PPK:
                                        {
                                            ih = new IpPpk(hf.IpHardware.Data);
                                            break;
                                        }

                                }
                                if (ih != null)
                                {
                                    // The FileId is copied from the file's IpHardware onto the
                                    // newly built object, because the constructor receives only
                                    // Data.
                                    ih.FileId = hf.IpHardware.FileId;
                                    rc.IpDevices.Add(ih);
                                }
                            }
                        }

                        break; //case CONFIGURATIONREQUEST.IP_DEVICES:
                    }

                case CONFIGURATIONREQUEST.IPSETTINGS:
                    {
                        // This reads the Ethernet settings file 0x1600. A missing file ends the
                        // case before the IP device read, so rc.IpDevices is left untouched.
                        IPDeviceSettingsFile ss =
                            (IPDeviceSettingsFile)this.ReadFile((FILEIDS)0x1600, typeof(IPDeviceSettingsFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (ss == null) return "Ошибка при чтении настроек ethernet";

                        rc.IPDeviceSettings = ss.IPDeviceSettings;

                        // IP devices are read with the same param and progress callback. Their
                        // error is kept only under keepSubError's rules.
                        keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.IP_DEVICES, param, rc, outSys, progress));
                        break; //case CONFIGURATIONREQUEST.IPSETTINGS:
                    }

                case CONFIGURATIONREQUEST.USERS_V2:
                case CONFIGURATIONREQUEST.USERS_V4:
                    {
                        //Получить файл со всеми юзерами
                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение пользователей...");
                        // Both user versions read file 0x1040 into rc.ListofUsers_v2. A missing
                        // file leaves it unchanged, and a parse failure returns an error.
                        UserDBFile uls = (UserDBFile)this.ReadFile((FILEIDS)0x1040, typeof(UserDBFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (uls == null) return "Ошибка при чтении пользователей";
                        rc.ListofUsers_v2 = uls.Users;
                        break; //case CONFIGURATIONREQUEST.USERS_V2:
                    }

                case CONFIGURATIONREQUEST.PERIPHERYCONF:
                    {
                        //файл режима периферии
                        PeripheryConfFile pls = (PeripheryConfFile)this.ReadFile((FILEIDS)0x1050, typeof(PeripheryConfFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                        if (ret == RETCODE.RC_FILENOTFOUND) break;
                        if (pls == null) return "Ошибка при чтении режима периферии";
                        rc.PeripheryConf = pls.PeripheryConf;
                        break; //case CONFIGURATIONREQUEST.PERIPHERYCONF:
                    }

                case CONFIGURATIONREQUEST.ACCESSLEVELS:
                case CONFIGURATIONREQUEST.ACCESSLEVELS_V4:
                    {
                        //Получить файлы со всеми уровнями доступа

                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение списка уровней доступа...");
                        // The list is replaced at the start of both paths, so a failed read leaves
                        // it empty.
                        rc.ListofAccLevels = new List<AccessLevel>();
                        if (param == 0) //прочитать все
                        {
                            List<RubiconFileInfo> finfo = null;
							// V4 lists 0x9000 to 0x9FFF and V2 lists 0x6000 to 0x60FF. The filter
							// below re-checks the same inclusive bounds for each listed ID.
							if (request == CONFIGURATIONREQUEST.ACCESSLEVELS_V4)
								 finfo = GetFilesList(0x9000, 0x9FFF, outSys == OUTSYSTEM.FILESYSTEM);
							else
								 finfo = GetFilesList(0x6000, 0x60ff, outSys == OUTSYSTEM.FILESYSTEM);

                            // With 4 listed files the step is 22.5, which truncates to 22, so
                            // progress goes 32, 54, 76, 98. Files outside the range do not advance
                            // it.
                            progressValue = 10;
                            double step = 90.0 / finfo.Count;
                            foreach (RubiconFileInfo f in finfo)
                            {
                                if((request == CONFIGURATIONREQUEST.ACCESSLEVELS     && (f.ID >= 0x6000 && f.ID <= 0x60ff)) ||
								   (request == CONFIGURATIONREQUEST.ACCESSLEVELS_V4  && (f.ID >= 0x9000 && f.ID <= 0x9fff)))
								{
									progressValue += (byte)step;
									ShowProgress(progress, progressValue, "Чтение файла УД 0x" + f.ID.ToString("x") + "...");
									AccessLevelFile accLvl = (AccessLevelFile)this.ReadFile((FILEIDS)f.ID, typeof(AccessLevelFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
									// Missing or unparsable access level files are skipped without
									// an error. The last ReadFile code still reaches ret.
									if (ret != RETCODE.RC_FILENOTFOUND)
										if (accLvl != null)
											rc.ListofAccLevels.Add(accLvl.AccessLevel);
								}
                            }
                        }
                        else
                        {
                            // A single ID from param is read with a fixed progress value of 50. On
                            // success the list is rebuilt with that one access level, and on a
                            // missing or null file it stays empty.
                            ShowProgress(progress, 50, "Чтение файла УД 0x" + ((UInt16)param).ToString("x") + "...");
                            AccessLevelFile accLvl = (AccessLevelFile)this.ReadFile((FILEIDS)(UInt16)param, typeof(AccessLevelFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            if (ret == RETCODE.RC_FILENOTFOUND) break;
                            if (accLvl == null) break;
                            rc.ListofAccLevels = new List<AccessLevel>();
                            rc.ListofAccLevels.Add(accLvl.AccessLevel);
                        }
                        break; //case CONFIGURATIONREQUEST.ACCESSLEVELS:
                    }

                case CONFIGURATIONREQUEST.SCRIPTS:
                    {
                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение списка скриптов...");
                        // The script list is replaced first. Both paths then either fill it or
                        // leave it empty.
                        rc.ListofScripts = new List<Script>();
                        if (param == 0) //прочитать все
                        {
                            // Script file IDs run from 0x3001 to 0x37FF inclusive, and the loop
                            // re-checks that range before each read.
                            List<RubiconFileInfo> finfo = GetFilesList(0x3001, 0x37ff, outSys == OUTSYSTEM.FILESYSTEM);
                            progressValue = 10;
                            double step = 90.0 / finfo.Count;
                            foreach (RubiconFileInfo f in finfo)
                            {
                                if (f.ID >= 0x3001 && f.ID <= 0x37ff)
                                {
                                    progressValue += (byte)step;
                                    ShowProgress(progress, progressValue, "Чтение файла скрипта 0x" + f.ID.ToString("x") + "...");
                                    ScriptFile scr = (ScriptFile)this.ReadFile((FILEIDS)f.ID, typeof(ScriptFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                                    // Missing or unparsable script files are skipped silently, and
                                    // ret keeps the code of the last one read.
                                    if (ret != RETCODE.RC_FILENOTFOUND)
                                        if (scr != null)
                                            rc.ListofScripts.Add(scr.Script);
                                }
                            }
                        }
                        else
                        {
                            // A single script ID comes from param. A missing or null file ends the
                            // case with the empty list created above.
                            ShowProgress(progress, 50, "Чтение файла УД 0x" + ((UInt16)param).ToString("x") + "...");
                            ScriptFile scr = (ScriptFile)this.ReadFile((FILEIDS)(UInt16)param, typeof(ScriptFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            if (ret == RETCODE.RC_FILENOTFOUND) break;
                            if (scr == null) break;
                            rc.ListofScripts = new List<Script>();
                            rc.ListofScripts.Add(scr.Script);
                        }
                        break; //case CONFIGURATIONREQUEST.SCRIPTS:
                    }

                case CONFIGURATIONREQUEST.CALENDAR:
                    {
                        //календарь
                        progressValue = 1;
                        ShowProgress(progress, progressValue, "Чтение календаря...");
                        // The calendar read uses its own ret2, so its code never reaches ret. A
                        // parse failure therefore gives no error here, and the result depends only
                        // on the time zone read.
                        RETCODE ret2 = RETCODE.RC_OK;
                        RubiconSrv.Data.CalendarFile cs =
                            (RubiconSrv.Data.CalendarFile)this.ReadFile((FILEIDS)0x6200, typeof(RubiconSrv.Data.CalendarFile), out ret2, outSys == OUTSYSTEM.FILESYSTEM);
                        // A missing calendar file ends the case before time zones are read. A
                        // present but unparsable one still goes on to read them.
                        if (ret2 == RETCODE.RC_FILENOTFOUND) break;
                        if (cs != null)
                            rc.Calendar = cs.Calendar;
               
                        // Time zones are read with the same param. A nonzero param therefore reads
                        // that one ID as a time zone file.
                        keepSubError(ReadConfigurationFromOutSystem(CONFIGURATIONREQUEST.TIMEZONE, param, rc, outSys, progress));
                        break; //case CONFIGURATIONREQUEST.CALENDAR:
                    }

                case CONFIGURATIONREQUEST.TIMEZONE:
                    {
                        //Получить ВСЕ файлы ВЗ
                        if (param == 0) //прочитать все
                        {
                            // param 0 lists and reads time zone IDs 0x6201 to 0x6210 inclusive,
                            // replacing rc.ListofTimeZone. Missing or unparsable files are
                            // skipped.
                            List<RubiconFileInfo> finfo = GetFilesList(0x6201, 0x6210, outSys == OUTSYSTEM.FILESYSTEM);
                            rc.ListofTimeZone = new List<RubiconSrv.Data.TimeZone>();

                            progressValue = 10;
                            double step = 90.0 / finfo.Count;
                            foreach (RubiconFileInfo f in finfo)
                            {
                                if (f.ID >= 0x6201 && f.ID <= 0x6210)
                                {
                                    progressValue += (byte)step;
                                    ShowProgress(progress, progressValue, "Чтение файла ВЗ 0x" + f.ID.ToString("x") + "...");
                                    RubiconSrv.Data.TimeZoneFile ts = (RubiconSrv.Data.TimeZoneFile)this.ReadFile((FILEIDS)f.ID, typeof(RubiconSrv.Data.TimeZoneFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                                    if (ret != RETCODE.RC_FILENOTFOUND)
                                        if (ts != null)
                                            rc.ListofTimeZone.Add(ts.TimeZone);
                                }
                            }
                        }
                        else
                        {
                            // With a nonzero param, rc.ListofTimeZone is replaced only when that
                            // one file reads successfully. Otherwise the previous list stays.
                            ShowProgress(progress, progressValue, "Чтение файла ВЗ 0x" + ((UInt16)param).ToString("x") + "...");
                            RubiconSrv.Data.TimeZoneFile ts = (RubiconSrv.Data.TimeZoneFile)this.ReadFile((FILEIDS)(UInt16)param, typeof(RubiconSrv.Data.TimeZoneFile), out ret, outSys == OUTSYSTEM.FILESYSTEM);
                            if (ret == RETCODE.RC_FILENOTFOUND) break;
                            if (ts == null) break;
                            rc.ListofTimeZone = new List<RubiconSrv.Data.TimeZone>();
                            rc.ListofTimeZone.Add(ts.TimeZone);
                        }

                        break; //case CONFIGURATIONREQUEST.TIMEZONE:
                    }
            }
            // Every call, nested ones included, ends by reporting 100 with an empty message. A
            // nested call given the caller's progress callback therefore shows completion before
            // the parent moves on.
            ShowProgress(progress, 100, "");

            // A kept sub-request error takes priority over this call's own ret. In composite
            // requests it reports the first failing part.
            if (subError != "")
                return subError;
            // RC_EOF counts as success along with RC_OK. Any other code in ret, such as the
            // not-found code left by a single read, is turned into text by ConvertRetCodeToString.
            if (ret == RETCODE.RC_OK || ret == RETCODE.RC_EOF)
                return "";
            else
                return ConvertRetCodeToString(ret);
         }

    }
}
