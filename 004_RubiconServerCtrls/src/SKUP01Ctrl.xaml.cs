/*
 * Edits a SKUP object through a working copy: Init stores the original and binds a copy of its
 * Data, Apply writes the copy back, and Back restores it. hardwareCtrl receives each of these
 * calls, and its Changed and BadData events are raised again to the owner.
 */
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
	/// <summary>
	/// Логика взаимодействия для SKUP01Ctrl.xaml
	/// </summary>
	public partial class SKUP01Ctrl : UserControl, IServerCtrl
	{
		private SKUP _old;
		private SKUP _temp;
		
		public SKUP01Ctrl()
		{
			InitializeComponent();

			hardwareCtrl.Changed += this.Ctrl_Changed;
			hardwareCtrl.BadData += this.Ctrl_BadData;
		}

		private void Ctrl_BadData()
		{
			if (BadData != null)
				BadData();
		}

		private void Ctrl_Changed()
		{
			if (Changed != null)
				Changed();
		}

		#region ServerCtrl members
		public void Init(ConfigObject obj, bool isCreateNew)
		{
			_old = obj as SKUP;
			hardwareCtrl.Init(_old, isCreateNew);
			Reset();
		}

		private void Reset()
		{
			_temp = new SKUP(_old.Line);
			ConfigObject.CopyArray(_old.Data, _temp.Data);
			DataContext = _temp;
		}

		public void Back()
		{
			// Here hardwareCtrl is reverted before the working copy is rebuilt.
			hardwareCtrl.Back();
			Reset();
		}

		public void Apply()
		{
			// Overwrites the original's Data in place with the edited values.
			ConfigObject.CopyArray(_temp.Data, _old.Data);
			hardwareCtrl.Apply();
		}

		public void UnInit()
		{
			hardwareCtrl.UnInit();
		}

		public event OnChanged Changed;
		public event OnChanged BadData;
		#endregion

		private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			if (Changed != null)
				Changed();
		}
	}
}
