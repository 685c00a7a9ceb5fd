/*
 * Edits a device calendar that stores one day-type byte for each day of a 366-day year. Init keeps
 * the source object, and Reset builds an editable copy from a clone of its bytes. The holiday list
 * and the day-type text are rebuilt from that copy after each change. The two buttons write the
 * chosen type for the selected date and raise Changed. Apply writes the edited bytes into the
 * source object, and Back discards the edits by cloning again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Календарь прибора: тип (рабочий / выходной) каждого дня года
    /// </summary>
    public partial class CalendarCtrl : UserControl, IServerCtrl
    {
        RubiconSrv.Data.Calendar _old;
        RubiconSrv.Data.Calendar _temp;

        public CalendarCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Номер дня в данных календаря (год из 366 дней, 29 февраля - 59)
        /// </summary>
        static int DayIndex(DateTime date)
        {
            // Year 2000 is a leap year, so every month and day maps to one fixed slot in any year.
            // For example, 1 March gives DayOfYear 61, which is index 60, and 29 February is
            // always 59.
            return new DateTime(2000, date.Month, date.Day).DayOfYear - 1;
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RubiconSrv.Data.Calendar;
            Reset();
        }

        private void Reset()
        {
            // The bytes are cloned so that edits stay off the source object until Apply.
            _temp = new RubiconSrv.Data.Calendar((byte[])_old.Data.Clone());
            calendar.SelectedDate = DateTime.Today;
            Refresh();
        }

        private void Refresh()
        {
            List<DateTime> holidays = new List<DateTime>();
            // Walks all 366 days of 2000 so that 29 February can be listed too. The listed dates
            // keep year 2000, and only their month and day are used.
            for (DateTime d = new DateTime(2000, 1, 1); d.Year == 2000; d = d.AddDays(1))
                if (_temp.Data[DayIndex(d)] == (byte)RubiconSrv.Data.Calendar.DAYTYPE.HOLIDAY)
                    holidays.Add(d);
            lbHolidays.ItemsSource = holidays.Select(x => new NameElement { Name = x.ToString("d MMMM"), Content = x }).ToList();
            RefreshDayType();
        }

        private void RefreshDayType()
        {
            DateTime? selected = calendar.SelectedDate;
            tbDayType.Text = selected == null ? "" :
                (_temp.Data[DayIndex(selected.Value)] == (byte)RubiconSrv.Data.Calendar.DAYTYPE.HOLIDAY ? "Выходной день" : "Рабочий день");
        }

        private void SetDayType(RubiconSrv.Data.Calendar.DAYTYPE type)
        {
            if (calendar.SelectedDate == null)
                return;
            // Writes only the selected day's byte. Refresh then rebuilds the holiday list from the
            // whole copy.
            _temp.Data[DayIndex(calendar.SelectedDate.Value)] = (byte)type;
            Refresh();
            if (Changed != null)
                Changed();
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
            lbHolidays.ItemsSource = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void bHoliday_Click(object sender, RoutedEventArgs e)
        {
            SetDayType(RubiconSrv.Data.Calendar.DAYTYPE.HOLIDAY);
        }

        private void bWorkday_Click(object sender, RoutedEventArgs e)
        {
            SetDayType(RubiconSrv.Data.Calendar.DAYTYPE.WORKDAY);
        }

        private void calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the update when the event fires before Init has created the copy.
            if (_temp != null)
                RefreshDayType();
        }

        private void lbHolidays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NameElement el = lbHolidays.SelectedItem as NameElement;
            if (el == null)
                return;
            DateTime d = (DateTime)el.Content;
            int year = calendar.DisplayDate.Year;
            // Holiday dates carry year 2000 and are moved to the displayed year. 29 February stays
            // in 2000 when the displayed year has no such day, because the DateTime constructor
            // would throw.
            if (d.Month == 2 && d.Day == 29 && !DateTime.IsLeapYear(year))
                year = 2000;
            calendar.SelectedDate = new DateTime(year, d.Month, d.Day);
            calendar.DisplayDate = calendar.SelectedDate.Value;
        }
    }
}
