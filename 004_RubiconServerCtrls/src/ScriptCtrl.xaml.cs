/*
 * Edits a script: its bound parameters and an ordered instruction list, with one editor panel for
 * the selected instruction. Init builds a list of objects, areas plus device TCs, used for names
 * and selection, and Reset clones the script down to each instruction's bytes. Selecting another
 * instruction first writes the open editor's values back, then picks an editor by the
 * instruction's kind; changing the kind clears the instruction and swaps the editor. Apply writes
 * any pending edit, serializes _temp and copies its data, name and cloned instructions into the
 * original. This file also holds the editors for area/TC instructions and for flow control.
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
    /// Скрипт: параметры и список инструкций; выбранная инструкция правится в редакторе IInstructionCtrl ее вида
    /// </summary>
    public partial class ScriptCtrl : UserControl, IServerCtrl
    {
        Script _old;
        Script _temp;
        /// <summary>
        /// True while the control itself sets the list selection or the kind combo box, so their
        /// SelectionChanged handlers and the Edited event ignore those writes.
        /// </summary>
        bool _IsInit;
        /// <summary>
        /// The editor currently shown; null when no instruction is selected.
        /// </summary>
        IInstructionCtrl m_Editor;
        /// <summary>
        /// The instruction m_Editor writes into; ApplyInstruction compares its bytes before and
        /// after.
        /// </summary>
        Script.Instruction m_Shown;
        /// <summary>
        /// Areas keep their own ID (ND 0); TCs get the key (ND &lt;&lt; 16) | ID, shared with
        /// Describe and ObjectInstructionCtrl.
        /// </summary>
        List<NameElement> m_Objects;

        /// <summary>
        /// Виды инструкций: ID - индекс, Content - тип инструкции
        /// </summary>
        static readonly List<NameElement> Kinds = new List<NameElement>
        {
            new NameElement { ID = 0, Name = "Действие над переменной", Content = Script.Instruction.InstructionType.Command },
            new NameElement { ID = 1, Name = "Условие по переменной", Content = Script.Instruction.InstructionType.Condition },
            new NameElement { ID = 2, Name = "Действие над скриптом", Content = Script.Instruction.InstructionType.Command },
            new NameElement { ID = 3, Name = "Действие над областью или ТС", Content = Script.Instruction.InstructionType.Command },
            new NameElement { ID = 4, Name = "Условие по состоянию области или ТС", Content = Script.Instruction.InstructionType.Condition },
            new NameElement { ID = 5, Name = "Метка, переход, пауза, конец", Content = Script.Instruction.InstructionType.Command }
        };

        public ScriptCtrl()
        {
            InitializeComponent();
            cbKind.ItemsSource = Kinds;
        }

        public List<NameElement> AreaList { get; set; }
        public List<Hardware> HardwareList { get; set; }
        public List<NameElement> ScriptList { get; set; }

        public void Init(ConfigObject obj, bool isCreateNew)
        {
            _old = obj as Script;
            // области (ND = 0) и ТС устройств (ND - номер устройства), ID элемента - (ND << 16) | ID
            m_Objects = (AreaList ?? new List<NameElement>()).Select(x => new NameElement { ID = x.ID, Name = x.Name }).ToList();
            foreach (Hardware hw in HardwareList ?? new List<Hardware>())
                m_Objects.AddRange(AddTCOWindow.GetTCOs(hw, 4).Select(x => new NameElement { ID = ((ulong)x.ND << 16) | x.ID, Name = hw.ToString() + ": " + x.ToString() }));
            Reset();
        }

        private void Reset()
        {
            // Instructions are cloned by their bytes, so editing _temp never changes the
            // original's instructions before Apply.
            _temp = new Script(_old.ID, (byte[])_old.Data.Clone()) { Name = _old.Name, Instructions = Clone(_old.Instructions) };
            DataContext = _temp;
            // Nothing is selected after a reset, so no editor is shown.
            SetEditor(null, null);
            RefreshList(-1);
        }

        static List<Script.Instruction> Clone(List<Script.Instruction> list)
        {
            // A null list becomes an empty one.
            return (list ?? new List<Script.Instruction>()).Select(x => new Script.Instruction((byte[])x.Data.Clone())).ToList();
        }

        private void RefreshList(int selected)
        {
            _IsInit = true;
            // The items are numbered from 1, so the line "3. ..." is the instruction at index 2.
            lbInstructions.ItemsSource = _temp.Instructions.Select((x, i) => (i + 1).ToString() + ". " + Describe(x)).ToList();
            lbInstructions.SelectedIndex = selected;
            _IsInit = false;
        }

        Script.Instruction Selected
        {
            // Null when nothing is selected; otherwise the instruction at the selected index.
            get { return lbInstructions.SelectedIndex < 0 ? null : _temp.Instructions[lbInstructions.SelectedIndex]; }
        }

        static bool IsVariable(ConfigObject.NDID ndid)
        {
            // A variable is an object with ND 0 whose ID resolves to a variable type among the
            // VarNames entries with a non-zero ID.
            return ndid.ND == 0 && ScriptInstructionActionCtrl.GetCurrentVarType(ndid, ScriptInstructionActionCtrl.VarNames.Where(x => x.ID != 0)) != null;
        }

        /// <summary>
        /// Вид инструкции по ее коду и объекту
        /// </summary>
        static int KindOf(Script.Instruction ins)
        {
            // The result is also the index into Kinds. The checks run in order: labels and codes
            // from SCRIPTCODE_GOTO to SCRIPTCODE_NOP give 5, script start, stop or restart gives
            // 2, variables give 1 for conditions and 0 otherwise, and every other object gives 4
            // or 3. The range test relies on the numeric order of CMDCODE.
            CMDCODE code = (CMDCODE)ins.Evcode;
            if (ins.Type == Script.Instruction.InstructionType.Label || (code >= CMDCODE.SCRIPTCODE_GOTO && code <= CMDCODE.SCRIPTCODE_NOP))
                return 5;
            if (code == CMDCODE.SCRIPTCODE_STARTED || code == CMDCODE.SCRIPTCODE_STOPED || code == CMDCODE.SCRIPTCODE_RESTARTED)
                return 2;
            if (IsVariable(ins.Ndid))
                return ins.Type == Script.Instruction.InstructionType.Condition ? 1 : 0;
            return ins.Type == Script.Instruction.InstructionType.Condition ? 4 : 3;
        }

        private string Describe(Script.Instruction ins)
        {
            CMDCODE code = (CMDCODE)ins.Evcode;
            // A label shows only its type and label number.
            if (ins.Type == Script.Instruction.InstructionType.Label)
                return Script.Instruction.ConvertInstructionTypeToString(ins.Type) + " " + ins.Label;
            string obj;
            switch (KindOf(ins))
            {
                case 0:
                case 1:
                    NameElement var = ScriptInstructionActionCtrl.GetCurrentVarType(ins.Ndid, ScriptInstructionActionCtrl.VarNames);
                    // Only the low byte of the ID is shown after the variable name.
                    obj = (var != null ? var.Name : "") + " " + (byte)ins.Ndid.ID;
                    break;
                case 2:
                    NameElement script = ScriptList == null ? null : ScriptList.FirstOrDefault(x => x.ID == ins.Ndid.ID);
                    obj = script != null ? script.Name : "0x" + ins.Ndid.ID.ToString("x");
                    break;
                case 5:
                    obj = "";
                    break;
                default:
                    // Uses the same (ND << 16) | ID key as m_Objects; an unknown object is shown
                    // as hex.
                    NameElement el = m_Objects.FirstOrDefault(x => x.ID == (((ulong)ins.Ndid.ND << 16) | ins.Ndid.ID));
                    obj = el != null ? el.Name : "0x" + ins.Ndid.ID.ToString("x");
                    break;
            }
            // Only GOTO shows its label and only PAUSE its time; TrimEnd removes the trailing
            // space when the argument is empty.
            string arg = code == CMDCODE.SCRIPTCODE_GOTO ? ins.Label.ToString() : code == CMDCODE.SCRIPTCODE_PAUSE ? ins.Time.ToString() : "";
            return string.Format("{0}: {1} {2} {3}", Script.Instruction.ConvertInstructionTypeToString(ins.Type), obj, RubiconLink.ConvertEventCodeToString(code), arg).TrimEnd();
        }

        /// <summary>
        /// Редактор инструкции для вида kind (null - нет выбранной инструкции)
        /// </summary>
        private void SetEditor(NameElement kind, Script.Instruction ins)
        {
            // Runs under _IsInit, so setting cbKind does not fire the kind-change logic.
            _IsInit = true;
            cbKind.SelectedItem = kind;
            m_Editor = null;
            m_Shown = ins;
            if (kind != null)
            {
                switch (kind.ID)
                {
                    case 0: m_Editor = new VarInstructionActionCtrl(true); break;
                    case 1: m_Editor = new VarInstructionActionCtrl(false); break;
                    case 2: m_Editor = new ScriptInstructionActionCtrl(ScriptList); break;
                    case 3: m_Editor = new ObjectInstructionCtrl(m_Objects, true); break;
                    case 4: m_Editor = new ObjectInstructionCtrl(m_Objects, false); break;
                    default: m_Editor = new FlowInstructionCtrl(); break;
                }
                // The new editor shows the values of ins; with a null kind the panel is left
                // empty.
                m_Editor.Init(ins);
            }
            ctnInstruction.Content = m_Editor;
            _IsInit = false;
        }

        /// <summary>
        /// Перенос правки из редактора в показанную инструкцию; изменение инструкции - Changed
        /// </summary>
        private bool ApplyInstruction(bool showError)
        {
            string result = "";
            if (m_Editor == null)
                return true;
            // A failed Verify leaves the instruction unchanged and returns false. Apply passes
            // false, so no message box appears there and the unverified edit is not transferred.
            if (!m_Editor.Verify(ref result))
            {
                if (showError)
                    MessageBox.Show(Window.GetWindow(this), result, "Инструкция", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (BadData != null)
                    BadData();
                return false;
            }
            // Takes a snapshot of the bytes, so the list is refreshed and Changed raised only when
            // the editor actually altered the instruction.
            byte[] data = (byte[])m_Shown.Data.Clone();
            m_Editor.Apply();
            if (!data.SequenceEqual(m_Shown.Data))
            {
                // The selection is kept; RefreshList runs under _IsInit, so this does not re-enter
                // the selection handler.
                RefreshList(lbInstructions.SelectedIndex);
                UserControl_SourceUpdated(this, null);
            }
            return true;
        }

        public void Back()
        {
            Reset();
        }

        public void Apply()
        {
            // The open editor's values are written first, then _temp serializes its instructions
            // into Data before the bytes are cloned.
            ApplyInstruction(false);
            _temp.SaveData();
            _old.Data = (byte[])_temp.Data.Clone();
            _old.Name = _temp.Name;
            // The instructions are cloned again, so later edits in _temp do not reach _old.
            _old.Instructions = Clone(_temp.Instructions);
        }

        public void UnInit()
        {
            DataContext = null;
            ctnInstruction.Content = null;
            m_Editor = null;
        }

        public event OnChanged Changed;
        public event OnChanged BadData;

        private void OnListChanged(int selected)
        {
            RefreshList(selected);
            // The editor is rebuilt from the stored instruction at the new selection.
            SetEditor(Selected == null ? null : Kinds[KindOf(Selected)], Selected);
            UserControl_SourceUpdated(this, null);
        }

        private void lbInstructions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_IsInit)
            {
                // By now the list already points at the new instruction, but m_Shown is still the
                // previous one, so the pending edit is written to the instruction it belongs to.
                // The result is ignored: the switch goes on even after a failed check.
                ApplyInstruction(true);
                SetEditor(Selected == null ? null : Kinds[KindOf(Selected)], Selected);
            }
        }

        private void cbKind_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NameElement kind = cbKind.SelectedItem as NameElement;
            if (_IsInit || kind == null || Selected == null)
                return;
            // The old editor clears the selected instruction's code, object and argument before
            // its type changes, so the new editor starts from empty values.
            m_Editor.Clear();
            // The type comes from the Content of the chosen kind; several kinds share Command or
            // Condition.
            Selected.Type = (Script.Instruction.InstructionType)kind.Content;
            SetEditor(kind, Selected);
            UserControl_SourceUpdated(this, null);
        }

        // правка в редакторе инструкции (до ее переноса): скрипт не сохранен, Сохранить и выход его запишут
        private void ctnInstruction_Edited(object sender, RoutedEventArgs e)
        {
            if (!_IsInit)
                UserControl_SourceUpdated(this, null);
        }

        private void bApplyInstruction_Click(object sender, RoutedEventArgs e)
        {
            // After a successful transfer the editor is rebuilt from the stored instruction.
            if (ApplyInstruction(true))
                OnListChanged(lbInstructions.SelectedIndex);
        }

        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            ApplyInstruction(true);
            // Inserts after the selection, or appends when nothing is selected: with index 2
            // selected the new instruction goes to 3.
            int index = lbInstructions.SelectedIndex < 0 ? _temp.Instructions.Count : lbInstructions.SelectedIndex + 1;
            _temp.Instructions.Insert(index, new Script.Instruction());
            OnListChanged(index);
        }

        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            int index = lbInstructions.SelectedIndex;
            if (index < 0)
                return;
            _temp.Instructions.RemoveAt(index);
            // Keeps the selection at the same position, or on the last item; removing the only
            // instruction gives -1, so nothing is selected.
            OnListChanged(Math.Min(index, _temp.Instructions.Count - 1));
        }

        private void UserControl_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (Changed != null)
                Changed();
        }

        private void UserControl_Error(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added && BadData != null)
                BadData();
        }
    }

    /// <summary>
    /// Инструкция над областью или ТС: действие (взять, снять, включить...) или условие по состоянию
    /// </summary>
    public class ObjectInstructionCtrl : StackPanel, IInstructionCtrl
    {
        /// <summary>
        /// The actions offered when the editor is in action mode.
        /// </summary>
        static readonly CMDCODE[] ActionCodes = { CMDCODE.CMDCODE_ARM, CMDCODE.CMDCODE_DISARM, CMDCODE.EVCODE_INSTANT_ARM, CMDCODE.CMDCODE_RESET,
            CMDCODE.CMDCODE_TURN_ON, CMDCODE.CMDCODE_TURN_OFF, CMDCODE.CMDCODE_ON_SIRENS, CMDCODE.CMDCODE_OFF_SIRENS, CMDCODE.CMDCODE_DISABLE, CMDCODE.CMDCODE_ENABLE };

        Script.Instruction m_Instruction;
        ComboBox comboObject = new ComboBox { MinWidth = 200, Margin = new Thickness(2) };
        ComboBox comboCode = new ComboBox { MinWidth = 150, Margin = new Thickness(2) };
        ComboBox comboStatus = new ComboBox { MinWidth = 150, Margin = new Thickness(2) };
        /// <summary>
        /// True for an action; false for a condition, which adds the status combo box.
        /// </summary>
        bool m_IsAction;

        public ObjectInstructionCtrl(List<NameElement> objects, bool isAction)
        {
            m_IsAction = isAction;
            Orientation = Orientation.Horizontal;
            Children.Add(new Label { Content = isAction ? "Действие" : "Условие" });
            Children.Add(comboObject);
            Children.Add(comboCode);
            comboObject.ItemsSource = objects;
            if (isAction)
                comboCode.ItemsSource = ActionCodes.Select(x => new NameElement { ID = (ulong)x, Name = RubiconLink.ConvertEventCodeToString(x) }).ToList();
            else
            {
                comboCode.ItemsSource = new List<NameElement>
                {
                    new NameElement { ID = (ulong)CMDCODE.SCRIPTCODE_CONDITION_EQUAL, Name = "Есть состояние" },
                    new NameElement { ID = (ulong)CMDCODE.SCRIPTCODE_CONDITION_NOT_EQUAL, Name = "Нет состояния" }
                };
                Children.Add(comboStatus);
                // Status names differ for areas and TCs, so the list is rebuilt whenever the
                // object changes.
                comboObject.SelectionChanged += (s, e) => RefreshStatuses();
            }
        }

        static bool IsArea(NameElement obj)
        {
            // An object whose ID lies within Area.FirstID..Area.LastID counts as an area; any
            // other counts as a TC.
            return obj != null && obj.ID >= Area.FirstID && obj.ID <= Area.LastID;
        }

        /// <summary>
        /// Состояния области или ТС: ID - бит в аргументе условия
        /// </summary>
        private void RefreshStatuses()
        {
            List<NameElement> list = new List<NameElement>();
            bool area = IsArea(comboObject.SelectedItem as NameElement);
            // Builds a one-bit mask for each of the 16 bits, e.g. bit 3 gives 0x0008, and asks for
            // its description; bits with an empty description are left out, so each entry's ID is
            // one bit.
            for (int bit = 0; bit < 16; bit++)
            {
                byte[] mask = BitConverter.GetBytes((ushort)(1 << bit));
                string name = area ? Script.Instruction.Status_Area.GetDescription(new Script.Instruction.Status_Area(mask, 0))
                    : Script.Instruction.Status_Tco.GetDescription(new Script.Instruction.Status_Tco(mask, 0));
                if (name != "")
                    list.Add(new NameElement { ID = (ulong)(1 << bit), Name = name });
            }
            comboStatus.ItemsSource = list;
            if (m_Instruction != null)
                comboStatus.SelectedItem = list.FirstOrDefault(x => x.ID == m_Instruction.Argument);
        }

        public void Init(Script.Instruction instruction)
        {
            // m_Instruction is set before the object is selected, because that selection fires
            // RefreshStatuses, which reads the stored argument.
            m_Instruction = instruction;
            comboObject.SelectedItem = (comboObject.ItemsSource as List<NameElement>).FirstOrDefault(x => x.ID == (((ulong)instruction.Ndid.ND << 16) | instruction.Ndid.ID));
            comboCode.SelectedItem = (comboCode.ItemsSource as List<NameElement>).FirstOrDefault(x => x.ID == instruction.Evcode);
            if (!m_IsAction)
                RefreshStatuses();
        }

        public bool Verify(ref string result)
        {
            if (comboObject.SelectedItem == null)
                result = "Не выбрана область или ТС";
            else if (comboCode.SelectedItem == null)
                result = m_IsAction ? "Не выбрано действие" : "Не выбрано условие";
            else if (!m_IsAction && comboStatus.SelectedItem == null)
                result = "Не выбрано состояние";
            else
                return true;
            // The message in result explains the first missing choice.
            return false;
        }

        public void Apply()
        {
            NameElement obj = comboObject.SelectedItem as NameElement;
            // Splits the combined key back: 196613 gives ND 3 and ID 5.
            m_Instruction.Ndid.ND = (ushort)(obj.ID >> 16);
            m_Instruction.Ndid.ID = (ushort)obj.ID;
            m_Instruction.Evcode = (ushort)(comboCode.SelectedItem as NameElement).ID;
            m_Instruction.ArgType = Script.Instruction.ArgumentType.CONSTANT;
            // Actions take no argument; a condition stores the single status bit chosen.
            m_Instruction.Argument = m_IsAction ? 0 : (uint)(comboStatus.SelectedItem as NameElement).ID;
        }

        public void Clear()
        {
            // Resets only the code, object and argument; the instruction type is left for the
            // caller to set.
            m_Instruction.Evcode = 0;
            m_Instruction.Ndid.ND = 0;
            m_Instruction.Ndid.ID = 0;
            m_Instruction.Argument = 0;
            m_Instruction.ArgType = Script.Instruction.ArgumentType.CONSTANT;
        }
    }

    /// <summary>
    /// Управление ходом скрипта: метка, переход на метку, пауза, конец, пустая инструкция
    /// </summary>
    public class FlowInstructionCtrl : StackPanel, IInstructionCtrl
    {
        Script.Instruction m_Instruction;
        ComboBox comboCode = new ComboBox { MinWidth = 150, Margin = new Thickness(2) };
        TextBox textArgument = new TextBox { MinWidth = 80, Margin = new Thickness(2) };

        public FlowInstructionCtrl()
        {
            Orientation = Orientation.Horizontal;
            Children.Add(comboCode);
            Children.Add(new Label { Content = "Метка / пауза, с" });
            Children.Add(textArgument);
            // ID 0 - метка, иначе код команды
            comboCode.ItemsSource = new List<NameElement> { new NameElement { ID = 0, Name = Script.Instruction.ConvertInstructionTypeToString(Script.Instruction.InstructionType.Label) } }
                .Concat(new CMDCODE[] { CMDCODE.SCRIPTCODE_GOTO, CMDCODE.SCRIPTCODE_PAUSE, CMDCODE.SCRIPTCODE_END, CMDCODE.SCRIPTCODE_NOP }
                .Select(x => new NameElement { ID = (ulong)x, Name = RubiconLink.ConvertEventCodeToString(x) })).ToList();
        }

        ulong Code
        {
            // Read only after Verify has checked that an item is selected.
            get { return (comboCode.SelectedItem as NameElement).ID; }
        }

        public void Init(Script.Instruction instruction)
        {
            m_Instruction = instruction;
            // A label is shown as the entry with ID 0, whatever its event code.
            ulong code = instruction.Type == Script.Instruction.InstructionType.Label ? 0UL : instruction.Evcode;
            comboCode.SelectedItem = (comboCode.ItemsSource as List<NameElement>).FirstOrDefault(x => x.ID == code);
            // PAUSE shows whole seconds; every other code shows the label number.
            textArgument.Text = code == (ulong)CMDCODE.SCRIPTCODE_PAUSE ? ((uint)instruction.Time.TotalSeconds).ToString() : instruction.Label.ToString();
        }

        public bool Verify(ref string result)
        {
            uint temp;
            if (comboCode.SelectedItem == null)
            {
                result = "Не выбрана инструкция";
                return false;
            }
            // A label, GOTO or PAUSE needs a uint argument; END and NOP ignore the text box.
            if ((Code == 0 || Code == (ulong)CMDCODE.SCRIPTCODE_GOTO || Code == (ulong)CMDCODE.SCRIPTCODE_PAUSE) && !uint.TryParse(textArgument.Text, out temp))
            {
                result = "Значение должно быть в диапазоне от 0 до " + uint.MaxValue;
                return false;
            }
            return true;
        }

        public void Apply()
        {
            // The entry with ID 0 turns the instruction into a label; any other code makes it a
            // Command.
            m_Instruction.Type = Code == 0 ? Script.Instruction.InstructionType.Label : Script.Instruction.InstructionType.Command;
            m_Instruction.Evcode = (ushort)Code;
            m_Instruction.Ndid.ND = 0;
            m_Instruction.Ndid.ID = 0;
            m_Instruction.ArgType = Script.Instruction.ArgumentType.CONSTANT;
            m_Instruction.Argument = 0;
            if (Code == (ulong)CMDCODE.SCRIPTCODE_PAUSE)
                m_Instruction.Time = TimeSpan.FromSeconds(uint.Parse(textArgument.Text));
            else if (Code == 0 || Code == (ulong)CMDCODE.SCRIPTCODE_GOTO)
                m_Instruction.Label = uint.Parse(textArgument.Text);
        }

        public void Clear()
        {
            // Resets the code and argument but keeps the type and object.
            m_Instruction.Evcode = 0;
            m_Instruction.Argument = 0;
            m_Instruction.ArgType = Script.Instruction.ArgumentType.CONSTANT;
        }
    }
}
