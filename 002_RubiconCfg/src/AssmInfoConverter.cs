/*
 * Supplies assembly details to XAML bindings, and the converter parameter picks the value. "ver"
 * and "copy" are read from the running assembly's metadata, and "time" is the link time read from
 * its file on disk. A missing or unknown parameter gives null, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Reflection;
using System.IO;

namespace RubiconCfg
{
    public class AssmInfoConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every converter instance shares it; it is set once when the type is first
        /// used.
        /// </summary>
        public static Assembly m_Assembly = Assembly.GetExecutingAssembly();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
                return null;

            switch (parameter.ToString())
            {
                case "ver":
                {
                    return m_Assembly.GetName().Version.ToString(3);
                }
                case "time":
                {
                    return (RetrieveLinkerTimestamp(m_Assembly).ToLongDateString());
                }
                case "copy":
                {
                    string strCompany  = ((AssemblyCompanyAttribute)m_Assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0]).Company;
                    string copyright   = ((AssemblyCopyrightAttribute)m_Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
                    return string.Format("{0} {1}", copyright, strCompany);  
                }
                default:
                    break;
            }
               
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads the first 2048 bytes of the assembly file. The int at byte 60 is the PE header
        /// offset, and the int 8 bytes past that header is the link time in seconds since 1970,
        /// which is then shifted by the local UTC offset.
        /// </summary>
        private DateTime RetrieveLinkerTimestamp(Assembly assm)
        {
            string filePath = assm.Location;
            byte[] b = new byte[2048];
            Stream s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }
            int i = System.BitConverter.ToInt32(b, 60);
            int secondsSince1970 = System.BitConverter.ToInt32(b, i + 8);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds( secondsSince1970 );
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }
    }
}
