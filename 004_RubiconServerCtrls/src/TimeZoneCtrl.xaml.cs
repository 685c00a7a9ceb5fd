/*
 * Edits a time zone, which is a list of From–To time intervals, on a copy built from the
 * original's data. DayTypeConverter and FromToConverter feed the combo boxes their item lists and
 * display the current values. FromToConverter cannot write back, so cbTime_SelectionChanged
 * rebuilds the edited TimeSpan from the selected index. Add, remove and time edits all report
 * through UserControl_SourceUpdated, which raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Globalization;

namespace RubiconServerCtrls
{
    public class DayTypeConverter : IValueConverter
    {
        List<NameElement> list = new List<NameElement>
        {
            new NameElement{ID = 1, Name = "Рабочий"},
            new NameElement{ID = 2, Name = "Выходной"}
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With parameter "list" the converter serves the items source and ignores value.
            // Otherwise it looks up the element for a DAYTYPE.
            if (parameter != null && parameter.ToString() == "list")
                return list;

            if (value is RubiconSrv.Data.Calendar.DAYTYPE)
            {
                foreach (NameElement i in list)
                {
                    // Only IDs 1 and 2 exist, so any other DAYTYPE value gives null.
                    if (i.ID == (uint)(RubiconSrv.Data.Calendar.DAYTYPE)value)
                        return i;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NameElement)
                return (RubiconSrv.Data.Calendar.DAYTYPE)((value as NameElement).ID);
            else
                return 0;
        }
    }

    public class FromToConverter : IValueConverter
    {
        List<string> listHour;
        List<string> listMin;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null && parameter.ToString() == "listHour")
            {
                // The list is built on first use and then reused. Item i is i written as two
                // digits, for example "07", so a selected index equals the hour;
                // cbTime_SelectionChanged depends on this.
                if (listHour == null)
                {
                    listHour = new List<string>();
                    for (int i = 0; i < 24; i++)
                        listHour.Add(i.ToString("00"));
                }
                return listHour;
            }

            if (parameter != null && parameter.ToString() == "listMin")
            {
                if (listMin == null)
                {
                    listMin = new List<string>();
                    for (int i = 0; i < 60; i++)
                        listMin.Add(i.ToString("00"));
                }
                return listMin;
            }

            // Value must be a TimeSpan here, or the cast throws. 09:05 gives "09" for Hour and
            // "05" for Min.
            if (parameter != null && parameter.ToString() == "Hour")
            {
                TimeSpan ts = (TimeSpan)value;
                return ts.Hours.ToString("00");
            }

            if (parameter != null && parameter.ToString() == "Min")
            {
                TimeSpan ts = (TimeSpan)value;
                return ts.Minutes.ToString("00");
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The time bindings are display-only, and edits go back through the selection handler
            // instead.
            throw new NotSupportedException();
        }
    }

    public partial class TimeZoneCtrl : UserControl, IServerCtrl
    {
        RubiconSrv.Data.TimeZone _temp;
        RubiconSrv.Data.TimeZone _old;

        #region IServerCtrl Members

        public TimeZoneCtrl()
        {
            InitializeComponent();
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        public void Init(RubiconSrv.Data.ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RubiconSrv.Data.TimeZone;
            Refresh();
        }

        private void Refresh()
        {
            // The copy is built from the original's data, so list edits stay on _temp until Apply.
            _temp = new RubiconSrv.Data.TimeZone(_old.Data);
            DataContext = _temp;
        }

        public void Back()
        {
            Refresh();
        }

        public void Apply()
        {
            // Hands the edited data back through the Data property.
            _old.Data = _temp.Data;
        }

        public void UnInit()
        {
            _old = null;
            _temp = null;
        }

        #endregion


        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new interval goes at the top and is selected. Items.Refresh makes the list box
            // re-read the collection after the change.
            _temp.TimeIntervals.Insert(0, new RubiconSrv.Data.TimeZone.TimeInterval());
            lbIntervals.Items.Refresh();
            lbIntervals.SelectedIndex = 0;
            UserControl_SourceUpdated(this, null);
        }

        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lbIntervals.SelectedItem is RubiconSrv.Data.TimeZone.TimeInterval)
            {
                _temp.TimeIntervals.Remove(lbIntervals.SelectedItem as RubiconSrv.Data.TimeZone.TimeInterval);
                lbIntervals.Items.Refresh();
                UserControl_SourceUpdated(this, null);
            }
        }

        /// <summary>
        /// Выбран час или минута начала/конца интервала (FromToConverter только отображает время)
        /// </summary>
        private void cbTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            RubiconSrv.Data.TimeZone.TimeInterval interval = cb.DataContext as RubiconSrv.Data.TimeZone.TimeInterval;
            if (interval == null || cb.SelectedIndex < 0)
                return;

            string tag = cb.Tag as string;
            TimeSpan old = tag.StartsWith("From") ? interval.From : interval.To;
            // The selected index is the hour or minute itself. For example, From = 08:30 and tag
            // "FromHour" with index 9 gives 09:30. Seconds are always reset to zero.
            TimeSpan ts = tag.EndsWith("Hour") ? new TimeSpan(cb.SelectedIndex, old.Minutes, 0) : new TimeSpan(old.Hours, cb.SelectedIndex, 0);
            // Returning early when nothing changed avoids raising Changed when the selection is
            // first set from the current value.
            if (ts == old)
                return;

            if (tag.StartsWith("From"))
                interval.From = ts;
            else
                interval.To = ts;
            UserControl_SourceUpdated(this, null);
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }
    }
}
