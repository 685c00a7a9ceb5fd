/*
 * Editor for a PUO-03 device on the HardwareEditorCtrl base, with added access-level and user
 * choices. Each list setter sorts the entries by name. When no entry has ID 0, it puts a "do not
 * apply" entry with ID 0 at the top. The same list goes to the combo box and to its
 * NameElementConverter resource, so the bound value and the shown entry come from one list. The
 * getters read that list back from the converter.
 */
using System.Collections.Generic;
using System.Linq;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// ПУО-03: общие параметры устройства, уровень доступа и пользователь
    /// </summary>
    public partial class PUO03Ctrl : HardwareEditorCtrl
    {
        public PUO03Ctrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        public List<NameElement> AccessLevels
        {
            internal get { return (Resources["nameElementConverter"] as NameElementConverter).List; }
            set
            {
                // value must not be null. Sorting makes a new list, so the caller's list is not
                // changed by the insert below.
                var list = value.OrderBy(x => x.Name).ToList();
                // Example: levels B (ID 3) and A (ID 5) become "Не применять" (ID 0), A, B. If an
                // entry with ID 0 already exists, no entry is added.
                if(list.Where(x => x.ID == 0).Count() == 0)
                    list.Insert(0, new NameElement() { ID = 0, Name = "Не применять" });
                (Resources["nameElementConverter"] as NameElementConverter).List = list;
                cbAccessLevels.ItemsSource = list;
            }
        }

        public List<NameElement> Users
        {
            internal get { return (Resources["nameElementConverter2"] as NameElementConverter).List; }
            set
            {
                // Same steps as AccessLevels, applied to the user list and the second converter.
                var list = value.OrderBy(x => x.Name).ToList();
                if(list.Where(x => x.ID == 0).Count() == 0)
                    list.Insert(0, new NameElement() { ID = 0, Name = "Не применять" });
                (Resources["nameElementConverter2"] as NameElementConverter).List = list;
                cbAutoUser.ItemsSource = list;
            }
        }

        protected override Hardware NewHardware(int line)
        {
            return new PU03(line);
        }
    }
}
