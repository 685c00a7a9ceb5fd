using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Класс для элемента управления для внутренних настроек датчика А2ДПИ.
    /// </summary>
    public partial class A2DPISettings : UserControl, INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Создание нового экземпляра класса "элемент управления для внутренних настроек датчика А2ДПИ".
        /// </summary>
        public A2DPISettings()
        {
            // Threshold always reads and writes through Element, which is null when DataContext is
            // not an SNElement; the getter and setter then throw NullReferenceException.
            InitializeComponent();
            // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
            DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
        }
        #endregion

        #region Public
        /// <summary>
        /// Порог датчика (0 - порог по умолчанию).
        /// </summary>
        public byte Threshold
        {
            get { return Element.AW2_Device.a2dpi.Threshold; }
            set
            {
                // The device settings are a structure, so copy them out, change the threshold and
                // assign the whole value back, or the change stays in a temporary copy.
                WireSettings.aw2_device_t device = Element.AW2_Device;
                device.a2dpi.Threshold = value;
                Element.AW2_Device = device;
                // Raised so bindings to Threshold read the new value.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Threshold"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private
        /// <summary>
        /// Настраиваемое устройство шлейфа.
        /// </summary>
        private WireSettings.SNElement Element
        {
            get { return DataContext as WireSettings.SNElement; }
        }

        /// <summary>
        /// Делегат для обработки события "проверка чекбокса".
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if the checkbox is ever indeterminate (null).
            if ((sender as CheckBox).IsChecked.Value)
            {
                // Hidden rather than Collapsed keeps the space of the slider and its group, so the
                // layout does not shift when the box is toggled.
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
