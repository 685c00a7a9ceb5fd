/*
 * Base class for device editors that embed a HardwareCtrl for the common device fields. Subclasses
 * call InitHardwareCtrl from their constructor, and it forwards the embedded control's Changed and
 * BadData to this control. Init initialises the embedded control on the same object and then
 * builds the copy through NewHardware. Apply copies this editor's bytes first and then lets the
 * embedded control set its fields on top. Back resets both controls.
 */
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Основа редактора устройства со встроенным HardwareCtrl (общие поля устройства):
    /// правка копии _temp (DataContext), Apply переносит её в объект, Back восстанавливает
    /// </summary>
    public abstract class HardwareEditorCtrl : UserControl, IServerCtrl
    {
        protected Hardware _old;
        protected Hardware _temp;
        private HardwareCtrl m_HardwareCtrl;

        /// <summary>
        /// Новое устройство того же типа на линии line (копия для правки)
        /// </summary>
        protected abstract Hardware NewHardware(int line);

        /// <summary>
        /// Must be called before Init, because Init, Back, Apply and UnInit all use m_HardwareCtrl.
        /// </summary>
        protected void InitHardwareCtrl(HardwareCtrl hardwareCtrl)
        {
            m_HardwareCtrl = hardwareCtrl;
            // Handlers subscribed to this editor therefore also hear about edits to the common
            // fields.
            hardwareCtrl.Changed += () => { if (Changed != null) Changed(); };
            hardwareCtrl.BadData += () => { if (BadData != null) BadData(); };
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as Hardware;
            m_HardwareCtrl.Init(_old, isCreateNew);
            Reset();
        }

        protected virtual void Reset()
        {
            // The copy is created through NewHardware so that it has the subclass's concrete type.
            // It is then filled with the source bytes and bound for editing.
            _temp = NewHardware(_old.Line);
            ConfigObject.CopyArray(_old.Data, _temp.Data);
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
            m_HardwareCtrl.Back();
        }

        public virtual void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
            m_HardwareCtrl.Apply();
        }

        public void UnInit()
        {
            m_HardwareCtrl.UnInit();
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        protected void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null) Changed();
        }

        protected void UserControl_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }
}
