/*
 * Hosts the editor for an MPT loop device. It builds two lists of named modes, gives them to
 * converter resources, and binds ten output combo boxes plus a power-mode box. Values are read and
 * written in the element's AW2_Device.mpt_t: an indexer covers the per-output bytes and Power_Mode
 * covers the supply setting. Like the other settings panels, the inner panel is rebound to the
 * control itself when DataContext changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Interaction logic for MPTSettings.xaml
    /// </summary>
	 public partial class MPTSettings : UserControl
	 {
	 	public MPTSettings()
	 	{
	 		this.InitializeComponent();

            // IDs skip 5 and 6, so the last entry sits at position 5 but carries ID 7. An ID is
            // therefore not the item's list position.
            NameElement[] _list = new NameElement[] {
                new NameElement() { Name = "Мощный выход, импульсный", ID = 0ul },
                new NameElement() { Name = "Простой выход, импульсный", ID = 1ul },
                new NameElement() { Name = "Групповой", ID = 2ul },
                new NameElement() { Name = "Мощный выход, постоянный", ID = 3ul },
                new NameElement() { Name = "Простой выход, постоянный", ID = 4ul },
                new NameElement() { Name = "Пользовательский", ID = 7ul }
            };

            // This list is given only to the converter resource with USK in its name; no combo box
            // here uses it as its source.
            NameElement[] _list1 = new NameElement[] {
                new NameElement() { Name = "Выход \"Пуск АУП\"", ID = 0ul },
                new NameElement() { Name = "Выход", ID = 1ul },
                new NameElement() { Name = "Вход", ID = 2ul },
                new NameElement() { Name = "УСК", ID = 3ul }
            };

            ((NameElementConverter)this.Resources["NameElementConverter"]).List = _list.ToList();
            ((NameElementConverter)this.Resources["NameElementConverterWithUSK"]).List = _list1.ToList();
			

            // All ten combo boxes share one array instance.
            cb0.ItemsSource = _list;
            cb1.ItemsSource = _list;
            cb2.ItemsSource = _list;
            cb3.ItemsSource = _list;
            cb4.ItemsSource = _list;
            cb5.ItemsSource = _list;
            cb6.ItemsSource = _list;
            cb7.ItemsSource = _list;
            cb8.ItemsSource = _list;
            cb9.ItemsSource = _list;

            cbPowerMode.ItemsSource = new string[] {
                "Только адресный шлейф",
                "Автовыбор",
                "Только внешнее питание"
            };

            // DataContext - устройство шлейфа (SNElement); настройки - поля структуры, поэтому привязка к свойствам этого элемента
            DataContextChanged += delegate { panel.DataContext = null; panel.DataContext = this; };
	 	}

        /// <summary>
        /// Настраиваемое устройство шлейфа
        /// </summary>
        WireSettings.SNElement Element
        {
            // Null unless DataContext is an SNElement; the indexer and Power_Mode need a non-null
            // element.
            get { return DataContext as WireSettings.SNElement; }
        }

        /// <summary>
        /// Режим выхода index (привязка cb0..cb9 через [index])
        /// </summary>
        public byte this[int index]
        {
            // The valid index range is whatever mpt_t's own indexer accepts. The setter copies the
            // device, changes one byte and writes the copy back so the element receives it.
            get { return Element.AW2_Device.mpt_t[index]; }
            set { var d = Element.AW2_Device; d.mpt_t[index] = value; Element.AW2_Device = d; }
        }

        public byte Power_Mode
        {
            get { return Element.AW2_Device.mpt_t.Power_Mode; }
            // Uses the same copy, change and write-back pattern as the indexer.
            set { var d = Element.AW2_Device; d.mpt_t.Power_Mode = value; Element.AW2_Device = d; }
        }
	}
}
