using System;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Доступ пользователя в область (запись списка AID прибора, файл AIDList.FILEID):
    /// [пользователь u16][номер записи у пользователя u16][ID области u16][позиция области u16].
    /// Владелец (ComplexID) - пользователь, ObjIndex - номер записи у пользователя
    /// </summary>
    public class AID : Object
    {
        public const int DATALENGTH = 8;

        /// <param name="version">версия пакета: 0 - V3, 1 - V4</param>
        public AID(int version, ushort areaID, ushort userID)
        {
            Version = version;
            AreaID = areaID;
            UserID = userID;
        }

        public AID(int version, byte[] data)
            : base(data)
        {
            Version = version;
        }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        public int Version { get; private set; }

        public ushort UserID
        {
            get { return BitConverter.ToUInt16(Data, 0); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 0); }
        }

        public override uint ComplexID
        {
            get { return UserID; }
            set { UserID = (ushort)value; }
        }

        public override ushort ObjIndex
        {
            get { return BitConverter.ToUInt16(Data, 2); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 2); }
        }

        public ushort AreaID
        {
            get { return BitConverter.ToUInt16(Data, 4); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 4); }
        }

        /// <summary>
        /// Позиция области в списке областей прибора (AreasConfigV4.AreaPosition)
        /// </summary>
        public ushort AreaPosition
        {
            get { return BitConverter.ToUInt16(Data, 6); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 6); }
        }

        /// <summary>
        /// Запись без области
        /// </summary>
        public bool Empty
        {
            get { return AreaID == 0; }
        }
    }
}
