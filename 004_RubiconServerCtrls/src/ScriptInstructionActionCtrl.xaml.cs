/*
 * Edits a script instruction that acts on another script. The constructor fills one combo with the
 * device's scripts and another with the start, stop and restart codes. Init selects the entries
 * that match the instruction, Verify checks that both combos have a selection, and Apply writes
 * the chosen code into Evcode and the script's FileID into Ndid.ID. Init must run before Apply or
 * Clear, because both write through the instruction it stores. VarNames and GetCurrentVarType
 * serve variable instructions and are not called by this control's own methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Действие инструкции скрипта над другим скриптом (остановить, запустить, перезапустить).
    /// Здесь же список типов переменных для инструкций над переменными.
    /// </summary>
    public partial class ScriptInstructionActionCtrl : UserControl, IInstructionCtrl
    {
        /// <summary>
        /// Типы переменных: ID - старший байт ID переменной (Ndid.ID = тип &lt;&lt; 8 | адрес), 0 - не выбран
        /// </summary>
        public static List<NameElement> VarNames { get; private set; }

        static ScriptInstructionActionCtrl()
        {
            // IDs 0 to 2 are compared with the high byte of a variable ID by GetCurrentVarType, so
            // ID 0 stands for no type chosen.
            VarNames = new List<NameElement>
            {
                new NameElement { ID = 0, Name = "Не выбран" },
                new NameElement { ID = 1, Name = "Локальная" },
                new NameElement { ID = 2, Name = "Глобальная" }
            };
        }

        /// <summary>
        /// Тип переменной, на которую указывает ndid
        /// </summary>
        public static NameElement GetCurrentVarType(ConfigObject.NDID ndid, IEnumerable<NameElement> varNames)
        {
            // A null ndid or a null list gives null instead of an exception.
            if (ndid == null || varNames == null)
                return null;
            // The type is the ID shifted right by 8 bits: for an ID of 0x0205 the shift gives 2
            // and the entry with ID 2 is returned. Null comes back when no entry matches.
            return varNames.FirstOrDefault(x => x.ID == (ulong)(ndid.ID >> 8));
        }

        private Script.Instruction m_Instruction;

        /// <param name="scripts">скрипты прибора (ID - FileID скрипта)</param>
        public ScriptInstructionActionCtrl(List<NameElement> scripts)
        {
            InitializeComponent();
            comboScript.ItemsSource = scripts;
            // Each action keeps its code as ID, which Init compares with Evcode and Apply writes
            // back, and also as Content.
            comboAction.ItemsSource = (from code in new CMDCODE[] { CMDCODE.SCRIPTCODE_STARTED, CMDCODE.SCRIPTCODE_STOPED, CMDCODE.SCRIPTCODE_RESTARTED }
                                       select new NameElement { ID = (ulong)code, Name = RubiconLink.ConvertEventCodeToString(code), Content = code }).ToList();
        }

        #region IInstructionCtrl Members

        public void Init(Script.Instruction instruction)
        {
            m_Instruction = instruction;
            // The script is found by comparing FileID with Ndid.ID. With no match the selection
            // stays null and Verify fails, and the ?. covers a null scripts list.
            comboScript.SelectedItem = (comboScript.ItemsSource as IEnumerable<NameElement>)?.FirstOrDefault(x => x.ID == m_Instruction.Ndid.ID);
            // An Evcode that matches no action, such as 0 after Clear, falls back to the first
            // entry, the start code.
            comboAction.SelectedItem = (comboAction.ItemsSource as IEnumerable<NameElement>).FirstOrDefault(x => x.ID == m_Instruction.Evcode);
            if (comboAction.SelectedItem == null)
                comboAction.SelectedIndex = 0;
        }

        public bool Verify(ref string result)
        {
            if (comboScript.SelectedItem == null)
            {
                result = "Не выбран скрипт";
                return false;
            }
            if (comboAction.SelectedItem == null)
            {
                result = "Не выбрано действие";
                return false;
            }
            return true;
        }

        public void Apply()
        {
            // Apply expects Verify to have passed: with no selection the cast gives null and
            // reading ID throws.
            m_Instruction.Evcode = (ushort)(comboAction.SelectedItem as NameElement).ID;
            // Only the ID part of Ndid is written here, and ND keeps its value.
            m_Instruction.Ndid.ID = (ushort)(comboScript.SelectedItem as NameElement).ID;
            m_Instruction.ArgType = Script.Instruction.ArgumentType.CONSTANT;
        }

        public void Clear()
        {
            // Clear zeroes the code and both parts of Ndid, so a later Init shows no script and
            // the first action.
            m_Instruction.Evcode = 0;
            m_Instruction.Ndid.ND = 0;
            m_Instruction.Ndid.ID = 0;
            m_Instruction.ArgType = Script.Instruction.ArgumentType.CONSTANT;
        }

        #endregion
    }
}
