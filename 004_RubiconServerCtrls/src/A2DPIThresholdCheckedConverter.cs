using System;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Класс для конвертера чекбокса, отображающего отсутствие порога у датчика А2ДПИ.
    /// </summary>
    public class A2DPIThresholdCheckedConverter : IValueConverter
    {
        #region Public
        /// <summary>
        /// Преобразование числового значения порога в состояние чекбокса.
        /// </summary>
        /// <param name="value">Числовое значение.</param>
        /// <param name="targetType">Тип.</param>
        /// <param name="parameter">Параметры конвертера.</param>
        /// <param name="culture">Культура.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a byte, such as null while no device is bound, shows as checked.
            if (value is byte)
            {
                // Zero means the default threshold, so the box is checked.
                return ((byte)value == 0);
            }
            return true;
        }
        /// <summary>
        /// Преобразование состояния чекбокса в числовое значение.
        /// </summary>
        /// <param name="value">Состояние чекбокса.</param>
        /// <param name="targetType">Тип.</param>
        /// <param name="parameter">Параметры конвертера.</param>
        /// <param name="culture">Культура.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                // Checked stores 0, the default threshold; unchecking always stores 14, so a
                // custom threshold chosen earlier is not restored.
                return (byte)((bool)value ? 0 : 14);
            }
            return 0;
        }
        #endregion

    }

}
