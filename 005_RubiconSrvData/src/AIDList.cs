using System;
using System.Collections.Generic;
using System.Linq;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Список доступов пользователей в области прибора V4 (данные файла FILEID): [количество u32][записи AID]
    /// </summary>
    public class AIDList
    {
        // номер файла выбран здесь (рядом с базой пользователей 0x1040): в проекте файла списка AID нет
        public const ushort FILEID = 0x1042;

        public List<AID> aids;

        public AIDList(byte[] data)
        {
            aids = new List<AID>();
            for (int i = sizeof(int); i + AID.DATALENGTH <= data.Length; i += AID.DATALENGTH)
                aids.Add(new AID(1, data.Skip(i).Take(AID.DATALENGTH).ToArray()));
        }

        public byte[] Data
        {
            get { return BitConverter.GetBytes(aids.Count).Concat(aids.SelectMany(a => a.Data)).ToArray(); }
        }
    }
}
