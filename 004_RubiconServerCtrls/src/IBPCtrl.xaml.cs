/*
 * Edits an IBP object through a working copy: Init keeps the original in _old, Reset binds a copy
 * of its Data as DataContext, Apply writes the copy back, and Back drops the edits. Each of these
 * calls is also passed on to hardwareCtrl, whose Changed and BadData events are raised again by
 * this control.
 */
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
	/// <summary>
	/// Логика взаимодействия для IBPCtrl.xaml
	/// </summary>
	public partial class IBPCtrl : UserControl, IServerCtrl
	{
		private IBP _old;
		private IBP _temp;

		public IBPCtrl()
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

		public void Init(ConfigObject obj, bool isCreateNew)
		{
			_old = obj as IBP;
			hardwareCtrl.Init(_old, isCreateNew);
			Reset();
		}

		private void Reset()
		{
			// Init must run first, because _old is read here; the fresh copy keeps the edits apart
			// from the original until Apply.
			_temp = new IBP(_old.Line);
			ConfigObject.CopyArray(_old.Data, _temp.Data);
			DataContext = _temp;
		}

		public void Back()
		{
			Reset();
			hardwareCtrl.Back();
		}

		public void Apply()
		{
			ConfigObject.CopyArray(_temp.Data, _old.Data);
			hardwareCtrl.Apply();
		}

		public void UnInit()
		{
			hardwareCtrl.UnInit();
		}
		 
		public event OnChanged Changed;
		public event OnChanged BadData;

		/// <summary>
		/// Runs when a binding in the view writes into _temp, and reports it as Changed.
		/// </summary>
		private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			if (Changed != null)
				Changed();
		}
	}
}
