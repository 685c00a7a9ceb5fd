using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Markup;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для IRSSettings.xaml
  /// </summary>
  public partial class IRSSettings : UserControl
  {
    public IRSSettings()
    {
      InitializeComponent();
    }
  }
}
