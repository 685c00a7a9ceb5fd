/*
 * Asks for the number of a new area, proposes the first free one, and returns the new area's ID,
 * or 0 on cancel. ShowDialog sets up the suggestion. bOK_Click checks the typed number, builds the
 * ID from it, and rejects numbers already in use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Выбор номера новой области
    /// </summary>
    public partial class AreaSelectWindow : Window
    {
        List<NameElement> m_Areas;
        ushort m_AreaID;

        public AreaSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ID новой области (Area.FirstID..Area.LastID), 0 - отмена
        /// </summary>
        /// <param name="areas">существующие области (ID - ID области)</param>
        public static ushort ShowDialog(Window owner, List<NameElement> areas)
        {
            AreaSelectWindow w = new AreaSelectWindow { Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            w.m_Areas = areas ?? new List<NameElement>();
            ushort id = Area.FirstID;
            // Proposes the lowest unused ID. If every ID below LastID is taken, LastID is proposed
            // even if it is taken too, and OK then rejects it as a duplicate.
            while (id < Area.LastID && w.m_Areas.Any(x => x.ID == id))
                id++;
            // Only the low 12 bits are shown, which is the number the user types.
            w.tbNumber.Text = (id & 0xFFF).ToString();
            w.tbNumber.SelectAll();
            w.tbNumber.Focus();
            return w.ShowDialog() == true ? w.m_AreaID : (ushort)0;
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            ushort number;
            if (!ushort.TryParse(tbNumber.Text, out number) || number < 1 || number > (Area.LastID & 0xFFF))
            {
                MessageBox.Show(this, "Номер области должен быть от 1 до " + (Area.LastID & 0xFFF) + ".", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The ID is the typed number with bit 0x4000 set; for example, number 5 gives 0x4005,
            // which is then checked against the existing IDs.
            ushort id = (ushort)(0x4000 | number);
            NameElement area = m_Areas.FirstOrDefault(x => x.ID == id);
            if (area != null)
            {
                MessageBox.Show(this, "Область с номером " + number + " уже есть: " + area.Name + ".", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            m_AreaID = id;
            DialogResult = true;
        }
    }
}
