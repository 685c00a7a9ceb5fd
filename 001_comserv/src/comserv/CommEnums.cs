namespace comserv
{
    // Тип канала связи с прибором
    public enum CONNECTION_TYPE
    {
        CN_NO_TYPE,
        CN_RS485_MASTER,
        CN_RS485_SLAVE,
        CN_OUT_TCP,
        CN_IN_TCP,
        CN_ETHERNET_IN,        // входящее по ETHERNET, основной канал
        CN_ETHERNET_IN_2,      // входящее по ETHERNET, резервный канал
        CN_GPRS_IN,            // входящее через GPRS модем, основной канал
        CN_GPRS_IN_2           // входящее через GPRS модем, резервный канал
    }

    // Причина, по которой не удалось связаться с прибором
    public enum CC_REASON
    {
        CCR_DESCRIPTOR_ERROR,      // порт не открывается
        CCR_NOT_CONNECTED,         // канал не подключен
        CCR_NO_ANSWER,             // прибор не отвечает
        CCR_WRONG_SERIAL,          // отвечает прибор с другим серийным номером
        CCR_NO_PC_IN_DEVICELIST,   // прибор работает, но ПК не опрашивает
        CCR_BROKEN_DATA            // в линии искажаются данные
    }

    public delegate void NewIncommingConnectionDelegate(ClientCommType client);
    public delegate void ConnectDelegate(bool connected);
    public delegate void WordStateChangedDelegate(int stateWord);
    public delegate void CannotConnectDelegate(CC_REASON reason);
    public delegate void SwitchConnectionDelegate(CONNECTION_TYPE from, CONNECTION_TYPE to);
}
