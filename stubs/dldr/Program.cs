// Stand-in for the panel maker's external loader dldr.exe (not part of this project and not to be had).
// The configurator's packet mode (MainWindow.PacketConfigOperation) starts it from the PPK folder (RubiconConfig.SDCardPath,
// "PPK<serial>") as:  dldr i<host> p<port> u|d|c o0x<min> m0x<max> [x<user>]
// u - write the folder's <id>.rcf files of the file ID range min..max to the panel, d - read the panel's files of that range
// into the folder, c - list the files that differ or miss on either side; x<user> - only that user of the user base (0x1040).
// The panel is reached over TCP through RubiconLink. Output: text lines (the console's default encoding); exit code 0 - done, 1 - error, 2 - differences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace dldr
{
    /// <summary>
    /// Parses the single-letter arguments and takes the panel serial from the working folder's
    /// name, PPK&lt;serial&gt;. It connects a config-only RubiconLink over Ethernet and runs one
    /// job: upload, download or compare of the &lt;hex id&gt;.rcf files in the ID range, or, with
    /// x&lt;user&gt;, the same for one user record. Each job returns an error text, where "" means
    /// done and null means differences. Main maps these to exit codes 0 and 2, and other errors to
    /// 1, and disconnects the link in every case. Files move through BC_FILELIST, BC_FILEREAD and
    /// BC_FILEWRITE in chunks of CHUNK bytes, each next address taken from the reply. Connect waits
    /// up to 15 seconds for the first ConnectStateChanged event.
    /// </summary>
    static class Program
    {
        const int CHUNK = 240;

        static int Main(string[] args)
        {
            string host = null;
            int port = 0;
            char what = ' ';
            ushort min = 0, max = 0, user = 0;
            try
            {
                foreach (string a in args)
                    switch (a[0])
                    {
                        case 'i': host = a.Substring(1); break;
                        case 'p': port = int.Parse(a.Substring(1)); break;
                        case 'o': min = Convert.ToUInt16(a.Substring(1), 16); break;
                        case 'm': max = Convert.ToUInt16(a.Substring(1), 16); break;
                        case 'x': user = ushort.Parse(a.Substring(1)); break;
                        case 'u': case 'd': case 'c': what = a.Length == 1 ? a[0] : throw new FormatException(a); break;
                        default: throw new FormatException(a);
                    }
                if (string.IsNullOrEmpty(host) || what == ' ' || min > max)
                    throw new FormatException();
            }
            catch (Exception)
            {
                Console.WriteLine("Ошибка: неверные параметры. Формат: dldr i<хост> p<порт> u|d|c o0x<первый ID> m0x<последний ID> [x<номер пользователя>]");
                return 1;
            }

            // Рабочая директория прибора: <каталог>\PPK<серийный номер> (Helper.GetRubiconDirectory)
            string folder = Directory.GetCurrentDirectory();
            string name = Path.GetFileName(folder);
            if (!name.StartsWith("PPK") || !ushort.TryParse(name.Substring(3), out ushort serial))
            {
                Console.WriteLine("Ошибка: серийный номер прибора не определён, рабочая директория должна называться PPK<серийный номер>: " + folder);
                return 1;
            }
            Console.WriteLine("Прибор " + serial + ", " + host + ":" + port + ", файлы 0x" + min.ToString("X") + " - 0x" + max.ToString("X"));

            RubiconLink link = new RubiconLink(2, serial, serial) { IsOnlyConfigMode = true };
            try
            {
                string err = Connect(link, new RubiconConfig { SerialNumber = serial, ConnType = RubiconLink.CONNECTIONKIND.CN_ETHERNET, HostName = host, HostPort = port, SDCardPath = folder });
                if (err == "")
                    err = user > 0 ? DoUser(link, folder, what, user) : what == 'u' ? Upload(link, folder, min, max) : what == 'd' ? Download(link, folder, min, max) : Compare(link, folder, min, max);
                if (!string.IsNullOrEmpty(err))
                    Console.WriteLine("Ошибка: " + err);
                return err == "" ? 0 : err == null ? 2 : 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ошибка: " + ex.Message);
                return 1;
            }
            finally
            {
                link.DisConnect();
            }
        }

        static string Connect(RubiconLink link, RubiconConfig cfg)
        {
            string err = null;
            ManualResetEventSlim answered = new ManualResetEventSlim();
            link.ConnectStateChanged += (state, id, e) => { if (err == null) err = state ? "" : e; answered.Set(); };
            link.ChangeConnectionProperties(cfg);
            link.Connect();
            // TCP-подключение ждёт не дольше BaseCommType.timeout (10 с), затем CannotConnect
            if (!answered.Wait(15000))
                return "Программа не может связаться с прибором!";
            return err == "" && !link.Connected ? "Прибор не подключен" : err;
        }

        static SortedDictionary<ushort, string> LocalFiles(string folder, ushort min, ushort max)
        {
            var files = new SortedDictionary<ushort, string>();
            foreach (string path in Directory.GetFiles(folder, "*" + RubiconLink.FILEEXTENTION))
                if (ushort.TryParse(Path.GetFileNameWithoutExtension(path), System.Globalization.NumberStyles.HexNumber, null, out ushort id) && id >= min && id <= max)
                    files[id] = path;
            return files;
        }

        static string Upload(RubiconLink link, string folder, ushort min, ushort max)
        {
            var files = LocalFiles(folder, min, max);
            foreach (var f in files)
            {
                string err = WriteFile(link, f.Key, File.ReadAllBytes(f.Value));
                if (err != "")
                    return "запись файла 0x" + f.Key.ToString("X") + ": " + err;
                Console.WriteLine("Записан файл 0x" + f.Key.ToString("X"));
            }
            Console.WriteLine("Записано файлов: " + files.Count);
            return "";
        }

        static string Download(RubiconLink link, string folder, ushort min, ushort max)
        {
            List<ushort> ids = PanelFiles(link, min, max, out string err);
            foreach (ushort id in ids ?? new List<ushort>())
            {
                byte[] data = ReadFile(link, id, out err);
                if (data == null)
                    break;
                File.WriteAllBytes(Path.Combine(folder, id.ToString("x") + RubiconLink.FILEEXTENTION), data);
                Console.WriteLine("Прочитан файл 0x" + id.ToString("X"));
            }
            if (err != "")
                return "чтение: " + err;
            Console.WriteLine("Прочитано файлов: " + ids.Count);
            return "";
        }

        static string Compare(RubiconLink link, string folder, ushort min, ushort max)
        {
            var local = LocalFiles(folder, min, max);
            List<ushort> ids = PanelFiles(link, min, max, out string err);
            if (ids == null)
                return "чтение списка файлов: " + err;
            int diff = 0;
            foreach (ushort id in ids.Union(local.Keys).OrderBy(x => x))
            {
                string s = null;
                if (!ids.Contains(id))
                    s = "отсутствует в приборе";
                else if (!local.ContainsKey(id))
                    s = "отсутствует на диске";
                else
                {
                    byte[] data = ReadFile(link, id, out err);
                    if (data == null)
                        return "чтение файла 0x" + id.ToString("X") + ": " + err;
                    if (!data.SequenceEqual(File.ReadAllBytes(local[id])))
                        s = "отличается";
                }
                if (s != null)
                {
                    Console.WriteLine("Файл 0x" + id.ToString("X") + " " + s);
                    diff++;
                }
            }
            Console.WriteLine(diff == 0 ? "Конфигурация совпадает" : "Найдено различий: " + diff);
            return diff == 0 ? "" : null;
        }

        // Один пользователь базы (MainWindow передаёт x<номер> для UserDB): команды BC_PCCMD_USERS, как Helper.Read/SaveObjectToDevice
        static string DoUser(RubiconLink link, string folder, char what, ushort number)
        {
            string path = Path.Combine(folder, ((ushort)FILEIDS.ID_USERDB_FILE).ToString("x") + RubiconLink.FILEEXTENTION);
            List<UserDB> users = File.Exists(path) ? new UserDBFile(File.ReadAllBytes(path)).Users : new List<UserDB>();
            UserDB local = users.FirstOrDefault(u => u.Number == number);
            if (what == 'u')
            {
                if (local == null)
                    return "пользователь " + number + " не найден в файле " + path;
                string err = RubiconLink.ConvertRetCodeToString(local.DoWrite(link));
                if (err == "")
                    Console.WriteLine("Записан пользователь " + number);
                return err;
            }
            UserDB remote = new UserDB(number, false);
            string rerr = RubiconLink.ConvertRetCodeToString(remote.DoRead(link));
            if (rerr != "")
                return rerr;
            if (what == 'c')
            {
                bool same = local != null && local.Data.SequenceEqual(remote.Data);
                Console.WriteLine(same ? "Конфигурация совпадает" : "Пользователь " + number + (local == null ? " отсутствует на диске" : " отличается"));
                return same ? "" : null;
            }
            users.Remove(local);
            users.Add(remote);
            RubiconLink.RubiconContent rc = new RubiconLink.RubiconContent { ListofUsers_v2 = users.OrderBy(u => u.Number).ToList() };
            string werr = link.WriteConfigurationToDisk(RubiconLink.CONFIGURATIONREQUEST.USERS_V2, 0, rc);
            if (werr == "")
                Console.WriteLine("Прочитан пользователь " + number);
            return werr;
        }

        // Список файлов прибора в диапазоне (как RubiconLink.GetFilesList: BC_FILELIST постранично до RC_ENDOFOBJECTLIST)
        static List<ushort> PanelFiles(RubiconLink link, ushort min, ushort max, out string err)
        {
            var ids = new List<ushort>();
            ushort from = min;
            RETCODE rc = RETCODE.RC_OK;
            while (rc != RETCODE.RC_ENDOFOBJECTLIST)
            {
                rc = link.DoBaseCommand(BASECOMMAND.BC_FILELIST, BitConverter.GetBytes(from), out byte[] ans);
                if ((rc != RETCODE.RC_OK && rc != RETCODE.RC_ENDOFOBJECTLIST) || ans == null || ans.Length < 6)
                {
                    err = RubiconLink.ConvertRetCodeToString(rc == RETCODE.RC_OK ? RETCODE.RC_UNKNOWNERROR : rc);
                    return null;
                }
                int n = BitConverter.ToUInt16(ans, 4);
                for (int i = 0; i < n && 6 + i * 8 + 8 <= ans.Length; i++)
                {
                    var info = new RubiconFileInfo(ans.Skip(6 + i * 8).Take(8).ToArray());
                    if (info.ID > max)
                        rc = RETCODE.RC_ENDOFOBJECTLIST;
                    else
                        ids.Add(info.ID);
                }
                if (n == 0)
                    break;
                if (ids.Count > 0)
                    from = (ushort)(ids[ids.Count - 1] + 1);
            }
            err = "";
            return ids;
        }

        // Чтение файла порциями (как RubiconLink.ReadData: BC_FILEREAD до RC_EOF)
        static byte[] ReadFile(RubiconLink link, ushort id, out string err)
        {
            var data = new List<byte>();
            var req = new FileReadRequest { ID = (FILEIDS)id, AddrRead = 0, Length = CHUNK };
            RETCODE rc = RETCODE.RC_OK;
            while (rc != RETCODE.RC_EOF)
            {
                rc = link.DoBaseCommand(BASECOMMAND.BC_FILEREAD, req.CommonData, out byte[] ans);
                FileReadReply answ = (rc == RETCODE.RC_OK || rc == RETCODE.RC_EOF) && ans != null && ans.Length >= 4 ? new FileReadReply(ans.Skip(4).ToArray()) : default;
                if (answ.Data == null)
                {
                    err = RubiconLink.ConvertRetCodeToString(rc == RETCODE.RC_OK || rc == RETCODE.RC_EOF ? RETCODE.RC_UNKNOWNERROR : rc);
                    return null;
                }
                data.AddRange(answ.Data);
                req.AddrRead = answ.AddrNextRead + answ.Length;
            }
            err = "";
            return data.ToArray();
        }

        // Запись файла порциями (как RubiconLink.WriteConfigurationToOutSystem, OUTSYSTEM.COMPORT: BC_FILEWRITE, последняя порция с EOF)
        static string WriteFile(RubiconLink link, ushort id, byte[] data)
        {
            int start = 0;
            uint addr = 0;
            bool eof = false;
            while (!eof)
            {
                eof = data.Length < start + CHUNK;
                byte[] chunk = data.Skip(start).Take(eof ? data.Length - start : CHUNK).ToArray();
                var fwr = new FileWriteRequest { AddrWrite = addr, EOF = eof, ID = (FILEIDS)id, Length = (byte)chunk.Length, Data = chunk };
                RETCODE rc = link.DoBaseCommand(BASECOMMAND.BC_FILEWRITE, fwr.CommonData, out byte[] ans);
                if (rc != RETCODE.RC_OK)
                    return RubiconLink.ConvertRetCodeToString(rc);
                if (ans != null && ans.Length >= 4)
                {
                    addr = new FileWriteReply(ans.Skip(4).ToArray()).AddrNextWrite;
                    start += chunk.Length;
                }
            }
            return "";
        }
    }
}
