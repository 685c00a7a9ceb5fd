/*
 * Tests the scanner that reads and writes variables on addressed sensors. One test runs a full
 * Scanner against a PanelStandIn.Panel through a connected RubiconLink and collects events with
 * ScannerLogger until ScannerStateEvent reports the stop. Others drive a LocalTask directly
 * through RunTask, with HartPanel as the command delegate; HartPanel answers from a dictionary and
 * records every request. The last test round-trips a ScannerProject through an XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RubiconScannerCtrl;
using RubiconSrv.Data;
using RubiconSrv.Links;
using Xunit;

namespace RubiconTests
{
    public class ScannerTests
    {
        const byte A2DPI = (byte)SIS_ADDR.SIS_ADDR_A2DPI;

        // Answers HART reads like the panel: data = request echoed, value at [10..13], [14] = 1 when the sensor exists
        static Scanner.ScannerDoBaseCommandDelegate HartPanel(Dictionary<(byte, byte), uint> vars, List<(byte, byte)> requests)
        {
            return (BASECOMMAND bc, byte[] cmd, out byte[] ans) =>
            {
                // The address is rebuilt from two nibbles: the low nibble of cmd[5] becomes the
                // high half, and the high nibble of cmd[4] becomes the low half. For example,
                // cmd[5] = 0x01 and cmd[4] = 0x20 give 0x12. cmd[15] is the variable number.
                byte addr = (byte)((cmd[5] & 0x0F) << 4 | cmd[4] >> 4);
                // Every request is logged, retries included, so tests can count them and check
                // their order.
                requests.Add((addr, cmd[15]));
                byte[] data = (byte[])cmd.Clone();
                data[14] = 0;
                if (vars.TryGetValue((addr, cmd[15]), out uint v))
                {
                    BitConverter.GetBytes(v).CopyTo(data, 10);
                    data[14] = 1;
                }
                // The reply is a four-byte prefix carrying the command code, followed by the
                // altered echo.
                ans = new byte[] { 0, (byte)bc, 0, 0 }.Concat(data).ToArray();
                // The delegate always returns RET_OK, so an absent sensor is signalled only by
                // byte 14 being 0.
                return RETCODE.RET_OK;
            };
        }

        static List<ScanEvent> RunTask(ScannerTask task, Scanner.ScannerDoBaseCommandDelegate panel, params byte[] addresses)
        {
            // One Scanner.Sensor per address, of type A2DPI, with a last argument of 1000 plus the
            // address.
            var sensors = addresses.Select(a => new Scanner.Sensor(34, 77, 1, A2DPI, a, 1000u + a)).ToList();
            var lt = new LocalTask(task, sensors);
            var events = new List<ScanEvent>();
            bool noConnection = false;
            // Scan returning true ends the loop. NewEvent is collected after each call that
            // returned false, for at most 100 calls. noConnection is not checked.
            for (int i = 0; i < 100 && !lt.Scan(panel, ref noConnection); i++)
                if (lt.NewEvent != null)
                    events.Add(lt.NewEvent);
            return events;
        }

        [Fact]
        public void ScanOfTwoSensorsOnStandInGivesHeldValues()
        {
            const ushort serial = 4321;
            var panel = new PanelStandIn.Panel(serial, 0x05);
            // Two A2DPI devices on wire 1, at addresses 3 and 5, hold variable 7 as 25 and
            // 0x12345678. Neither has variable 9.
            panel.AddDevice(1, A2DPI, 1003, 3, new Dictionary<byte, uint> { { 7, 25 } });
            panel.AddDevice(1, A2DPI, 1005, 5, new Dictionary<byte, uint> { { 7, 0x12345678 } });
            var rc = new RubiconConfig { SerialNumber = serial, ConnType = RubiconLink.CONNECTIONKIND.CN_ETHERNET, HostName = "127.0.0.1", HostPort = panel.Listen() };
            var link = new RubiconLink(2, serial, serial) { IsOnlyConfigMode = true }; // as Helper.CreateNewConfig
            try
            {
                link.ChangeConnectionProperties(rc);
                // rc.Rubicon must point at the link, because Start below is handed
                // rc.Rubicon.DoBaseCommand.
                rc.Rubicon = link;
                link.Connect();
                for (int i = 0; i < 100 && !link.Connected; i++)
                    Thread.Sleep(100);
                Assert.True(link.Connected);

                var wire1 = new WireSettings(new List<WireSettings.SNElement> {
                    new WireSettings.SNElement { Address = 3, SerialNumber = 1003, Type = SIS_ADDR.SIS_ADDR_A2DPI },
                    new WireSettings.SNElement { Address = 5, SerialNumber = 1005, Type = SIS_ADDR.SIS_ADDR_A2DPI } });
                // as AddressWireScannerWindow joins them
                var scanner = new Scanner(rc, wire1, null, new List<KA2>());
                var logger = new ScannerLogger();
                var done = new ManualResetEventSlim();
                scanner.ScannerLogEvent += logger.NewEvent;
                // A false state means the scanner has finished. This releases the 30-second wait
                // below.
                scanner.ScannerStateEvent += started => { if (!started) done.Set(); };
                scanner.ScannerInfoEvent += info => { };

                var read = new ScannerTask { AddressDeviceType = A2DPI, VarNumber = 7 };
                // AddressDevicesList limits the write to address 5 on wire 1 of the device with
                // the panel's serial, so only that sensor gets 0x42 in variable 9.
                var write = new ScannerTask { AddressDeviceType = A2DPI, VarNumber = 9, WriteEnabled = true, WriteValue = 0x42, AddressDevicesListEnabled = true };
                write.AddressDevicesList.Add(new ScannerTask.AddressDevice { Address = 5, Wire = new ScannerTask.AddressWire { DeviceType = 34, DeviceSerial = serial, WireNum = 1 } });
                scanner.Start(1, 1, 0, rc.Rubicon.DoBaseCommand, new[] { read, write });
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));

                var ev = logger.Events;
                // Three events are expected: the two reads in address order, then the single
                // write.
                Assert.Equal(3, ev.Count);
                Assert.All(ev, e => Assert.True(e.Success));
                Assert.Equal(new long[] { 25, 0x12345678 }, ev.Take(2).Select(e => e.VarValue));
                Assert.Equal(new uint[] { 1003, 1005 }, ev.Take(2).Select(e => e.SensorSerial));
                Assert.True(ev[2].Writed);
                Assert.Equal(0x42u, panel.GetVariable(1, 5, 9));
                // Address 3 must still read 0 in variable 9, which shows the device list kept the
                // write off it.
                Assert.Equal(0u, panel.GetVariable(1, 3, 9));
            }
            finally
            {
                link.DisConnect();
                panel.Stop();
            }
        }

        [Fact]
        public void AbsentSensorGivesFailedEventAfterRetries()
        {
            var requests = new List<(byte, byte)>();
            // No variables are defined, so every reply reports the sensor at address 4 as absent.
            var ev = RunTask(new ScannerTask { AddressDeviceType = A2DPI, VarNumber = 7 }, HartPanel(new Dictionary<(byte, byte), uint>(), requests), 4);
            Assert.Single(ev);
            Assert.False(ev[0].Success);
            // The absent sensor yields one failed event after six requests in total.
            Assert.Equal(6, requests.Count);
        }

        [Fact]
        public void ReadValueIsShiftedCutSignedAndCheckedAgainstLimits()
        {
            var task = new ScannerTask
            {
                AddressDeviceType = A2DPI, VarNumber = 7, RightShiftEnabled = true, RightShift = 4,
                BitLenghtEnabled = true, BitLenght = 8, Signed = true, LimitsEnabled = true, LimitFrom = 0, LimitTo = 100
            };
            // 0xABC00F80 shifted right by 4 is 0x0ABC00F8. Its low 8 bits, 0xF8, read as signed
            // give -8, which lies outside 0 to 100 and sets LimitsFault.
            var ev = RunTask(task, HartPanel(new Dictionary<(byte, byte), uint> { { (4, 7), 0xABC00F80 } }, new List<(byte, byte)>()), 4);
            Assert.Equal(-8L, ev.Single().VarValue);
            Assert.True(ev[0].LimitsFault);
        }

        [Fact]
        public void VersionFilterReadsVersionFirstAndSkipsOtherVersions()
        {
            var requests = new List<(byte, byte)>();
            var vars = new Dictionary<(byte, byte), uint> { { (3, 98), 3 }, { (5, 98), 5 }, { (3, 7), 11 }, { (5, 7), 12 } };
            var task = new ScannerTask { AddressDeviceType = A2DPI, VarNumber = 7, VersionEnabled = true, VersionFrom = 4, VersionTo = 9 };
            var ev = RunTask(task, HartPanel(vars, requests), 3, 5);
            // Variable 98 is read first as the version. Address 3 reports 3, outside 4 to 9, so
            // its variable 7 is never requested; address 5 reports 5 and is read.
            Assert.Equal(new[] { ((byte)3, (byte)98), ((byte)5, (byte)98), ((byte)5, (byte)7) }, requests);
            Assert.Equal(12L, ev.Single().VarValue);
            Assert.Equal(5, ev[0].Version);
        }

        [Fact]
        public void ProjectSavesAndLoads()
        {
            var p = new ScannerProject { ProjectName = "Сбор", RequestInterval = 3, RepeatEnabled = true, RepeatCount = 4, RepeatInterval = 60 };
            var t = new ScannerTask { TaskName = "Температура", VarNumber = 12, AddressDevicesListEnabled = true, TaskEnabled = false };
            t.AddressDevicesList.Add(new ScannerTask.AddressDevice { Address = 9, Wire = new ScannerTask.AddressWire { DeviceType = 36, DeviceSerial = 555, WireNum = 2 } });
            p.Add(t);
            string file = Path.Combine(Path.GetTempPath(), "scanner-" + Guid.NewGuid() + ".xml");
            try
            {
                p.Save(file);
                var q = ScannerProject.Load(file);
                // The loaded project must match the saved one field by field, including the
                // disabled task and its device entry.
                Assert.Equal(("Сбор", 3, true, 4, 60), (q.ProjectName, q.RequestInterval, q.RepeatEnabled, q.RepeatCount, q.RepeatInterval));
                var qt = q.Tasks.Single();
                Assert.Equal(("Температура", (byte)12, false, true), (qt.TaskName, qt.VarNumber, qt.TaskEnabled, qt.AddressDevicesListEnabled));
                var d = qt.AddressDevicesList.Single();
                Assert.Equal(((byte)9, (byte)36, 555u, (byte)2), (d.Address, d.Wire.DeviceType, d.Wire.DeviceSerial, d.Wire.WireNum));
            }
            finally
            {
                File.Delete(file);
            }
            // After the file is deleted, Load yields a project with no tasks instead of throwing.
            Assert.Empty(ScannerProject.Load(file).Tasks);
        }
    }
}
