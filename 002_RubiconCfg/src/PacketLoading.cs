/*
 * A window whose OK button hides it rather than closing it, so the same instance can be shown
 * again; mText is a plain text property.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RubiconCfg
{
  public partial class PacketLoading : Window
  {

    public PacketLoading()
    {
      this.InitializeComponent();
    }

    public string mText { get; set; }

    private void okButton_Click(object sender, RoutedEventArgs e)
    {
      this.Hide();
    }
  }
}
