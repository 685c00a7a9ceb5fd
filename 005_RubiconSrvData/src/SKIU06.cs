namespace RubiconSrv.Data
{
    /// <summary>
    /// СКИУ-06: 6 выходов, 8 входов; по 2 байта и байту флагов на выход, как у СКИУ-02
    /// </summary>
    public class SKIU06 : Hardware
    {
        public const int SKIU_RELAYS_MAX_NUM = 6;
        public const int DATALENGTH = SKIU_RELAYS_MAX_NUM * 2 + SKIU_RELAYS_MAX_NUM * 1;

        public SKIU06(int line)
            : base(HARDWARETYPE.HT_SKIU06, Hardware.GetDataLen(line, DATALENGTH), line) { }

        public SKIU06(byte[] data, ushort handler)
            : base(data, handler) { }

        public override HARDWARETYPE HWType
        {
            get { return HARDWARETYPE.HT_SKIU06; }
        }
    }
}
