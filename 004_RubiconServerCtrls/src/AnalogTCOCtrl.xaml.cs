/*
 * Edits one technical means, or an area or script link, on a data copy, and hosts a
 * usecase-specific editor for its extra parameters. Reset rebuilds the copy, the display fields
 * and the editor from the original. Choosing a new usecase swaps in a fresh editor loaded with
 * that usecase's default parameters. Apply copies the data, the name and the editor's parameters
 * back to the original.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Техническое средство области (а также ссылка на область и ссылка на скрипт): название, назначение
    /// и дополнительные параметры назначения в редакторе IUsecaseCtrl
    /// </summary>
    public partial class AnalogTCOCtrl : UserControl, IServerCtrl
    {
        TCO _old;
        TCO _temp;
        IUsecaseCtrl m_UsecaseCtrl;
        /// <summary>
        /// True while Reset fills the controls, so changes made by the code are not reported as
        /// user edits.
        /// </summary>
        bool _IsInit;

        public AnalogTCOCtrl()
        {
            InitializeComponent();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as TCO;
            Reset();
        }

        private void Reset()
        {
            _IsInit = true;
            _temp = new TCO(_old.Version, (byte[])_old.Data.Clone());
            tbNumber.Text = _old.Number.ToString();
            tbDescription.Text = _old.GetFirstName() + (string.IsNullOrEmpty(_old.LastName) ? "" : " / " + _old.LastName);
            // Items without a serial-number ID keep their name in NameEditable and the rest in
            // m_PcName; Apply writes back to the same field.
            tbName.Text = _old.WithoutSnid ? _old.NameEditable : _old.m_PcName;
            cbUsecase.ItemsSource = _old.AllowUseCases.Select(x => new NameElement { ID = (ulong)x, Name = RubiconLink.ConvertUseCaseToString(x), Content = x }).ToList();
            dpUsecase.Visibility = _old is AreaLink ? Visibility.Collapsed : Visibility.Visible;
            cbDisabled.Visibility = _old.WithoutSnid && !(_old is AreaLink) ? Visibility.Visible : Visibility.Collapsed;
            DataContext = _temp;
            // Script links take their parameters from their own AdditionParams, which Apply also
            // writes back to.
            CreateUsecaseCtrl(_old is ScriptLink ? (_old as ScriptLink).AdditionParams : _old.AdditionParams);
            _IsInit = false;
        }

        /// <summary>
        /// Редактор дополнительных параметров для текущего назначения ТС
        /// </summary>
        private void CreateUsecaseCtrl(byte[] addParams)
        {
            // Area links get no editor and script links always get the universal outputs editor. A
            // usecase not listed in the switch leaves the editor null.
            m_UsecaseCtrl = null;
            if (_old is ScriptLink)
                m_UsecaseCtrl = new UsecaseUnivOutputsCtrl(addParams);
            else if (!(_old is AreaLink))
            {
                switch (_temp.Usecase)
                {
                    case Usecase.ID_USECASE_IN_CANCEL:
                        m_UsecaseCtrl = new UsecaseCancelCtrl(addParams);
                        break;
                    case Usecase.ID_USECASE_IN_RESET:
                        m_UsecaseCtrl = new UsecaseResetCtrl(addParams);
                        break;
                    case Usecase.ID_USECASE_INDICATOR_STATUS:
                        m_UsecaseCtrl = new UsecaseIndicatorCtrl(addParams);
                        break;
                    case Usecase.ID_USECASE_IN_TECHNO:
                        m_UsecaseCtrl = new UsecaseTechButtonCtrl(addParams);
                        break;
                    case Usecase.ID_USECASE_OUTPUT:
                    case Usecase.ID_USECASE_OUTPUT_V4:
                        m_UsecaseCtrl = new UsecaseAllOutputsCtrl(addParams);
                        break;
                    case Usecase.ID_USECASE_COMMON_OUT_BREAKS:
                    case Usecase.ID_USECASE_FIRE_OUT_ATTENTION:
                    case Usecase.ID_USECASE_FIRE_OUT_FIRE:
                    case Usecase.ID_USECASE_ALARM_OUT_ALARM:
                    case Usecase.ID_USECASE_OUT_EXTINGUISHING:
                    case Usecase.ID_USECASE_OUT_EVACUATION:
                    case Usecase.ID_USECASE_OUT_MUTE:
                        m_UsecaseCtrl = new UsecaseOutputsCtrl(addParams);
                        break;
                }
            }
            // Edits in the editor are reported as changes of this control.
            if (m_UsecaseCtrl != null)
                m_UsecaseCtrl.Changed += new EventHandler(UsecaseCtrl_Changed);
            ctnUsecase.Content = m_UsecaseCtrl;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
            if (_old.WithoutSnid)
                _old.NameEditable = tbName.Text;
            else
                _old.m_PcName = tbName.Text;
            // With no editor, only the copied data and the name are written back.
            if (m_UsecaseCtrl == null)
                return;
            if (_old is ScriptLink)
                (_old as ScriptLink).AdditionParams = m_UsecaseCtrl.UCAddParam;
            else
                _old.AdditionParams = m_UsecaseCtrl.UCAddParam;
        }

        public void UnInit()
        {
            DataContext = null;
            ctnUsecase.Content = null;
            m_UsecaseCtrl = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        void UsecaseCtrl_Changed(object sender, EventArgs e)
        {
            // Null event args mean the editor is not rebuilt; only Changed is raised.
            UserControl_SourceUpdated(this, null);
        }

        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged also fires while Reset fills the name, and the flag keeps that from
            // counting as an edit.
            if (!_IsInit)
                UserControl_SourceUpdated(this, null);
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // новое назначение - параметры по умолчанию для него
            if (e != null && e.TargetObject == cbUsecase && !_IsInit)
            {
                // For example, switching to an output usecase creates an outputs editor loaded
                // with that usecase's defaults and drops the old parameters. For a usecase without
                // an editor, the defaults are stored directly on the copy.
                CreateUsecaseCtrl(TCOManager.GetUsecaseParams(_temp.Usecase));
                if (m_UsecaseCtrl == null)
                    _temp.AdditionParams = TCOManager.GetUsecaseParams(_temp.Usecase);
            }
            if (Changed != null)
                Changed();
        }
    }
}
