using System.Windows;
using System.Windows.Controls;

namespace RubiconServerCtrls
{
	public partial class ISM22Settings : UserControl
	{
		public ISM22Settings()
		{
			InitializeComponent();
		}
	}
}
