/*
 * A dialog that lists the technical means of the given devices and returns the checked ones, each
 * paired with the chosen target area. GetTCOs gathers system, wire and radio items for one device
 * and stamps each with its owner. IsSameTCO compares items by ID and by that stamp. Init uses both
 * to hide items already placed in an area, or to label them with their area's name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Выбор входов и выходов устройств (ТС) для добавления в область
    /// </summary>
    public partial class AddTCOWindow : Window
    {
        List<CheckNameElement> m_Items;

        public AddTCOWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Все ТС устройства: системные, адресного шлейфа и радиоустройств; привязанные к устройству (SNID или ND)
        /// </summary>
        public static List<TCO> GetTCOs(Hardware hw, ushort areaVersion)
        {
            List<TCO> list = Hardware.GetSystemTCOs(areaVersion, hw);
            // Only panels and KA2 modules have address wires; other device types add no wire
            // items. Wire lines are numbered from 1: wire 1, then wire 2.
            WireSettings[] wires = hw is PPK ? new WireSettings[] { (hw as PPK).WireSetting1, (hw as PPK).WireSetting2 }
                : hw is KA2 ? new WireSettings[] { (hw as KA2).WireSetting1, (hw as KA2).WireSetting2 } : new WireSettings[0];
            for (int line = 0; line < wires.Length; line++)
                if (wires[line] != null && wires[line].SerialNumbers != null)
                    foreach (WireSettings.SNElement sn in wires[line].SerialNumbers)
                        list.AddRange(WireSettings.GetTCOsBySis(areaVersion, sn, (byte)(line + 1), hw.FileID));
            if (hw is RkLadoga && (hw as RkLadoga).Devices != null)
                foreach (RkLadoga.RkDevice device in (hw as RkLadoga).Devices)
                    list.AddRange(RkLadoga.GetWirelessTCOs(areaVersion, device));
            // Items without a serial-number ID are tied to the device by its file ID, all others
            // by its hardware ID. IsSameTCO relies on this same split.
            foreach (TCO tco in list)
            {
                if (tco.WithoutSnid)
                    tco.ND = hw.FileID;
                else
                    tco.DeviceID = hw.ID;
            }
            return list;
        }

        /// <summary>
        /// То же ТС того же устройства
        /// </summary>
        public static bool IsSameTCO(TCO a, TCO b)
        {
            // The ID and the owner kind must match first; then only the owner field for that kind
            // is compared.
            if (a.ID != b.ID || a.WithoutSnid != b.WithoutSnid)
                return false;
            return a.WithoutSnid ? a.ND == b.ND : a.DeviceID.ComplexID == b.DeviceID.ComplexID;
        }

        /// <param name="devices">устройства прибора</param>
        /// <param name="areas">области, в которые можно добавить ТС</param>
        /// <param name="allreadyTCOs">ТС, уже добавленные в области</param>
        /// <param name="showAllready">показывать и уже добавленные ТС (с названием их области)</param>
        public void Init(List<Hardware> devices, List<Area> areas, List<TCOElement> allreadyTCOs, bool showAllready)
        {
            cbArea.ItemsSource = areas;
            cbArea.SelectedIndex = 0;
            // Areas must not be empty. The first area's version decides the item layout for every
            // device listed.
            ushort version = areas[0].Version;
            m_Items = new List<CheckNameElement>();
            foreach (Hardware hw in devices)
            {
                foreach (TCO tco in GetTCOs(hw, version))
                {
                    // A null list means no item is in use yet. With showAllready, used items stay
                    // in the list, show their area name in parentheses, and can be checked again.
                    TCOElement used = allreadyTCOs == null ? null : allreadyTCOs.FirstOrDefault(x => IsSameTCO(x.TCO, tco));
                    if (used != null && !showAllready)
                        continue;
                    m_Items.Add(new CheckNameElement { Name = hw.ToString() + ": " + tco.ToString() + (used != null ? " (" + used.AreaName + ")" : ""), Addition = tco });
                }
            }
            lbTCOs.ItemsSource = m_Items;
        }

        /// <summary>
        /// Отмеченные ТС с выбранной областью
        /// </summary>
        public IEnumerable<TCOElement> SelectedTCOs
        {
            get
            {
                Area area = cbArea.SelectedItem as Area;
                // ToList takes a snapshot, so the area and the checks are those current when the
                // property is read.
                return m_Items.Where(x => x.IsChecked).Select(x => new TCOElement { AreaID = area.AreaID, AreaName = area.Name, TCO = x.Addition as TCO }).ToList();
            }
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            // OK closes the dialog only when an area is selected and at least one item is checked.
            if (cbArea.SelectedItem == null || !m_Items.Any(x => x.IsChecked))
            {
                MessageBox.Show(this, "Выберите область и технические средства.", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }
    }
}
