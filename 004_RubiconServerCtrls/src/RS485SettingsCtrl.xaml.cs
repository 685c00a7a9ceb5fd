/*
 * Edits the RS485 port settings, which are speed and timeout, on a byte copy of the configuration
 * object. SpeedConverter maps the baud rate to a combo box index and back. Changed is raised only
 * when an edited field differs from the original. Init must precede Back and Apply, and UnInit
 * drops every reference.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace RubiconServerCtrls
{
    public class SpeedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ushort)) return null;
            ushort speed = (ushort)value;

            // Index 0 is 9600 and index 1 is 19200. Any other stored speed, such as 38400, also
            // shows as index 0.
            switch (speed)
            {
                case 9600:
                    return 0;
                case 19200:
                    return 1;
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int)) return null;
            int index = (int)value;

            // Only indexes 0 and 1 map to a baud rate. A value that is not an int gives null.
            switch (index)
            {
                case 0:
                    return (ushort)9600;
                case 1:
                    return (ushort)19200;
                default:
                    return 0;
            }
        }
    }

    public partial class RS485SettingsCtrl : UserControl, IServerCtrl
    {
        RubiconSrv.Data.RS485Settings _old;
        RubiconSrv.Data.RS485Settings _temp;

        #region IServerCtrl Members

        public RS485SettingsCtrl()
        {
            InitializeComponent();
        }

        public event OnChanged Changed;

        public void Init(RubiconSrv.Data.ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RubiconSrv.Data.RS485Settings;
            Refresh(_old.Data);
        }

        public void Back()
        {
            Refresh(_old.Data);
        }

        public void Apply()
        {
            _temp.Data.CopyTo(_old.Data, 0);
        }

        public void UnInit()
        {
            DataContext = null;
            _temp = null;
            _old = null;
        }

        #endregion

        private void Refresh(byte[] data)
        {
            // The copy length is _temp.Data.Length, so the source array must be at least that
            // long. Extra bytes in a longer source are ignored.
            _temp = new RubiconSrv.Data.RS485Settings(0);
            Array.Copy(data, 0, _temp.Data, 0, _temp.Data.Length);
            DataContext = _temp;
        }

        public event OnChanged BadData;

        private void tbTimeOut_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Comparing against the original means a field edited back to its stored value raises
            // nothing.
            if (Changed != null && _temp.TimeOut != _old.TimeOut)
                Changed();
        }

        private void cbxSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Changed != null && _temp.Speed != _old.Speed)
                Changed();
        }       
    }
}
