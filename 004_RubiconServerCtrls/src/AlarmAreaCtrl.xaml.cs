using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Параметры области: название, задержки, пожарный режим, флаги
    /// </summary>
    public partial class AlarmAreaCtrl : UserControl, IServerCtrl
    {
        Area _old;
        Area _temp;

        public AlarmAreaCtrl()
        {
            InitializeComponent();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as Area;
            Reset();
        }

        private void Reset()
        {
            _temp = new Area(_old.Version, (byte[])_old.Data.Clone()) { NameEditable = _old.NameEditable, EnableNumbers = _old.EnableNumbers };
            tbNumber.Text = (_old.AreaID & 0xFFF).ToString();
            cbDisabled.Visibility = _old.WithoutSnid ? Visibility.Visible : Visibility.Collapsed;
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // задержка тушения переносится по уходу фокуса (при переносе на каждый символ первая же цифра заменялась бы на 30),
            // а Сохранить на панели инструментов и в меню фокус не забирает: недонесенное значение переносим здесь
            foreach (BindingExpressionBase edit in BindingOperations.GetSourceUpdatingBindings(this))
                edit.UpdateSource();
            ConfigObject.CopyArray(_temp.Data, _old.Data);
            _old.NameEditable = _temp.NameEditable;
        }

        public void UnInit()
        {
            DataContext = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }

        private void UserControl_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }
}
