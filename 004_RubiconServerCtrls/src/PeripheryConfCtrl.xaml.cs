/*
 * Lets an operator choose the controller's periphery mode and edit the other periphery fields on a
 * working copy, then commit that copy to the configuration object or discard it.
 * PeripheryModeConverter turns the mode enum into three different outputs, chosen by the binding
 * parameter: the selected combo box item, the visibility of the access point group, or a
 * description text. PeripheryConfCtrl builds the mode list once and hands the same list to both
 * the combo box and the converter resource. Init must run first, because Reset, Back and Apply all
 * read the stored original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Globalization;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Two-way conversion between a PeripheryConf.Mode value and the matching NameElement in List,
    /// plus two one-way extras selected by the converter parameter.
    /// </summary>
    public class PeripheryModeConverter : IValueConverter
    {
        public List<NameElement> List { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // List stays null until the control's constructor assigns it, so any binding evaluated
            // before then gets null rather than an exception.
            if (List == null)
                return null;

            if (value is RubiconSrv.Data.PeripheryConf.Mode)
            {
                // Only the two secure modes show the access point group; Standard, SkdKey and any
                // other value give Hidden, which still reserves layout space.
                if (parameter is string && (string)parameter == "visible")
                {
                    if ((RubiconSrv.Data.PeripheryConf.Mode)value == RubiconSrv.Data.PeripheryConf.Mode.Secure1 ||
                        (RubiconSrv.Data.PeripheryConf.Mode)value == RubiconSrv.Data.PeripheryConf.Mode.Secure2)
                        return Visibility.Visible;
                    else
                        return Visibility.Hidden;
                }

                // Returns a fixed two-line text per mode. An unlisted mode gives null, which
                // leaves the text block empty.
                if (parameter is string && (string)parameter == "info")
                {
                    switch ((RubiconSrv.Data.PeripheryConf.Mode)value)
                    {
                        case RubiconSrv.Data.PeripheryConf.Mode.Standard:
                            return "Доступны для добавления в область: Вход 1, Вход 2, Вход 3, Вход 4, Выход 3, Выход 4, Выход 5, Реле 1." + Environment.NewLine + "Не доступны: УСК ТД 1.1, УСК ТД 1.2, УСК 1, УСК 2.";
                        case RubiconSrv.Data.PeripheryConf.Mode.Secure1:
                            return "Доступны для добавления в область: только УСК ТД 1.1." + Environment.NewLine + "Не доступны: УСК ТД 1.1, УСК 1, УСК 2, Вход 1, Вход 2, Вход 3, Вход 4, Реле 1, Выход 3, Выход 4, Выход 5.";
                        case RubiconSrv.Data.PeripheryConf.Mode.Secure2:
                            return "Доступны для добавления в область: УСК ТД 1.1, УСК ТД 1.2, Вход 1" + Environment.NewLine + "Не доступны: УСК 1, УСК 2, Вход 2, Вход 3, Вход 4, Реле 1, Выход 3, Выход 4, Выход 5.";
                        case RubiconSrv.Data.PeripheryConf.Mode.SkdKey:
                            return "Доступны для добавления в область: УСК 1, УСК 2, Вход 1, Вход 2, Реле 1." + Environment.NewLine + "Не доступны: УСК ТД 1.1, УСК ТД 1.2, Вход 3, Вход 4, Выход 3, Выход 4, Выход 5.";
                        default:
                            return null;
                    }
                }

                // Matches on the numeric value. For example, a value of Mode.Secure2 finds the
                // element whose ID was set from (uint)Mode.Secure2. A mode with no list entry
                // gives null, so the combo box shows no selection.
                return List.Where(x => (int)x.ID == (int)(RubiconSrv.Data.PeripheryConf.Mode)value).FirstOrDefault();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverses the lookup by casting the element's ID back to the enum; anything else,
            // such as a cleared selection, gives null.
            if (value is NameElement)
                return (RubiconSrv.Data.PeripheryConf.Mode)((NameElement)value).ID;
            return null;
        }
    }

    public partial class PeripheryConfCtrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// The configuration object passed to Init. It is changed only by Apply.
        /// </summary>
        RubiconSrv.Data.PeripheryConf _old;
        /// <summary>
        /// The working copy that the bindings edit through DataContext. Reset replaces it, so
        /// unapplied edits are lost.
        /// </summary>
        RubiconSrv.Data.PeripheryConf _temp;

        #region IServerCtrl Members
        
        public PeripheryConfCtrl()
        {
            InitializeComponent();
            List<NameElement> listMode = new List<NameElement>
            {
                new NameElement{ID = (uint)RubiconSrv.Data.PeripheryConf.Mode.Standard, Name = "1.  Вход 1,2,3,4, Выход 3,4,5 и Реле 1"},
                new NameElement{ID = (uint)RubiconSrv.Data.PeripheryConf.Mode.Secure1, Name = "2.  ТД с УСК ТД 1.1 (кнопка выхода) "},
                new NameElement{ID = (uint)RubiconSrv.Data.PeripheryConf.Mode.Secure2, Name = "3.  ТД с УСК ТД 1.1, 1.2 и Вход 1"},
                new NameElement{ID = (uint)RubiconSrv.Data.PeripheryConf.Mode.SkdKey, Name = "4.  УСК 1,2, Вход 1,2 и Реле 1"}
            };
            List<string> listReader = new List<string> { "TouchMemory (1-Wire)", "Wiegand26", "Wiegand33", "Wiegand34", "Wiegand37", "Wiegand42" };

            cbPeripheryMode.ItemsSource = listMode;
            (Resources["PeripheryModeConverter"] as PeripheryModeConverter).List = listMode;
            cbReaderInt1.ItemsSource = listReader;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        public void Init(RubiconSrv.Data.ConfigObject obj, bool isCreateNew)
        {
            _old = obj as RubiconSrv.Data.PeripheryConf;
            Reset();
        }

        private void Reset()
        {            
            // A new object receives a copy of the original bytes, so edits in the form do not
            // touch _old until Apply.
            _temp = new RubiconSrv.Data.PeripheryConf();
            RubiconSrv.Data.ConfigObject.CopyArray(_old.Data, _temp.Data, 0, 0);
            DataContext = _temp;       
        }        

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // Copies the edited bytes into the original object's existing array instead of
            // swapping objects.
            RubiconSrv.Data.ConfigObject.CopyArray(_temp.Data, _old.Data, 0, 0);
        }

        public void UnInit()
        {
        }

        #endregion        

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // PeripheryConf не извещает об изменениях: описание и видимость ТД обновляем сами
            if (e.TargetObject == cbPeripheryMode)
            {
                tbInfo.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
                gbAccessPoint.GetBindingExpression(VisibilityProperty).UpdateTarget();
            }
            // Raised after every source update, even when the new value equals the stored one.
            if (Changed != null)
                Changed();
        }
    }
}
