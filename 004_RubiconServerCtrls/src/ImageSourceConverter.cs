/*
 * Turns a bool into a bitmap loaded by pack URI from the RubiconServerCtrls assembly's Images
 * folder: true gives ok.png and false gives non.png. Any other value, including null, yields null,
 * so the target shows no image.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Globalization;

namespace RubiconServerCtrls
{
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                BitmapImage image = new BitmapImage();
                // UriSource must be set between BeginInit and EndInit; the image is created from
                // it when EndInit runs.
                image.BeginInit();
                if ((bool)value)
                {
                    image.UriSource = new Uri("pack://application:,,,/RubiconServerCtrls;component/Images/ok.png", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    image.UriSource = new Uri("pack://application:,,,/RubiconServerCtrls;component/Images/non.png", UriKind.RelativeOrAbsolute);
                }
                image.EndInit();
                return image;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


}
