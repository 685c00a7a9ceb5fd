/*
 * One-way converter that turns an RkLadoga.RIELTA_TYPE into its display string via
 * RieltaTypeToString; ConvertBack throws.
 */
using RubiconSrv.Data;
using System;
using System.Windows.Data;


namespace RubiconServerCtrls
{
   public class RieltaTypeConverter : System.Windows.Data.IValueConverter
    {
       


       public object Convert(object value, Type targetType, object parameter,
                             System.Globalization.CultureInfo culture)
       {
           // The unboxing cast throws for any other type, including null.
           var e = (RkLadoga.RIELTA_TYPE)value;
          return RkLadoga.RieltaTypeToString(e);
       }

       public object ConvertBack(object value, Type targetType, object parameter,
                                 System.Globalization.CultureInfo culture)
       {
          throw new NotSupportedException(); 
       }     

   
    }
}
