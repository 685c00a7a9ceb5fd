/*
 * Lists the addressed devices of a wire and shows, below the list, a settings control chosen by
 * the selected device's type. The control edits the WireSettings object it is given directly. Back
 * rereads the devices from Data, while Apply pushes pending cell edits, calls Save, and carries
 * descriptions over by address. Every source update checks for duplicates with FindDublers and
 * raises BadData or Changed. ShowSettings remembers the element and type it shows, so it can avoid
 * building the panel again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Таблица адресных устройств шлейфа с настройками выбранного устройства
    /// </summary>
    public partial class WireSettingsCtrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// Редактируемые настройки шлейфа (копию для редактирования создает WireSettingsMergeCtrl)
        /// </summary>
        WireSettings _temp;

        /// <summary>
        /// Типы адресных устройств
        /// </summary>
        public static List<NameElement> SisTypes { get; private set; }

        static WireSettingsCtrl()
        {
            // Distinct drops enum members that share a value, so each type is listed once.
            // SIS_ADDR_NOT_EXIST is left out.
            SisTypes = (from item in Enum.GetValues(typeof(SIS_ADDR)).Cast<SIS_ADDR>().Distinct()
                        where item != SIS_ADDR.SIS_ADDR_NOT_EXIST
                        select new NameElement() { ID = (ulong)item, Name = RubiconLink.ConvertSisAddrTypeToString(item), Content = item }).ToList();
        }

        public WireSettingsCtrl()
        {
            InitializeComponent();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _temp = obj as WireSettings;
            SetItems();
        }

        private void SetItems()
        {
            list.ItemsSource = _temp.SerialNumbers;
            // Hidden elements are only filtered out of the view, and they stay in SerialNumbers.
            list.Items.Filter = x => !(x as WireSettings.SNElement).IsHidden;
            ShowSettings();
        }

        public void Back()
        {
            _temp.Data = _temp.Data; // перечитать устройства из данных
            // SetItems binds the list that was reread, and refreshes the settings panel to match.
            SetItems();
        }

        public void Apply()
        {
            // ячейки переносят правку по уходу фокуса (перенос на каждый символ обновлял бы список и снимал фокус с ячейки),
            // а Сохранить на панели инструментов и в меню фокус не забирает: недонесенное значение переносим здесь
            foreach (BindingExpressionBase edit in BindingOperations.GetSourceUpdatingBindings(this))
                edit.UpdateSource();
            // The old list is kept because Save replaces SerialNumbers with devices read again
            // from the data.
            List<WireSettings.SNElement> edited = _temp.SerialNumbers;
            // If Save fails, BadData is raised and the edited list stays bound.
            if (!_temp.Save())
            {
                if (BadData != null)
                    BadData();
                return;
            }
            // Save перечитывает устройства из данных: описания переносим по адресу
            foreach (WireSettings.SNElement item in _temp.SerialNumbers)
                foreach (WireSettings.SNElement old in edited)
                    if (old.Address == item.Address)
                    {
                        item.Description = old.Description;
                        break;
                    }
            SetItems();
        }

        public void UnInit()
        {
            // After UnInit, _temp is null and source updates are ignored until the next Init.
            list.ItemsSource = null;
            _temp = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (_temp == null)
                return;
            // Any duplicate found by FindDublers raises BadData instead of Changed.
            if (WireSettings.FindDublers(_temp.SerialNumbers).Count > 0)
            {
                if (BadData != null)
                    BadData();
            }
            else if (Changed != null)
                Changed();
            // The panel is checked again after each edit, so a type change in the selected row
            // replaces its settings control.
            ShowSettings();
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSettings();
        }

        /// <summary>
        /// Показать настройки выбранного устройства (DataContext элемента настроек - SNElement)
        /// </summary>
        private void ShowSettings()
        {
            WireSettings.SNElement el = list.SelectedItem as WireSettings.SNElement;
            // The panel is left as it is when the same element is still selected with the same
            // type, or when nothing was and still is selected.
            if (el == m_ShownElement && (el == null || el.Type == m_ShownType))
                return;
            m_ShownElement = el;
            UserControl ctrl = null;
            if (el != null)
            {
                m_ShownType = el.Type;
                // A new settings control is created each time, with the element as its
                // DataContext, so it edits that element directly.
                ctrl = CreateSettingsCtrl(el.Type);
                if (ctrl != null)
                    ctrl.DataContext = el;
            }
            ctnSettings.Content = ctrl;
            // The group box is hidden when nothing is selected or the type has no settings
            // control.
            gbSettings.Visibility = ctrl == null ? Visibility.Collapsed : Visibility.Visible;
        }

        WireSettings.SNElement m_ShownElement;
        SIS_ADDR m_ShownType;

        private static UserControl CreateSettingsCtrl(SIS_ADDR type)
        {
            switch (type)
            {
                case SIS_ADDR.SIS_ADDR_A2DPI:
                    return new A2DPISettings();
                case SIS_ADDR.SIS_ADDR_AR5:
                    return new Ar5Settings();
                case SIS_ADDR.SIS_ADDR_ARMINI:
                    return new ArminiSettings();
                case SIS_ADDR.SIS_ADDR_ISM5:
                    return new ICM5Settings();
                case SIS_ADDR.SIS_ADDR_IRS:
                    return new IRSSettings();
                case SIS_ADDR.SIS_ADDR_A2RPI:
                    return new IRSettings();
                case SIS_ADDR.SIS_ADDR_A2ISM2:
                    return new ISM22Settings();
                case SIS_ADDR.SIS_ADDR_ISM220:
                    return new ISM220Settings();
                case SIS_ADDR.SIS_ADDR_ISM4:
                    return new ISM4Settings();
                case SIS_ADDR.SIS_ADDR_ISM1:
                // ISM1 and ISM2 share one settings control.
                case SIS_ADDR.SIS_ADDR_ISM2:
                    return new ISMSettings();
                case SIS_ADDR.SIS_ADDR_MPT:
                    return new MPTSettings();
                default:
                    // Types without their own settings control give null, and for these
                    // ShowSettings hides the settings group box.
                    return null;
            }
        }
    }
}
