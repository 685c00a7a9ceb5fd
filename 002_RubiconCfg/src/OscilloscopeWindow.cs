using RubiconOscilloscopeCtrl;
using RubiconSrv.Data;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace RubiconCfg
{
  /// <summary>
  /// Окно для записи и просмотра осциллограмм ПИП
  /// </summary>
  public class OscilloscopeWindow : Window, IComponentConnector
  {
    public RubiconConfig rubiconConfig;
    internal Grid OscilGrid;
    internal OscilloscopeControl oControl;
    private bool _contentLoaded;

    public OscilloscopeWindow()
    {
      this.InitializeComponent();
    }

    public void InitOscilloscope(RubiconConfig rubiconConfig, WireSettings wire1, WireSettings wire2, List<KA2> ka2s)
    {
      this.rubiconConfig = rubiconConfig;
      this.oControl.InitOscilloscopeView(rubiconConfig, wire1, wire2, ka2s);
    }

    private void oControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      this.oControl.StopOnClose();
    }

    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [DebuggerNonUserCode]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent(this, new Uri("/RubiconCfg;component/oscilloscopewindow.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          ((Window) target).Closing += new CancelEventHandler(this.Window_Closing);
          break;
        case 2:
          this.OscilGrid = (Grid) target;
          break;
        case 3:
          this.oControl = (OscilloscopeControl) target;
          ((FrameworkElement) this.oControl).Loaded += new RoutedEventHandler(this.oControl_Loaded);
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
