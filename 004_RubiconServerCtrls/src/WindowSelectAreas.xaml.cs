/*
 * Lets the user pick areas in a dialog. The combo lists a current-device entry with ID 0 followed
 * by the keys of ppkAreas. The list box shows the areas of the device that is selected, or the
 * areas passed for the current device.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RubiconServerCtrls
{
	/// <summary>
	/// Логика взаимодействия для WindowSelectAreas.xaml
	/// </summary>
	public partial class WindowSelectAreas : Window
	{
		private List<CheckNameElement> m_Areas;
		private Dictionary<NameElement, List<CheckNameElement>> m_PpkAreas;

		public WindowSelectAreas()
		{
			InitializeComponent();
		}

		public bool ShowDialog(List<CheckNameElement> areas, Dictionary<NameElement, List<CheckNameElement>> ppkAreas)
		{
			m_Areas = areas;
			m_PpkAreas = ppkAreas;

			List<NameElement> reg = new List<NameElement>();
			reg.Add(new NameElement() { ID = 0, Name = "Текущий прибор" });
			if (ppkAreas != null)
				reg.AddRange(ppkAreas.Keys);
			comboPPK.ItemsSource = reg;
			// Selecting index 0 lets comboPPK_SelectionChanged show m_Areas first.
			comboPPK.SelectedIndex = 0;

			// Blocks until OK or Cancel sets DialogResult; closing the window any other way
			// returns false.
			return ShowDialog().Value;
		}

		private void bOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void bCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void comboPPK_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			NameElement ppk = (sender as ComboBox).SelectedItem as NameElement;
			// The ID-0 entry is not a key, so it falls through to m_Areas, as does any device when
			// ppkAreas is null.
			if (m_PpkAreas != null && m_PpkAreas.ContainsKey(ppk))
				lbAreas.ItemsSource = m_PpkAreas[ppk];
			else
				lbAreas.ItemsSource = m_Areas;
		}
	}
}
