/*
 * Exercises RubiconLink's disk-side configuration calls as the configurator makes them, each test
 * using a link whose SDCardPath is a temporary folder that Dispose deletes. One test writes a
 * calendar with two time zones, removes one zone by its ID and reads the calendar back. The other
 * writes a V4 access level and reads it back by its full file ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RubiconSrv.Data;
using RubiconSrv.Links;
using Xunit;
using HW = RubiconSrv.Links.RubiconLink.FirmwareVersion.HW_BASE_VERSION;
using REQ = RubiconSrv.Links.RubiconLink.CONFIGURATIONREQUEST;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconTests
{
    /// <summary>
    /// Запросы и параметры, с которыми RubiconCfg (Helper.GetObjectToSave/GetObjectToRead, MainWindow) обращается к RubiconLink
    /// </summary>
    public class CfgPathTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps folders apart, and xUnit makes a new instance for each test, so every
        /// test works in its own empty folder that Dispose removes with all its files.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "cfgpath_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Dir)) Directory.Delete(m_Dir, true);
        }

        RubiconLink Link(HW version)
        {
            return new RubiconLink(2, 1234, 1, version) { SDCardPath = m_Dir, IsOnlyConfigMode = true };
        }

        [Fact]
        public void RemovingOneTimeZoneFromDiskKeepsTheOthers()
        {
            var link = Link(HW.PPKM);
            var rc = new RubiconLink.RubiconContent(HW.PPKM) { Calendar = new Calendar(), ListofTimeZone = new List<TimeZone> { new TimeZone(1), new TimeZone(2) } };
            Assert.Equal("", link.WriteConfigurationToDisk(REQ.TIMEZONE, 0, rc)); // узел календаря с временными зонами
            // Removal by the ID 0x6200 | 1 is expected to drop zone 1 only, as the read-back below
            // checks.
            Assert.Equal("", link.RemoveConfigurationFromDisk(REQ.TIMEZONE, 0x6200 | 1, new RubiconLink.RubiconContent(HW.PPKM)));

            var back = new RubiconLink.RubiconContent(HW.PPKM);
            // Reading with CALENDAR rather than TIMEZONE checks both that the calendar node itself
            // survived the removal and that the remaining zone is still inside it.
            Assert.Equal("", link.ReadConfigurationFromDisk(REQ.CALENDAR, 0, back));
            Assert.NotNull(back.Calendar);
            Assert.Equal(new byte[] { 2 }, back.ListofTimeZone.Select(z => z.Number));
        }

        [Fact]
        public void AccessLevelOfV4PanelIsReadBackByItsFileId()
        {
            var link = Link(HW.PPKE9);
            var al = new AccessLevel(4, 3) { IsDeny = true };
            Assert.Equal("", link.WriteConfigurationToDisk(REQ.ACCESSLEVELS, 0, new RubiconLink.RubiconContent(HW.PPKE9) { ListofAccLevels = new List<AccessLevel> { al } }));

            var back = new RubiconLink.RubiconContent(HW.PPKE9);
            // The level is written with ACCESSLEVELS but read with ACCESSLEVELS_V4 by al.FullId,
            // so the test shows the single-object read finds the level by its V4 file ID.
            Assert.Equal("", link.ReadConfigurationFromDisk(REQ.ACCESSLEVELS_V4, al.FullId, back)); // отмена изменений уровня доступа
            Assert.True(back.ListofAccLevels.Single().IsDeny);
        }
    }
}
