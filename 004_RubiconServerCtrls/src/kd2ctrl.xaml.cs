/*
 * Edits a KD2 configuration object through a working copy. Init subscribes to the hardware
 * sub-control, fills the access-point and reader combo boxes, and keeps the original object. Reset
 * then binds a fresh copy, so edits stay in _temp until Apply copies them into the original and
 * applies the hardware control. Back undoes the hardware control's edits and rebuilds the copy,
 * and UnInit removes the event subscriptions that Init added.
 */
using System;
using System.Windows.Controls;
using RubiconSrv.Data;
using System.Windows.Data;
using System.Globalization;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Interaction logic for KD2Ctrl.xaml
    /// </summary>
    public partial class KD2Ctrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// The object passed to Init; it receives data only in Apply.
        /// </summary>
        RubiconSrv.Data.KD2 _old;
        /// <summary>
        /// The working copy that is the DataContext and takes every binding edit.
        /// </summary>
        RubiconSrv.Data.KD2 _temp;

        public KD2Ctrl()
        {
            InitializeComponent();
        }

        void Ctrl_BadData()
        {
            if (this.BadData != null) this.BadData();
        }

        void Ctrl_Changed()
        {
            if (this.Changed != null) this.Changed();
        }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            // Each Init call adds these handlers again, so every Init needs a matching UnInit or
            // events fire more than once.
            hardwareCtrl.Changed += new OnChanged(Ctrl_Changed);
            hardwareCtrl.BadData += new OnChanged(Ctrl_BadData);

            string[] AccPoints = { "Не используется", "УСК и кнопка", "Два УСК (тип 1)", "Два УСК (тип 2)", "Турникет" };
            // The second access point offers only the first three types, so it can never be set to
            // the last two types of the first list.
            string[] AccPoints1 = { "Не используется", "УСК и кнопка", "Два УСК (тип 1)" };

            string[] Readers = { "TouchMemory (1-Wire)", "Wiegand26", "Wiegand33", "Wiegand34", "Wiegand37", "Wiegand42" };

            cbAPType1.ItemsSource = AccPoints;
            cbAPType2.ItemsSource = AccPoints1;

            cbReaderInt1.ItemsSource = Readers;
            cbReaderInt2.ItemsSource = Readers;

            

            // A non-KD2 object leaves _old null, and Reset then fails when it reads _old.Line.
            _old = obj as RubiconSrv.Data.KD2;
            
            hardwareCtrl.Init(_old, isCreateNew);
            
            Reset();
        }

        void Reset()
        {
            // Builds a new object on the same Line and copies the data array into it, so bindings
            // never touch _old directly.
            _temp = new RubiconSrv.Data.KD2(_old.Line);
            
			ConfigObject.CopyArray(_old.Data, _temp.Data);
            this.DataContext = _temp;
        }

        /// <summary>
        /// Undoes the hardware control's edits first, then discards the local edits by copying _old
        /// again.
        /// </summary>
        public void Back() { hardwareCtrl.Back(); Reset(); }

        public void Apply()
        {
			ConfigObject.CopyArray(_temp.Data, _old.Data);
            hardwareCtrl.Apply();
        }

        public void UnInit()
        {
            // Removal succeeds with a new delegate because delegates compare equal when their
            // target and method match.
            hardwareCtrl.Changed -= new OnChanged(Ctrl_Changed);
            hardwareCtrl.BadData -= new OnChanged(Ctrl_BadData);

            hardwareCtrl.UnInit();
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void UserControl_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (Changed != null) Changed();
        }

        private void cbAPType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // When the first point uses a type at index 3 or 4, the second point is reset to the
            // not-used entry at index 0.
            if (cbAPType1.SelectedIndex > 2)
                cbAPType2.SelectedIndex = 0;
        }


    }

    public class APTYPEConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Maps the enum to its integer value for use as a combo box index; any other input
            // gives index 0.
            if (value is KD2.KD2_AP.APTYPE) return (int)(KD2.KD2_AP.APTYPE)value;
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Maps an index back to the enum by its number, so index 4 becomes APTYPE value 4. The
            // list order must follow the enum values.
            if (value is int) return (KD2.KD2_AP.APTYPE)(int)value;
            return null;
        }

        #endregion
    }

    public class ReaderIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is KD2.KD2_AP.READERINTERFACE) return (int)((KD2.KD2_AP.READERINTERFACE)value);
			return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reader list position must equal the READERINTERFACE value; index 1 becomes value 1.
            if (value is int) return (KD2.KD2_AP.READERINTERFACE)(int)value;
            return null;
        }

        #endregion
    }


}
