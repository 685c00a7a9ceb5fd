using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RubiconTests
{
    // stubs/dldr (замена внешнего загрузчика dldr.exe) запускается так, как его запускает MainWindow.PacketConfigOperation
    public class DldrTests : IDisposable
    {
        const ushort Serial = 1206;
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "dldr_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_Dir)) Directory.Delete(m_Dir, true);
        }

        string PpkFolder(string name)
        {
            string folder = Path.Combine(m_Dir, name, "PPK" + Serial);
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Как PacketConfigOperation: what 0 - запись, 1 - чтение, 2 - сравнение; рабочая директория - SDCardPath прибора
        static (int code, string output) Run(string folder, string host, int port, int what, int FileIDmin, int FileIDmax)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.StandardOutputEncoding = Encoding.UTF8;
            startInfo.CreateNoWindow = true;
            startInfo.FileName = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "dldr.exe" : "dldr");
            string parameters = "i" + host + "  p" + port.ToString();
            parameters += what == 0 ? " u" : what == 1 ? " d" : " c";
            parameters += "  o0x" + FileIDmin.ToString("X") + "  m0x" + FileIDmax.ToString("X");
            startInfo.Arguments = parameters;
            startInfo.WorkingDirectory = folder;
            using Process process = Process.Start(startInfo);
            var output = process.StandardOutput.ReadToEndAsync();
            Assert.True(process.WaitForExit(20000) && output.Wait(1000), "dldr не завершился");
            return (process.ExitCode, output.Result);
        }

        static byte[] RcfFile(ushort id, int dataLength)
        {
            byte[] data = new byte[10 + dataLength];
            data[0] = 10;
            BitConverter.GetBytes((ushort)dataLength).CopyTo(data, 2);
            BitConverter.GetBytes(id).CopyTo(data, 4);
            for (int i = 10; i < data.Length; i++) data[i] = (byte)(i * 7 + id);
            return data;
        }

        [Fact]
        public void DldrUploadsDownloadsAndCompares()
        {
            var panel = new PanelStandIn.Panel(Serial, 0x20);
            int port = panel.Listen();
            try
            {
                string src = PpkFolder("src");
                byte[] area = RcfFile(0x4001, 30), big = RcfFile(0x4002, 500);
                File.WriteAllBytes(Path.Combine(src, "4001.rcf"), area);
                File.WriteAllBytes(Path.Combine(src, "4002.rcf"), big);
                File.WriteAllBytes(Path.Combine(src, "4003.rcf"), RcfFile(0x4003, 4));
                File.WriteAllBytes(Path.Combine(src, "5000.rcf"), RcfFile(0x5000, 4));

                var (code, output) = Run(src, "127.0.0.1", port, 0, 0x4001, 0x4002);
                Assert.True(code == 0, output);
                Assert.Equal(new ushort[] { 0x4001, 0x4002 }, panel.Files.Keys.OrderBy(x => x));
                Assert.Equal(big, panel.Files[0x4002]);

                string dst = PpkFolder("dst");
                (code, output) = Run(dst, "127.0.0.1", port, 1, 0x4000, 0x4FFF);
                Assert.True(code == 0, output);
                Assert.Equal(new[] { "4001.rcf", "4002.rcf" }, Directory.GetFiles(dst).Select(Path.GetFileName).OrderBy(x => x));
                Assert.Equal(area, File.ReadAllBytes(Path.Combine(dst, "4001.rcf")));
                Assert.Equal(big, File.ReadAllBytes(Path.Combine(dst, "4002.rcf")));

                Assert.Equal(0, Run(dst, "127.0.0.1", port, 2, 0x4001, 0x4003).code);
                big[100] ^= 0xFF;
                File.WriteAllBytes(Path.Combine(dst, "4002.rcf"), big);
                File.Delete(Path.Combine(dst, "4001.rcf"));
                (code, output) = Run(src, "127.0.0.1", port, 2, 0x4001, 0x4003);
                Assert.Equal(2, code);
                Assert.Contains("Файл 0x4003 отсутствует в приборе", output);
                (code, output) = Run(dst, "127.0.0.1", port, 2, 0x4001, 0x4003);
                Assert.Equal(2, code);
                Assert.Contains("Файл 0x4001 отсутствует на диске", output);
                Assert.Contains("Файл 0x4002 отличается", output);
            }
            finally
            {
                panel.Stop();
            }
        }

        [Fact]
        public void DldrWrongPortGivesError()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var watch = Stopwatch.StartNew();
            var (code, output) = Run(PpkFolder("src"), "127.0.0.1", port, 1, 0x4001, 0x4002);
            Assert.Equal(1, code);
            Assert.Contains("Ошибка: Программа не может связаться с прибором!", output);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
        }
    }
}
