/*
 * Edits an access level on a working copy. Each device area becomes a checkable row with a chosen
 * time zone, which defaults to the first choice, "always" with ID 0. Init builds the time-zone
 * choices and Reset rebuilds the copy and the rows from the original. Apply turns the checked rows
 * into area/time-zone pairs, then copies the data and name into the original.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Уровень доступа: название, запрет и области, каждая со своей временной зоной
    /// </summary>
    public partial class AccessLevelCtrl : UserControl, IServerCtrl
    {
        AccessLevel _old;
        AccessLevel _temp;
        List<CheckNameElement> m_Rows;

        public AccessLevelCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Области прибора (ID - ID области)
        /// </summary>
        public List<NameElement> Areas { get; set; }

        /// <summary>
        /// Временные зоны прибора (ID - номер зоны)
        /// </summary>
        public List<NameElement> TimeZones { get; set; }

        /// <summary>
        /// Временные зоны для выбора в строке области, первая - "Всегда" (0)
        /// </summary>
        public List<NameElement> TimeZoneItems { get; private set; }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as AccessLevel;
            // Areas and TimeZones must be set before Init. The added "always" entry keeps index 0
            // valid even when there are no time zones.
            TimeZoneItems = new List<NameElement> { new NameElement { ID = 0, Name = "Всегда" } };
            if (TimeZones != null)
                TimeZoneItems.AddRange(TimeZones);
            Reset();
        }

        private void Reset()
        {
            // The copy is built from the original's data, and Apply writes back only Data and
            // Name.
            _temp = new AccessLevel(_old.Data) { Name = _old.Name };
            m_Rows = new List<CheckNameElement>();
            foreach (NameElement area in Areas ?? new List<NameElement>())
            {
                AccessLevel.AreaAccess access = _temp.Areas.FirstOrDefault(x => x.AreaID == area.ID);
                // A row is checked when the level already has an entry for that area. Unchecked
                // rows, and entries whose time zone is not in the choices, show "always".
                m_Rows.Add(new CheckNameElement
                {
                    ID = area.ID,
                    Name = area.Name,
                    IsChecked = access != null,
                    Addition = TimeZoneItems.FirstOrDefault(x => access != null && x.ID == access.TimeZone) ?? TimeZoneItems[0]
                });
            }
            lbAreas.ItemsSource = m_Rows;
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // The area list is replaced as a whole with the checked rows, in the order of the
            // Areas list, each with its row's time-zone ID.
            _temp.Areas = m_Rows.Where(x => x.IsChecked).Select(x => new AccessLevel.AreaAccess { AreaID = (ushort)x.ID, TimeZone = (byte)(x.Addition as NameElement).ID }).ToList();
            _old.Data = _temp.Data;
            _old.Name = _temp.Name;
        }

        public void UnInit()
        {
            DataContext = null;
            lbAreas.ItemsSource = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }
    }
}
