using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows;
using System.Windows.Markup;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для ISM5Settings.xaml
  /// </summary>
  public partial class ICM5Settings : UserControl
  {
    public ICM5Settings()
    {
      InitializeComponent();
      cbWire1.ItemsSource = WireSettings.PresetsWithoutOffWithIButton;
      cbWire2.ItemsSource = WireSettings.PresetsWithUser;
    }

    private void unchChecked(object sender, RoutedEventArgs e)
    {
      if ((sender as CheckBox) == mode24_0)
      {
        if (mode12_v.IsChecked == false)
          mode24_1.IsChecked = true;
      }
      else if ((sender as CheckBox) == mode12_v)
      {
        if (mode24_0.IsChecked == false)
          mode24_1.IsChecked = true;
      }
      else if ((sender as CheckBox) == mode24_1)
      {
        if (mode24_0.IsChecked == false && mode12_v.IsChecked == false)
        {
          mode24_0.IsChecked = true;
          mode12_v.IsChecked = false;
        } 
      }
    }

    private void chChecked(object sender, RoutedEventArgs e)
    {
      if ((sender as CheckBox) == mode24_0)
      {
        mode12_v.IsChecked = mode24_1.IsChecked = false;
      }
      else if ((sender as CheckBox) == mode12_v)
      {
        mode24_0.IsChecked = mode24_1.IsChecked = false;
      }
      else if ((sender as CheckBox) == mode24_1)
      {
        if (mode24_1.IsChecked == true)
          mode24_0.IsChecked = mode12_v.IsChecked = false;
        else
        {
          mode24_0.IsChecked = true;
          mode12_v.IsChecked = false;
        }
      }
    }    
  }
}
