/*
 * Edits the fields that every device has, working on a copy that is bound as DataContext. The copy
 * is built from the source's bytes plus several properties set separately. Binding updates raise
 * Changed, and newly added validation errors raise BadData. Apply depends on IsEmbedded: an
 * embedded control writes back only its own fields, while a standalone one copies all the bytes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Общие параметры устройства (Hardware): серийный номер, название, отключение.
    /// Встраивается в редакторы устройств или используется как самостоятельный редактор.
    /// </summary>
    public partial class HardwareCtrl : UserControl, IServerCtrl
    {
        Hardware _old;
        Hardware _temp;

        /// <summary>
        /// Встроен в редактор устройства (остальные данные устройства применяет редактор-владелец)
        /// </summary>
        public bool IsEmbedded { get; private set; }

        public HardwareCtrl()
            : this(true)
        {
        }

        /// <param name="isEmbedded">false - самостоятельный редактор устройства без своего элемента управления</param>
        public HardwareCtrl(bool isEmbedded)
        {
            InitializeComponent();
            IsEmbedded = isEmbedded;
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as Hardware;
            Reset();
        }

        private void Reset()
        {
            // The constructor receives only the bytes and the handler ID, so Line, NameEditable,
            // Info and Rubicon are set on the copy separately.
            _temp = new Hardware((byte[])_old.Data.Clone(), _old.HandlerID);
            _temp.Line = _old.Line;
            _temp.NameEditable = _old.NameEditable;
            _temp.Info = _old.Info;
            _temp.Rubicon = _old.Rubicon;

            tbType.Text = RubiconLink.ConvertHartdwareTypeToString(_temp.ID.HardwareType);
            // The disabled check box is shown only for devices flagged WithoutSnid.
            cbDisabled.Visibility = _temp.WithoutSnid ? Visibility.Visible : Visibility.Collapsed;
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // When embedded, HardwareEditorCtrl.Apply copies the owner's bytes into _old before
            // calling this method. Copying this control's whole array here would overwrite those
            // edits, so only the serial number and the disabled flag are set.
            if (IsEmbedded)
            {
                _old.SerialNumber = _temp.SerialNumber;
                _old.Disabled = _temp.Disabled;
            }
            else
                ConfigObject.CopyArray(_temp.Data, _old.Data);
            // NameEditable is written back in both cases, because Reset also copies it separately
            // from the bytes.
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

        private void UserControl_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }
}
