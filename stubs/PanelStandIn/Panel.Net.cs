// Stands in for the Rubicon PPK control panel (test/dev stand-in, not the device's firmware).
// Loopback TCP: the panel listens for the configurator (CN_ETHERNET), or connects to the configurator's listen port
// (incoming session) and identifies itself with one slave frame. The PC is master on both; every request gets one answer.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PanelStandIn
{
    public partial class Panel
    {
        TcpListener listener;
        readonly List<TcpClient> sessions = new List<TcpClient>();
        volatile bool stopped;

        /// <summary>Listens on 127.0.0.1; port 0 = a free port. Returns the bound port.</summary>
        public int Listen(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (!stopped)
                        StartSession(listener.AcceptTcpClient());
                }
                catch (SocketException) { }
                catch (System.ObjectDisposedException) { }
            }) { IsBackground = true, Name = "PanelStandIn accept" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Incoming session: connects to the configurator and sends B9 'F' 0x22 serial, L = 1, command = state word, seq 0.</summary>
        public void ConnectTo(string host, int port)
        {
            var client = new TcpClient { NoDelay = true };
            client.Connect(host, port);
            client.GetStream().Write(Frame.Build(false, TypeID, Serial, StateWord, null, 0));
            StartSession(client);
        }

        public void Stop()
        {
            stopped = true;
            listener?.Stop();
            lock (sessions)
                foreach (var c in sessions.ToArray())
                    c.Close();
        }

        void StartSession(TcpClient client)
        {
            client.NoDelay = true;
            lock (sessions)
                sessions.Add(client);
            new Thread(() => Serve(client)) { IsBackground = true, Name = "PanelStandIn session" }.Start();
        }

        void Serve(TcpClient client)
        {
            var rx = new FrameReceiver();
            var buf = new byte[1024];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = stream.Read(buf, 0, buf.Length)) > 0)
                    for (int i = 0; i < n; i++)
                    {
                        byte[] frame = rx.Feed(buf[i]);
                        byte[] answer = frame == null ? null : Answer(frame);
                        if (answer != null)
                            stream.Write(answer);
                    }
            }
            catch (IOException) { }
            catch (System.ObjectDisposedException) { }
            catch (System.InvalidOperationException) { }
            finally
            {
                lock (sessions)
                    sessions.Remove(client);
                client.Close();
            }
        }
    }
}
