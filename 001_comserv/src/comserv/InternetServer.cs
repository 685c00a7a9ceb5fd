/*
 * Accepts incoming TCP connections from devices on one port and wraps each in a ClientCommType.
 * The session calls OnNewConnection after its handshake, which forwards it to
 * NewIncommingConnection subscribers. The accept loop runs on a background thread until the
 * listener throws, as it does once unlisten stops it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace comserv
{
    // Общий TCP сервер для входящих подключений приборов
    public class InternetServer
    {
        public event NewIncommingConnectionDelegate NewIncommingConnection;

        private TcpListener listener;
        private Thread acceptThread;

        public void listen(ushort port)
        {
            TcpListener l = new TcpListener(IPAddress.Any, port);
            l.Start();
            listener = l;
            // The listener is passed to the loop directly, so a later listen or unlisten changing
            // the field does not affect a running loop.
            acceptThread = new Thread(() => AcceptLoop(l, port));
            acceptThread.Name = "Listen on port " + port + " started " + DateTime.Now;
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void unlisten()
        {
            if (listener != null)
                listener.Stop();
            listener = null;
        }

        private void AcceptLoop(TcpListener l, ushort port)
        {
            try
            {
                while (true)
                {
                    // Blocks until a client arrives; after Stop it throws, ending the loop through
                    // the catch.
                    TcpClient client = l.AcceptTcpClient();
                    // сессия сообщит о себе после приёма первого пакета
                    new ClientCommType(client, OnNewConnection, port);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(acceptThread.Name + ": InternetServer, AcceptLoop, " + e.Message + " " + DateTime.Now);
            }
        }

        private void OnNewConnection(ClientCommType client)
        {
            NewIncommingConnectionDelegate handler = NewIncommingConnection;
            if (handler != null)
                handler(client);
        }
    }
}
