using System.Windows;

namespace RubiconCfg
{
	/// <summary>
	/// Логика взаимодействия для App.xaml
	/// </summary>
	public partial class App : Application
	{
	}
}
