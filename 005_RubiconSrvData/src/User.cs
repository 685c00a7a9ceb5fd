/*
 * Represents one 8-byte user record: a 16-bit number at offset 0, a 16-bit access level at 2 and a
 * 32-bit numeric password at 4, each read and written in place in Data with BitConverter. ToString
 * combines the access label with the number, so an administrator numbered 5 prints as
 * "Администратор [ID: 5]".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RubiconSrv.Data
{
    public class User : ConfigObject
    {
        public const int DATALENGTH = 8;

        /// <summary>
        /// Stored as 16 bits; a value other than 1 or 3 is kept as read and shown by AccessToString
        /// with its number.
        /// </summary>
        public enum ACCESS : ushort
        {
            ACCESS_LEVEL_OPERATOR = 0x001,
            ACCESS_LEVEL_ADMINISTRATOR = 0x003,
        }

        public User()
        { }

        public User(byte[] data)
            :base(data)
        { }

        public User(ushort number)
        {
            Number = number;
        }

        /// <summary>
        /// Only the access level is set here, to operator.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            Access = ACCESS.ACCESS_LEVEL_OPERATOR;
        }

        protected override CONFIGTYPE ConfigType
        {
            get { return CONFIGTYPE.CONFIGTYPE_USER; }
        }

        protected override int DataLength
        {
            get { return DATALENGTH; }
        }

        public ushort Number
        {
            get { return BitConverter.ToUInt16(Data, 0); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 0); }
        }

        public ACCESS Access
        {
            get { return (ACCESS)BitConverter.ToUInt16(Data, 2); }
            set { BitConverter.GetBytes((ushort)value).CopyTo(Data, 2); }
        }

        public uint Password
        {
            get { return BitConverter.ToUInt32(Data, 4); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 4); }
        }

        public override string ToString()
        {
           return AccessToString(Access) + " [ID: " + Number + "]";
        }

        private static string AccessToString(ACCESS Access)
        {
            switch (Access)
            {
                case ACCESS.ACCESS_LEVEL_OPERATOR:       return "Оператор";
                case ACCESS.ACCESS_LEVEL_ADMINISTRATOR:  return "Администратор";
                default: return "[Неизвестный тип пользователя:" + (ushort)Access + "]";
            }
        }
    }
}
