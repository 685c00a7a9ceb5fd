using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// ТИ (телефонный интерфейс): телефоны, номер объекта, режим набора, фильтр событий, уровень доступа
    /// </summary>
    public partial class TICtrl : UserControl, IServerCtrl
    {
        private TI _old;
        private TI _temp;

        public TICtrl()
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
                var list = value.OrderBy(x => x.Name).ToList();
                if (list.Where(x => x.ID == 0).Count() == 0)
                    list.Insert(0, new NameElement() { ID = 0, Name = "Не применять" });
                (Resources["nameElementConverter"] as NameElementConverter).List = list;
                cbAccessLevels.ItemsSource = list;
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
            _old = obj as TI;
            hardwareCtrl.Init(_old, isCreateNew);
            Reset();
        }

        private void Reset()
        {
            _temp = new TI(_old.Line);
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

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null) Changed();
        }

        private void UserControl_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }
}
