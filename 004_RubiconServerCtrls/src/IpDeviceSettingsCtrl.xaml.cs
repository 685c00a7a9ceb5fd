/*
 * Edits a device's Ethernet settings on a copy that is made from a clone of the source bytes and
 * bound as DataContext. The client work-mode list is built once in the constructor. Binding
 * updates raise Changed, and newly added validation errors raise BadData. Apply copies the bytes
 * back, and Back clones them again.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Настройки Ethernet прибора: адрес, маска, шлюз, WEB, сервер и клиент
    /// </summary>
    public partial class IpDeviceSettingsCtrl : UserControl, IServerCtrl
    {
        private IPDeviceSettings _old;
        private IPDeviceSettings _temp;

        public IpDeviceSettingsCtrl()
        {
            InitializeComponent();
            // Lists every WorkMode value. ID is the value's number, Content is the value itself,
            // and the shown name comes from ConvertWorkModeToString.
            cbClientMode.ItemsSource = (from mode in Enum.GetValues(typeof(IPDeviceSettings.IPDevice_Client.WorkMode)).Cast<IPDeviceSettings.IPDevice_Client.WorkMode>()
                                        select new NameElement() { ID = (ulong)mode, Name = IPDeviceSettings.IPDevice_Client.ConvertWorkModeToString(mode), Content = mode }).ToList();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as IPDeviceSettings;
            Reset();
        }

        private void Reset()
        {
            // Cloning the bytes keeps edits off _old until Apply.
            _temp = new IPDeviceSettings((byte[])_old.Data.Clone());
            DataContext = _temp;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            ConfigObject.CopyArray(_temp.Data, _old.Data);
        }

        public void UnInit()
        {
            DataContext = null;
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
