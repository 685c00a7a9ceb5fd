/*
 * Converts between an AISettings.BUSTER value and a combo box index. Convert maps each of the
 * eight named modes to its own index 0–7, and ConvertBack turns an index into a single-bit value.
 */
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
            // Anything that is not a BUSTER gives null.
            if (false == (value is AISettings.BUSTER))
                return null;

            var e = (AISettings.BUSTER) value;


            switch (e)
            {
                case AISettings.BUSTER.AI_POWER_20V100MA:
                    return 4;
                case AISettings.BUSTER.AI_POWER_20V40MA:
                    return 3;
                case AISettings.BUSTER.AI_POWER_40V100MA:
                    return 6;
                case AISettings.BUSTER.AI_POWER_40V40MA:
                    return 5;
                case AISettings.BUSTER.AI_POWER_40VAUTO:
                    return 7;
                case AISettings.BUSTER.AI_POWER_AUTO:
                    return 0;
                case AISettings.BUSTER.AI_POWER_AUTO100MA:
                    return 2;
                case AISettings.BUSTER.AI_POWER_AUTO40MA:
                    return 1;
                // Unnamed values fall back to index 0.
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Non-integer input returns the integer 0, not a BUSTER.
            if (false == (value is Int32))
                return 0;
            var e = (Int32) value;

            // The index becomes a bit position: index 3 gives 1 << 3 = 8. Indices of 8 or more
            // shift the bit out of the byte and give 0.
            return (AISettings.BUSTER) (byte) (1 << e);
        }
        #endregion
    }
}
