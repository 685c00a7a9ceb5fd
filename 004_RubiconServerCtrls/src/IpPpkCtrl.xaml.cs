/*
 * Edits a remote panel that is polled over Ethernet, working on a copy of its bytes bound as
 * DataContext. The caller supplies the other panels' serial numbers, IP addresses and areas.
 * Choosing a serial fills in that panel's address and rebuilds the area list. Ticking an area
 * rewrites the copy's Ndids table, which holds the ticked IDs first and zeros after, up to
 * IPPPK_MAXIMIM_AREAS. Apply copies the bytes back, and Back rebuilds the copy and the area list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Удаленный ППК, опрашиваемый по Ethernet: серийный номер, адрес, порт, интервал опроса и области
    /// </summary>
    public partial class IpPpkCtrl : UserControl, IServerCtrl
    {
        private IpPpk _old;
        private IpPpk _temp;

        public IpPpkCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Серийные номера других ППК конфигурации
        /// </summary>
        public List<ushort> PpkSerials
        {
            // Has a setter only: the list goes straight to the serial combo box.
            set { cbSerial.ItemsSource = value; }
        }

        /// <summary>
        /// IP-адреса других ППК по серийному номеру
        /// </summary>
        public Dictionary<ushort, string> PpkIps { get; set; }

        /// <summary>
        /// Области других ППК по серийному номеру
        /// </summary>
        public Dictionary<ushort, List<NameElement>> PpkAreas { get; set; }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as IpPpk;
            Reset();
        }

        private void Reset()
        {
            _temp = new IpPpk((byte[])_old.Data.Clone());
            DataContext = _temp;
            RefreshAreas();
        }

        // области выбранного ППК, отмечены записанные в Ndids
        private void RefreshAreas()
        {
            List<NameElement> areas;
            // If the dictionary is missing or the serial is unknown, the known-area list is empty
            // and only the stored IDs are shown.
            if (PpkAreas == null || !PpkAreas.TryGetValue(_temp.Serial, out areas))
                areas = new List<NameElement>();
            // ID 0 marks an empty slot and is skipped.
            var ids = _temp.Ndids.Where(x => x.ID != 0).Select(x => x.ID).ToList();
            var list = areas.Select(x => new CheckNameElement() { ID = x.ID, Name = x.Name, IsChecked = ids.Contains((ushort)x.ID) }).ToList();
            // области, которых нет в конфигурации выбранного ППК
            list.AddRange(ids.Where(id => !areas.Any(x => x.ID == id)).Select(id => new CheckNameElement() { ID = id, Name = "Область " + id, IsChecked = true }));
            lbAreas.ItemsSource = list;
        }

        // отмеченные области в Ndids
        private void SaveAreas(CheckNameElement changed)
        {
            // ids follows list order, known areas first, so Ndids is packed in that order rather
            // than in the order the boxes were ticked.
            var ids = (lbAreas.ItemsSource as List<CheckNameElement>).Where(x => x.IsChecked).Select(x => (ushort)x.ID).ToList();
            if (ids.Count > IpPpk.IPPPK_MAXIMIM_AREAS)
            {
                // Over the limit, the tick just made is undone. IsChecked raises PropertyChanged,
                // so the box unticks, and Ndids keeps its previous contents.
                changed.IsChecked = false;
                MessageBox.Show(Window.GetWindow(this), "Можно выбрать не более " + IpPpk.IPPPK_MAXIMIM_AREAS + " областей", "Ошибка!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            for (int i = 0; i < _temp.Ndids.Length; i++)
            {
                // Every slot is rewritten with ND cleared. For example, four slots with 3 and 7
                // ticked become 3, 7, 0, 0, so unticked areas disappear.
                _temp.Ndids[i].ND = 0;
                _temp.Ndids[i].ID = i < ids.Count ? ids[i] : (ushort)0;
            }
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
            // SourceUpdated fires after the binding has written the new Serial into _temp, so both
            // lookups below use the new serial.
            if (e.TargetObject == cbSerial)
            {
                // адрес выбранного ППК из его настроек Ethernet
                string ip;
                if (PpkIps != null && PpkIps.TryGetValue(_temp.Serial, out ip))
                {
                    _temp.RemoteIp = IPAddress.Parse(ip);
                    // RemoteIp is set in code, so the text box binding is refreshed by hand to
                    // show the new address.
                    tbIp.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                }
                RefreshAreas();
            }
            else if ((e.TargetObject as FrameworkElement).DataContext is CheckNameElement)
                SaveAreas((e.TargetObject as FrameworkElement).DataContext as CheckNameElement);
            if (Changed != null) Changed();
        }

        private void UserControl_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }
}
