using System.Windows;
using System.Windows.Controls;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Класс для элемента управления для внутренних настроек датчика А2ДПИ.
    /// </summary>
    public partial class A2DPISettings : UserControl
    {
        #region Constructors
        /// <summary>
        /// Создание нового экземпляра класса "элемент управления для внутренних настроек датчика А2ДПИ".
        /// </summary>
        public A2DPISettings()
        {
            InitializeComponent();
        }
        #endregion

        #region Private
        /// <summary>
        /// Делегат для обработки события "проверка чекбокса".
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked.Value)
            {
                slThreshold.Visibility = System.Windows.Visibility.Hidden;
                grThreshold.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                slThreshold.Visibility = System.Windows.Visibility.Visible;
                grThreshold.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

    }

}
