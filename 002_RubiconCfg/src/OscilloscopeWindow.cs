/*
 * Hosts an oscilloscope control for recording and viewing sensor waveforms. InitOscilloscope keeps
 * the configuration and hands it, with two wire settings and the KA2 list, to the control. Closing
 * the window stops the control.
 */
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
  public partial class OscilloscopeWindow : Window
  {
    public RubiconConfig rubiconConfig;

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
      // Runs in Closing, so the control is stopped while the window still exists.
      this.oControl.StopOnClose();
    }
  }
}
