using RubiconSrv.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Редактор одной инструкции скрипта
    /// </summary>
    public interface IInstructionCtrl
    {
        void Init(Script.Instruction instruction);
        bool Verify(ref string result);
        void Apply();
        void Clear();
    }
}
