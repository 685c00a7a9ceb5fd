/*
 * Hosts the editor for a loop device's ISM settings. It fills three combo boxes with preset lists
 * and rebinds its inner panel to itself whenever its DataContext changes. The Preset1, Preset2 and
 * MkzMode properties read and write the ism1_t fields of that element's AW2_Device. Two one-way
 * converters turn a selected index into a description string from WireSettings arrays.
 */
using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Data;
using System;

namespace RubiconServerCtrls
{
	public partial class ISMSettings : UserControl
	{
		public ISMSettings()
		{
			this.InitializeComponent();

            // Each combo box gets its own preset list, so the index a box selects is only
            // meaningful against that list and its matching description array.
            cbWire1.ItemsSource = WireSettings.PresetsWithoutOffWithIButton;
            cbWire2.ItemsSource = WireSettings.PresetsWithUser;
            cbMkz.ItemsSource = WireSettings.PresetsMkz;
            // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
            DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
        }

        /// <summary>
        /// Настраиваемое устройство шлейфа (ИСМ1 или ИСМ2: ism1_t и ism2_t одинаковы и лежат в aw2_device_t по одному смещению)
        /// </summary>
        WireSettings.SNElement Element
        {
            // Yields null when DataContext is not a WireSettings.SNElement, so every property
            // below needs an SNElement DataContext before the panel reads it.
            get { return DataContext as WireSettings.SNElement; }
        }

        public byte Preset1
        {
            get { return Element.AW2_Device.ism1_t.Preset1; }
            // Copies AW2_Device into a local, changes one field and assigns the whole copy back,
            // so the element receives the new value through its own setter.
            set { var d = Element.AW2_Device; d.ism1_t.Preset1 = value; Element.AW2_Device = d; }
        }

        public byte Preset2
        {
            get { return Element.AW2_Device.ism1_t.Preset2; }
            set { var d = Element.AW2_Device; d.ism1_t.Preset2 = value; Element.AW2_Device = d; }
        }

        public byte MkzMode
        {
            get { return Element.AW2_Device.ism1_t.MkzMode; }
            set { var d = Element.AW2_Device; d.ism1_t.MkzMode = value; Element.AW2_Device = d; }
        }
	}

    public class MkzDescriptionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;

                // Only a null parameter is handled. Index -1, meaning no selection, and any index
                // at or past the array length both yield null; with three descriptions, index 3
                // gives null.
                if (parameter == null && index != -1 && WireSettings.PresetsMkzDescription.Length > index)
                    return WireSettings.PresetsMkzDescription[index];
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion runs one way only, so a binding using this converter must not write back
            // to its source.
            throw new NotSupportedException();
        }

        #endregion
    }

    public class ISMDescriptionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                int index = (int)value;

                // A null parameter selects descriptions of the user-preset list, "ibutton" selects
                // descriptions of the iButton list, and any other parameter returns null.
                if (parameter == null)
                {
                    if (index != -1 && WireSettings.PresetsWithUserDescription.Length > index)
                        return WireSettings.PresetsWithUserDescription[index];
                }
                else
                    if (parameter.ToString() == "ibutton")
                    {
                        // Applies the same bounds rule as the null-parameter branch, with -1 and
                        // indexes past the end giving null.
                        if (index != -1 && WireSettings.PresetsWithOffWithIButtonDescription.Length > index)
                            return WireSettings.PresetsWithOffWithIButtonDescription[index];
                    }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
