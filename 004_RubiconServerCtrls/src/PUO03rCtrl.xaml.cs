/*
 * Edits a PUO03r device through a working copy. Init stores the original, hands it to the hardware
 * control and builds the copy that becomes the DataContext. Bound edits and the hardware control's
 * events raise Changed. Back rebuilds the copy from the original, and Apply copies its data back.
 * Init must run before Back or Apply, since both use the stored original.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using System.Collections.Generic;

namespace RubiconServerCtrls
{
  /// <summary>
  /// Логика взаимодействия для PUO03rCtrl.xaml
  /// </summary>
  public partial class PUO03rCtrl : UserControl, IServerCtrl
  {
    private PUO03r _old;
    private PUO03r _temp;

    public PUO03rCtrl()
    {
      InitializeComponent();
      hardwareCtrl.Changed += Ctrl_Changed;
      hardwareCtrl.BadData += Ctrl_BadData;
    }

    public List<NameElement> AccessLevels
    {
      internal get { return (Resources["nameElementConverter"] as NameElementConverter).List; }
      set
      {
        // Sorts by name and puts an ID 0 entry on top when none exists, then shares one list with
        // the converter and the combo box. Example: [{2,B},{1,A}] becomes
        // [{0,placeholder},{1,A},{2,B}].
        var list = value.OrderBy(x => x.Name).ToList();
        if(list.Where(x => x.ID == 0).Count() == 0)
          list.Insert(0, new NameElement() { ID = 0, Name = "Не применять" });
        (Resources["nameElementConverter"] as NameElementConverter).List = list;
        cbAccessLevels.ItemsSource = list;
      }
    }

    public List<NameElement> Users
    {
      internal get { return (Resources["nameElementConverter2"] as NameElementConverter).List; }
      set
      {
        var list = value.OrderBy(x => x.Name).ToList();
        if(list.Where(x => x.ID == 0).Count() == 0)
          list.Insert(0, new NameElement() { ID = 0, Name = "Не применять" });
        (Resources["nameElementConverter2"] as NameElementConverter).List = list;
        cbAutoUser.ItemsSource = list;
      }
    }

    private void Ctrl_BadData()
    {
      if (BadData != null) BadData();
    }

    private void Ctrl_Changed()
    {
      if (Changed != null) Changed();
    }

    public void Init(ConfigObject obj, bool isCreateNew)
    {
      _old = obj as PUO03r;
      hardwareCtrl.Init(_old, isCreateNew);
      Reset();
    }

    private void Reset()
    {
      // A new object on the same line gets _old's data through CopyArray, and only this object is
      // bound, so the form edits it instead of the original.
      _temp = new PUO03r(_old.Line);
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

    private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
    {
      if (Changed != null) Changed();
    }
    
  }
}
