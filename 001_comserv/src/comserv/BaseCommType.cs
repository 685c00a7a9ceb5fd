using System.IO.Ports;
using System.Net.Sockets;

namespace comserv
{
    // Базовый класс для коммуникации
    // Конкретные коммуникаторы наследуются от него и переопределяют Connect, Write и Disconnect
    public class BaseCommType
    {
        internal bool SequenceNumber;               // Добавлять ли порядковый номер 

        // Входящие данные
        internal delegate void read(byte [] data, int len);
        internal event read out_data;

        public uint timeout; // на какое время прерывается работа ввода, если прибор не отвечает
        public uint answerTimeOut;
        public uint numberRequest;              // количество запросов
        public bool Slave;
        public uint pollingPeriod;            // 0 - не опрашивать
        public bool rezervConnection;          // Если отключение не по воле пользователя, а из-за потери соединения
        public bool isConnected;
        public bool isRetransmit;
        public string name;
        public CONNECTION_TYPE connectionType;

        internal BaseCommType()
        {
            // These are defaults. ClientCommType replaces SequenceNumber, isRetransmit and
            // connectionType in its constructor.
            timeout = 10000;              
            pollingPeriod = 0;
            answerTimeOut = 200;      
            numberRequest = 2;
            isConnected = false;
            isRetransmit = true;
            connectionType = CONNECTION_TYPE.CN_NO_TYPE;
        }

        // Передача входящих данных подписчикам
        protected void raise_out_data(byte[] data, int len)
        {
            // Copying the event to a local keeps a subscriber that unsubscribes on another thread,
            // between the check and the call, from causing a null reference.
            read handler = out_data;
            if (handler != null)
                handler(data, len);
        }

        /// <summary>
        /// The base versions report failure: false from Connect or Write means nothing was
        /// connected or sent.
        /// </summary>
        internal virtual bool Connect()
        {
            return false;
        }
        internal virtual void Disconnect()
        { }
        internal virtual bool Write(byte [] data, int len)
        {
           return false;
        }

    }
}
