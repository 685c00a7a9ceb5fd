/*
 * Edits one device user on a working copy of UserDB that is bound as DataContext. Back rebuilds
 * the copy from the original, and Apply copies its bytes back. The iButton and Wiegand key boxes
 * are parsed by hand, iButton as hex and Wiegand as "series,number" or a plain number, and stored
 * into the copy. Radio buttons and reader combos choose CurrentReader, the reader a key is
 * expected from. OnReadCode moves read keys onto the UI thread and fills the key text, which goes
 * through the same parsing. TMList, WiegandList and CommonSettings should be set before Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Пользователь прибора: имя, уровень доступа и ключи; ключ можно считать выбранным считывателем прибора
    /// (события считывателя приходят в OnReadCode)
    /// </summary>
    public partial class UserDBCtrl : UserControl, IServerCtrl
    {
        UserDB _old;
        UserDB _temp;
        bool _IsInit;
        /// <summary>
        /// A SNID of (0, 0) means key input is off. UnInit and RefreshCurrentReader set it back to
        /// this value.
        /// </summary>
        ConfigObject.SNID m_CurrentReader = new ConfigObject.SNID(0, 0);

        public UserDBCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Уровни доступа (ID - номер уровня)
        /// </summary>
        public List<NameElement> AccessLevels
        {
            internal get { return (Resources["nameElementConverter"] as NameElementConverter).List; }
            set
            {
                (Resources["nameElementConverter"] as NameElementConverter).List = value;
                cbAccessLevel.ItemsSource = value;
            }
        }

        /// <summary>
        /// Общие настройки прибора: в них хранятся считыватели для ввода ключей
        /// </summary>
        public CommonSettings CommonSettings { get; set; }
        public List<ReaderElement> WiegandList { get; set; }
        public List<ReaderElement> TMList { get; set; }

        /// <summary>
        /// Изменён считыватель для ввода ключей в общих настройках
        /// </summary>
        public event OnChanged CommonSettingsChanged;

        /// <summary>
        /// Считыватель, с которого сейчас ожидается ключ (нулевой, если ввод выключен)
        /// </summary>
        public ConfigObject.SNID CurrentReader
        {
            get { return m_CurrentReader; }
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as UserDB;
            // _IsInit stops the selection handler from writing the readers back into
            // CommonSettings while the combos are being filled.
            _IsInit = true;
            cbTM.ItemsSource = ReaderElements.WithNone(TMList);
            cbWiegand.ItemsSource = ReaderElements.WithNone(WiegandList);
            if (CommonSettings != null)
            {
                // The reader combos start at the readers already stored in the common settings.
                cbTM.SelectedItem = ReaderElements.Find(cbTM.ItemsSource as List<ReaderElement>, CommonSettings.IButton_reader);
                cbWiegand.SelectedItem = ReaderElements.Find(cbWiegand.ItemsSource as List<ReaderElement>, CommonSettings.Wiegand_reader);
            }
            _IsInit = false;
            Reset();
        }

        private void Reset()
        {
            _IsInit = true;
            // Each Reset makes a new clone, so edits made since the last Apply are dropped.
            _temp = new UserDB((byte[])_old.Data.Clone());
            DataContext = _temp;
            // X12 pads to 12 hex digits, so 0x1A shows as 00000000001A. A zero key shows as an
            // empty box.
            tbIButton.Text = _temp.IButton == 0 ? "" : _temp.IButton.ToString("X12");
            tbWiegand.Text = WiegandToString(_temp.Wiegand);
            // _IsInit is still set while the key boxes are filled, so their TextChanged handler
            // does not write them back.
            tbReadState.Text = "";
            _IsInit = false;
        }

        static string WiegandToString(ulong code)
        {
            // The upper bits become the series and the low 16 bits the number: 0x30039 shows as
            // "3,57", and zero shows as an empty string.
            return code == 0 ? "" : string.Format("{0},{1}", code >> 16, code & 0xFFFF);
        }

        /// <summary>
        /// Ключ Wiegand: "серия,номер" или число
        /// </summary>
        static bool TryParseWiegand(string text, out ulong code)
        {
            code = 0;
            string[] parts = text.Split(',');
            ulong series;
            ushort number;
            if (parts.Length == 2 && ulong.TryParse(parts[0].Trim(), out series) && ushort.TryParse(parts[1].Trim(), out number))
            {
                // For "3,57" the result is 3 << 16 | 57 = 196665. A number above 65535 fails the
                // ushort parse, so the text is rejected.
                code = ((ulong)series << 16) | number;
                return true;
            }
            // Without a comma, empty text is accepted as code 0, and any other text must be a
            // plain decimal number. Text with two or more commas, such as "1,2,3", is rejected.
            return parts.Length == 1 && (text.Trim() == "" || ulong.TryParse(text.Trim(), out code));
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
            // Resetting the reader to zero stops key input while the control is not in use.
            m_CurrentReader = new ConfigObject.SNID(0, 0);
            DataContext = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        /// <summary>
        /// Код ключа, считанный прибором (вызывается из потока связи)
        /// </summary>
        public void OnReadCode(KD2.KD2_AP.READERINTERFACE ifc, ulong code, string error)
        {
            // BeginInvoke runs the update on the UI thread. Nothing happens before Init has made
            // the working copy.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_temp == null)
                    return;
                if (!string.IsNullOrEmpty(error))
                {
                    tbReadState.Text = error;
                    return;
                }
                if (ifc == KD2.KD2_AP.READERINTERFACE.TOUCHMEMORY)
                    tbIButton.Text = code.ToString("X12");
                else
                    tbWiegand.Text = WiegandToString(code);
                tbReadState.Text = "Ключ считан.";
            }));
        }

        private void tbKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_IsInit)
                return;
            ulong code = 0;
            string text = (sender as TextBox).Text.Trim();
            // The iButton box is read as hex, and empty text gives 0. The Wiegand box goes to
            // TryParseWiegand.
            bool ok = sender == tbIButton
                ? (text == "" || ulong.TryParse(text, NumberStyles.HexNumber, null, out code))
                : TryParseWiegand(text, out code);
            // Text that cannot be parsed raises BadData and leaves the working copy unchanged.
            if (!ok)
            {
                if (BadData != null)
                    BadData();
                return;
            }
            if (sender == tbIButton)
                _temp.IButton = code;
            else
                _temp.Wiegand = code;
            // The bound-source handler is reused here to raise Changed.
            UserControl_SourceUpdated(this, null);
        }

        private void RefreshCurrentReader()
        {
            // With neither radio button checked, no combo is used and the reader becomes zero.
            ComboBox cb = rbTM.IsChecked == true ? cbTM : (rbWiegand.IsChecked == true ? cbWiegand : null);
            ReaderElement reader = cb == null ? null : cb.SelectedItem as ReaderElement;
            m_CurrentReader = reader != null ? reader.Snid : new ConfigObject.SNID(0, 0);
            // The prompt to present a key shows only while a reader with a non-zero serial number
            // is selected.
            tbReadState.Text = m_CurrentReader.SerialNumber == 0 ? "" : "Поднесите ключ к считывателю.";
        }

        private void rbRead_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still running, before the other named
            // elements exist. The null checks skip that case.
            if (cbTM != null && cbWiegand != null && tbReadState != null)
                RefreshCurrentReader();
        }

        private void cbReader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // CurrentReader is refreshed even during Init. The write into CommonSettings happens
            // only for a user's change to a real reader.
            RefreshCurrentReader();
            ReaderElement reader = (sender as ComboBox).SelectedItem as ReaderElement;
            if (_IsInit || reader == null || CommonSettings == null)
                return;
            if (sender == cbTM)
                CommonSettings.IButton_reader = reader.Snid;
            else
                CommonSettings.Wiegand_reader = reader.Snid;
            if (CommonSettingsChanged != null)
                CommonSettingsChanged();
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }
    }
}
