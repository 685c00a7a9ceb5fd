namespace RubiconSrv.Data
{
    /// <summary>
    /// Уровень доступа (файлы 0x6000-0x60FF, версия 4: 0x9000-0x9FFF): [номер][флаги: бит 0 - запрет]
    /// </summary>
    public class AccessLevel : ConfigObject
    {
        public const int DATALENGTH = 2;
        public const ushort FIRST_ID_V4 = 0x9000;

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

        public AccessLevel(ushort version, byte id)
            : this(id)
        {
            Version = version;
        }

        public ushort Version { get; set; }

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
            get { return (ushort)((Version >= 4 ? FIRST_ID_V4 : (ushort)FILEIDS.ID_FIRST_ACCESSLEVEL) | ID); }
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
