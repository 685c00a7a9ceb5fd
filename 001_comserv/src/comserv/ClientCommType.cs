/*
 * Wraps one accepted TcpClient as a communicator. The constructor starts a background thread at
 * once; if HandShake returns true, that thread hands this object to NewIncommingConnection and
 * then polls the stream. Each chunk it reads is passed to out_data subscribers through
 * raise_out_data. The loop ends when the remote side closes, when a stream call throws, or when
 * Disconnect clears threadStarted; the thread then closes the stream and drops the delegate. Write
 * runs on the caller's thread, concurrently with the reader loop.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Net.Sockets;
//класс для обработки входящих tcp\ip подключений
namespace comserv
{
    public partial class ClientCommType : BaseCommType
    {
        /// <summary>
        /// Входящее подключение 
        /// </summary>
        private TcpClient client;
        /// <summary>
        /// Клиентский поток
        /// </summary>
        private Thread clientThread;
        /// <summary>
        /// Поток данных
        /// </summary>
        private NetworkStream stream;
        private RubiconReceiver receiver;
        /// <summary>
        /// Set true when the loop starts and cleared by Disconnect to stop it.
        /// </summary>
        private bool threadStarted;
        private const int TX_BUFFER_SIZE = 512;

        internal NewIncommingConnectionDelegate NewIncommingConnection;

        public ushort MidalinID;

        public byte TypeID;

        public ushort serverPort;

        byte [] portion = new byte [TX_BUFFER_SIZE]; // для коммуникации
        /// <param name="serverPort">Локальный порт сервера на котором производится прием</param>
        public ClientCommType(TcpClient client, NewIncommingConnectionDelegate dlg, ushort serverPort)
        {
            this.client = client;
            NewIncommingConnection = dlg;
            this.serverPort = serverPort;

            SequenceNumber = true;
            isRetransmit = false;
            connectionType = CONNECTION_TYPE.CN_IN_TCP;
            // The thread starts before the constructor returns, so the loop may already be running
            // when the caller gets the object.
            clientThread = new Thread(new ThreadStart(ClientThreadLoop));
            System.DateTime now = System.DateTime.Now;
            clientThread.Name = "New client on port " + serverPort + " started " + now;
            // A background thread does not keep the process alive on exit.
            clientThread.IsBackground = true;
            clientThread.Start();
        }
        /// <summary>
        /// Основной цикл обработки данных TCP\IP порта
        /// </summary>
        public void ClientThreadLoop()
        {
            threadStarted = true;
            if (HandShake())
            {
                // Called only after a successful handshake, with this object as the new
                // connection.
                NewIncommingConnection(this);
                while (threadStarted)
                {
                    try
                    {//если есть какие то данные, то считываем их в приемный буффер
                        if (stream.DataAvailable)
                        {
                            // Each read gets a fresh array, so a subscriber holding an earlier
                            // chunk does not see it overwritten.
                            portion = new byte[TX_BUFFER_SIZE];
                            int len = stream.Read(portion, 0, portion.Length);
                            raise_out_data(portion, len);
                        }
                        else
                        {
                            // Socket.Poll in read mode is also true when the peer has closed; with
                            // no data available, that is treated as a remote close.
                            if (client.Client.Poll(0, SelectMode.SelectRead) && !stream.DataAvailable)
                            {//соединение закрыто удаленной стороной
                                isConnected = false;
                                break;
                            }
                            // Keeps the idle loop from spinning a CPU core.
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception e)//при возникновении ошибки
                    {
                        DateTime time = DateTime.Now;
                        System.Diagnostics.Debug.WriteLine(clientThread.Name + ": ClientCommType, ClientThreadLoop, While, " + e.ToString() + " " + time);
                        break;//выходим из цикла и больше эта ветка не работает
                    }
                }
            }

            // Reached on every exit path, including a failed handshake; exceptions are only
            // logged.
            try 
            { 
                stream.Close();
            }
            catch (Exception e)
            {
                DateTime time = DateTime.Now;
                System.Diagnostics.Debug.WriteLine(clientThread.Name + ": ClientCommType, ClientThreadLoop, Close stream," + e.ToString() + " " + time);
            }
            NewIncommingConnection = null;
        }

        #region Overrides of base methods


        internal override bool Write(byte[] data, int len)
        {

            try
            {
                stream.Write(data, 0, len);
            }
            catch (Exception e)
            {
                DateTime time = DateTime.Now;
                System.Diagnostics.Debug.WriteLine(clientThread.Name + ": ClientCommType, Write stream, " + e.ToString() + " " + time);
                // A failed send marks the connection lost and returns false instead of throwing.
                isConnected = false;
                return false;
            }
            return true;
        }

        internal override bool Connect()
        {   // Подключение выполняется другим объектом
            return true;
        }
        internal override void Disconnect()
        {
            try
            {
                stream.Close(); 
            }
            catch (Exception e)
            {
                DateTime time = DateTime.Now;
                System.Diagnostics.Debug.WriteLine(clientThread.Name + ": ClientCommType, Disconnect by user exception, " + e.ToString() + " " + time);
            }
            // Closing the stream first makes any pending stream call in the reader thread fail,
            // and the cleared flag stops the loop.
            threadStarted = false;

            DateTime time2 = DateTime.Now;
            System.Diagnostics.Debug.WriteLine(clientThread.Name + ": ClientCommType, Disconnected by user" + " " + time2);
        }
        #endregion




    }
}
