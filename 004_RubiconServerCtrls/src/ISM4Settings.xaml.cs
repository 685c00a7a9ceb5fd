/*
 * Edits the ISM sensor settings held inside the AW2_Device value of the loop element given as
 * DataContext. The constructor fills four combo boxes with preset lists; each later DataContext
 * change resets the inner panel's DataContext to null and then to this control, so its bindings
 * re-read the properties below. Every property reads one field of AW2_Device.ism4_t and writes it
 * back through the element. The checkbox handlers link the reverse-motor option to the breakage
 * group and its six ignore flags.
 */
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Класс для элемента управления для внутренних настроек датчика ИСМ.
    /// </summary>
    public partial class ISM4Settings : UserControl
    {
        #region Constructors
        /// <summary>
        /// Создание нового экземпляра класса "элемент управления для внутренних настроек датчика ИСМ".
        /// </summary>
        public ISM4Settings()
        {
            InitializeComponent();
            // The item lists are assigned before any DataContext is set. This means the combo
            // boxes already hold their presets when the panel bindings first read the selected
            // values. The first wire uses the list without an off entry, and the second uses the
            // list with a user entry.
            cbWire1.ItemsSource = WireSettings.PresetsWithoutOffWithIButton;
            cbWire2.ItemsSource = WireSettings.PresetsWithUser;
            cbMkz.ItemsSource = WireSettings.PresetsMkz;
            cbVoltage.ItemsSource = WireSettings.Presets220mode;
            // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
            DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
        }

        #endregion

        #region Public
        public byte Preset1
        {
            get { return Element.AW2_Device.ism4_t.Preset1; }
            // The setter takes the whole AW2_Device value, changes one field in the copy held in
            // d, and assigns d back to the element. Only that final assignment stores the change
            // on the element. No change notification is raised from here.
            set { var d = Element.AW2_Device; d.ism4_t.Preset1 = value; Element.AW2_Device = d; }
        }

        public byte Preset2
        {
            get { return Element.AW2_Device.ism4_t.Preset2; }
            set { var d = Element.AW2_Device; d.ism4_t.Preset2 = value; Element.AW2_Device = d; }
        }

        public byte MkzMode
        {
            get { return Element.AW2_Device.ism4_t.MkzMode; }
            set { var d = Element.AW2_Device; d.ism4_t.MkzMode = value; Element.AW2_Device = d; }
        }

        public byte VoltageMode
        {
            get { return Element.AW2_Device.ism4_t.VoltageMode; }
            set { var d = Element.AW2_Device; d.ism4_t.VoltageMode = value; Element.AW2_Device = d; }
        }

        public bool ReverseMotor
        {
            get { return Element.AW2_Device.ism4_t.ReverseMotor; }
            set { var d = Element.AW2_Device; d.ism4_t.ReverseMotor = value; Element.AW2_Device = d; }
        }

        public bool IgnoreEnabledP1
        {
            get { return Element.AW2_Device.ism4_t.IgnoreEnabledP1; }
            set { var d = Element.AW2_Device; d.ism4_t.IgnoreEnabledP1 = value; Element.AW2_Device = d; }
        }

        public bool IgnoreEnabledP2
        {
            get { return Element.AW2_Device.ism4_t.IgnoreEnabledP2; }
            set { var d = Element.AW2_Device; d.ism4_t.IgnoreEnabledP2 = value; Element.AW2_Device = d; }
        }

        public bool IgnoreP11
        {
            get { return Element.AW2_Device.ism4_t.IgnoreP11; }
            set { var d = Element.AW2_Device; d.ism4_t.IgnoreP11 = value; Element.AW2_Device = d; }
        }

        public bool IgnoreP12
        {
            get { return Element.AW2_Device.ism4_t.IgnoreP12; }
            set { var d = Element.AW2_Device; d.ism4_t.IgnoreP12 = value; Element.AW2_Device = d; }
        }

        public bool IgnoreP21
        {
            get { return Element.AW2_Device.ism4_t.IgnoreP21; }
            set { var d = Element.AW2_Device; d.ism4_t.IgnoreP21 = value; Element.AW2_Device = d; }
        }

        public bool IgnoreP22
        {
            get { return Element.AW2_Device.ism4_t.IgnoreP22; }
            set { var d = Element.AW2_Device; d.ism4_t.IgnoreP22 = value; Element.AW2_Device = d; }
        }
        #endregion

        #region Private
        /// <summary>
        /// Настраиваемое устройство шлейфа.
        /// </summary>
        private WireSettings.SNElement Element
        {
            // Returns null when DataContext is not an SNElement. Every property accessor
            // dereferences this value, so the properties can only be read or written while an
            // SNElement is bound.
            get { return DataContext as WireSettings.SNElement; }
        }
        /// <summary>
        /// Делегат для обработки события "проверка чекбокса реверса мотора".
        /// </summary>
        private void chReverseMotor_Checked(object sender, RoutedEventArgs e)
        {
            // Collapsed removes the breakage group from the layout, rather than only hiding it,
            // while reverse motor is on.
            gbBreakage.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Делегат для обработки события "снятие проверки чекбокса реверса мотора".
        /// </summary>
        private void chReverseMotor_Unchecked(object sender, RoutedEventArgs e)
        {
            gbBreakage.Visibility = System.Windows.Visibility.Visible;
            // Turning reverse motor off shows the breakage group again. It also clears all six
            // ignore checkboxes, so none of them stays set.
            chIgnoreP11.IsChecked = false;
            chIgnoreP12.IsChecked = false;
            chIgnoreP21.IsChecked = false;
            chIgnoreP22.IsChecked = false;
            chIgnoreEnabledP1.IsChecked = false;
            chIgnoreEnabledP2.IsChecked = false;
        }
        /// <summary>
        /// Делегат для обработки события "проверка чекбокса игнорирования обрыва цепи датчика движения ИСМ".
        /// </summary>
        private void chIgnoreEnabledP1_Checked(object sender, RoutedEventArgs e)
        {
            // Reverse motor is switched on only when all six ignore boxes are checked. For
            // example, with five boxes checked and P22 unchecked, nothing changes here. Checking
            // P22 as well then makes the condition true.
            if (chIgnoreP11.IsChecked == true && chIgnoreP12.IsChecked == true && chIgnoreP21.IsChecked == true && chIgnoreP22.IsChecked == true && chIgnoreEnabledP1.IsChecked == true && chIgnoreEnabledP2.IsChecked == true)
            {
                chReverseMotor.IsChecked = true;
            }
        }
        #endregion

    }

}
