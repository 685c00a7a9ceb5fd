/*
 * Opens an outgoing TCP connection to hostName:hostPort and hands received bytes to subscribers
 * through raise_out_data on a background read thread. Connect closes any previous client, waits up
 * to timeout ms for the connection, then starts a thread bound to the new stream. Write and the
 * read thread both clear isConnected on failure, which CRProxy checks before reopening the
 * channel.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace comserv
{
    // Исходящее подключение к прибору по TCP: ПК - ведущий
    public class InternetCommType : BaseCommType
    {
        public int hostPort;
        public string hostName;
        public uint serNum;

        private TcpClient client;
        private NetworkStream stream;
        private Thread readThread;
        private const int TX_BUFFER_SIZE = 512;

        public InternetCommType()
        {
            SequenceNumber = true;
            pollingPeriod = 1000;
            connectionType = CONNECTION_TYPE.CN_OUT_TCP;
        }

        internal override bool Connect()
        {
            // Closing any earlier client first ensures the old read thread's stream ends.
            Disconnect();
            try
            {
                client = new TcpClient();
                // The connection attempt is bounded by timeout ms; a timeout is turned into an
                // exception so it takes the same failure path.
                if (!client.ConnectAsync(hostName, hostPort).Wait((int)timeout))
                    throw new TimeoutException(hostName + ":" + hostPort);
                stream = client.GetStream();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(hostName + ":" + hostPort + ": InternetCommType, Connect, " + e.ToString() + " " + DateTime.Now);
                client?.Close();
                return false;
            }
            isConnected = true;
            readThread = new Thread(ReadThreadLoop);
            readThread.Name = "TCP " + hostName + ":" + hostPort + " " + DateTime.Now;
            readThread.IsBackground = true;
            // The stream is passed as a parameter, so the thread keeps its own stream even after a
            // reconnect replaces the field.
            readThread.Start(stream);
            return true;
        }

        private void ReadThreadLoop(object s)
        {
            NetworkStream st = (NetworkStream)s;
            byte[] portion = new byte[TX_BUFFER_SIZE];
            try
            {
                int len;
                // Read returns 0 when the peer closes the connection, which ends the loop.
                while ((len = st.Read(portion, 0, portion.Length)) > 0)
                    raise_out_data(portion, len);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(readThread.Name + ": InternetCommType, ReadThreadLoop, " + e.Message + " " + DateTime.Now);
            }
            // Only the thread of the current stream marks the channel closed, so an old thread
            // finishing after a reconnect leaves the new connection untouched.
            if (st == stream)
                isConnected = false;
        }

        internal override bool Write(byte[] data, int len)
        {
            try
            {
                stream.Write(data, 0, len);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(hostName + ":" + hostPort + ": InternetCommType, Write, " + e.Message + " " + DateTime.Now);
                // A failed write marks the channel closed so the next connect attempt reopens it.
                isConnected = false;
                return false;
            }
            return true;
        }

        internal override void Disconnect()
        {
            isConnected = false;
            if (client != null)
                client.Close();
            client = null;
            stream = null;
        }
    }
}
