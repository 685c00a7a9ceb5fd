/*
 * Edits an AISettings object through a WPF form. Init fills the two combo boxes and loads the
 * object, then Refresh copies its bytes into a scratch AISettings that becomes the DataContext, so
 * the bindings edit that copy. Apply writes the copy's bytes back over the original and stores the
 * cbCurrent checkbox in bit 7 of Topology, while Back reloads from the original and drops the
 * edits. Changed is raised when a combo box value differs from the original, or when the checkbox
 * is toggled outside loading. Init must run before Back or Apply, and UnInit releases both
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RubiconSrv.Data;


namespace RubiconServerCtrls
{
    /// <summary>
    /// Логика взаимодействия для AISettingsCtrl.xaml
    /// </summary>
    public partial class AISettingsCtrl : UserControl, IServerCtrl
    {
        /// <summary>
        /// The object passed to Init, kept by reference; only Apply writes into it.
        /// </summary>
        AISettings _old = null;
        /// <summary>
        /// Working copy bound to the form; every Refresh rebuilds it, so edits made before a
        /// Refresh are lost.
        /// </summary>
        AISettings _temp = null;
        /// <summary>
        /// True while Refresh sets cbCurrent, so cbCurrent_Checked does not report that
        /// programmatic change as an edit.
        /// </summary>
        bool _IsInit = false;
        public AISettingsCtrl()
        {
            InitializeComponent();
            // Init reads this value: 1 shows every topology and booster item, and any other value
            // collapses some of them, so set it before calling Init.
            Version = 1;
        }

        public int Version
        {
            get;
            set;
        }

        #region IServerCtrl Members

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            // A null object leaves the combo boxes and the stored state untouched.
            if (obj == null) return;

            if (Version == 1)
            {
                // Five items, matching the 0–4 indices TopologyConverter produces; an item's
                // position is what ties it to a topology value.
                cbxTophology.ItemsSource = new ComboBoxItem[]
                                               {
                                                   new ComboBoxItem {Content = "Кольцо"},
                                                   new ComboBoxItem { Content = "Два луча" },
                                                   new ComboBoxItem
                                                       {
                                                           Content = "Все выключено (адресный шлейф не работает)"
                                                       },
                                                   new ComboBoxItem
                                                       {
                                                           Content =
                                                               "Включены только плюсы (адресный шлейф не работает)"
                                                       },
                                                   new ComboBoxItem
                                                       {Content = "Два луча, стэйт машина выключена"}
                                               };
                // Eight items, matching the 0–7 indices BusterModeConverter produces.
                cbxBusterMode.ItemsSource = new ComboBoxItem[]
                                               {
                                                   new ComboBoxItem
                                                       {
                                                           Content =
                                                               "Автоматическое переключение 20-40в, 40-100ма, 40ма при любом сигнале на линии (рекомендуемый вариант)"
                                                       },
                                                   new ComboBoxItem
                                                       {Content = "Автоматическое переключение 20-40в, всегда 40ма"},
                                                   new ComboBoxItem
                                                       {Content = "Автоматическое переключение 20-40в, всегда 100ма"},
                                                   new ComboBoxItem {Content = "Всегда питание 20в, 40ма"},
                                                   new ComboBoxItem {Content = "Всегда питание 20в при токе 100ма"},
                                                   new ComboBoxItem {Content = "Всегда питание 40в, 40ма"},
                                                   new ComboBoxItem {Content = "Всегда питание 40в при токе 100ма"},
                                                   new ComboBoxItem
                                                       {
                                                           Content =
                                                               "Питание 40в при токе 100ма, 40ма при любом сигнале на линии"
                                                       }
                                               };
            }
            else
            {
            
  // Same five positions as above; collapsing items instead of removing them keeps the indices
  // aligned with the converter, and only the first two stay visible.
  cbxTophology.ItemsSource = new ComboBoxItem[]
                                               {
                                                   new ComboBoxItem {Content = "Кольцо"},
                                                   new ComboBoxItem { Content = "Два луча" },
                                                   new ComboBoxItem
                                                       {
                                                           Content = "Все выключено (адресный шлейф не работает)",
                                                           Visibility = Visibility.Collapsed
                                                       },
                                                   new ComboBoxItem
                                                       {
                                                           Content =
                                                               "Включены только плюсы (адресный шлейф не работает)",
                                                           Visibility = Visibility.Collapsed
                                                       },
                                                   new ComboBoxItem
                                                       {Content = "Два луча, стэйт машина выключена",
                                                           Visibility = Visibility.Collapsed}
                                               };
                // Only indices 3–6 stay visible here, with shorter captions; the others are
                // collapsed but keep their positions.
                cbxBusterMode.ItemsSource = new ComboBoxItem[]
                                               {
                                                   new ComboBoxItem
                                                       {
                                                           Content =
                                                               "Автоматическое переключение 20-40в, 40-100ма, 40ма при любом сигнале на линии (рекомендуемый вариант)",
                                                       Visibility = Visibility.Collapsed},
                                                   new ComboBoxItem
                                                       {Content = "Автоматическое переключение 20-40в, всегда 40ма", Visibility = Visibility.Collapsed},
                                                   new ComboBoxItem
                                                       {Content = "Автоматическое переключение 20-40в, всегда 100ма", Visibility = Visibility.Collapsed},
                                                   new ComboBoxItem {Content = "20в/40ма"},
                                                   new ComboBoxItem {Content = "20в/100ма"},
                                                   new ComboBoxItem {Content = "40в/40ма"},
                                                   new ComboBoxItem {Content = "40в/100ма"},
                                                   new ComboBoxItem
                                                       {
                                                           Content =
                                                               "Питание 40в при токе 100ма, 40ма при любом сигнале на линии",
                                                               Visibility = Visibility.Collapsed
                                                       }
                                               };
            }


            _old = obj as AISettings;
            Refresh(_old.Data);          

        }

        /// <summary>
        /// Discards edits by rebuilding the working copy from the original's bytes and rebinding
        /// it.
        /// </summary>
        public void Back()
        {

            Refresh(_old.Data); 

        }

        public void Apply()
        {
            // Without a prior Init there is no object to write to.
            if (_old == null) return;

          // Copies every byte of the working copy over the start of the original, so the
          // original's Data must be at least as long or CopyTo throws.
          _temp.Data.CopyTo(  _old.Data,0);
           
            // Keeps the low seven bits of Topology and puts the checkbox in bit 7. For example, a
            // stored 0x01 with the box checked gives 0x01 | 0x80 = 0x81, and unchecked gives 0x01.
            // This runs after the byte copy, so it overrides whatever bit 7 the copy carried.
            _old.Topology = (AISettings.TOPOLOGY)(byte)(((byte)_old.Topology & 0x7F)
                                                  | Convert.ToByte(cbCurrent.IsChecked.Value) << 7); ;

        }

        public void UnInit()
        {
          // Clearing DataContext detaches the bindings before both objects are dropped.
          DataContext = null;

          _temp = null;
          _old = null;
        }

        /// <summary>
        /// Copies the bytes so the bindings edit a separate object until Apply.
        /// </summary>
        void Refresh(byte[] data)
        {
            _IsInit = true;

            _temp = new AISettings();

            // Copies exactly as many bytes as a new AISettings holds, so data must be at least
            // that long.
            Array.Copy(data, 0, _temp.Data, 0, _temp.Data.Length);      
            // Reads bit 7 of the original's Topology: 0x81 >> 7 is 1, so the box is checked, and
            // any value below 0x80 gives 0.
            cbCurrent.IsChecked = Convert.ToBoolean((int)(_old.Topology) >> 7);
            // Assigning DataContext last lets the bindings read the fully loaded copy.
            DataContext = _temp;
            _IsInit = false;
        }

        public event OnChanged Changed;
       
        private void cbxTophology_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires only when the bound topology now differs from the original, so reselecting the
            // stored value reports nothing.
            if (Changed != null && _temp.Topology != _old.Topology)
                Changed();

        }

        private void cbxBusterMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same rule as topology, applied to the booster mode.
            if (Changed != null && _temp.Buster_mode != _old.Buster_mode)
                Changed();
        }


        public event OnChanged BadData;
     
        #endregion

        private void cbCurrent_Checked(object sender, RoutedEventArgs e)
        {
            // Suppressed while Refresh sets the box, so only toggles made after loading count as
            // changes.
            if (Changed != null &&!_IsInit)
                Changed();
        }
    }
}
