namespace RubiconSrv.Data
{
    /// <summary>
    /// Индексы RubiconLink.OtherObjs. Пары идут подряд: V3, затем V4 (индекс + 0/1 по версии пакета)
    /// </summary>
    public enum MODIFICATIONREQUEST : int
    {
        MR_WIEGANDLIST,     // WIDList: ключи Wiegand (V3)
        MR_AIDLISTV4,       // AIDList: доступы пользователей в области (V4)
        MR_ACCESSLEVEL,     // List<AccessLevel>
        MR_ACCESSLEVELV4,
        MR_AREASCONFIG,     // List<Area>
        MR_AREASCONFIGV4,   // AreasConfigV4
        MR_USERSCONFIG,     // List<UserDB>
        MR_USERSCONFIGV4,   // UserDatabaseV4
        MR_REQUESTSTATUS,   // List<RequestedStatus> последнего RequestStatuses
        MR_REQUESTSTATUSV4, // List<RequestedStatusV4>
        MR_ALLCONFIG,       // T38Visitors: конфигурация, прочитанная SDKReloadFullConfig
        MR_ALLCONFIGV4
    }
}
