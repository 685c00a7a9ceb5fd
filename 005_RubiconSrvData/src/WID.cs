namespace RubiconSrv.Data
{
    /// <summary>
    /// Ключ Wiegand пользователя прибора V3 (UserDB.Wiegand в базе пользователей 0x1040)
    /// </summary>
    public class WID
    {
        public WID(ushort userID, ulong code)
        {
            UserID = userID;
            Code = code;
        }

        public ushort UserID { get; private set; }

        public ulong Code { get; private set; }

        /// <summary>
        /// Ключа нет
        /// </summary>
        public bool IsEmpty
        {
            get { return Code == 0; }
        }
    }
}
