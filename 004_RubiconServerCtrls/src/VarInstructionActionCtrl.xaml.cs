/*
 * Edits one script instruction as a condition or an action on a variable. The constructor fills
 * the code list, Init loads the instruction into the controls, Verify checks the input, Apply
 * writes it back, and Clear zeroes the instruction. A variable address is packed into an ID with
 * the type in the high byte and the number in the low byte. ScriptCodeConverter shows each code in
 * the list by its name.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using static RubiconSrv.Data.Script;

namespace RubiconServerCtrls
{
	/// <summary>
	/// Логика взаимодействия для VarInstructionActionCtrl.xaml
	/// </summary>
	public partial class VarInstructionActionCtrl : UserControl, IInstructionCtrl
	{
		private Instruction m_Instruction;

		public VarInstructionActionCtrl(bool isAction)
		{
			InitializeComponent();
			if (isAction)
			{
				labelType.Content = "Действие";
				comboAction.ItemsSource = new ushort[]
				{
					1393,
					1394,
					1395,
					1396,
					1397
				};
			}
			else
			{
				labelType.Content = "Условие";
				comboAction.ItemsSource = new ushort[]
				{
					1377,
					1378,
					1379,
					1381,
					1380,
					1382
				};
			}

			comboVar1.ItemsSource = ScriptInstructionActionCtrl.VarNames;
			comboVar2.ItemsSource = comboVar1.ItemsSource;
		}

		#region IInstructionCtrl Members

		public void Init(Instruction instruction)
		{
			m_Instruction = instruction;
			// Each type combo is preselected from the matching Ndid through
			// ScriptInstructionActionCtrl.GetCurrentVarType.
			comboVar1.SelectedItem = ScriptInstructionActionCtrl.GetCurrentVarType(m_Instruction.Ndid, comboVar1.ItemsSource as IEnumerable<NameElement>);
			comboVar2.SelectedItem = ScriptInstructionActionCtrl.GetCurrentVarType(m_Instruction.Ndid_Oper, comboVar2.ItemsSource as IEnumerable<NameElement>);

			// This control offers only constant and variable arguments, so an AREA type becomes
			// CONSTANT; this changes the instruction itself, even before Apply.
			if (m_Instruction.ArgType == Instruction.ArgumentType.AREA)
				m_Instruction.ArgType = Instruction.ArgumentType.CONSTANT;

			radioConstant.IsChecked = m_Instruction.ArgType == Instruction.ArgumentType.CONSTANT;
			radioVar.IsChecked = m_Instruction.ArgType == Instruction.ArgumentType.VARIABLE;
			comboAction.SelectedItem = m_Instruction.Evcode;
			// A code that is not in the list leaves no selection, so the first entry is picked
			// instead.
			if (comboAction.SelectedItem == null)
				comboAction.SelectedIndex = 0;
			// Only the low byte, the variable number, goes into the box: ID 0x0305 shows 5.
			textVar1.Text = ((byte)m_Instruction.Ndid.ID).ToString();
			if (radioVar.IsChecked.Value)
				textArgument.Text = ((byte)m_Instruction.Ndid_Oper.ID).ToString();
			else
				textArgument.Text = m_Instruction.Argument.ToString();
		}

		public bool Verify(ref string result)
		{
			if (comboAction.SelectedItem == null)
			{
				result = "Не выбрано действие";
				return false;
			}

			// An ID of 0 counts as no type chosen.
			if (comboVar1.SelectedItem == null || (comboVar1.SelectedItem as NameElement).ID == 0)
			{
				result = "Тип переменной объекта не выбран";
				return false;
			}

			// temp only tests the parse; Apply parses the text again.
			byte temp;
			if (!System.Byte.TryParse(textVar1.Text, out temp))
			{
				result = textVar1.Text + "- неверное значение для адреса переменной";
				return false;
			}

			uint constant;
			if (radioVar.IsChecked == true)
			{
				if (comboVar2.SelectedItem == null || (comboVar2.SelectedItem as NameElement).ID == 0)
				{
					result = "Тип переменной аргумента не выбран";
					return false;
				}
				if (!System.Byte.TryParse(textArgument.Text, out temp))
				{
					result = textArgument.Text + " - неверное значение для адреса переменной";
					return false;
				}
			}
			else if (!System.UInt32.TryParse(textArgument.Text, out constant))
			{
				// Any text that is not a uint, negative or too large, fails here.
				result = "Значение константы должно быть в диапазоне от 0 до " + System.UInt32.MaxValue;
				return false;
			}

			return true;
		}

		public void Apply()
		{
			if (comboAction.SelectedItem != null)
				m_Instruction.Evcode = (ushort)comboAction.SelectedItem;
			// Packs type and number: type 3 with number 5 gives (3 << 8) | 5 = 0x0305. Verify must
			// pass first, because Parse throws on text that is not a byte.
			m_Instruction.Ndid.ID = (ushort)(((comboVar1.SelectedItem as NameElement).ID << 8) | System.Byte.Parse(textVar1.Text));
			if (radioConstant.IsChecked == true)
			{
				m_Instruction.ArgType = Instruction.ArgumentType.CONSTANT;
				m_Instruction.Argument = System.UInt32.Parse(textArgument.Text);
			}
			else
			{
				m_Instruction.ArgType = Instruction.ArgumentType.VARIABLE;
				m_Instruction.Ndid_Oper.ID = (ushort)(((comboVar2.SelectedItem as NameElement).ID << 8) | System.Byte.Parse(textArgument.Text));
			}
		}

		public void Clear()
		{
			// Resets every field this control edits and leaves a constant argument.
			m_Instruction.Evcode = 0;
			m_Instruction.Ndid.ID = 0;
			m_Instruction.Ndid_Oper.ID = 0;
			m_Instruction.Argument = 0;
			m_Instruction.ArgType = Instruction.ArgumentType.CONSTANT;
		}

		#endregion
	}

	/// <summary>
	/// Название действия или условия скрипта по его коду (comboAction)
	/// </summary>
	public class ScriptCodeConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any value that is not a ushort gives null, so nothing is shown.
			if (value is ushort)
				return RubiconSrv.Links.RubiconLink.ConvertEventCodeToString((RubiconSrv.Data.CMDCODE)(ushort)value);
			return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Works one way only: the combo holds codes, not names.
			throw new System.NotSupportedException();
		}
	}
}
