/*
 * Tooltip content whose text is set in code: SetText replaces every inline of the main paragraph
 * with one run of the given text.
 */
using System.Windows.Controls;
using System.Windows.Documents;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для HelpToolTip.xaml
  /// </summary>
  public partial class HelpToolTip : UserControl
  {
    public HelpToolTip()
    {
      InitializeComponent();
    }
    public void SetText(string text)
    {
      paragraphMain.Inlines.Clear();
      paragraphMain.Inlines.Add(new Run(text));
    }
  }
}
