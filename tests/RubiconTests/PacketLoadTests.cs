/*
 * Pushes a configuration packet, written to XML by T38Visitors and ConfigurationXMLLoader, into a
 * PanelStandIn.Panel over a RubiconLink, then checks what the panel holds. Each test connects with
 * Connect and writes the packet with Packet. It reloads that file into fresh visitors and sends
 * the parsed objects with SDKSendNewConfig between RequestStart and RequestDone. It then reads
 * everything back with SDKReloadFullConfig and compares. Dispose runs the collected cleanup
 * actions and then deletes the per-instance temporary directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RubiconSrv.Data;
using RubiconSrv.Links;
using Xunit;
using MR = RubiconSrv.Data.MODIFICATIONREQUEST;

namespace RubiconTests
{
    // Пакетная загрузка и сравнение конфигурации при подключении (002 Helper link_ConnectStateChanged) против стенда ППК
    public class PacketLoadTests : IDisposable
    {
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "packet_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Dispose runs these in list order. Connect inserts each DisConnect at the front and
        /// appends each panel.Stop, so every link is closed before any panel stops.
        /// </summary>
        readonly List<Action> m_Cleanup = new List<Action>();

        public PacketLoadTests() => Directory.CreateDirectory(m_Dir);

        public void Dispose()
        {
            m_Cleanup.ForEach(a => a());
            Directory.Delete(m_Dir, true);
        }

        RubiconLink Connect(PanelStandIn.Panel panel, ulong id, RubiconLink.FirmwareVersion.HW_BASE_VERSION version = RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE)
        {
            var cfg = new RubiconConfig { SerialNumber = panel.Serial, ConnType = RubiconLink.CONNECTIONKIND.CN_ETHERNET, HostName = "127.0.0.1", HostPort = panel.Listen() };
            var link = new RubiconLink(2, panel.Serial, id, version) { IsOnlyConfigMode = true }; // as Helper.CreateNewConfig
            m_Cleanup.Add(panel.Stop);
            m_Cleanup.Insert(0, link.DisConnect);
            link.ChangeConnectionProperties(cfg);
            link.Connect();
            for (int i = 0; i < 100 && !link.IsConnected; i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(link.IsConnected);
            return link;
        }

        /// <summary>
        /// Every object is visited into one T38Visitors of the given packet version and saved as
        /// packet.xml, so each call overwrites the same path.
        /// </summary>
        string Packet(int version, params RubiconSrv.Data.Object[] objects)
        {
            var vis = new T38Visitors(version, "Пакет", 0, 0);
            objects.ToList().ForEach(vis.Visit);
            string path = Path.Combine(m_Dir, "packet.xml");
            new ConfigurationXMLLoader(vis).Save(path, Consts.xmlns);
            return path;
        }

        [Fact]
        public void PacketV3LoadsAreaAccessLevelUserAndComparesBack()
        {
            var link = Connect(new PanelStandIn.Panel(1401, 0x10), 1401);
            string error;
            // User 3 is written before the packet with a Wiegand code, which becomes the single
            // non-empty WID the load expects. The final read-back expects that user's Wiegand to
            // be 0 once the WID list has been resent.
            Assert.True(link.SDKSendNewConfig(new UserDB(3, false) { Name = "Сидоров", Wiegand = 0x1E240 }, false, out error), error);

            var al = new AccessLevel(4) { Name = "Склад", IsDeny = true };
            string path = Packet(0, new Area(3, 0x4001) { NameEditable = "Цех", Disarm_delay = 55 }, al, new UserDB(7, false) { Name = "Иванов" });

            // как Helper.link_ConnectStateChanged: PacketWriteConfigArea, затем PacketWriteConfigUser из того же файла
            using (var fs = new FileStream(path, FileMode.Open))
            {
                link.RequestStart();
                var myvis = new T38Visitors(0, "Временный порт V3", 0, 0);
                myvis.Level = 0;
                new ConfigurationXMLLoader(myvis).Load(fs);
                // OtherObjs is indexed by MODIFICATIONREQUEST values. Here its Wiegand list must
                // hold exactly one entry, the code of user 3.
                var wid = (WIDList)link.OtherObjs[(int)MR.MR_WIEGANDLIST];
                Assert.False(Assert.Single(wid.wids).IsEmpty);
                foreach (WID w in wid.wids.Where(w => !w.IsEmpty).ToList())
                    Assert.Equal("", link.SendWID(w, null, false));
                link.OtherObjs[(int)MR.MR_ACCESSLEVEL] = null;
                Assert.True(link.SDKSendNewConfig(myvis.AccessLevels[0], false, out error), error);
                link.OtherObjs[(int)MR.MR_AREASCONFIG] = null;
                Area area = myvis.Areas[0];
                area.AreaID = 0x4002; // ID области, которую она заменяет (PacketWriteConfigAreaI)
                // The read-back checks that the area sits on the panel under 0x4002, not under
                // 0x4001 from the packet.
                Assert.True(link.SDKSendNewConfig(area, false, out error), error);
                link.RequestDone();

                link.RequestStart();
                myvis = new T38Visitors(0, "Временный порт V3", 0, 0);
                new ConfigurationXMLLoader(myvis).Load(fs);
                Assert.True(link.SDKSendNewConfig(myvis.User, false, out error), error);
                link.RequestDone();
            }

            // ProjectCompareConfig: чтение из прибора, XML и JSON
            var errors = new StringBuilder();
            link.RequestStart();
            // Every message from the reload is appended to errors, which must stay empty. ret
            // receives the objects read from the panel.
            Assert.True(link.SDKReloadFullConfig(out var ret, m => errors.AppendLine(m), out string err), err);
            link.RequestDone();
            Assert.Equal("", errors.ToString());
            Assert.Equal((ushort)0x4002, Assert.Single(ret.OfType<Area>()).AreaID);
            Assert.Equal(("Цех", 55), (ret.OfType<Area>().Single().NameEditable, (int)ret.OfType<Area>().Single().Disarm_delay));
            // The access level is compared by the hex of its raw Data bytes, so its whole byte
            // image must survive, not only the name.
            Assert.Equal((Convert.ToHexString(al.Data), "Склад"), (Convert.ToHexString(ret.OfType<AccessLevel>().Single().Data), ret.OfType<AccessLevel>().Single().Name));
            Assert.Equal(new[] { (3, "Сидоров", 0ul), (7, "Иванов", 0ul) }, ret.OfType<UserDB>().Select(u => ((int)u.Number, u.Name, u.Wiegand)));

            string xml = Path.Combine(m_Dir, "compare.xml"), json = Path.Combine(m_Dir, "compare.json");
            // The parameterless loaders are expected to save what the last reload produced,
            // because the XML read back below must equal ret object by object, by type and bytes.
            new ConfigurationXMLLoader().Save(xml, Consts.xmlns);
            new ConfigurationXMLLoader().SaveToJson(json, false);
            var back = new T38Visitors(0, "", 0, 0);
            using (var fs = File.OpenRead(xml))
                new ConfigurationXMLLoader(back).Load(fs);
            Assert.Equal(ret.Select(o => (o.GetType(), Convert.ToHexString(o.Data))), back.Content.Select(o => (o.GetType(), Convert.ToHexString(o.Data))));
            Assert.Equal(("Цех", (ushort)0x4002), (back.Areas[0].NameEditable, back.Areas[0].AreaID));
            Assert.Contains("\"Name\": \"Склад\"", File.ReadAllText(json, Encoding.GetEncoding(1251)));
        }

        [Fact]
        public void PacketV4UserGetsItsAidsOnItsPage()
        {
            var link = Connect(new PanelStandIn.Panel(1402, 0x30), 1402, RubiconLink.FirmwareVersion.HW_BASE_VERSION.PPKE9);
            string error;
            Assert.True(link.SDKSendNewConfig(new Area(4, 0x4003), false, out error), error);
            Assert.True(link.SDKSendNewConfig(new Area(4, 0x4005), false, out error), error);
            Assert.True(link.SDKSendNewConfig(new AID(1, 0x4003, 5), false, out error), error);
            // Packet version 1 holds user 9 and two AIDs, for 0x4005 and then 0x4003. That order
            // decides their ObjIndex below.
            string path = Packet(1, new UserDBV4 { NumberL = 9, Name = "Петров" }, new AID(1, 0x4005, 0), new AID(1, 0x4003, 0));

            using (var fs = new FileStream(path, FileMode.Open))
            {
                link.RequestStart();
                var myvis = new T38Visitors(1, "Временный порт V4", 0, 0);
                new ConfigurationXMLLoader(myvis).Load(fs);
                var aid = (AIDList)link.OtherObjs[(int)MR.MR_AIDLISTV4];
                Assert.Equal(5, Assert.Single(aid.aids).UserID);
                // The pre-existing AID of user 5 is overwritten with one whose area is 0 and that
                // keeps its user ID.
                foreach (AID a in aid.aids.Where(a => !a.Empty).ToList())
                    link.SendAID(new AID(1, 0, a.UserID), null, false);

                var userV4 = (UserDBV4)myvis.User;
                var usersV4 = (UserDatabaseV4)link.OtherObjs[(int)MR.MR_USERSCONFIGV4];
                // With NowPage still 0, sending user 9 must fail with this page error. NowPage is
                // then set to NumberL / RecordsForPage; with 8 records per page, user 9 would fall
                // on page 1.
                Assert.False(link.SDKSendNewConfig(userV4, false, out error));
                Assert.Equal("Пользователь 9 не на текущей странице 0 базы пользователей", error);
                usersV4.NowPage = (byte)(userV4.NumberL / usersV4.RecordsForPage);
                ushort devnum = 0;
                foreach (AID a in myvis.Content.OfType<AID>())
                {
                    // Each packet AID is tied to user 9, numbered 0 and 1 in packet order, and
                    // given its area's position from AreasConfigV4. The read-back expects 0x4005
                    // at position 2 and 0x4003 at position 1, with Aids equal to the count of 2.
                    a.ComplexID = userV4.NumberL;
                    a.ObjIndex = devnum++;
                    a.AreaPosition = (link.OtherObjs[(int)MR.MR_AREASCONFIGV4] as AreasConfigV4).AreaPosition[a.AreaID];
                    Assert.True(link.SDKSendNewConfig(a, false, out error), error);
                }
                userV4.Aids = (byte)devnum;
                Assert.True(link.SDKSendNewConfig(userV4, false, out error), error);
                link.RequestDone();
            }

            Assert.True(link.SDKReloadFullConfig(out var ret, null, out error), error);
            var user = Assert.IsType<UserDBV4>(Assert.Single(ret.OfType<UserDB>()));
            Assert.Equal(((ushort)9, "Петров", (byte)2), (user.NumberL, user.Name, user.Aids));
            Assert.Equal(new[] { (9, 0, 0x4005, 2), (9, 1, 0x4003, 1) }, ret.OfType<AID>().Select(a => ((int)a.UserID, (int)a.ObjIndex, (int)a.AreaID, (int)a.AreaPosition)));
        }
    }
}
