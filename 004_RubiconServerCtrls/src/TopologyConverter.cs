/*
 * Maps AISettings.TOPOLOGY to a combo box index 0–4 and back while ignoring bit 7, which
 * AISettingsCtrl keeps separately for its cbCurrent checkbox.
 */
using RubiconSrv.Data;
using System;
using System.Windows.Data;


namespace RubiconServerCtrls
{
    public class TopologyConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (false == (value is AISettings.TOPOLOGY))
                return null;
            var e = (AISettings.TOPOLOGY) value;
            // Clearing bit 7 makes 0x81 match the same case as 0x01, so the flag never changes
            // which item is selected.
            e = (AISettings.TOPOLOGY)((byte)e & (~(0x80))) ; //скидываем старший бит

            switch (e)
            {
                case AISettings.TOPOLOGY.AI_TOPOLOGY_RING://00000000:
                    return 0;
                case AISettings.TOPOLOGY.AI_TOPOLOGY_2RAYS://00000001:
                    return 1;
                case AISettings.TOPOLOGY.AI_TOPOLOGY_OFF:
                    return 2;
                case AISettings.TOPOLOGY.AI_TOPOLOGY_PLUS:
                    return 3;
                case AISettings.TOPOLOGY.AI_TOPOLOGY_2RAYS_STOP:
                    return 4;
                // Unknown topologies select index 0.
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // Non-integer input returns the integer 0 rather than a TOPOLOGY.
            if (false == (value is System.Int32))
                return 0;
            var e = (int) value;


            // The result never has bit 7 set; AISettingsCtrl.Apply sets that bit again from its
            // checkbox after copying the bytes.
            switch (e)
            {
                case 0:
                    return AISettings.TOPOLOGY.AI_TOPOLOGY_RING;
                case 1:
                    return AISettings.TOPOLOGY.AI_TOPOLOGY_2RAYS;
                case 2:
                    return AISettings.TOPOLOGY.AI_TOPOLOGY_OFF;
                case 3:
                    return AISettings.TOPOLOGY.AI_TOPOLOGY_PLUS;
                case 4:
                    return AISettings.TOPOLOGY.AI_TOPOLOGY_2RAYS_STOP;
                // Out-of-range indices, such as -1, give AI_TOPOLOGY_RING.
                default:
                    return AISettings.TOPOLOGY.AI_TOPOLOGY_RING;
            }
        }
        #endregion
    }
}
