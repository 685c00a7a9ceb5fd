namespace RubiconSrv.Data
{
    /// <summary>
    /// Уровень доступа (файлы 0x6000-0x60FF): [номер][флаги: бит 0 - запрет]
    /// </summary>
    public class AccessLevel : ConfigObject
    {
        public const int DATALENGTH = 2;

        public AccessLevel()
        {
        }

        public AccessLevel(byte[] data)
            : base(data)
        {
        }

        public AccessLevel(byte id)
        {
            ID = id;
            Name = "Уровень доступа " + id;
        }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        public byte ID
        {
            get { return Data[0]; }
            set { Data[0] = value; }
        }

        public ushort FullId
        {
            get { return (ushort)((ushort)FILEIDS.ID_FIRST_ACCESSLEVEL | ID); }
        }

        public bool IsDeny
        {
            get { return GetBit(Data[1], 0); }
            set { Data[1] = SetBit(Data[1], 0, value); }
        }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
