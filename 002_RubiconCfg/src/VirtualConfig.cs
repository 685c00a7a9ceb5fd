/*
 * A ConfigObject subclass whose only member is a constructor calling the base one.
 */
using RubiconSrv.Data;

namespace RubiconCfg
{
    public class VirtualConfig : ConfigObject
    {
        public VirtualConfig() : base() { }
    }
}
