/*
 * Editor for a telephone interface hardware entry. It hooks up the shared hardware control, and
 * NewHardware supplies a TI object whenever a new line is created.
 */
using System.Collections.Generic;
using System.Linq;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// ТИ (телефонный интерфейс): телефоны, номер объекта, режим набора, фильтр событий, уровень доступа
    /// </summary>
    public partial class TICtrl : HardwareEditorCtrl
    {
        public TICtrl()
        {
            InitializeComponent();
            InitHardwareCtrl(hardwareCtrl);
        }

        public List<NameElement> AccessLevels
        {
            // The getter reads the converter's list, which the setter has already replaced.
            internal get { return (Resources["nameElementConverter"] as NameElementConverter).List; }
            set
            {
                // Sorting by name puts the levels in order. When no level has ID 0, a "do not
                // apply" entry is added at the top, and the converter and the combo then share
                // that same list.
                var list = value.OrderBy(x => x.Name).ToList();
                if (list.Where(x => x.ID == 0).Count() == 0)
                    list.Insert(0, new NameElement() { ID = 0, Name = "Не применять" });
                (Resources["nameElementConverter"] as NameElementConverter).List = list;
                cbAccessLevels.ItemsSource = list;
            }
        }

        protected override Hardware NewHardware(int line)
        {
            return new TI(line);
        }
    }
}
