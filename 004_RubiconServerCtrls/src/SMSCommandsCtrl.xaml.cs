/*
 * Edits a device's list of SMS commands on a clone of SMSCommands. Reset clones the bytes and
 * rebuilds the text list; Add, Edit and Remove change _temp.Commands, then refresh the list and
 * raise Changed. Apply has _temp write its commands into Data, clones those bytes into the
 * original and has it parse them again. Init hands the lookup lists to SMSCommandWindow, so they
 * must be set before Init.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// SMS-команды прибора: ключевое слово, область, ТС и действие; каждая команда правится в SMSCommandWindow
    /// </summary>
    public partial class SMSCommandsCtrl : UserControl, IServerCtrl
    {
        SMSCommands _old;
        SMSCommands _temp;
        bool _IsInit;

        public SMSCommandsCtrl()
        {
            InitializeComponent();
        }

        public List<NameElement> AreaList { get; set; }
        public List<TCOElement> TCOList { get; set; }
        public List<Hardware> HardwareList { get; set; }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as SMSCommands;
            // These are static properties, so every SMSCommandWindow opened afterwards shares
            // these lists.
            SMSCommandWindow.AreaList = AreaList;
            SMSCommandWindow.TCOList = TCOList;
            SMSCommandWindow.HardwareList = HardwareList;
            Reset();
        }

        private void Reset()
        {
            _IsInit = true;
            _temp = new SMSCommands((byte[])_old.Data.Clone());
            // Bit 0 of Defaults_sms drives the checkbox; this runs under _IsInit, so
            // cbDefaults_Checked ignores the write.
            cbDefaults.IsChecked = ConfigObject.GetBit(_temp.Defaults_sms, 0);
            RefreshList();
            _IsInit = false;
        }

        private void RefreshList()
        {
            // The list box holds only text, one line per command in the same order, so
            // SelectedIndex is also the index in _temp.Commands.
            lbCommands.ItemsSource = _temp.Commands.Select(x => Describe(x)).ToList();
        }

        /// <summary>
        /// Строка команды: ключевое слово, область, ТС, действие
        /// </summary>
        private string Describe(SMSCommands.Command cmd)
        {
            // Without AreaList, or without a match, the area is shown as hex.
            NameElement area = AreaList == null ? null : AreaList.FirstOrDefault(x => x.ID == cmd.Area.ID);
            string tc = "Вся область";
            // A TC ID of 0 means the whole area. Otherwise the TC name is looked up only when a
            // device with that file ID exists, and unknown TCs show as hex, e.g. ID 26 gives "ТС
            // 0x1a".
            if (cmd.TC.ID != 0 && TCOList != null && HardwareList != null)
            {
                Hardware h = HardwareList.FirstOrDefault(x => x.FileID == cmd.TC.ND);
                TCOElement t = h == null ? null : TCOList.FirstOrDefault(x => x.TCO.ID == cmd.TC.ID && x.AreaID == cmd.Area.ID);
                tc = t != null ? t.TCO.ToString() : "ТС 0x" + cmd.TC.ID.ToString("x");
            }
            return string.Format("{0} - {1} - {2} - {3}", cmd.Pattern, area != null ? area.Name : "область 0x" + cmd.Area.ID.ToString("x"), tc, RubiconLink.ConvertEventCodeToString(cmd.EvCode));
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // SaveData must run before the clone so the edited command list is in Data; LoadData
            // then rebuilds the original's commands from the copied bytes.
            _temp.SaveData();
            _old.Data = (byte[])_temp.Data.Clone();
            _old.LoadData();
        }

        public void UnInit()
        {
            lbCommands.ItemsSource = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void OnChangedList()
        {
            RefreshList();
            if (Changed != null)
                Changed();
        }

        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            SMSCommands.Command cmd = new SMSCommands.Command();
            if (new SMSCommandWindow().ShowCommand(cmd))
            {
                _temp.Commands.Add(cmd);
                OnChangedList();
            }
        }

        private void bEdit_Click(object sender, RoutedEventArgs e)
        {
            if (lbCommands.SelectedIndex < 0)
                return;
            SMSCommands.Command cmd = _temp.Commands[lbCommands.SelectedIndex];
            // The dialog edits a byte copy, so a cancelled dialog leaves the stored command
            // unchanged.
            SMSCommands.Command copy = new SMSCommands.Command((byte[])cmd.Data.Clone());
            if (new SMSCommandWindow().ShowCommand(copy))
            {
                // The bytes are copied into the existing command object, which keeps its place in
                // the list.
                ConfigObject.CopyArray(copy.Data, cmd.Data);
                OnChangedList();
            }
        }

        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lbCommands.SelectedIndex < 0)
                return;
            // The selected index maps directly to the command, because RefreshList keeps both in
            // the same order.
            _temp.Commands.RemoveAt(lbCommands.SelectedIndex);
            OnChangedList();
        }

        private void cbDefaults_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsInit)
                return;
            _temp.Defaults_sms = ConfigObject.SetBit(_temp.Defaults_sms, 0, cbDefaults.IsChecked == true);
            if (Changed != null)
                Changed();
        }
    }
}
