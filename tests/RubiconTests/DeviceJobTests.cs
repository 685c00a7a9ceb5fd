/*
 * Runs RubiconLink jobs end to end against a Panel that listens on or dials a loopback port and
 * records what it receives in Files, Commands, Bound and Clock. Each test creates panels through
 * NewPanel and links through Link or Connected, which register Stop and DisConnect in m_Cleanup.
 * Links go to the front of that list, so Dispose disconnects them before any panel stops. Results
 * arrive as link events and are queued in BlockingCollection instances. Next drains them with a 5
 * s timeout, so a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PanelStandIn;
using RubiconSrv.Data;
using RubiconSrv.Links;
using Xunit;
using HW = RubiconSrv.Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION;
using REQ = RubiconSrv.Links.RubiconLink.CONFIGURATIONREQUEST;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconTests
{
    // Device jobs of RubiconLink, called as 002 calls them, against the panel stand-in on a free loopback port
    public class DeviceJobTests : IDisposable
    {
        /// <summary>
        /// Milliseconds Next waits for an event before failing.
        /// </summary>
        const int WAIT = 5000;
        /// <summary>
        /// Dispose runs these in list order. Link inserts at 0 and everything else appends, so
        /// links close before the panels and directories they use go away.
        /// </summary>
        readonly List<Action> m_Cleanup = new List<Action>();

        public void Dispose() => m_Cleanup.ForEach(a => a());

        /// <summary>
        /// Stop is registered at once, so the panel is stopped even if the test fails right after
        /// creating it.
        /// </summary>
        Panel NewPanel(ushort serial, uint hw, string storeDir = null)
        {
            var panel = new Panel(serial, hw, storeDir);
            m_Cleanup.Add(panel.Stop);
            return panel;
        }

        /// <summary>
        /// Gets a free port by binding to port 0 and releasing it. The tests use it for a port
        /// nothing listens on and for the link's incoming listener.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // As Helper.CreateNewConfig (only-config mode: no control licence) and RubiconCtrl.bConnect_Click:
        // ChangeConnectionProperties, Connect; ConnectStateChanged reports the result
        RubiconLink Link(ushort serial, HW version, RubiconConfig cfg, out BlockingCollection<(bool, string)> states)
        {
            var link = new RubiconLink(2, serial, serial, version) { IsOnlyConfigMode = true };
            var st = states = new BlockingCollection<(bool, string)>();
            // The handler is attached before Connect so the first ConnectStateChanged cannot be
            // missed; only the state and the error text are kept.
            link.ConnectStateChanged += (state, id, err) => st.Add((state, err));
            link.ChangeConnectionProperties(cfg);
            // Inserted at 0 so Dispose disconnects this link before any panel stops; a link the
            // test already disconnected gets a second DisConnect.
            m_Cleanup.Insert(0, link.DisConnect);
            link.Connect();
            return link;
        }

        RubiconLink Link(ushort serial, HW version, int port, out BlockingCollection<(bool, string)> states) =>
            Link(serial, version, new RubiconConfig { SerialNumber = serial, ConnType = RubiconLink.CONNECTIONKIND.CN_ETHERNET, HostName = "127.0.0.1", HostPort = port }, out states);

        RubiconLink Connected(Panel panel, HW version)
        {
            // Panel.Listen supplies the port, and the first state must be a success with an empty
            // error text.
            var link = Link(panel.Serial, version, panel.Listen(), out var states);
            Assert.Equal((true, ""), Next(states));
            return link;
        }

        static T Next<T>(BlockingCollection<T> items)
        {
            // TryTake returns false after WAIT ms with nothing queued, which fails the test with
            // "no event".
            Assert.True(items.TryTake(out T item, WAIT), "no event");
            return item;
        }

        [Fact]
        public void ConnectReadsVersionAndDisconnects()
        {
            // Hardware code 0x30 has high nibble 3, which Base_Version maps to PPKE9 and its
            // display name.
            var panel = NewPanel(1301, 0x30);
            panel.Build = 77;
            var link = Link(panel.Serial, HW.PPKE9, panel.Listen(), out var states);
            Assert.Equal((true, ""), Next(states));
            var v = link.Version;
            // The name, build and serial all come from what the panel reported during the connect.
            Assert.Equal(("ППК-Р", 77u, panel.ComplexID), (v.Hardware_Name, v.Build, v.Serial.ComplexID));
            Assert.True(link.VersionCompatibility);

            link.InitVersion = HW.PPKM; // the project is of another family: reading/writing is refused
            Assert.False(link.VersionCompatibility);
            Assert.Equal("Ошибка чтения: Код ошибки [249]: Конфликт версии конфигурации и версии прибора",
                link.ReadConfiguration(REQ.COM_SETTINGS, 0, new RubiconLink.RubiconContent(HW.PPKM)));

            // A deliberate disconnect reports false with an empty reason, unlike the failed
            // connects in the next test.
            link.DisConnect();
            Assert.Equal((false, ""), Next(states));
            Assert.False(link.Connected);
        }

        [Fact]
        public void WrongSerialOrNoPanelGivesReasonMessage()
        {
            // The link expects serial 1303 while the panel answers as 1302, so the connect fails
            // with the serial message.
            var other = NewPanel(1302, 0x10);
            Link(1303, HW.PPKM, other.Listen(), out var wrong);
            Assert.Equal((false, "Введен неправильный серийный номер прибора!"), Next(wrong));

            // FreePort leaves the port closed, so this link finds no panel and reports the
            // cannot-connect message.
            Link(1304, HW.PPKM, FreePort(), out var none);
            Assert.Equal((false, "Программа не может связаться с прибором!"), Next(none));
        }

        [Fact]
        public void PanelClockIsSetAndRead()
        {
            var panel = NewPanel(1305, 0x10);
            var link = Connected(panel, HW.PPKM);
            var t = new DateTime(2031, 5, 6, 7, 8, 9);
            // Panel.Clock keeps running after the set, so up to 2 s ahead of t is accepted, both
            // on the panel and in the value read back.
            Assert.Equal(RETCODE.RC_OK, link.DoSetSystemTime(t));
            Assert.InRange((panel.Clock - t).TotalSeconds, 0, 2);
            Assert.Equal(RETCODE.RC_OK, link.DoRequestSystemTime(out DateTime got));
            Assert.InRange((got - t).TotalSeconds, 0, 2);
        }

        [Fact]
        public void ConfigurationV4IsWrittenReadBackAndRemoved()
        {
            var panel = NewPanel(1306, 0x30);
            var link = Connected(panel, HW.PPKE9);
            // Only the parts this test checks are filled; the others stay null.
            var rc = new RubiconLink.RubiconContent(HW.PPKE9) { CommonSettings = new CommonSettings { Time_blocking = 300 }, Calendar = new Calendar() };
            var ka = new SKIU02(1) { SerialNumber = 9, NameEditable = "Щит 1" };
            rc.NDevices = new List<Hardware> { ka };
            // ND 0x8001 together with ID 0x2201 forms the TCO's NDID on the V4 panel.
            var tco = new TCO(4, TCO.TCOTYPE.SYS_OUTPUT) { ND = 0x8001, NameEditable = "Сирена" };
            tco.ID = 0x2201;
            var areaLink = new AreaLink(new Area(4, 0x5001), null); // V4 areas reach 0x5FFF
            rc.ListofAreaFiles = new List<AreaFile> { new AreaFile(new Area(4, 0x4001) { NameEditable = "Склад", Disarm_delay = 55 }, new List<TCO> { tco, areaLink }) };
            rc.ListofUsers_v2 = new List<UserDB> { new UserDB(5, false) { Name = "Иванов" } };
            rc.ListofAccLevels = new List<AccessLevel> { new AccessLevel(4, 3) { IsDeny = true } };
            rc.ListofTimeZone = new List<TimeZone> { new TimeZone(2) };
            // WriteConfiguration returns an empty string on success and an error text otherwise,
            // as the failing read at the end shows.
            Assert.Equal("", link.WriteConfiguration(REQ.ALL_V4, 0, rc));

            var back = new RubiconLink.RubiconContent(HW.PPKE9);
            Assert.Equal("", link.ReadConfiguration(REQ.ALL_V4, 0, back));
            // Settings, time zone and calendar are compared as raw Data bytes.
            Assert.Equal(rc.CommonSettings.Data, back.CommonSettings.Data);
            var dev = Assert.IsType<SKIU02>(Assert.Single(back.NDevices));
            Assert.Equal((ka.ID.ComplexID, 1, "Щит 1"), (dev.ID.ComplexID, dev.Line, dev.NameEditable));
            var af = Assert.Single(back.ListofAreaFiles);
            Assert.Equal(((ushort)0x4001, "Склад", 55), (af.Area.AreaID, af.Area.NameEditable, (int)af.Area.Disarm_delay));
            Assert.Equal(2, af.TCOs.Count);
            var tco2 = af.TCOs[0];
            Assert.Equal(tco.Data.Take(8), tco2.Data); // V4 area file: 8 bytes a TCO and its name
            Assert.Equal(0x5001, Assert.IsType<AreaLink>(af.TCOs[1]).Area.AreaID);
            Assert.Equal("Сирена", tco2.NameEditable);
            Assert.Equal("Иванов", Assert.Single(back.ListofUsers_v2).Name);
            var al = Assert.Single(back.ListofAccLevels); // V4 access level files are 0x9000 | ID
            Assert.Equal(((byte)3, true, (ushort)0x9003), (al.ID, al.IsDeny, al.FullId));
            Assert.Equal(rc.ListofTimeZone[0].Data, Assert.Single(back.ListofTimeZone).Data);
            Assert.Equal(rc.Calendar.Data, back.Calendar.Data);

            // Removing with the content just read deletes every file the write created, so the
            // panel's store ends up empty.
            Assert.Equal("", link.RemoveConfiguration(REQ.ALL_V4, 0, back));
            Assert.Empty(panel.Files);

            // a settings file that can't be read fails the whole read
            string dir = Path.Combine(Path.GetTempPath(), "panel_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The panel starts from this directory, so file 1010 (ID 0x1010) exists before the
            // link connects.
            File.WriteAllBytes(Path.Combine(dir, "1010.rcf"), new byte[] { 1, 2 });
            var bad = Connected(NewPanel(1307, 0x30, dir), HW.PPKE9);
            // Added after the panel's Stop, so the directory is deleted only once that panel has
            // stopped.
            m_Cleanup.Add(() => Directory.Delete(dir, true));
            Assert.Equal("Ошибка при чтении основных настроек", bad.ReadConfiguration(REQ.ALL_V4, 0, new RubiconLink.RubiconContent(HW.PPKE9)));
        }

        [Fact]
        public void OneUserIsWrittenReadBackAndDeleted()
        {
            // as Helper.SaveObjectToDevice / ReadObjectFromDevice and MainWindow.RemoveRemoteConfiguration on a user node
            var link = Connected(NewPanel(1317, 0x30), HW.PPKE9);
            // Wiegand and the other fields travel in Data, which is compared byte for byte after
            // the read.
            var user = new UserDB(12, true) { Name = "Петров", AccessLevel = 2, Wiegand = 0x10203 };
            Assert.Equal(RETCODE.RC_OK, user.DoWrite(link));
            var back = new UserDB(12, true);
            Assert.Equal(RETCODE.RC_OK, back.DoRead(link));
            Assert.Equal(user.Data, back.Data);
            Assert.Equal(RETCODE.RC_OK, back.DoDelete(link));
            // A fresh object reading the deleted slot gets RC_USERNOTFOUND instead of stale data.
            Assert.Equal(RETCODE.RC_USERNOTFOUND, new UserDB(12, true).DoRead(link));
        }

        [Theory]
        [InlineData(0x10u)]
        [InlineData(0x30u)]
        public void AreaCommandBringsEventButNoStatusWithoutLicence(uint hw)
        {
            // Serials 1323 (1307 + 0x10) and 1355 (1307 + 0x30) keep the two cases apart from the
            // other tests' panels.
            var panel = NewPanel((ushort)(1307 + hw), hw);
            var link = Connected(panel, hw == 0x30 ? HW.PPKE9 : HW.PPKM);
            var events = new BlockingCollection<LogEvent>();
            var statuses = new BlockingCollection<(ushort, ExtendedStatus)>();
            link.NewLogEvent += (evts, id) => events.Add(evts[0]);
            link.NewStatuses += (sts, id) => Array.ForEach(sts, s => statuses.Add((s.ObjSNID.ID, s.Status)));
            link.NewStatusesV4 += (sts, id) => Array.ForEach(sts, s => statuses.Add((s.Node.ID, s.Status)));
            // A V4 link (WithoutSnid) needs an area of version 4; a V2 area also needs the panel's
            // ComplexID in its SNID to reach that panel.
            var area = new Area(link.WithoutSnid ? (ushort)4 : (ushort)3, 0x4002) { Rubicon = link };
            if (area.WithSnid)
                area.ObjSNID.SerialNumber = panel.ComplexID;
            Assert.Equal(RETCODE.RC_OK, area.DoAction(7, CMDCODE.CMDCODE_ARM));

            var ev = Next(events);
            Assert.Equal((CMDCODE.CMDCODE_ARM, (ushort)7), (ev.Command, ev.UserNum));
            // V4 events carry the area directly and V2 events carry the destination SNID; both
            // must hold 0x4002.
            Assert.Equal(0x4002, link.WithoutSnid ? ev.area.ID : ev.snidDest.ID);
            // the panel's new statuses are not pulled and control is refused in only-config mode
            Assert.False(statuses.TryTake(out _, 1000));
            Assert.Equal(RETCODE.RC_ONLYCONFIG, link.DoResetSystem(0));
        }

        [Fact]
        public void RequestStatusReturnsStatusesOfAskedObjects()
        {
            // V2 (GetStatusThread): SNID of area and object; V4: NDID
            var panel = NewPanel(1310, 0x10);
            var link = Connected(panel, HW.PPKM);
            var on = new TCO(3, TCO.TCOTYPE.SYS_OUTPUT) { ID = 0x2201, DeviceID = new HardwareID(panel.ComplexID), Rubicon = link };
            // Turning 0x2201 on first makes the two requested objects differ, so both the order
            // and the OnOff values can be checked.
            Assert.Equal(RETCODE.RC_OK, on.DoAction(0, CMDCODE.CMDCODE_TURN_ON));
            // The area SNID is zeroed and the technical SNID picks the object; the second object
            // is never switched on.
            var req = new[] { on.ObjSNID, new ConfigObject.SNID(panel.ComplexID, 0x2202) }
                .Select(s => new RubiconLink.RequestStruct { areaSNID = new ConfigObject.SNID(0, 0), technicSNID = s, Name = "" }).ToList();
            var got = link.RequestStatus(req, 1);
            Assert.Equal(new ushort[] { 0x2201, 0x2202 }, got.Select(s => s.ObjSNID.ID));
            Assert.Equal(new[] { true, false }, got.Select(s => s.Status.OnOff));

            var panel4 = NewPanel(1311, 0x30);
            var link4 = Connected(panel4, HW.PPKE9);
            // V4 object 0x2201 under node 0x8001; the request passes its ObjNDID with a zero area.
            var on4 = new TCO(4, TCO.TCOTYPE.SYS_OUTPUT) { ND = 0x8001, Rubicon = link4 };
            on4.ID = 0x2201;
            Assert.Equal(RETCODE.RC_OK, on4.DoAction(0, CMDCODE.CMDCODE_TURN_ON));
            var got4 = link4.RequestStatusV4(new List<RubiconLink.RequestStructV4> { new RubiconLink.RequestStructV4 { area = new ConfigObject.NDID(0, 0), node = on4.ObjNDID, Name = "" } }, 1);
            Assert.Equal((0x8001, 0x2201, true), (Assert.Single(got4).Node.ND, got4[0].Node.ID, got4[0].Status.OnOff));
        }

        [Theory]
        [InlineData(0x10u)]
        [InlineData(0x30u)]
        public void SerialSearchOnWireFindsItsDevices(uint hw)
        {
            // as RubiconFindSerialsWin: FIND_ON on wire 2 of the panel, serials come with the state word
            var panel = NewPanel((ushort)(1312 + hw), hw);
            // Two devices sit on wire 2 and one on wire 1, and the search must not report the one
            // on wire 1.
            panel.AddDevice(2, (byte)SIS_ADDR.SIS_ADDR_A2DPI, 1001, 3);
            panel.AddDevice(2, (byte)SIS_ADDR.SIS_ADDR_A2DPI, 1002, 4);
            panel.AddDevice(1, (byte)SIS_ADDR.SIS_ADDR_A2DPI, 999, 5);
            var link = Connected(panel, hw == 0x30 ? HW.PPKE9 : HW.PPKM);
            var states = new BlockingCollection<bool>();
            var found = new BlockingCollection<uint>();
            link.FindStateChanged += (state, id) => states.Add(state);
            link.NewSerialsFind += (sr, id) => sr.serials.ForEach(s => found.Add(s.SerialNumber));
            // Wire 2 is encoded as (2 + 9) << 12 = 0xB000.
            ushort wire = (ushort)((2 + 9) << 12);
            // V4 passes 0 as the last argument; V2 passes the ComplexID built from the panel
            // serial with type HT_PPK.
            var r = link.WithoutSnid ? link.DoFindSerialsV4(true, 0, wire, 0) : link.DoFindSerials(true, 0, wire, new HardwareID(HARDWARETYPE.HT_PPK, panel.Serial).ComplexID);
            Assert.Equal(RETCODE.RC_OK, r);
            // The search reports start (true) and then end (false). Serials are checked only after
            // the end state, so they must arrive before it.
            Assert.True(Next(states));
            Assert.False(Next(states));
            uint a2dpi = (uint)SIS_ADDR.SIS_ADDR_A2DPI << 24;
            // Each found serial is the address code in the top byte ORed with the device serial,
            // so 1001 becomes (A2DPI << 24) | 1001.
            Assert.Equal(new[] { a2dpi | 1001, a2dpi | 1002 }, found.ToArray());
        }

        [Fact]
        public void TcoCommandReachesPanelWithNdid()
        {
            // as MainWindow.TCOCommand_Executed: tco.Rubicon = cfg.Rubicon; tco.DoAction(0, cmd)
            var panel = NewPanel(1313, 0x30);
            var link = Connected(panel, HW.PPKE9);
            var tco = new TCO(4, TCO.TCOTYPE.SYS_OUTPUT) { ND = 0x8002, Rubicon = link };
            tco.ID = 0x2203;
            Assert.Equal(RETCODE.RC_OK, tco.DoAction(0, CMDCODE.CMDCODE_TURN_OFF));
            var cmd = Assert.Single(panel.Commands);
            // The panel records an NDID command whose serial field holds node 0x8002, with ID
            // 0x2203 and user 0 passed from DoAction.
            Assert.Equal((true, 0x8002u, (ushort)0x2203, (ushort)CMDCODE.CMDCODE_TURN_OFF, (ushort)0), (cmd.Ndid, cmd.Serial, cmd.Id, cmd.Code, cmd.User));
        }

        [Theory]
        [InlineData(RubiconLink.INTERNETCONNECTIONKIND.ONLY_INCOMING)]
        [InlineData(RubiconLink.INTERNETCONNECTIONKIND.ON)] // the outgoing channel finds no panel: the incoming session is used
        public void IncomingSessionIsMatchedBySerialAndType(RubiconLink.INTERNETCONNECTIONKIND kind)
        {
            int port = FreePort();
            // ListenTcpPort is static and shared by every link, so it is reset to 0 in finally.
            RubiconLink.ListenTcpPort = (ushort)port;
            try
            {
                // Serials are 1342 for ONLY_INCOMING (2) and 1341 for ON (1).
                var panel = NewPanel((ushort)(1340 + kind), 0x10);
                // HostPort is a free port nothing listens on, so the outgoing channel of ON cannot
                // succeed.
                var cfg = new RubiconConfig { SerialNumber = panel.Serial, ConnType = RubiconLink.CONNECTIONKIND.CN_ETHERNET,
                    HostName = "127.0.0.1", HostPort = FreePort(), IncomingType = kind };
                Link(panel.Serial, HW.PPKM, cfg, out _).DisConnect(); // the link of the project before File → Open stays first, inactive
                var link = Link(panel.Serial, HW.PPKM, cfg, out var states);
                // Panel 1345 dials first, and its session must not satisfy this link, which
                // expects the other serial.
                NewPanel(1345, 0x10).ConnectTo("127.0.0.1", port); // another panel's session is not this link's
                panel.ConnectTo("127.0.0.1", port);
                (bool, string) st;
                // Skips failure states; only ON may produce one, carrying the cannot-connect
                // reason from its outgoing attempt.
                while (!(st = Next(states)).Item1) // ON: the outgoing channel's reason comes first
                    Assert.Equal((RubiconLink.INTERNETCONNECTIONKIND.ON, "Программа не может связаться с прибором!"), (kind, st.Item2));
                Assert.Equal((true, ""), st);
                // The connected version carries the serial of the matching panel, not that of
                // panel 1345.
                Assert.Equal(panel.ComplexID, link.Version.Serial.ComplexID);
            }
            finally
            {
                RubiconLink.ListenTcpPort = 0;
            }
        }

        [Fact]
        public void WirelessDeviceIsBoundAndRemoved()
        {
            // RkLadoga on RS-485 line 1: the bind runs through BC_WIRELESS, then the device file is read back
            var panel = NewPanel(1316, 0x30);
            var link = Connected(panel, HW.PPKE9);
            var rk = new RkLadoga(1) { SerialNumber = 21 };
            Assert.Equal("", link.WriteConfiguration(REQ.RS485_SETTINGS_1, 0, new RubiconLink.RubiconContent(HW.PPKE9) { NDevices = new List<Hardware> { rk } }));
            var type = RkLadoga.RIELTA_TYPE.SIS_RIELTA_IPR_RK;
            // Gives the panel a pending radio device of the chosen type with serial 0x4321 for the
            // bind to find.
            panel.AddRadioDevice((byte)type, 0x4321);
            var done = new BlockingCollection<(bool, string)>();
            rk.AsyncStartBindDevice(3, type, link, (p, m) => { }, (ok, err) => done.Add((ok, err)));
            Assert.Equal((true, ""), Next(done));
            // The bind is recorded under the RkLadoga's ComplexID at address 3 with the radio
            // device's serial.
            Assert.Equal((rk.ID.ComplexID, (byte)3, (ushort)0x4321), panel.Bound.Select(b => (b.RkId, b.Address, b.Serial)).Single());
            var dev = Assert.Single(rk.Devices);
            // The device list read back after the bind holds one entry of the bound type, marked
            // Binded.
            Assert.Equal((type, true), (dev.Type, dev.Binded));

            rk.AsyncRemoveDevice(3, link, (p, m) => { }, (ok, err) => done.Add((ok, err)));
            Assert.Equal((true, ""), Next(done));
            Assert.Empty(panel.Bound);
            Assert.Empty(rk.Devices);

            // a stop command that fails is reported, not taken for a removal or an erase
            link.DisConnect();
            // With the link closed, the opening stop command fails, and both jobs return its
            // RC_CMDNOTCONNECTED without entering their polling loops.
            Assert.Equal(RETCODE.RC_CMDNOTCONNECTED, link.DoRieltaRemove(rk.ID.ComplexID, 3, (p, m) => { }));
            Assert.Equal(RETCODE.RC_CMDNOTCONNECTED, link.DoRieltaErase(rk.ID.ComplexID, (p, m) => { }));
        }
    }
}
