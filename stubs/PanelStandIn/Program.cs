// Stands in for the Rubicon PPK control panel (test/dev stand-in, not the device's firmware).
// Usage: PanelStandIn [--port N] [--serial N] [--hw N] [--store DIR] [--connect HOST:PORT]
//                     [--device wire:type:serial:address]... [--radio type:serial]...   (numbers decimal or 0x-hex)
using System;
using System.Threading;

namespace PanelStandIn
{
    /// <summary>
    /// Parses the options (numbers decimal or 0x-hex via Num) and builds a Panel with its wired and
    /// radio devices. It then connects out to HOST:PORT or listens on the port, and runs until
    /// Ctrl+C stops the panel. A bad option prints usage and exits with 2.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 5000;
            ushort serial = 1;
            uint hw = 0x05;
            string store = null, connect = null;
            var devices = new System.Collections.Generic.List<string>();
            var radios = new System.Collections.Generic.List<string>();
            try
            {
                for (int i = 0; i < args.Length; i++)
                    switch (args[i])
                    {
                        case "--port": port = (int)Num(args[++i]); break;
                        case "--serial": serial = (ushort)Num(args[++i]); break;
                        case "--hw": hw = Num(args[++i]); break;
                        case "--store": store = args[++i]; break;
                        case "--connect": connect = args[++i]; break;
                        case "--device": devices.Add(args[++i]); break;
                        case "--radio": radios.Add(args[++i]); break;
                        default: throw new ArgumentException(args[i]);
                    }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.Error.WriteLine("bad argument: " + e.Message);
                Console.Error.WriteLine("usage: PanelStandIn [--port N] [--serial N] [--hw N] [--store DIR] [--connect HOST:PORT] [--device wire:type:serial:address]... [--radio type:serial]...");
                return 2;
            }

            var panel = new Panel(serial, hw, store);
            foreach (var d in devices)
            {
                var f = d.Split(':');
                panel.AddDevice((byte)Num(f[0]), (byte)Num(f[1]), Num(f[2]), (byte)Num(f[3]));
            }
            foreach (var r in radios)
            {
                var f = r.Split(':');
                panel.AddRadioDevice((byte)Num(f[0]), (ushort)Num(f[1]));
            }

            if (connect != null)
            {
                int colon = connect.LastIndexOf(':');
                panel.ConnectTo(connect[..colon], int.Parse(connect[(colon + 1)..]));
                Console.WriteLine($"PanelStandIn: PPK serial {serial}, hw 0x{hw:x2}, connected to {connect}");
            }
            else
                Console.WriteLine($"PanelStandIn: PPK serial {serial}, hw 0x{hw:x2}, listening on 127.0.0.1:{panel.Listen(port)}");

            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.WaitOne();
            panel.Stop();
            return 0;
        }

        static uint Num(string s) => s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(s[2..], 16) : uint.Parse(s);
    }
}
