/*
 * Contract for settings editors: Init loads, Back reverts, Apply commits, UnInit releases, with
 * change events.
 */
using RubiconSrv.Data;


namespace RubiconServerCtrls
{
    public delegate void OnChanged();
    public interface IServerCtrl
    {
        void Init(RubiconSrv.Data.ConfigObject obj, bool isCreateNew);
        void Back();
        void Apply();
        void UnInit();
        event OnChanged Changed;
        event OnChanged BadData;
    }
}
