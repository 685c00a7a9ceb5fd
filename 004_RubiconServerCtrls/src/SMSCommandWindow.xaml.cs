/*
 * Modal editor for one SMS command: keyword pattern, area, technical equipment (TC) and action
 * code. ShowCommand stores the command, fills the controls through Refresh and shows the window
 * over the main window. OK runs Verify and then Apply, which writes the choices back into that
 * same command object; Cancel writes nothing. The static AreaList, TCOList and HardwareList are
 * shared by every instance and are read by Refresh and the handlers. Choosing an area rebuilds the
 * TC list, and choosing a TC decides which action codes comboEvent offers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RubiconSrv.Data;
using System.ComponentModel;

namespace RubiconServerCtrls
{
	public partial class SMSCommandWindow: Window
	{
		/// <summary>
		/// The entry with ID 0 stands for the whole area: it selects AREA_CODES, and Apply stores
		/// it as TC.ID 0 and ND 0.
		/// </summary>
		readonly NameElement elementDefault = new NameElement() { ID = 0, Name = "Вся область" };
		readonly CMDCODE[] AREA_CODES = { CMDCODE.SETDEVGROUP_ON_AREA, CMDCODE.SETDEVGROUP_OFF_AREA };
		readonly CMDCODE[] TCO_CODES = { CMDCODE.SETTCOGROUP_ON_AREA_TCO, CMDCODE.SETTCOGROUP_OFF_AREA_TCO, CMDCODE.SETTCOGROUP_ON_AREA_TCO_QUIET, CMDCODE.SETTCOGROUP_OFF_AREA_TCO_QUIET };

		public static List<NameElement> AreaList
		{
			get { return m_AreaList; }
			set { m_AreaList = value; }
		}

		public static List<TCOElement> TCOList
		{
			get { return m_TCOList; }
			set { m_TCOList = value; }
		}

		public static List<Hardware> HardwareList { get; set; }

		private static List<NameElement> m_AreaList;
		private static List<TCOElement> m_TCOList;
		private RubiconSrv.Data.SMSCommands.Command m_Command;

		public SMSCommandWindow()
		{
			InitializeComponent();
		}

		public bool ShowCommand(RubiconSrv.Data.SMSCommands.Command command)
		{
			m_Command = command;
			Refresh();
			WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
			Owner = System.Windows.Application.Current.MainWindow;
			// True only when buttonOk_Click has set DialogResult; any other way of closing returns
			// false.
			return this.ShowDialog().Value;
		}

		void Refresh()
		{
			textPattern.Text = m_Command.Pattern;

			// The sort is cleared before it is added, so repeated Refresh calls do not stack
			// duplicate sorts on the shared default view.
			ListCollectionView cView = (ListCollectionView)CollectionViewSource.GetDefaultView(AreaList);
			cView.SortDescriptions.Clear();
			cView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
			comboArea.ItemsSource = cView;

			// Setting SelectedItem raises SelectionChanged, which rebuilds comboTc before the TC
			// lookup below uses it.
			foreach(var area in AreaList)
				if (area.ID == m_Command.Area.ID)
				{
					comboArea.SelectedItem = area;
					break;
				}

			// TC.ID 0 means the whole area, which is already selected by the area change.
			if (m_Command.TC.ID != 0)
			{
				Hardware h = null;

				// TC.ND holds a hardware FileID; the hardware's ComplexID is needed to tell apart
				// equal TCO IDs on different devices.
				foreach (Hardware hardware in HardwareList)
					if (hardware.FileID == m_Command.TC.ND)
					{
						h = hardware;
						break;
					}

				if (h != null)
				{
					foreach (TCOElement t in TCOList)
					{
						if (t.TCO.ID == m_Command.TC.ID && t.TCO.DeviceID.ComplexID == h.ID.ComplexID && comboTc.ItemsSource != null)
						{
							// Content was set from these same TCOList entries in
							// comboArea_SelectionChanged, so the item matches on its TCO.
							foreach (NameElement c in comboTc.ItemsSource)
								if (c.Content == t.TCO)
								{
									comboTc.SelectedItem = c;
									break;
								}
						}
					}
				}
			}

			// Set last, once comboEvent offers the list that fits the selected TC; if EvCode is
			// not in that list, no action is selected.
			comboEvent.SelectedItem = m_Command.EvCode;
		}

		private void buttonOk_Click(object sender, RoutedEventArgs e)
		{
			string str;

			if (Verify(out str))
			{
				Apply();
				DialogResult = true;
			}
			else
			{
				MessageBox.Show(this, str, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private bool Verify(out string result)
		{
			if (string.IsNullOrWhiteSpace(textPattern.Text))
			{
				result = "Введите ключевое слово.";
				return false;
			}

			if (comboArea.SelectedItem == null)
			{
				result = "Выберите область.";
				return false;
			}

			if (comboTc.SelectedItem == null)
			{
				result = "Выберите значение в поле \"Техническое средство\".";
				return false;
			}

			// _INVALID counts as no action chosen.
			if (comboEvent.SelectedItem == null || (CMDCODE)comboEvent.SelectedItem == CMDCODE._INVALID)
			{
				result = "Выберите действие.";
				return false;
			}

			result = null;
			return true;
		}

		private void Apply()
		{
			m_Command.Pattern = textPattern.Text;

			NameElement ec = comboArea.SelectedItem as NameElement;
			m_Command.Area.ID = (ushort) ec.ID;
			NameElement t = comboTc.SelectedItem as NameElement;
			// Null Content means the whole-area entry. If no hardware matches the TCO's device, ND
			// keeps its previous value.
			if (t.Content != null)
			{
				TCO tco = t.Content as TCO;
				m_Command.TC.ID = tco.ID;

				HardwareID deviceId = tco.DeviceID;

				foreach (Hardware hardware in HardwareList)
					if (deviceId.ComplexID == hardware.ID.ComplexID)
					{
						m_Command.TC.ND = hardware.FileID;
						break;
					}
			}
			else
			{
				m_Command.TC.ID = (ushort)t.ID;
				m_Command.TC.ND = 0;
			}
			m_Command.EvCode = (CMDCODE) comboEvent.SelectedItem;
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void comboArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboArea.SelectedItem == null)
			{
				comboTc.ItemsSource = null;
				return;
			}

			// An area with ID 16384 (1 << 14) gets only the whole-area entry and the area codes.
			const int AreaNormalMask = 1 << 14;
			NameElement area = comboArea.SelectedItem as NameElement;
			if (area.ID == AreaNormalMask)
			{
				comboTc.ItemsSource = new List<NameElement> { elementDefault };
				comboTc.SelectedItem = elementDefault;
				comboEvent.ItemsSource = AREA_CODES;
				return;
			}

			// Other areas list the whole-area entry first, then each TCO whose AreaID matches,
			// named by its ToString.
			List<NameElement> list = new List<NameElement>() { elementDefault };
			foreach (TCOElement f in TCOList)
				if (f.AreaID == area.ID)
					list.Add(new NameElement() { ID = f.TCO.ID, Name = f.TCO.ToString(), Content = f.TCO });

			comboTc.ItemsSource = list;
			comboTc.SelectedItem = elementDefault;
		}

		private void comboTc_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboTc.SelectedItem == null)
			{
				comboEvent.ItemsSource = null;
				return;
			}

			// ID 0 (the whole-area entry) offers AREA_CODES; any TCO entry offers TCO_CODES.
			comboEvent.ItemsSource = (comboTc.SelectedItem as NameElement).ID == 0 ? AREA_CODES : TCO_CODES;
		}
	}

	/// <summary>
	/// Название действия SMS команды (comboEvent)
	/// </summary>
	public class SMSCodeConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a CMDCODE gives null; codes not listed fall back to their enum
			// name.
			if (!(value is CMDCODE))
				return null;
			switch ((CMDCODE)value)
			{
				case CMDCODE.SETDEVGROUP_ON_AREA: return "Включить область";
				case CMDCODE.SETDEVGROUP_OFF_AREA: return "Выключить область";
				case CMDCODE.SETTCOGROUP_ON_AREA_TCO: return "Включить ТС";
				case CMDCODE.SETTCOGROUP_OFF_AREA_TCO: return "Выключить ТС";
				case CMDCODE.SETTCOGROUP_ON_AREA_TCO_QUIET: return "Включить ТС (тихо)";
				case CMDCODE.SETTCOGROUP_OFF_AREA_TCO_QUIET: return "Выключить ТС (тихо)";
				default: return value.ToString();
			}
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: comboEvent items are CMDCODE values, and this converter only supplies
			// their display text.
			throw new System.NotSupportedException();
		}
	}
}
