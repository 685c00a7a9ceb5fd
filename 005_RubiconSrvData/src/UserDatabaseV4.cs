using System.Collections.Generic;

namespace RubiconSrv.Data
{
    /// <summary>
    /// База пользователей прибора V4, по страницам: пользователь записывается в прибор, когда его страница текущая (NowPage)
    /// </summary>
    public class UserDatabaseV4
    {
        public UserDatabaseV4(List<UserDBV4> users)
        {
            Users = users;
        }

        public List<UserDBV4> Users { get; private set; }

        /// <summary>
        /// Записей на странице: сколько записей пользователя входит в один блок обмена с прибором (240 байт)
        /// </summary>
        public int RecordsForPage
        {
            get { return 240 / UserDB.DATALENGTH; }
        }

        public byte NowPage { get; set; }
    }
}
