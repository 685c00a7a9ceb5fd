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
            cbWire1.ItemsSource = WireSettings.PresetsWithoutOffWithIButton;
            cbWire2.ItemsSource = WireSettings.PresetsWithUser;
            cbMkz.ItemsSource = WireSettings.PresetsMkz;
            cbVoltage.ItemsSource = WireSettings.Presets220mode;
        }

        #endregion

        #region Private
        /// <summary>
        /// Делегат для обработки события "проверка чекбокса реверса мотора".
        /// </summary>
        private void chReverseMotor_Checked(object sender, RoutedEventArgs e)
        {
            gbBreakage.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Делегат для обработки события "снятие проверки чекбокса реверса мотора".
        /// </summary>
        private void chReverseMotor_Unchecked(object sender, RoutedEventArgs e)
        {
            gbBreakage.Visibility = System.Windows.Visibility.Visible;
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
            if (chIgnoreP11.IsChecked == true && chIgnoreP12.IsChecked == true && chIgnoreP21.IsChecked == true && chIgnoreP22.IsChecked == true && chIgnoreEnabledP1.IsChecked == true && chIgnoreEnabledP2.IsChecked == true)
            {
                chReverseMotor.IsChecked = true;
            }
        }
        #endregion

    }

}
