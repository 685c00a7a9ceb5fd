/*
 * Edits a device's common settings through a copy bound as DataContext, plus two reader selectors
 * that are set in code. The language, backlight and contrast lists are filled once in the
 * constructor. The reader lists come from TMList and WiegandList, each headed by a "none" entry.
 * Reset clones the source bytes and selects the readers whose serial number and ID match the
 * stored ones. Apply copies the edited bytes back, and Back rebuilds the copy. ReaderElements
 * holds the helpers that build and search these lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Общие настройки прибора
    /// </summary>
    public partial class CommonSettingsCtrl : UserControl, IServerCtrl
    {
        CommonSettings _old;
        CommonSettings _temp;
        /// <summary>
        /// True while Reset sets the reader combo boxes, so the selection handler neither writes
        /// those choices back nor reports a change.
        /// </summary>
        bool _IsInit;

        public CommonSettingsCtrl()
        {
            InitializeComponent();
            ShowDisplay = true;
            cbLang.ItemsSource = new List<NameElement>
            {
                new NameElement { ID = 0, Name = "По умолчанию", Content = CommonSettings.LANGUAGE.LANGUAGE_DEFAULT },
                new NameElement { ID = 1, Name = "Английский", Content = CommonSettings.LANGUAGE.LANGUAGE_ENLISH },
                new NameElement { ID = 2, Name = "Русский", Content = CommonSettings.LANGUAGE.LANGUAGE_RUSSIAN }
            };
            // Backlight and contrast share one list. For each level, ID and display name are both
            // the code from GetDisplayLightCode, and Content is the enum value.
            List<NameElement> levels = (from CommonSettings.DISPLAYLIGHT dl in Enum.GetValues(typeof(CommonSettings.DISPLAYLIGHT))
                                        select new NameElement { ID = CommonSettings.GetDisplayLightCode(dl), Name = CommonSettings.GetDisplayLightCode(dl).ToString(), Content = dl }).ToList();
            cbBacklight.ItemsSource = levels;
            cbContrast.ItemsSource = levels;
        }

        /// <summary>
        /// Есть ли у прибора дисплей (показывать его настройки)
        /// </summary>
        public bool ShowDisplay { get; set; }

        public List<ReaderElement> TMList { get; set; }
        public List<ReaderElement> WiegandList { get; set; }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as CommonSettings;
            gbDisplay.Visibility = ShowDisplay ? Visibility.Visible : Visibility.Collapsed;
            // ShowDisplay, TMList and WiegandList are read here, so they must be set before Init.
            // Later changes take effect only at the next Init.
            cbTM.ItemsSource = ReaderElements.WithNone(TMList);
            cbWiegand.ItemsSource = ReaderElements.WithNone(WiegandList);
            Reset();
        }

        private void Reset()
        {
            _IsInit = true;
            _temp = new CommonSettings((byte[])_old.Data.Clone());
            DataContext = _temp;
            // A stored reader that is not in the list selects the "none" entry, and the stored
            // value is left unchanged.
            cbTM.SelectedItem = ReaderElements.Find(cbTM.ItemsSource as List<ReaderElement>, _temp.IButton_reader);
            cbWiegand.SelectedItem = ReaderElements.Find(cbWiegand.ItemsSource as List<ReaderElement>, _temp.Wiegand_reader);
            _IsInit = false;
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

        private void cbReader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReaderElement reader = (sender as ComboBox).SelectedItem as ReaderElement;
            if (_IsInit || reader == null)
                return;
            // Both reader boxes share this handler, and any sender other than cbTM is treated as
            // the Wiegand box.
            if (sender == cbTM)
                _temp.IButton_reader = reader.Snid;
            else
                _temp.Wiegand_reader = reader.Snid;
            // Reader choices are not bound, so the change is reported through the same method that
            // bound fields use.
            UserControl_SourceUpdated(this, null);
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }

        private void UserControl_Error(object sender, ValidationErrorEventArgs e)
        {
            // Only newly added validation errors raise BadData; errors being removed are ignored.
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }

    /// <summary>
    /// Списки считывателей для выбора в настройках
    /// </summary>
    internal static class ReaderElements
    {
        /// <summary>
        /// Считыватели с пунктом "Нет" в начале
        /// </summary>
        public static List<ReaderElement> WithNone(List<ReaderElement> readers)
        {
            // The "none" entry has serial number 0 and ID 0, so choosing it stores SNID(0, 0).
            // Readers without an SNID are dropped because Find reads Snid on every entry.
            List<ReaderElement> list = new List<ReaderElement> { new ReaderElement { Name = "Нет", Snid = new ConfigObject.SNID(0, 0) } };
            if (readers != null)
                list.AddRange(readers.Where(x => x.Snid != null));
            return list;
        }

        /// <summary>
        /// Считыватель с тем же серийным номером и ID, иначе "Нет"
        /// </summary>
        public static ReaderElement Find(List<ReaderElement> list, ConfigObject.SNID snid)
        {
            // Matches on field values, not on references. The list must hold at least one entry,
            // since list[0] is the fallback, and WithNone always provides one.
            return list.FirstOrDefault(x => x.Snid.SerialNumber == snid.SerialNumber && x.Snid.ID == snid.ID) ?? list[0];
        }
    }
}
