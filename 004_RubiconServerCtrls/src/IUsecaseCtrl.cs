using System;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Редактор дополнительных параметров сценария использования ТС (TCO.AdditionParams)
    /// </summary>
    public interface IUsecaseCtrl
    {
        byte[] UCAddParam { get; }
        event EventHandler Changed;
    }
}
