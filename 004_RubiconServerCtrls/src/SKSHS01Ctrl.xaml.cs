/*
 * Edits an SKSHS01 device through a working copy bound as DataContext. Init keeps the original and
 * resets the copy from it, and Back drops edits by resetting again. Apply copies the copy's data
 * back before applying the hardware control. Four wire combo boxes choose from the same WIRETYPEs
 * list, and bound edits or hardware events raise Changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для SKSHS01Ctrl.xaml
  /// </summary>
  public partial class SKSHS01Ctrl : UserControl, IServerCtrl
  {
    private SKSHS01 _old;
    private SKSHS01 _temp;

    public SKSHS01Ctrl()
    {
      InitializeComponent();
      hardwareCtrl.Changed += Ctrl_Changed;
      hardwareCtrl.BadData += Ctrl_BadData;
      cbWire1.ItemsSource = SKSHS01.WIRETYPEs;
      cbWire2.ItemsSource = SKSHS01.WIRETYPEs;
      cbWire3.ItemsSource = SKSHS01.WIRETYPEs;
      cbWire4.ItemsSource = SKSHS01.WIRETYPEs;
    }

    private void Ctrl_BadData()
    {
      if(BadData!=null) BadData();
    }

    private void Ctrl_Changed()
    {
      if(Changed!=null) Changed();
    }

    public void Init(ConfigObject obj, bool isCreateNew)
    {
      _old = obj as SKSHS01;
      hardwareCtrl.Init(_old, isCreateNew);
      Reset();
    }

    private void Reset()
    {
      _temp = new SKSHS01(_old.Line);
      ConfigObject.CopyArray(_old.Data, _temp.Data);
      DataContext = _temp;
    }

    public void Back()
    {
      hardwareCtrl.Back();
      Reset();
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
    /// Runs when a binding writes a value back into the copy, so every edit in the form is reported
    /// as Changed.
    /// </summary>
    private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
    {
      if(Changed!=null) Changed();
    }
    
  }
}
