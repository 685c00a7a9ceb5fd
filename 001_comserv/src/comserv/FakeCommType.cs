using System.IO.Ports;

namespace comserv
{
    // Класс, который предназначен для имитации работы коммуникатора
    public class FakeCommType : BaseCommType
    {
        internal override bool Connect()
        {
            // Connect reports success but leaves isConnected false.
            isConnected = false;
            return true;
        }

        internal override bool Write(byte[] data, int len)
        {
            // Nothing is sent, and success is reported for any data.
            return true;
        }
        internal override void Disconnect()
        {
            return;
        }
    }
}
