/*
 * Reads the first packet of an incoming TCP session to learn the device's type and serial number.
 * The stream is polled every millisecond until timeout ms pass, and each chunk is fed to a fresh
 * receiver. It returns false on timeout, when the peer closes the stream (Read returns 0) or on
 * any exception, and true after setting TypeID, RubegID and isConnected.
 */
using System;
using System.Threading;

namespace comserv
{
    public partial class ClientCommType
    {
        /// <summary>
        /// Серийный номер прибора, полученный из первого пакета сессии
        /// </summary>
        public ushort RubegID;

        /// <summary>
        /// Приём первого пакета входящей сессии: из него берутся тип и серийный номер прибора
        /// </summary>
        private unsafe bool HandShake()
        {
            byte[] packet = new byte[TX_BUFFER_SIZE];
            try
            {
                stream = client.GetStream();
                receiver = new RubiconReceiver();
                DateTime end = DateTime.Now.AddMilliseconds(timeout);
                while (DateTime.Now < end)
                {
                    if (!stream.DataAvailable)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    int len = stream.Read(portion, 0, portion.Length);
                    if (len == 0)
                        return false;
                    fixed (byte* p = packet)
                    {
                        // Chunks accumulate in the receiver until one full packet is formed; bytes
                        // after it in the same chunk are not used here.
                        if (receiver.receive(p, portion, (uint)len, SequenceNumber))
                        {
                            TypeID = packet[2];
                            // Little-endian serial number: bytes 0x34, 0x12 give 0x1234.
                            RubegID = (ushort)(packet[3] + 256 * packet[4]);
                            isConnected = true;
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(clientThread.Name + ": ClientCommType, HandShake, " + e.ToString() + " " + DateTime.Now);
            }
            return false;
        }
    }
}
