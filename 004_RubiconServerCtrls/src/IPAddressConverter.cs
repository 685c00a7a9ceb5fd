/*
 * Binding converter between an IPAddress and its dotted text. A null address is shown as an empty
 * string.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Windows.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// IP-адрес (IPv4) в строку "a.b.c.d" и обратно
    /// </summary>
    public class IPAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IPAddress ip;
            string s = (value as string ?? string.Empty).Trim();
            // Requires exactly four dot-separated parts, which rejects short forms that TryParse
            // accepts, such as "10.1". Only IPv4 addresses are allowed. Null or blank text fails
            // the same way.
            if (s.Split('.').Length != 4 || !IPAddress.TryParse(s, out ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                throw new FormatException("Неверный IP-адрес");
            return ip;
        }
    }
}
