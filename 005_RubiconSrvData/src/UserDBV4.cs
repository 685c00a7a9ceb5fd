using System;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Пользователь прибора V4: запись UserDB (в файле базы пользователей 0x1040) и данные доступа [число AID u8][ND узла AID u8].
    /// Данные доступа прибор в записи не хранит: при чтении из прибора Aids - число записей AID пользователя
    /// </summary>
    public class UserDBV4 : UserDB
    {
        public const int DATALENGTHV4 = DATALENGTH + 2;

        public UserDBV4()
        {
        }

        public UserDBV4(byte[] data)
            : base(new byte[DATALENGTHV4])
        {
            Array.Copy(data, Data, Math.Min(data.Length, DATALENGTHV4));
        }

        protected override int DataLength
        {
            get { return DATALENGTHV4; }
        }

        public ushort NumberL
        {
            get { return Number; }
            set { Number = value; }
        }

        /// <summary>
        /// Число записей AID пользователя: при записи пользователя в прибор записи с большими номерами удаляются
        /// </summary>
        public byte Aids
        {
            get { return Data[DATALENGTH]; }
            set { Data[DATALENGTH] = value; }
        }

        /// <summary>
        /// ND узла, к областям которого относятся AID пользователя (0 - сам прибор)
        /// </summary>
        public byte AidsNdid
        {
            get { return Data[DATALENGTH + 1]; }
            set { Data[DATALENGTH + 1] = value; }
        }
    }
}
