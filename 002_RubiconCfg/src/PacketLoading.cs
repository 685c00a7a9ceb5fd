using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RubiconCfg
{
  public class PacketLoading : Window, IComponentConnector
  {
    internal TextBox tbText;
    private bool _contentLoaded;

    public PacketLoading()
    {
      this.InitializeComponent();
    }

    public string mText { get; set; }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
      this.Hide();
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent(this, new Uri("/RubiconCfg;component/packetloading.xaml", UriKind.Relative));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      if (connectionId == 1)
        this.tbText = (TextBox) target;
      else
        this._contentLoaded = true;
    }
  }
}
