using System.Collections.Generic;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Области прибора V4 и их позиции: AreaPosition[ID области] - номер области в списке прибора с 1 (0 - области нет)
    /// </summary>
    public class AreasConfigV4
    {
        public AreasConfigV4(List<Area> areas)
        {
            Areas = areas;
            AreaPosition = new ushort[AreaFile.LastIndexV4 + 1];
            for (int i = 0; i < areas.Count; i++)
                AreaPosition[areas[i].AreaID] = (ushort)(i + 1);
        }

        public List<Area> Areas { get; private set; }

        public ushort[] AreaPosition { get; private set; }
    }
}
