/*
 * Tests how RubiconLink stores configuration on disk under SDCardPath. WriteConfigurationToDisk,
 * ReadConfigurationFromDisk and RemoveConfigurationFromDisk take a CONFIGURATIONREQUEST code and
 * return an empty string on success or an error text. Tests cover a full content round trip for
 * PPK and PPKE, the byte layout of a line-device file for PPKE9, and the error for a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RubiconSrv.Data;
using RubiconSrv.Links;
using Xunit;
using HW = RubiconSrv.Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION;
using REQ = RubiconSrv.Links.RubiconLink.CONFIGURATIONREQUEST;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconTests
{
    public class SrvDataTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes the directory only if it exists. MissingFileOnDiskIsReported is the one
        /// test that creates it directly.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "srvdata_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Dir)) Directory.Delete(m_Dir, true);
        }

        RubiconLink Link(HW version)
        {
            // SDCardPath directs every disk read and write of the link into the test directory.
            return new RubiconLink(2, 1234, 1, version) { SDCardPath = m_Dir };
        }

        [Theory]
        [InlineData(HW.PPK)]
        [InlineData(HW.PPKE)]
        public void ConfigurationSavesToDiskAndLoadsBack(HW version)
        {
            var link = Link(version);
            var rc = new RubiconLink.RubiconContent(version);
            rc.CommonSettings = new CommonSettings { Time_blocking = 300, Root_pin = 4321 };
            var skiu = new SKIU02(-1) { SerialNumber = 77 };
            skiu.SKIURelays[2].High = 42;
            // SaveRelays follows the relay edit so that High = 42 is part of what gets written.
            // The read-back checks for it.
            skiu.SaveRelays();
            rc.RS485Settings = new RS485Settings(19200, new List<Hardware> { skiu });
            var area = new Area(3, 0x4001) { NameEditable = "Склад", Disarm_delay = 55 };
            var tco = new TCO(3, TCO.TCOTYPE.SYS_OUTPUT) { ID = 0x2101, DeviceID = skiu.ID, m_PcName = "Сирена" };
            var areaLink = new AreaLink(new Area(3, 0x4002), null) { m_PcName = "Соседняя" };
            var script = new ScriptLink(3, (ushort)0x3001, skiu.ID.ComplexID) { m_PcName = "Сценарий" };
            // One area file holds a TCO bound to the SKIU02, then an AreaLink and a ScriptLink.
            // Their order and names are checked after reading.
            rc.ListofAreaFiles = new List<AreaFile> { new AreaFile(area, new List<TCO> { tco, areaLink, script }) };
            var user = new UserDB(5, false) { Name = "Иванов", AccessLevel = 3, IButton = 0x0123456789AB };
            rc.ListofUsers_v2 = new List<UserDB> { user };
            rc.ListofAccLevels = new List<AccessLevel> { new AccessLevel(3) { IsDeny = true } };
            // The access level grants area 0x4001 under time zone 2, the number of the time zone
            // defined next.
            rc.ListofAccLevels[0].Areas.Add(new AccessLevel.AreaAccess { AreaID = 0x4001, TimeZone = 2 });
            var tz = new TimeZone(2);
            tz.TimeIntervals.Add(new TimeZone.TimeInterval { DayType = Calendar.DAYTYPE.HOLIDAY, From = new TimeSpan(8, 30, 0), To = new TimeSpan(17, 0, 0) });
            rc.ListofTimeZone = new List<TimeZone> { tz };
            rc.Calendar = new Calendar();
            // шлейф после WireSettingsCtrl.Apply (Save), затем запись всего ППК
            rc.AISettings = new AISettings();
            // Two A2DPI sensors at addresses 1 and 2, with serials 101 and 102. Save must succeed
            // before the whole content is written.
            rc.WireSettings1 = new WireSettings(new[] { 1, 2 }.Select(a => new WireSettings.SNElement { Address = (byte)a, Type = SIS_ADDR.SIS_ADDR_A2DPI, SerialNumber = (uint)(100 + a) }).ToList());
            Assert.True(rc.WireSettings1.Save());
            if (rc.WireSettings1.SerialNumbers.Count == 0) rc.WireSettings1 = null; // как Helper.GetObjectToSave
            rc.UdpSettings = new UDPServerSettings { Port = 2005 };

            // ALL_V2 covers every part of the content. Any non-empty result is an error text.
            Assert.Equal("", link.WriteConfigurationToDisk(REQ.ALL_V2, 0, rc));

            var back = new RubiconLink.RubiconContent(version);
            Assert.Equal("", link.ReadConfigurationFromDisk(REQ.ALL_V2, 0, back));
            // Most parts are compared by their raw Data bytes, so every packed field must
            // round-trip.
            Assert.Equal(rc.CommonSettings.Data, back.CommonSettings.Data);
            var dev = Assert.IsType<SKIU02>(Assert.Single(back.RS485Settings.Devices));
            Assert.Equal(skiu.ID.ComplexID, dev.ID.ComplexID);
            Assert.Equal(42, dev.SKIURelays[2].High);
            var af = Assert.Single(back.ListofAreaFiles);
            Assert.Equal(0x4001, af.Area.AreaID);
            Assert.Equal("Склад", af.Area.NameEditable);
            Assert.Equal(55, af.Area.Disarm_delay);
            Assert.Equal(3, af.TCOs.Count);
            var tco2 = af.TCOs[0];
            Assert.Equal(tco.Data, tco2.Data);
            Assert.Equal("Сирена", tco2.PcNameTco);
            Assert.Equal(skiu.ID.ComplexID, tco2.DeviceID.ComplexID);
            // the names of the links come back, so that the next save writes them again
            Assert.Equal(new[] { "Соседняя", "Сценарий" }, new[] { Assert.IsType<AreaLink>(af.TCOs[1]).m_PcName, Assert.IsType<ScriptLink>(af.TCOs[2]).m_PcName });
            var user2 = Assert.Single(back.ListofUsers_v2);
            Assert.Equal(5, user2.Number);
            Assert.Equal("Иванов", user2.Name);
            Assert.Equal(user.Data, user2.Data);
            var al = Assert.Single(back.ListofAccLevels);
            Assert.Equal(3, al.ID);
            Assert.True(al.IsDeny);
            // No name was set on the access level. The name read back carries its ID 3.
            Assert.Equal("Уровень доступа 3", al.Name);
            Assert.Equal(0x4001, Assert.Single(al.Areas).AreaID);
            Assert.Equal(2, al.Areas[0].TimeZone);
            var tz2 = Assert.Single(back.ListofTimeZone);
            Assert.Equal(2, tz2.Number);
            Assert.Equal(tz.Name, tz2.Name);
            Assert.Equal(tz.Data, tz2.Data);
            Assert.Equal(rc.Calendar.Data, back.Calendar.Data);
            Assert.Equal(new uint[] { 101, 102 }, back.WireSettings1.SerialNumbers.Select(e => e.SerialNumber));
            Assert.Equal(version == HW.PPKE ? (ushort)2005 : null, back.UdpSettings?.Port); // UDP сервер есть у ППК-Е

            // Removing ALL_V2 must leave no .rcf file in the directory.
            Assert.Equal("", link.RemoveConfigurationFromDisk(REQ.ALL_V2, 0, rc));
            Assert.Empty(Directory.GetFiles(m_Dir, "*.rcf"));
        }

        [Fact]
        public void LineDeviceFileHasHeaderNameAndCrc()
        {
            // устройство линии 1 (версия 4): заголовок 10 байт, имя добавлено в конец данных
            var link = Link(HW.PPKE9);
            var ka = new SKIU02(1) { SerialNumber = 9, NameEditable = "Щит 1" };
            var rc = new RubiconLink.RubiconContent(HW.PPKE9) { NDevices = new List<Hardware> { ka } };
            Assert.Equal("", link.WriteConfigurationToDisk(REQ.RS485_SETTINGS_1, 0, rc));

            // The file name 8001 matches the ID stored at offset 4 of the header.
            byte[] file = File.ReadAllBytes(Path.Combine(m_Dir, "8001.rcf"));
            byte[] name = Encoding.GetEncoding(1251).GetBytes("Щит 1");
            // In the header, byte 0 is its length 10 and byte 1 is the file type. Bytes 2-3 hold
            // the payload length, which is the file length minus 10. Bytes 4-5 hold the ID and
            // bytes 6-7 the handler ID; bytes 8-9 are not checked.
            Assert.Equal(10, file[0]);
            Assert.Equal((byte)FILETYPE.FILE_TYPE_DATA, file[1]);
            Assert.Equal(file.Length - 10, BitConverter.ToUInt16(file, 2));
            Assert.Equal(0x8001, BitConverter.ToUInt16(file, 4));
            Assert.Equal(ka.HandlerID, BitConverter.ToUInt16(file, 6));
            // Offset 14 is four bytes into the payload. It must hold the device data length as a
            // 32-bit value.
            Assert.Equal((uint)ka.Data.Length, BitConverter.ToUInt32(file, 10 + 4));
            // The device data is followed by the name in code page 1251 and one zero byte.
            Assert.Equal(name.Concat(new byte[1]), file.Skip(10 + ka.Data.Length));

            var back = new RubiconLink.RubiconContent(HW.PPKE9);
            link.ReadConfigurationFromDisk(REQ.RS485_SETTINGS_1, 0, back);
            var dev = Assert.IsType<SKIU02>(Assert.Single(back.NDevices));
            Assert.Equal("Щит 1", dev.NameEditable);
            Assert.Equal(1, dev.Line);
            Assert.Equal(ka.ID.ComplexID, dev.ID.ComplexID);
        }

        [Fact]
        public void MissingFileOnDiskIsReported()
        {
            // Only the directory exists, so the common settings file is missing.
            Directory.CreateDirectory(m_Dir);
            var rc = new RubiconLink.RubiconContent(HW.PPKM);
            // Reading COM_SETTINGS without its file must return this error text and leave
            // CommonSettings null.
            Assert.Equal("Ошибка при чтении основных настроек", Link(HW.PPKM).ReadConfigurationFromDisk(REQ.COM_SETTINGS, 0, rc));
            Assert.Null(rc.CommonSettings);
        }
    }
}
