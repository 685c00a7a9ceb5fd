/*
 * About dialog. The window is its own data context, so its XAML shows the program name and
 * description taken from RubiconLink. Clicked hyperlinks open through the shell, and the button
 * closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RubiconSrv.Data;
using RubiconSrv.Links;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace RubiconCfg
{
    /// <summary>
    /// Логика взаимодействия для AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {

        public string ProgramName
        {
            get
            {
                return RubiconLink.ProgramName;
            }
        }


        public string ProgramDescription
        {
            get
            {
                return RubiconLink.ProgramDescription;
            }
        }

        public AboutBox()
        {
            InitializeComponent();

            // Makes ProgramName and ProgramDescription the binding source for the window's XAML.
            this.DataContext = this;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog; on a window opened with
            // Show it throws.
            this.DialogResult = true;
        }



        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = (Hyperlink)sender;
            string navigateUri = hl.NavigateUri.ToString();
            // UseShellExecute lets the system open the URI with its default handler. Marking the
            // event handled stops it from routing further.
            Process.Start(new ProcessStartInfo(navigateUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
