/*
 * Reads the device's configuration lists (Wiegand keys, access levels, areas, users, AID records)
 * into the OtherObjs cache, assembles them into a T38Visitors configuration, writes single objects
 * back, and requests object statuses. ReadOtherObj is the single entry point that fills a cache
 * slot, recursing for lists that depend on others. RequestStart fills the slots and RequestDone
 * clears them, so every write method that passes reload re-reads the device through that pair. AID
 * lists are stored as a plain file and written in 240-byte BC_FILEWRITE chunks, while users, areas
 * and access levels go through WriteConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RubiconSrv.Data;

namespace RubiconSrv.Links
{
    /// <summary>
    /// Пакетная загрузка и сравнение конфигурации при подключении: объекты прибора (RubiconSrv.Data.Object) и их списки (OtherObjs)
    /// </summary>
    public partial class RubiconLink
    {
        /// <summary>
        /// Callback that receives each read error message as soon as it occurs, in addition to the
        /// text accumulated in the error string.
        /// </summary>
        public delegate void DelegateErrorMessage(string message);

        /// <summary>
        /// Списки объектов прибора по MODIFICATIONREQUEST; null - список не прочитан (RequestStart читает его из прибора)
        /// </summary>
        public object[] OtherObjs { get; } = new object[Enum.GetValues(typeof(MODIFICATIONREQUEST)).Length];

        /// <summary>
        /// Список OtherObjs прочитан с ошибкой - при следующем обращении читается заново
        /// </summary>
        private readonly bool[] otherObjFailed = new bool[Enum.GetValues(typeof(MODIFICATIONREQUEST)).Length];

        /// <summary>
        /// Read-only view of the link's Connected state.
        /// </summary>
        public bool IsConnected
        {
            get { return Connected; }
        }

        /// <summary>
        /// Начало пакета запросов: читаются из прибора списки OtherObjs (ключи, уровни доступа, области, пользователи), которых нет
        /// </summary>
        public string RequestStart()
        {
            StringBuilder errors = new StringBuilder();
            // Walks the enum from MR_WIEGANDLIST through MR_USERSCONFIGV4 (the first eight
            // values), so the status and full-config slots are not read here.
            for (MODIFICATIONREQUEST mr = MODIFICATIONREQUEST.MR_WIEGANDLIST; mr <= MODIFICATIONREQUEST.MR_USERSCONFIGV4; mr++)
                ReadOtherObj(mr, errors, null);
            return errors.ToString();
        }

        /// <summary>
        /// Конец пакета запросов: прочитанные списки сбрасываются, следующий пакет читает их заново
        /// </summary>
        public void RequestDone()
        {
            // Clears the same eight slots RequestStart fills; the length argument is
            // MR_USERSCONFIGV4 + 1 = 8, starting at index 0.
            Array.Clear(OtherObjs, (int)MODIFICATIONREQUEST.MR_WIEGANDLIST, (int)MODIFICATIONREQUEST.MR_USERSCONFIGV4 + 1);
        }

        private void ReadOtherObj(MODIFICATIONREQUEST mr, StringBuilder errors, DelegateErrorMessage errorMessage)
        {
            // A slot is re-read only if it is null or its last read produced an error; otherwise
            // the cached object is kept.
            if (OtherObjs[(int)mr] != null && !otherObjFailed[(int)mr])
                return;
            // Remembering the builder length lets the failure flag also cover errors appended by
            // nested reads of dependent lists.
            int errorsBefore = errors.Length;
            string error = "";
            RubiconContent rc = new RubiconContent(InitVersion);
            object obj = null;
            switch (mr)
            {
                case MODIFICATIONREQUEST.MR_WIEGANDLIST:
                    // The Wiegand key list is built from the V3 user list, so that slot is filled
                    // first, reusing the cache when it is valid.
                    ReadOtherObj(MODIFICATIONREQUEST.MR_USERSCONFIG, errors, errorMessage);
                    obj = new WIDList((List<UserDB>)OtherObjs[(int)MODIFICATIONREQUEST.MR_USERSCONFIG]);
                    break;
                case MODIFICATIONREQUEST.MR_AIDLISTV4:
                    // A missing AID file yields empty data, which AIDList parses as zero records.
                    obj = new AIDList(ReadListFile(AIDList.FILEID, out error));
                    break;
                case MODIFICATIONREQUEST.MR_ACCESSLEVEL:
                case MODIFICATIONREQUEST.MR_ACCESSLEVELV4:
                    error = ReadConfiguration(mr == MODIFICATIONREQUEST.MR_ACCESSLEVEL ? CONFIGURATIONREQUEST.ACCESSLEVELS : CONFIGURATIONREQUEST.ACCESSLEVELS_V4, 0, rc);
                    obj = rc.ListofAccLevels ?? new List<AccessLevel>();
                    break;
                case MODIFICATIONREQUEST.MR_AREASCONFIG:
                case MODIFICATIONREQUEST.MR_AREASCONFIGV4:
                    error = ReadConfiguration(mr == MODIFICATIONREQUEST.MR_AREASCONFIG ? CONFIGURATIONREQUEST.ALL_AREAS_V2 : CONFIGURATIONREQUEST.ALL_AREAS_V4, 0, rc);
                    // Only the Area part of each area file is kept; a null result from the device
                    // becomes an empty list.
                    List<Area> areas = (rc.ListofAreaFiles ?? new List<AreaFile>()).Select(f => f.Area).ToList();
                    obj = mr == MODIFICATIONREQUEST.MR_AREASCONFIG ? (object)areas : new AreasConfigV4(areas);
                    break;
                case MODIFICATIONREQUEST.MR_USERSCONFIG:
                case MODIFICATIONREQUEST.MR_USERSCONFIGV4:
                    // Both V3 and V4 user lists come from the same USERS_V2 read; ReadUsers never
                    // returns null.
                    List<UserDB> users = ReadUsers(out error);
                    if (mr == MODIFICATIONREQUEST.MR_USERSCONFIG)
                        obj = users;
                    else
                    {
                        // V4 users need the AID list to fill Aids: each user's Aids is the count
                        // of AID records whose UserID equals the user's Number, e.g. three records
                        // for user 5 give Aids = 3.
                        ReadOtherObj(MODIFICATIONREQUEST.MR_AIDLISTV4, errors, errorMessage);
                        AIDList aids = (AIDList)OtherObjs[(int)MODIFICATIONREQUEST.MR_AIDLISTV4];
                        obj = new UserDatabaseV4(users.Select(u => new UserDBV4(u.Data) { Aids = (byte)aids.aids.Count(a => a.UserID == u.Number) }).ToList());
                    }
                    break;
            }
            // The error goes to both the accumulated text and the callback when one is given.
            if (error != "")
            {
                errors.AppendLine(error);
                if (errorMessage != null)
                    errorMessage(error);
            }
            // The slot is still filled even when an error occurred, but the flag forces a re-read
            // on next access.
            otherObjFailed[(int)mr] = errors.Length > errorsBefore;
            OtherObjs[(int)mr] = obj;
        }

        /// <summary>
        /// Данные файла списка (без заголовка); файла нет - пустой список
        /// </summary>
        private byte[] ReadListFile(ushort fileID, out string error)
        {
            error = "";
            RETCODE rc = RETCODE.RC_OK;
            byte[] raw = ReadData((FILEIDS)fileID, ref rc);
            if (raw == null)
            {
                // RC_FILENOTFOUND is not reported; an absent file is treated as an empty list.
                if (rc != RETCODE.RC_FILENOTFOUND)
                    error = ConvertRetCodeToString(rc);
                return new byte[0];
            }
            Filepackable file = new Filepackable();
            // GetFileHeader splits the header off the raw read, and only the data part is
            // returned.
            GetFileHeader(file, raw);
            return file.FileData;
        }

        private string WriteListFile(ushort fileID, byte[] data)
        {
            string fileName;
            // The data is wrapped in a binary file with FileHID 0xFFFF before being cut into
            // chunks.
            byte[] fileData = GetFileData(new Filepackable { FileType = FILETYPE.FILE_TYPE_BIN, FileID = (FILEIDS)fileID, FileHID = 0xFFFF, FileData = data }, out fileName);
            // Each request carries up to 240 bytes at offset start; for 500 bytes of file data the
            // writes are at 0, 240 and 480, the last with 20 bytes and EOF set. Empty file data
            // still sends one request with EOF set.
            for (int start = 0; ; start += 240)
            {
                FileWriteRequest fwr = new FileWriteRequest { ID = (FILEIDS)fileID, AddrWrite = (uint)start, EOF = start + 240 >= fileData.Length };
                fwr.Data = fileData.Skip(start).Take(240).ToArray();
                fwr.Length = (byte)fwr.Data.Length;
                byte[] reply;
                RETCODE ret = DoBaseCommand(BASECOMMAND.BC_FILEWRITE, fwr.CommonData, out reply);
                // The first failing chunk stops the write and its return code is converted to
                // text.
                if (ret != RETCODE.RC_OK)
                    return ConvertRetCodeToString(ret);
                if (fwr.EOF)
                    return "";
            }
        }

        /// <summary>
        /// Used by the write methods: with reload false the cache is left as modified by the write
        /// itself.
        /// </summary>
        private void Reload(bool reload)
        {
            if (!reload)
                return;
            RequestDone();
            RequestStart();
        }

        /// <summary>
        /// Чтение конфигурации прибора (области, уровни доступа, пользователи с ключами, AID прибора V4) в объекты;
        /// ошибки передаются в errorMessage и собираются в error. Прочитанное - в OtherObjs[MR_ALLCONFIG + версия]
        /// и для ConfigurationXMLLoader.Save/SaveToJson
        /// </summary>
        public bool SDKReloadFullConfig(out List<Data.Object> objects, DelegateErrorMessage errorMessage, out string error)
        {
            // v is 0 for V3 and 1 for V4 and is added to the V3 enum value to pick the paired
            // slot, e.g. MR_WIEGANDLIST + 1 is MR_AIDLISTV4 and MR_ALLCONFIG + 1 is
            // MR_ALLCONFIGV4.
            int v = WithoutSnid ? 1 : 0;
            StringBuilder errors = new StringBuilder();
            // Clearing the cache first makes every list come fresh from the device.
            RequestDone();
            foreach (MODIFICATIONREQUEST mr in new[] { MODIFICATIONREQUEST.MR_WIEGANDLIST, MODIFICATIONREQUEST.MR_ACCESSLEVEL, MODIFICATIONREQUEST.MR_AREASCONFIG, MODIFICATIONREQUEST.MR_USERSCONFIG })
                ReadOtherObj(mr + v, errors, errorMessage);

            T38Visitors config = new T38Visitors(v, SerialNumber.ToString(), 0, 0);
            List<Data.Object> all = new List<Data.Object>();
            // Objects are visited in the order areas, access levels, users and, for V4, AID
            // records, so T38Visitors.User becomes the first user read.
            all.AddRange(v == 0 ? (List<Area>)OtherObjs[(int)MODIFICATIONREQUEST.MR_AREASCONFIG] : ((AreasConfigV4)OtherObjs[(int)MODIFICATIONREQUEST.MR_AREASCONFIGV4]).Areas);
            all.AddRange((List<AccessLevel>)OtherObjs[(int)MODIFICATIONREQUEST.MR_ACCESSLEVEL + v]);
            all.AddRange(v == 0 ? (List<UserDB>)OtherObjs[(int)MODIFICATIONREQUEST.MR_USERSCONFIG] : ((UserDatabaseV4)OtherObjs[(int)MODIFICATIONREQUEST.MR_USERSCONFIGV4]).Users);
            if (v == 1)
                all.AddRange(((AIDList)OtherObjs[(int)MODIFICATIONREQUEST.MR_AIDLISTV4]).aids);
            // Visit assigns each area its owner (ND for V4 areas, the complex serial for V3 ones)
            // before adding it to Content.
            all.ForEach(config.Visit);

            OtherObjs[(int)MODIFICATIONREQUEST.MR_ALLCONFIG + v] = config;
            // The same configuration object is published for ConfigurationXMLLoader saves.
            ConfigurationXMLLoader.LastRead = config;
            objects = config.Content;
            error = errors.ToString();
            // Success means no error text was collected, even though the lists are filled in
            // either case.
            return error == "";
        }

        /// <summary>
        /// Запись объекта в прибор: область (ТСО области в приборе сохраняются), уровень доступа, пользователь, AID.
        /// reload - после записи перечитать списки OtherObjs
        /// </summary>
        public bool SDKSendNewConfig(Data.Object obj, bool reload, out string error)
        {
            RubiconContent rc = new RubiconContent(InitVersion);
            if (obj is Area)
            {
                Area area = (Area)obj;
                CONFIGURATIONREQUEST req = area.WithoutSnid ? CONFIGURATIONREQUEST.ALL_AREAS_V4 : CONFIGURATIONREQUEST.ALL_AREAS_V2;
                RETCODE ret;
                // The current area file is read so that its TCO list is written back unchanged;
                // without an existing file the area is written with no TCOs.
                AreaFile oldFile = ReadFile((FILEIDS)area.AreaID, typeof(AreaFile), out ret, false) as AreaFile;
                rc.ListofAreaFiles = new List<AreaFile> { new AreaFile(area, oldFile != null && oldFile.TCOs != null ? oldFile.TCOs : new List<TCO>()) };
                error = WriteConfiguration(req, 0, rc);
            }
            else if (obj is AccessLevel)
            {
                rc.ListofAccLevels = new List<AccessLevel> { (AccessLevel)obj };
                // Access levels of Version 4 or higher use the V4 request.
                error = WriteConfiguration(((AccessLevel)obj).Version >= 4 ? CONFIGURATIONREQUEST.ACCESSLEVELS_V4 : CONFIGURATIONREQUEST.ACCESSLEVELS, 0, rc);
            }
            else if (obj is UserDBV4)
                error = SendUserV4((UserDBV4)obj);
            else if (obj is UserDB)
            {
                // The whole V3 user list is read, the user replaced or added, and the list written
                // back.
                List<UserDB> users = ReadUsers(out error);
                if (error == "")
                    error = WriteUsers((UserDB)obj, users, CONFIGURATIONREQUEST.USERS_V2);
            }
            else if (obj is AID)
            {
                AID aid = (AID)obj;
                AIDList list = GetAIDList(out error);
                // An existing record with the same user and record number is replaced by the new
                // one.
                list.aids.RemoveAll(a => a.UserID == aid.UserID && a.ObjIndex == aid.ObjIndex);
                list.aids.Add(aid);
                if (error == "")
                    error = WriteListFile(AIDList.FILEID, list.Data);
            }
            else
                error = "Объект не поддерживается: " + (obj == null ? "null" : obj.GetType().Name);
            // The reload runs whether or not the write failed.
            Reload(reload);
            return error == "";
        }

        private string SendUserV4(UserDBV4 user)
        {
            StringBuilder errors = new StringBuilder();
            // Uses the cached V4 user database, reading it from the device only if needed.
            ReadOtherObj(MODIFICATIONREQUEST.MR_USERSCONFIGV4, errors, null);
            if (errors.Length > 0)
                return errors.ToString();
            UserDatabaseV4 db = (UserDatabaseV4)OtherObjs[(int)MODIFICATIONREQUEST.MR_USERSCONFIGV4];
            // Only users on the database's current page can be written: with RecordsForPage 100,
            // user 250 falls on page 2 and is rejected unless NowPage is 2.
            if (user.NumberL / db.RecordsForPage != db.NowPage)
                return string.Format("Пользователь {0} не на текущей странице {1} базы пользователей", user.NumberL, db.NowPage);
            // A copy of the cached users is passed, so the cache is updated separately after a
            // successful write.
            string error = WriteUsers(user, db.Users.Cast<UserDB>().ToList(), CONFIGURATIONREQUEST.USERS_V4);
            if (error != "")
                return error;
            db.Users.RemoveAll(u => u.Number == user.Number);
            db.Users.Add(user);

            // записи AID пользователя сверх числа Aids удаляются
            AIDList list = GetAIDList(out error);
            // AID records with ObjIndex at or above Aids are dropped; for Aids = 2 records 0 and 1
            // remain. The file is rewritten only if something was removed.
            if (error == "" && list.aids.RemoveAll(a => a.UserID == user.NumberL && a.ObjIndex >= user.Aids) > 0)
                error = WriteListFile(AIDList.FILEID, list.Data);
            return error;
        }

        private List<UserDB> ReadUsers(out string error)
        {
            RubiconContent rc = new RubiconContent(InitVersion);
            error = ReadConfiguration(CONFIGURATIONREQUEST.USERS_V2, 0, rc);
            // A missing user database is treated as an empty user list rather than an error.
            if (error == ConvertRetCodeToString(RETCODE.RC_FILENOTFOUND))
                error = ""; // базы пользователей нет - пользователей нет
            return rc.ListofUsers_v2 ?? new List<UserDB>();
        }

        private string WriteUsers(UserDB user, List<UserDB> users, CONFIGURATIONREQUEST req)
        {
            // Any existing user with the same Number is replaced, and the list is written sorted
            // by Number.
            users.RemoveAll(u => u.Number == user.Number);
            users.Add(user);
            RubiconContent rc = new RubiconContent(InitVersion) { ListofUsers_v2 = users.OrderBy(u => u.Number).ToList() };
            return WriteConfiguration(req, 0, rc);
        }

        /// <summary>
        /// Returns the cached AID list, reading the file if needed; the error is the collected text
        /// without its trailing newline.
        /// </summary>
        private AIDList GetAIDList(out string error)
        {
            StringBuilder errors = new StringBuilder();
            ReadOtherObj(MODIFICATIONREQUEST.MR_AIDLISTV4, errors, null);
            error = errors.ToString().TrimEnd();
            return (AIDList)OtherObjs[(int)MODIFICATIONREQUEST.MR_AIDLISTV4];
        }

        /// <summary>
        /// Замена записи AID в списке прибора: записи пользователя aid.UserID с областью aid.AreaID (0 - с любой областью)
        /// заменяются на newAid; newAid == null - удаляются
        /// </summary>
        public string SendAID(AID aid, AID newAid, bool reload)
        {
            string error;
            AIDList list = GetAIDList(out error);
            if (error != "")
                return error;
            // An AreaID of 0 in aid matches all of the user's records, e.g. removing every area
            // access for that user.
            list.aids.RemoveAll(a => a.UserID == aid.UserID && (aid.AreaID == 0 || a.AreaID == aid.AreaID));
            if (newAid != null)
                list.aids.Add(newAid);
            // The whole AID list is written as one file, whatever the number of changed records.
            error = WriteListFile(AIDList.FILEID, list.Data);
            Reload(reload);
            return error;
        }

        /// <summary>
        /// Замена ключа Wiegand wid в базе пользователей прибора на newWid (ключ пользователя newWid.UserID); newWid == null - ключ удаляется
        /// </summary>
        public string SendWID(WID wid, WID newWid, bool reload)
        {
            string error;
            List<UserDB> users = ReadUsers(out error);
            if (error != "")
                return error;
            // The old key must match both user number and code; the new key's user must exist,
            // otherwise nothing is written.
            UserDB user = users.FirstOrDefault(u => u.Number == wid.UserID && u.Wiegand == wid.Code);
            UserDB newUser = newWid == null ? null : users.FirstOrDefault(u => u.Number == newWid.UserID);
            if (user == null || (newWid != null && newUser == null))
                return ConvertRetCodeToString(RETCODE.RC_USERNOTFOUND);
            // The old user's key is cleared before the new one is set, so moving a key within one
            // user still ends with the new code.
            user.Wiegand = 0;
            if (newUser != null)
                newUser.Wiegand = newWid.Code;
            error = WriteConfiguration(CONFIGURATIONREQUEST.USERS_V2, 0, new RubiconContent(InitVersion) { ListofUsers_v2 = users });
            // The Wiegand cache is rebuilt from the modified user list without reading the device
            // again.
            OtherObjs[(int)MODIFICATIONREQUEST.MR_WIEGANDLIST] = new WIDList(users);
            Reload(reload);
            return error;
        }

        /// <summary>
        /// Запрос статусов объектов прибора sn: статусы - в OtherObjs[MR_REQUESTSTATUS] и событием NewStatuses(статусы, sn).
        /// Первая запись запроса - служебная: в ее начало записывается номер пользователя (RequestStatus)
        /// </summary>
        public bool RequestStatuses(uint sn, List<RequestStruct> request, out string error)
        {
            error = "";
            // Without a connection no request is sent and an empty status list is stored.
            if (!Connected)
                error = "Прибор не подключен";
            // The second argument passed to RequestStatus is 0.
            List<RequestedStatus> statuses = error == "" ? RequestStatus(request, 0) : new List<RequestedStatus>();
            if (error == "" && statuses.Count == 0)
                error = "Прибор не вернул статусы";
            // The slot is overwritten even on failure, so it never keeps statuses from an earlier
            // request.
            OtherObjs[(int)MODIFICATIONREQUEST.MR_REQUESTSTATUS] = statuses;
            // NewStatuses is raised only on success, with sn passed through unchanged.
            if (error == "" && NewStatuses != null)
                NewStatuses(statuses.ToArray(), sn);
            return error == "";
        }

        /// <summary>
        /// Same flow as RequestStatuses for V4 structures, using the MR_REQUESTSTATUSV4 slot and
        /// the NewStatusesV4 event.
        /// </summary>
        public bool RequestStatusesV4(uint sn, List<RequestStructV4> request, out string error)
        {
            error = "";
            if (!Connected)
                error = "Прибор не подключен";
            List<RequestedStatusV4> statuses = error == "" ? RequestStatusV4(request, 0) : new List<RequestedStatusV4>();
            if (error == "" && statuses.Count == 0)
                error = "Прибор не вернул статусы";
            OtherObjs[(int)MODIFICATIONREQUEST.MR_REQUESTSTATUSV4] = statuses;
            if (error == "" && NewStatusesV4 != null)
                NewStatusesV4(statuses.ToArray(), sn);
            return error == "";
        }
    }
}
