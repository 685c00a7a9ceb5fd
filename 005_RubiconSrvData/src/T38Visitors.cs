using System.Collections.Generic;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Конфигурация, прочитанная из файла (ConfigurationXMLLoader.Load) или из прибора (RubiconLink.SDKReloadFullConfig):
    /// объекты по видам и все вместе (Content)
    /// </summary>
    public class T38Visitors
    {
        /// <param name="version">0 - V3, 1 - V4</param>
        /// <param name="name">имя конфигурации (прибора, порта)</param>
        /// <param name="complexID">прибор, в который помещаются области V3 (SNID; 0 - сам прибор)</param>
        /// <param name="nd">узел, в который помещаются области V4 (NDID; 0 - сам прибор)</param>
        public T38Visitors(int version, string name, uint complexID, ushort nd)
        {
            Version = version;
            Name = name;
            ComplexID = complexID;
            ND = nd;
            Areas = new List<Area>();
            AccessLevels = new List<AccessLevel>();
            Content = new List<Object>();
        }

        public int Version { get; private set; }
        public string Name { get; private set; }
        public uint ComplexID { get; private set; }
        public ushort ND { get; private set; }

        /// <summary>
        /// Глубина посещаемого элемента файла (0 - корень); объекты конфигурации - элементы уровня 1
        /// </summary>
        public int Level { get; set; }

        public List<Area> Areas { get; private set; }
        public List<AccessLevel> AccessLevels { get; private set; }

        /// <summary>
        /// Первый пользователь конфигурации (UserDB или UserDBV4)
        /// </summary>
        public Object User { get; private set; }

        public List<Object> Content { get; private set; }

        public void Visit(Object obj)
        {
            if (obj is Area)
            {
                Area area = (Area)obj;
                if (area.WithoutSnid)
                    area.ObjNDID.ND = ND;
                else
                    area.ObjSNID.SerialNumber = ComplexID;
                Areas.Add(area);
            }
            else if (obj is AccessLevel)
                AccessLevels.Add((AccessLevel)obj);
            else if (obj is UserDB && User == null)
                User = obj;
            Content.Add(obj);
        }
    }
}
