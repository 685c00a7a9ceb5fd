/*
 * Configures a KA2 device by combining a hardware settings control and an AI settings control. It
 * passes the KA2 object to the first and its AISettings to the second. Changed and BadData events
 * from both children are raised again as this control's own events. Back, Apply and UnInit are
 * passed on to both, hardware first.
 */
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Markup;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для KA2Ctrl.xaml
  /// </summary>
  public partial class KA2Ctrl : UserControl, IServerCtrl
  {
    public KA2Ctrl()
    {
      InitializeComponent();
      hardwareCtrl.Changed += Ctrl_Changed;
      aiSettingsCtrl.Changed += Ctrl_Changed;
      hardwareCtrl.BadData += Ctrl_BadData;
      aiSettingsCtrl.BadData += Ctrl_BadData;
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
      KA2 ka2 = obj as KA2;
      hardwareCtrl.Init(ka2, isCreateNew);
      aiSettingsCtrl.Init(ka2.AISettings, isCreateNew);
    }
    
    public void Back()
    {
      hardwareCtrl.Back();
      aiSettingsCtrl.Back();
    }

    public void Apply()
    {
      hardwareCtrl.Apply();
      aiSettingsCtrl.Apply();
    }

    public void UnInit()
    {
      hardwareCtrl.UnInit();
      aiSettingsCtrl.UnInit();
    }

    public event OnChanged Changed;

    public event OnChanged BadData;
  }
}
