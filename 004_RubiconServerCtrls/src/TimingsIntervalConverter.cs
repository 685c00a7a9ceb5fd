/*
 * One-way converter from an RkLadoga.Timings.TIMING_INTERVAL to the string TimingIntervalToString
 * returns; converting back throws.
 */
using RubiconSrv.Data;
using System;
using System.Windows.Data;


namespace RubiconServerCtrls
{
   public class TimingsIntervalConverter : System.Windows.Data.IValueConverter
    {

      

       public object Convert(object value, Type targetType, object parameter,
                             System.Globalization.CultureInfo culture)
       {
           // A value of any other type, or null, makes this cast throw.
           var e = (RkLadoga.Timings.TIMING_INTERVAL)value;
          return RkLadoga.Timings.TimingIntervalToString(e);
       }

       public object ConvertBack(object value, Type targetType, object parameter,
                                 System.Globalization.CultureInfo culture)
       {
          throw new NotSupportedException(); 
       }     

  
    }
}
