using RubiconSrv.Data;
using System;
using System.Windows.Data;


namespace RubiconServerCtrls
{
    public class BusterModeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (false == (value is AISettings.BUSTER))
                return null;

            var e = (AISettings.BUSTER) value;


            switch (e)
            {
                case AISettings.BUSTER.AUTO_SWITCH_WITH_40MA:
                    return 4;
                case AISettings.BUSTER.AUTO_SWITCH_WITH_100MA:
                    return 3;
                case AISettings.BUSTER.POWER_40_100MA:
                    return 6;
                case AISettings.BUSTER.POWER_40_40MA:
                    return 5;
                case AISettings.BUSTER.MIXED_MODE:
                    return 7;
                case AISettings.BUSTER.ALWAYS_POWER_20_40MA:
                    return 0;
                case AISettings.BUSTER.ALWAYS_POWER_40_40MA:
                    return 2;
                case AISettings.BUSTER.ALWAYS_POWER_20_100MA:
                    return 1;
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (false == (value is Int32))
                return 0;
            var e = (Int32) value;

            return (AISettings.BUSTER) (byte) (1 << e);
        }
        #endregion
    }
}
