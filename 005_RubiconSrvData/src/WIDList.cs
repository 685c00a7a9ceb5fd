using System.Collections.Generic;
using System.Linq;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Ключи Wiegand пользователей прибора V3 - по одному на пользователя базы
    /// </summary>
    public class WIDList
    {
        public List<WID> wids;

        public WIDList(List<UserDB> users)
        {
            wids = users.Select(u => new WID(u.Number, u.Wiegand)).ToList();
        }
    }
}
