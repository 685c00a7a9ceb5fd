/*
 * Combines two output editors that share one parameter array. It forwards their change
 * notifications as its own Changed event, with itself as the sender.
 */
using System;
using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Markup;
using System.Windows;
using System.Resources;

namespace RubiconServerCtrls
{
	public partial class UsecaseAllOutputsCtrl : UserControl, IUsecaseCtrl
	{

		byte[] m_UCAddParam = null;
		public byte[] UCAddParam { get { return m_UCAddParam; } }

		public UsecaseAllOutputsCtrl(byte[] ucAddParams)
		{
			this.InitializeComponent();

			// A null array, or one shorter than 3, is replaced by four zero bytes. A 3-byte array
			// is kept as is.
			if (ucAddParams == null || ucAddParams.Length < 3) ucAddParams = new byte[4];

			m_UCAddParam = ucAddParams;

			// Both child editors get the same array instance that UCAddParam returns.
			UsecaseOutputsCtrl uoc = new UsecaseOutputsCtrl(m_UCAddParam);
			UsecaseUnivOutputsCtrl uouc = new UsecaseUnivOutputsCtrl(m_UCAddParam);

			uoc.Changed += new EventHandler(ctrl_Changed);
			uouc.Changed += new EventHandler(ctrl_Changed);

			ctnCtrl1.Content = uoc;
			ctnCtrl2.Content = uouc;
		}

		void ctrl_Changed(object sender, EventArgs e)
		{
			if (this.Changed != null) this.Changed(this, EventArgs.Empty);
		}

		public event EventHandler Changed;
	}
}
