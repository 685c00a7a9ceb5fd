/*
 * Lets the user choose the hardware base version of a new device. The list holds every
 * HW_BASE_VERSION value except NONE and UNKNOWN, with the first one preselected. ShowDialogExt
 * returns the chosen value, or NONE when the dialog is cancelled.
 */
using System;
using System.Linq;
using System.Windows;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Выбор семейства прошивки (типа) нового прибора
    /// </summary>
    public partial class SelectPPKVersionWindow : Window
    {
        public SelectPPKVersionWindow()
        {
            InitializeComponent();
            // Content keeps the enum value itself so that ShowDialogExt can cast it back. NONE is
            // left out because it is also the cancel result.
            lbVersions.ItemsSource = (from RubiconLink.FirmwareVersion.HW_BASE_VERSION v in Enum.GetValues(typeof(RubiconLink.FirmwareVersion.HW_BASE_VERSION))
                                      where v != RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE && v != RubiconLink.FirmwareVersion.HW_BASE_VERSION.UNKNOWN
                                      select new NameElement { ID = (ulong)v, Name = RubiconLink.FirmwareVersion.ConvertHwVersionToString(v), Content = v }).ToList();
            lbVersions.SelectedIndex = 0;
        }

        /// <summary>
        /// Выбранная версия, NONE - отмена
        /// </summary>
        public RubiconLink.FirmwareVersion.HW_BASE_VERSION ShowDialogExt()
        {
            // Closing the window any way other than OK leaves DialogResult not true, and that case
            // returns NONE.
            if (ShowDialog() != true || lbVersions.SelectedItem == null)
                return RubiconLink.FirmwareVersion.HW_BASE_VERSION.NONE;
            return (RubiconLink.FirmwareVersion.HW_BASE_VERSION)(lbVersions.SelectedItem as NameElement).Content;
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            // OK closes the dialog only when an item is selected. Otherwise nothing happens.
            if (lbVersions.SelectedItem != null)
                DialogResult = true;
        }
    }
}
