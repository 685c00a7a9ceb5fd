// Stands in for the Rubicon PPK control panel (test/dev stand-in, not the device's firmware).
// What the panel holds and how it answers the configurator's base commands. Layouts follow the configurator's
// RubiconLink / Scanner code; where that code is silent the choice is written next to it ("stand-in choice").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PanelStandIn
{
    /// <summary>An object command (BC_OBJ_CONTROL with SNID, or BC_NDID_CONTROL with NDID: Serial = ND).</summary>
    public record ObjectCommand(bool Ndid, uint Serial, ushort Id, ushort Code, ushort User, byte[] Params);
    public record LogRecord(int Index, uint Time, ObjectCommand Command);
    public record AddressDevice(byte Wire, byte Type, uint Serial, byte Address, Dictionary<byte, uint> Variables);
    public record RadioDevice(byte Type, ushort Serial);
    public record RadioBinding(uint RkId, byte Address, byte Type, ushort Serial);

    public partial class Panel
    {
        public const byte TypeID = 0x22;
        public const byte SW_EVENTS = 0x08, SW_SEARCH = 0x40, SW_STATUSES = 0x80;
        // RETCODE (005 ConfigDataStructures.cs)
        const byte RC_OK = 0x00, RC_ERROR = 0x01, RC_COMMAND_IN_PROGRESS = 0x0A, RC_USERNOTFOUND = 0x0B, RC_ERROROBJECTTYPE = 0x1A, RC_UNKNOWCOMMAND = 0x1B,
            RC_ENDOFOBJECTLIST = 0x1E, RC_NONEWPROTOCOLRECORDS = 0x1F, RC_WIRELESS_BUSY = 0x3E, RC_WIRELESS_PARAMETER_ERROR = 0x3F,
            RC_WIRELESS_UNSUPPORTED_COMMAND = 0x40, RC_WIRELESS_BIND_ERROR = 0x41, RC_WIRELESS_DEVICE_NOT_FOUND = 0x45,
            RC_FILENOTFOUND = 0x5A, RC_EOF = 0x5B, RC_FILEWRITEERROR = 0x5C;
        const ushort CMD_FIND_ON = 30, CMD_FIND_OFF = 33, HART_READ = 0x50, HART_WRITE = 0x51;
        const int FILELIST_PAGE = 30, SERIALS_PAGE = 32, SNID_STATUS_PAGE = 15, NDID_STATUS_PAGE = 20, NDID_EVENTS_PAGE = 10, OSC_PAGE = 100;
        static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        readonly object gate = new object();
        readonly string storeDir;
        readonly SortedDictionary<ushort, byte[]> files = new SortedDictionary<ushort, byte[]>();
        readonly Dictionary<ushort, List<byte>> writing = new Dictionary<ushort, List<byte>>();
        readonly List<AddressDevice> devices = new List<AddressDevice>();
        readonly List<RadioDevice> radios = new List<RadioDevice>();
        readonly List<RadioBinding> bound = new List<RadioBinding>();
        readonly List<ObjectCommand> commands = new List<ObjectCommand>();
        readonly List<LogRecord> log = new List<LogRecord>();
        readonly Dictionary<(uint, ushort), byte[]> statuses = new Dictionary<(uint, ushort), byte[]>();
        readonly List<(uint, ushort)> changed = new List<(uint, ushort)>();
        readonly Dictionary<(byte, byte), DateTime> recording = new Dictionary<(byte, byte), DateTime>(); // oscilloscope: (wire, address) -> first sample not read
        List<(uint, ushort)> statusPage; // last page of changed statuses, dropped when the PC echoes its sequence
        byte statusSeq;
        byte stateWord;
        long clockOffset;
        int searchWire;
        byte[] wirelessPending;

        public Panel(ushort serial, uint hwVersion, string storeDir = null)
        {
            Serial = serial;
            HwVersion = hwVersion;
            this.storeDir = storeDir;
            if (storeDir == null)
                return;
            Directory.CreateDirectory(storeDir);
            foreach (var path in Directory.GetFiles(storeDir, "*.rcf"))
                if (ushort.TryParse(Path.GetFileNameWithoutExtension(path), System.Globalization.NumberStyles.HexNumber, null, out ushort id))
                    files[id] = File.ReadAllBytes(path);
        }

        public ushort Serial { get; }
        /// <summary>BC_VERSION hardware word: 0x05 PPK, 0x10 PPKM, 0x20 PPKE, 0x30 PPKE9, 0x40 PPKTEBOX (base = (byte)HW >> 4).</summary>
        public uint HwVersion { get; }
        public uint Build { get; set; } = 1;
        /// <summary>HardwareID of the panel: bytes [0, serLo, serHi, 0x22].</summary>
        public uint ComplexID => (uint)TypeID << 24 | (uint)Serial << 8;
        /// <summary>PPKE9 speaks the NDID (V4) event/status commands, the other families the SNID ones.</summary>
        public bool WithoutSnid => ((byte)HwVersion >> 4) == 3;
        public byte StateWord { get { lock (gate) return stateWord; } }
        public DateTime Clock { get { lock (gate) return Epoch.AddSeconds(Now32()); } }

        public AddressDevice AddDevice(byte wire, byte type, uint serial, byte address, IDictionary<byte, uint> variables = null)
        {
            var d = new AddressDevice(wire, type, serial & 0xFFFFFF, address, new Dictionary<byte, uint>(variables ?? new Dictionary<byte, uint>()));
            lock (gate) devices.Add(d);
            return d;
        }
        public void AddRadioDevice(byte type, ushort serial) { lock (gate) radios.Add(new RadioDevice(type, serial)); }

        public IReadOnlyDictionary<ushort, byte[]> Files { get { lock (gate) return files.ToDictionary(f => f.Key, f => (byte[])f.Value.Clone()); } }
        public IReadOnlyList<ObjectCommand> Commands { get { lock (gate) return commands.ToList(); } }
        public IReadOnlyList<RadioBinding> Bound { get { lock (gate) return bound.ToList(); } }
        public uint GetVariable(byte wire, byte address, byte number)
        {
            lock (gate) return devices.First(d => d.Wire == wire && d.Address == address).Variables.GetValueOrDefault(number);
        }

        /// <summary>Answer frame for a request frame (unstuffed, with sequence number), or null when it is not for a PPK.
        /// A request for another PPK serial is answered with this panel's own serial (the PC then sees a wrong serial).</summary>
        public byte[] Answer(byte[] frame)
        {
            if (frame[0] != 0xB6 || frame[2] != TypeID || frame[5] < 1)
                return null;
            int l = frame[5];
            byte bc = frame[6];
            byte[] p = frame[7..(6 + l)];
            ushort seq = (ushort)(frame[l + 8] | frame[l + 9] << 8);
            byte rc, sw;
            byte[] data;
            lock (gate)
            {
                (rc, data) = Execute(bc, p);
                sw = stateWord;
            }
            return Frame.Build(false, TypeID, Serial, sw, new byte[] { bc, rc, 0 }.Concat(data ?? new byte[0]).ToArray(), seq);
        }

        (byte, byte[]) Execute(byte bc, byte[] p)
        {
            bool v4 = WithoutSnid;
            switch (bc)
            {
                case 0x80: return (RC_OK, Cat(U32(HwVersion), U32(Build), U32(Now32()), U32(ComplexID)));
                case 0x81: return (RC_OK, null);
                case 0x84: return ConfigObject(p);
                case 0x86 when !v4: return EventsSnid(p);
                case 0xD0 when v4: return EventsNdid(p);
                case 0x87: return ObjectControl(p, false);
                case 0xD1 when v4: return ObjectControl(p, true);
                case 0x89 when !v4:
                case 0xD2 when v4: return NewStatuses(p, v4);
                case 0x91 when !v4:
                case 0xD3 when v4: return ListStatuses(p, v4);
                case 0x93: return FindSerials(p);
                case 0x94: return Users(p);
                case 0x95: return Wireless(p);
                case 0xA9: return FileList(p, true);
                case 0xAA: return FileList(p, false);
                case 0xAB: return FileWrite(p);
                case 0xAC: return FileRead(p);
                case 0xAD: return FileDelete(p);
                case 0xB1: case 0xB2: case 0xB3: return Oscilloscope(bc, p);
                default: return (RC_UNKNOWCOMMAND, null);
            }
        }

        #region clock
        // Device time: seconds since 2000-01-01 of local time (Clock.PackTime); the panel keeps an offset to the PC's clock
        uint Now32() => (uint)((long)(DateTime.Now - Epoch).TotalSeconds + clockOffset);

        // DC_CONFIGOBJ: [CONFIGTYPE_SYSTEMCLOCK=5][1 get | 2 set][t32]
        (byte, byte[]) ConfigObject(byte[] p)
        {
            if (p.Length < 2 || p[0] != 5)
                return (RC_ERROROBJECTTYPE, null);
            if (p[1] == 1)
                return (RC_OK, Cat(new byte[] { 5, 1 }, U32(Now32())));
            if (p[1] == 2 && p.Length >= 6)
            {
                clockOffset += (long)BitConverter.ToUInt32(p, 2) - Now32();
                return (RC_OK, null);
            }
            return (RC_UNKNOWCOMMAND, null);
        }
        #endregion

        #region object commands, statuses, log
        // BC_OBJ_CONTROL: SNID(u32 serial, u16 ID) u16 CMDCODE u16 user params; BC_NDID_CONTROL: NDID(u16 ND, u16 ID) u16 CMDCODE u16 user params
        (byte, byte[]) ObjectControl(byte[] p, bool ndid)
        {
            int a = ndid ? 4 : 6;
            if (p.Length < a + 4)
                return (RC_ERROR, null);
            ushort code = BitConverter.ToUInt16(p, a);
            if (!ndid && (code == HART_READ || code == HART_WRITE))
                return Hart(p, code == HART_WRITE);
            var cmd = new ObjectCommand(ndid, ndid ? BitConverter.ToUInt16(p, 0) : BitConverter.ToUInt32(p, 0), BitConverter.ToUInt16(p, a - 2),
                code, BitConverter.ToUInt16(p, a + 2), p[(a + 4)..]);
            if (code == CMD_FIND_ON || code == CMD_FIND_OFF)
            {
                // Search runs on one of the panel's own address wires: owner = the panel (SNID serial = ComplexID, NDID ND = 0),
                // object ID = (wire + 9) << 12 (TCO.addrSetLineNumber, RubiconFindSerialsWin)
                int wire = (cmd.Id >> 12) - 9;
                if (cmd.Serial != (ndid ? 0 : ComplexID) || (cmd.Id & 0x0FFF) != 0 || wire < 1)
                    return (RC_ERROROBJECTTYPE, null);
                searchWire = code == CMD_FIND_ON ? wire : 0;
                SetBit(SW_SEARCH, code == CMD_FIND_ON);
            }
            else if (ChangeStatus((cmd.Serial, cmd.Id), code))
                SetBit(SW_STATUSES, true);
            commands.Add(cmd);
            log.Add(new LogRecord(log.Count, Now32(), cmd));
            SetBit(SW_EVENTS, true);
            return (RC_OK, null);
        }

        // ExtendedStatus bits (005 ExtendedStatus.cs): byte0 = fire(0-1) alarm(2-3) trouble(4-5) extinguishing(6-7);
        // byte1 = bypass(0-1) wait(2) not ready(3) tampered(4) AlarmEnabled "на охране"(5) OnOff(6) error(7).
        // Stand-in choice of what a command does: arm codes set AlarmEnabled, DISARM clears it and the alarm state,
        // TURN_ON/OFF set/clear OnOff, DISABLE/ENABLE set/clear the bypass, RESET clears byte0. Other codes keep the status.
        bool ChangeStatus((uint, ushort) key, ushort code)
        {
            byte[] old = statuses.TryGetValue(key, out var cur) ? cur : new byte[2];
            byte[] s = (byte[])old.Clone();
            switch (code)
            {
                case 60: case 0x3B: case >= 0x40 and <= 0x45: s[1] |= 0x20; break;          // ARM, INSTANT_ARM, ARM_WITH_*
                case 0x3D: s[1] &= unchecked((byte)~0x20); s[0] &= unchecked((byte)~0x0C); break; // DISARM
                case 10: s[1] |= 0x40; break;                                              // TURN_ON
                case 11: s[1] &= unchecked((byte)~0x40); break;                            // TURN_OFF
                case 50: s[1] |= 0x03; break;                                              // DISABLE
                case 0x33: s[1] &= unchecked((byte)~0x03); break;                          // ENABLE
                case 1: s[0] = 0; break;                                                   // RESET
                default: return false;
            }
            if (s.SequenceEqual(old))
                return false;
            statuses[key] = s;
            if (!changed.Contains(key))
                changed.Add(key);
            return true;
        }

        byte[] StatusOf((uint, ushort) key) => statuses.TryGetValue(key, out var s) ? s : new byte[2];

        // Object as written in a record: SNID = u32 serial + u16 ID, NDID = u16 ND + u16 ID
        static byte[] Obj(bool ndid, (uint serial, ushort id) k) => ndid ? Cat(U16((ushort)k.serial), U16(k.id)) : Cat(U32(k.serial), U16(k.id));

        // Status record: area (zeros: the panel reports the object itself) + object + 2 status bytes + u16 code (0)
        byte[] StatusRecord(bool ndid, byte[] area, (uint, ushort) key) => Cat(area ?? new byte[ndid ? 4 : 6], Obj(ndid, key), StatusOf(key), U16(0));

        // BC_SNID_NEW_STATUSES 0x89 / BC_NDID_NEW_STATUSES 0xD2: request [u8 seq]; answer [u8 seq][u8 n][n statuses].
        // Stand-in choice: a page stays until the PC echoes its sequence (1..255) in the next request; then the next page is sent.
        (byte, byte[]) NewStatuses(byte[] p, bool ndid)
        {
            if (statusPage != null && p.Length > 0 && p[0] == statusSeq)
                statusPage = null;
            if (statusPage == null && changed.Count > 0)
            {
                statusPage = changed.Take(ndid ? NDID_STATUS_PAGE : SNID_STATUS_PAGE).ToList();
                changed.RemoveRange(0, statusPage.Count);
                statusSeq = (byte)(statusSeq % 255 + 1);
            }
            if (statusPage == null)
            {
                SetBit(SW_STATUSES, false);
                return (RC_ENDOFOBJECTLIST, new byte[] { statusSeq, 0 });
            }
            return (RC_OK, Cat(new byte[] { statusSeq, (byte)statusPage.Count }, Cat(statusPage.Select(k => StatusRecord(ndid, null, k)).ToArray())));
        }

        // BC_GET_LISTOBJINFO 0x91: [u8 n] n x (SNID area, SNID obj); BC_NDID_INFO 0xD3: [u8 n] n x (NDID area, NDID obj).
        // Answer [u8 n] + n status records, the area echoed as sent (the PC writes its userID over request bytes 1-2).
        (byte, byte[]) ListStatuses(byte[] p, bool ndid)
        {
            int half = ndid ? 4 : 6;
            if (p.Length < 1 || p.Length < 1 + p[0] * half * 2)
                return (RC_ERROR, null);
            var res = new List<byte> { p[0] };
            for (int i = 0; i < p[0]; i++)
            {
                int o = 1 + i * half * 2 + half;
                var key = ndid ? ((uint)BitConverter.ToUInt16(p, o), BitConverter.ToUInt16(p, o + 2)) : (BitConverter.ToUInt32(p, o), BitConverter.ToUInt16(p, o + 4));
                res.AddRange(StatusRecord(ndid, p[(o - half)..o], key));
            }
            return (RC_OK, res.ToArray());
        }

        // LogEvent body: t32, destination = the commanded object, source = the panel itself (SNID ComplexID:0 / NDID 0:0),
        // u16 CMDCODE, u16 user, u16 ERRORCODE (0)
        byte[] EventBody(LogRecord r, bool ndid)
        {
            var c = r.Command;
            return Cat(U32((uint)r.Index), U32(r.Time), Obj(ndid, (c.Serial, c.Id)), ndid ? new byte[4] : Obj(false, (ComplexID, 0)),
                U16(c.Code), U16(c.User), U16(0));
        }

        // BC_GET_EVENTS_LIC 0x86: [i32 last index] -> one record [i32 index][LogEvent] per answer; the end code clears the bit
        (byte, byte[]) EventsSnid(byte[] p)
        {
            if (p.Length < 4)
                return (RC_ERROR, null);
            int last = BitConverter.ToInt32(p, 0);
            var r = log.FirstOrDefault(x => x.Index > last);
            if (r == null)
            {
                SetBit(SW_EVENTS, false);
                return (RC_NONEWPROTOCOLRECORDS, null);
            }
            return (RC_OK, EventBody(r, false));
        }

        // BC_NDID_NEW_EVENTS 0xD0: [i32 last index] -> [u8 n] n x ([u8 len][i32 index][LogEvent V4])
        (byte, byte[]) EventsNdid(byte[] p)
        {
            if (p.Length < 4)
                return (RC_ERROR, null);
            int last = BitConverter.ToInt32(p, 0);
            var page = log.Where(x => x.Index > last).Take(NDID_EVENTS_PAGE).ToList();
            if (page.Count == 0)
            {
                SetBit(SW_EVENTS, false);
                return (RC_NONEWPROTOCOLRECORDS, null);
            }
            var res = new List<byte> { (byte)page.Count };
            foreach (var r in page)
            {
                var b = EventBody(r, true);
                res.Add((byte)b.Length);
                res.AddRange(b);
            }
            return (RC_OK, res.ToArray());
        }
        #endregion

        #region address wires: serial search, HART variables, oscilloscope
        // BC_GET_FIND_SERIALS 0x93: [u32 last serial, 0xFFFFFFFF at start] -> [u8 n] n x SNID(full serial = SIS type << 24 | serial,
        // ID = (wire + 9) << 12 | address << 4), ascending. RC_OK while devices follow; when none is left the search ends:
        // bit 0x40 cleared and RC_ENDOFOBJECTLIST.
        (byte, byte[]) FindSerials(byte[] p)
        {
            uint last = p.Length >= 4 ? BitConverter.ToUInt32(p, 0) : uint.MaxValue;
            var page = devices.Where(d => searchWire != 0 && d.Wire == searchWire)
                .Select(d => ((uint)d.Type << 24 | d.Serial, (ushort)((d.Wire + 9) << 12 | d.Address << 4)))
                .OrderBy(x => x.Item1).Where(x => last == uint.MaxValue || x.Item1 > last).Take(SERIALS_PAGE).ToList();
            if (page.Count == 0)
            {
                searchWire = 0;
                SetBit(SW_SEARCH, false);
                return (RC_ENDOFOBJECTLIST, new byte[] { 0 });
            }
            return (RC_OK, Cat(new byte[] { (byte)page.Count }, Cat(page.Select(x => Obj(false, x)).ToArray())));
        }

        // HART variable access through BC_OBJ_CONTROL (003 Scanner.FillPacket): [0..3] ComplexID of the wire's owner, [4] = addr low nibble << 4,
        // [5] = 0x90 + wire << 4 + addr high nibble, [6..7] 0x50 read / 0x51 write, [8..9] user, [10..13] value, [14] 0, [15] var#.
        // Answer: the 16 bytes echoed, value at [10..13], [14] = 1 when the sensor answered, 0 when it is absent.
        (byte, byte[]) Hart(byte[] p, bool write)
        {
            if (p.Length < 16)
                return (RC_ERROR, null);
            byte[] a = p[..16];
            int wire = (p[5] - 0x90) >> 4, address = (p[5] & 0x0F) << 4 | p[4] >> 4;
            var dev = BitConverter.ToUInt32(p, 0) == ComplexID ? devices.FirstOrDefault(d => d.Wire == wire && d.Address == address) : null;
            a[14] = 0;
            if (dev != null)
            {
                if (write)
                    dev.Variables[p[15]] = BitConverter.ToUInt32(p, 10);
                else
                    U32(dev.Variables.GetValueOrDefault(p[15])).CopyTo(a, 10);
                a[14] = 1;
            }
            return (RC_OK, a);
        }

        // BC_OSCILLOSCOPE_START 0xB1 / _STOP 0xB2 / _READ 0xB3 (003 OscilloscopeControl remarks): [u32 ComplexID of the wire's owner]
        // [u16 analog ID = (wire + 9) << 12 | address << 4 | 0] (TCO.addrGetAddressAnalogID). START begins the recording, STOP ends it,
        // READ answers the samples since START or the last READ as u16, low byte first (none new: no data).
        // Stand-in choice: a sample every 20 ms, the low 16 bits of the device's variable 7 (the scanner's default variable, ScannerTask)
        // as it is at the read; at most OSC_PAGE samples an answer, the rest come with the next. Not recording: READ answers RC_ERROR.
        (byte, byte[]) Oscilloscope(byte bc, byte[] p)
        {
            if (p.Length < 6)
                return (RC_ERROR, null);
            ushort id = BitConverter.ToUInt16(p, 4);
            var dev = BitConverter.ToUInt32(p, 0) == ComplexID ? devices.FirstOrDefault(d => d.Wire == (id >> 12) - 9 && d.Address == (id >> 4 & 0xFF)) : null;
            if (dev == null)
                return (RC_ERROROBJECTTYPE, null);
            var key = (dev.Wire, dev.Address);
            if (bc == 0xB1)
                recording[key] = DateTime.Now;
            else if (bc == 0xB2)
                recording.Remove(key);
            else if (!recording.TryGetValue(key, out DateTime from))
                return (RC_ERROR, null);
            else
            {
                int n = (int)Math.Min((DateTime.Now - from).TotalMilliseconds / 20, OSC_PAGE);
                recording[key] = from.AddMilliseconds(n * 20);
                return (RC_OK, Cat(Enumerable.Repeat(U16((ushort)dev.Variables.GetValueOrDefault((byte)7)), n).ToArray()));
            }
            return (RC_OK, null);
        }
        #endregion

        #region users
        // BC_PCCMD_USERS 0x94 (005 UserDB.Command): [u8 1 read | 2 write | 3 delete][u16 number][write: the record]; answer to a read: the record
        // (UserDB.DoRead takes it from ans[4..]). Record (UserDB.DATALENGTH = 52): [u16 number][name 32][access level][reserve][u64 TM][u64 Wiegand].
        // The users are kept where the whole-configuration write puts them: file 0x1040 (UserDBFile) with the 10-byte header of
        // RubiconLink.GetFileData (type 0 BIN, FileHID 0xFFFF, version 1), data [u32 count][records]; stand-in choice: ordered by number.
        // A user not held: RC_USERNOTFOUND.
        (byte, byte[]) Users(byte[] p)
        {
            const ushort USERDB_FILE = 0x1040;
            const int LEN = 52;
            if (p.Length < 3 || (p[0] == 2 && p.Length < 3 + LEN))
                return (RC_ERROR, null);
            ushort number = BitConverter.ToUInt16(p, 1);
            var users = new SortedDictionary<ushort, byte[]>();
            if (files.TryGetValue(USERDB_FILE, out var f) && f.Length >= 10)
                for (int i = f[0] + 4; i + LEN <= f.Length; i += LEN)
                    users[BitConverter.ToUInt16(f, i)] = f[i..(i + LEN)];
            if (p[0] == 1)
                return users.TryGetValue(number, out var u) ? (RC_OK, u) : (RC_USERNOTFOUND, null);
            if (p[0] == 2)
                users[number] = p[3..(3 + LEN)];
            else if (p[0] != 3)
                return (RC_UNKNOWCOMMAND, null);
            else if (!users.Remove(number))
                return (RC_USERNOTFOUND, null);
            byte[] data = Cat(U32((uint)users.Count), Cat(users.Values.ToArray()));
            files[USERDB_FILE] = Cat(new byte[] { 10, 0 }, U16((ushort)data.Length), U16(USERDB_FILE), U16(0xFFFF), U16(1), data);
            Mirror(USERDB_FILE);
            return (RC_OK, null);
        }
        #endregion

        #region wireless (KR-Ladoga)
        // BC_WIRELESS 0x95: [1 start bind][u32 rk ComplexID][u8 address][u8 type] / [2 stop][u32] / [3 delete][u32][u8 address] / [4 erase][u32].
        // A new operation answers RC_COMMAND_IN_PROGRESS; the same request repeated (the PC's poll) completes it. Stop cancels.
        // Start bind completes when an unbound radio device of that type is present (none present: still in progress;
        // only other types present: RC_WIRELESS_BIND_ERROR).
        (byte, byte[]) Wireless(byte[] p)
        {
            if (p.Length < 5)
                return (RC_WIRELESS_PARAMETER_ERROR, null);
            byte op = p[0];
            uint rk = BitConverter.ToUInt32(p, 1);
            if (op == 2)
            {
                wirelessPending = null;
                return (RC_OK, null);
            }
            if (op < 1 || op > 4)
                return (RC_WIRELESS_UNSUPPORTED_COMMAND, null);
            if ((op == 1 && p.Length < 7) || (op == 3 && p.Length < 6) || ((op == 1 || op == 3) && (p[5] < 1 || p[5] > 31)))
                return (RC_WIRELESS_PARAMETER_ERROR, null);
            if (wirelessPending == null)
            {
                wirelessPending = p;
                return (RC_COMMAND_IN_PROGRESS, null);
            }
            if (!wirelessPending.SequenceEqual(p))
                return (RC_WIRELESS_BUSY, null);
            byte rc = RC_OK;
            if (op == 1)
            {
                var free = radios.Where(r => !bound.Any(b => b.Serial == r.Serial && b.Type == r.Type)).ToList();
                var dev = free.FirstOrDefault(r => r.Type == p[6]);
                if (dev == null && free.Count == 0)
                    return (RC_COMMAND_IN_PROGRESS, null);
                if (dev == null)
                    rc = RC_WIRELESS_BIND_ERROR;
                else
                {
                    bound.RemoveAll(b => b.RkId == rk && b.Address == p[5]);
                    bound.Add(new RadioBinding(rk, p[5], dev.Type, dev.Serial));
                    WriteRkSlot(rk, p[5], dev);
                }
            }
            else if (op == 3)
            {
                if (bound.RemoveAll(b => b.RkId == rk && b.Address == p[5]) == 0)
                    rc = RC_WIRELESS_DEVICE_NOT_FOUND;
                else
                    WriteRkSlot(rk, p[5], null);
            }
            else
            {
                bound.RemoveAll(b => b.RkId == rk);
                for (byte a = 1; a <= 31; a++)
                    WriteRkSlot(rk, a, null);
            }
            wirelessPending = null;
            return (rc, null);
        }

        // The panel keeps the binding in the KR-Ladoga's device file, which the PC reads back after the bind (RkLadoga.RieltaCompleted).
        // Device data starts after the file header: FileHID 0x5000 -> HardwareID at data[0..3], header 4; else HardwareID at data[8..11],
        // header 12 (HardwareFile.FileData, Hardware.HeaderSize). Slot of address a (RkLadoga.LoadDevices, RkDevice):
        // data[header + 3 + (a - 1) * 4] = u16 serial, byte type | 0x80 (bound), timing byte; delete/erase zero the 4 bytes (RkDevice.Erase).
        void WriteRkSlot(uint rk, byte address, RadioDevice dev)
        {
            foreach (var f in files.ToList())
            {
                byte[] b = f.Value;
                if (b.Length < 10)
                    continue;
                int h = b[0];
                bool initf = BitConverter.ToUInt16(b, 6) == 0x5000;
                int idAt = initf ? h : h + 8, slot = h + (initf ? 4 : 12) + 3 + (address - 1) * 4;
                if (b.Length < idAt + 4 || BitConverter.ToUInt32(b, idAt) != rk || slot + 4 > b.Length)
                    continue;
                if (dev == null)
                    Array.Clear(b, slot, 4);
                else
                {
                    U16(dev.Serial).CopyTo(b, slot);
                    b[slot + 2] = (byte)(dev.Type & 0x1F | 0x80);
                }
                Mirror(f.Key);
            }
        }
        #endregion

        #region files
        // File list record: [u16 ID][u16 Version][u16 Size][u16 CRC16]; Version and Size from the 10-byte file header
        // [u8 hdrLen][u8 type][u16 dataSize][u16 FileID][u16 FileHID][u16 FileVersion]; stand-in choice: CRC16 = CRC-16/KERMIT of the data after the header.
        static byte[] FileRecord(ushort id, byte[] f)
        {
            bool hdr = f.Length >= 10 && f[0] <= f.Length;
            return Cat(U16(id), U16(hdr ? BitConverter.ToUInt16(f, 8) : (ushort)0), U16(hdr ? BitConverter.ToUInt16(f, 2) : (ushort)f.Length),
                U16(hdr ? Frame.Crc16(f, f[0], f.Length - f[0]) : (ushort)0));
        }

        // BC_FILELIST 0xAA: [u16 from]; BC_FILELIST_ADVANCED 0xA9: [u16 from][u16 to][u16 line][4 x 0], only files whose device data
        // starts with IfaceID = line (0x1901..0x1903, Hardware.IfaceID = LINE_IFACE + line). Answer [u16 n] n records ascending;
        // RC_OK when more follow, RC_ENDOFOBJECTLIST on the last page.
        (byte, byte[]) FileList(byte[] p, bool advanced)
        {
            if (p.Length < (advanced ? 6 : 2))
                return (RC_ERROR, null);
            ushort from = BitConverter.ToUInt16(p, 0), to = advanced ? BitConverter.ToUInt16(p, 2) : ushort.MaxValue;
            ushort line = advanced ? BitConverter.ToUInt16(p, 4) : (ushort)0;
            var list = files.Where(f => f.Key >= from && f.Key <= to && (!advanced || (f.Value.Length >= 10 && f.Value.Length >= f.Value[0] + 2
                && BitConverter.ToUInt16(f.Value, f.Value[0]) == line))).ToList();
            var page = list.Take(FILELIST_PAGE).ToList();
            return (list.Count > page.Count ? RC_OK : RC_ENDOFOBJECTLIST,
                Cat(U16((ushort)page.Count), Cat(page.Select(f => FileRecord(f.Key, f.Value)).ToArray())));
        }

        // BC_FILEREAD 0xAC: [u16 id][u8 0][u8 len][u32 addr] -> [u16 id][u8 0][u8 n][u32 addr = start of the chunk][n bytes];
        // RC_EOF on the chunk that reaches the end of the file
        (byte, byte[]) FileRead(byte[] p)
        {
            if (p.Length < 8)
                return (RC_ERROR, null);
            ushort id = BitConverter.ToUInt16(p, 0);
            uint addr = BitConverter.ToUInt32(p, 4);
            if (!files.TryGetValue(id, out var f))
                return (RC_FILENOTFOUND, null);
            int n = (int)Math.Max(0, Math.Min(Math.Min((long)p[3], 243L), f.Length - (long)addr));
            byte[] chunk = n > 0 ? f[(int)addr..((int)addr + n)] : new byte[0];
            return (addr + n >= f.Length ? RC_EOF : RC_OK, Cat(U16(id), new byte[] { 0, (byte)n }, U32(addr), chunk));
        }

        // BC_FILEWRITE 0xAB: [u16 id][u8 eof][u8 n][u32 addr][n bytes] -> [u16 id][u16 0][u32 next addr]. Address 0 starts the file anew;
        // chunks must follow on (else RC_FILEWRITEERROR); the file replaces the stored one when the chunk with eof arrives.
        (byte, byte[]) FileWrite(byte[] p)
        {
            if (p.Length < 8 || p.Length < 8 + p[3])
                return (RC_ERROR, null);
            ushort id = BitConverter.ToUInt16(p, 0);
            uint addr = BitConverter.ToUInt32(p, 4);
            if (addr == 0)
                writing[id] = new List<byte>();
            if (!writing.TryGetValue(id, out var buf) || buf.Count != addr)
                return (RC_FILEWRITEERROR, null);
            buf.AddRange(p[8..(8 + p[3])]);
            if (p[2] != 0)
            {
                files[id] = buf.ToArray();
                writing.Remove(id);
                Mirror(id);
            }
            return (RC_OK, Cat(U16(id), U16(0), U32(addr + p[3])));
        }

        // BC_FILEDELETE 0xAD: [u16 id] -> RC_OK or RC_FILENOTFOUND
        (byte, byte[]) FileDelete(byte[] p)
        {
            if (p.Length < 2)
                return (RC_ERROR, null);
            ushort id = BitConverter.ToUInt16(p, 0);
            if (!files.Remove(id))
                return (RC_FILENOTFOUND, null);
            Mirror(id);
            return (RC_OK, null);
        }

        // Store directory layout as the configurator's SD-card files: <id in hex>.rcf
        void Mirror(ushort id)
        {
            if (storeDir == null)
                return;
            string path = Path.Combine(storeDir, id.ToString("x") + ".rcf");
            if (files.TryGetValue(id, out var f))
                File.WriteAllBytes(path, f);
            else
                File.Delete(path);
        }
        #endregion

        void SetBit(byte bit, bool on) => stateWord = on ? (byte)(stateWord | bit) : (byte)(stateWord & ~bit);
        static byte[] U16(ushort v) => BitConverter.GetBytes(v);
        static byte[] U32(uint v) => BitConverter.GetBytes(v);
        static byte[] Cat(params byte[][] parts) => parts.SelectMany(x => x).ToArray();
    }
}
