/*
 * Modal list of scripts with check marks. ShowDialog shows the caller's CheckNameElement list and
 * returns true only when OK sets DialogResult.
 */
using System.Collections.Generic;
using System.Windows;

namespace RubiconServerCtrls
{
	public partial class ScriptSelectWindow: Window
	{
		public ScriptSelectWindow()
		{
			InitializeComponent();
		}

		public bool ShowDialog(List<CheckNameElement> scripts)
		{
			listScripts.ItemsSource = scripts;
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
	}
}
