/*
 * Represents one 52-byte user record, with properties that read and write fixed offsets in Data.
 * The record is exchanged with the device through the BC_PCCMD_USERS read, write and delete
 * commands. Static helpers convert key numbers to and from 8-byte BCD and derive a user identifier
 * and display text from raw key bytes.
 */
using System;
using System.Linq;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Пользователь базы данных прибора (файл 0x1040): [номер u16][имя 32 байта][уровень доступа][резерв]
    /// [ключ Touch Memory u64][ключ Wiegand u64] (0 - ключа нет)
    /// </summary>
    public class UserDB : Object
    {
        public const int NAMELENGTH = 32;
        /// <summary>
        /// 2 + 32 + 2 + 8 + 8 = 52 bytes: the number is at offset 0, the name at 2, the access
        /// level at 34, a spare byte at 35, the Touch Memory key at 36 and the Wiegand key at 44.
        /// </summary>
        public const int DATALENGTH = 2 + NAMELENGTH + 2 + 8 + 8;

        private enum USERCMD : byte
        {
            READ = 1,
            WRITE = 2,
            DELETE = 3
        }

        public enum IdType
        {
            Wiegand,
            IButton
        }

        public UserDB()
        {
        }

        public UserDB(byte[] data)
            : base(data)
        {
        }

        /// <param name="isHw3">формат записи один для всех версий прибора</param>
        public UserDB(ushort number, bool isHw3)
        {
            Number = number;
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

        public string Name
        {
            get { return RubiconConfigObject.GetNillTerminatedString(Data, 2); }
            set
            {
                byte[] text = RubiconConfigObject.SetName(value, false);
                // The whole 32-byte field is cleared first so that a shorter name is followed by
                // zeros; a longer name is cut to 32 bytes.
                Array.Clear(Data, 2, NAMELENGTH);
                Array.Copy(text, 0, Data, 2, Math.Min(text.Length, NAMELENGTH));
            }
        }

        /// <summary>
        /// Номер уровня доступа пользователя
        /// </summary>
        public byte AccessLevel
        {
            get { return Data[2 + NAMELENGTH]; }
            set { Data[2 + NAMELENGTH] = value; }
        }

        public ulong IButton
        {
            get { return BitConverter.ToUInt64(Data, 4 + NAMELENGTH); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 4 + NAMELENGTH); }
        }

        public ulong Wiegand
        {
            get { return BitConverter.ToUInt64(Data, 12 + NAMELENGTH); }
            set { BitConverter.GetBytes(value).CopyTo(Data, 12 + NAMELENGTH); }
        }

        public override string ToString()
        {
            return Name;
        }

        #region Обмен с прибором (BC_PCCMD_USERS: [команда][номер u16][запись])
        public RETCODE DoRead(RubiconLink link)
        {
            byte[] ans;
            // The record is copied only on RC_OK and when the answer holds at least 4 + 52 = 56
            // bytes; in the answer the record starts at offset 4.
            RETCODE rc = link.DoBaseCommand(BASECOMMAND.BC_PCCMD_USERS, Command(USERCMD.READ, false), out ans);
            if (rc == RETCODE.RC_OK && ans.Length >= 4 + DATALENGTH)
                Array.Copy(ans, 4, Data, 0, DATALENGTH);
            return rc;
        }

        public RETCODE DoWrite(RubiconLink link)
        {
            byte[] ans;
            return link.DoBaseCommand(BASECOMMAND.BC_PCCMD_USERS, Command(USERCMD.WRITE, true), out ans);
        }

        public RETCODE DoDelete(RubiconLink link)
        {
            byte[] ans;
            return link.DoBaseCommand(BASECOMMAND.BC_PCCMD_USERS, Command(USERCMD.DELETE, false), out ans);
        }

        private byte[] Command(USERCMD cmd, bool withData)
        {
            // A request is the command byte plus the user number, 3 bytes in all; a write adds the
            // full 52-byte record, for 55 bytes.
            byte[] res = new byte[3 + (withData ? DATALENGTH : 0)];
            res[0] = (byte)cmd;
            BitConverter.GetBytes(Number).CopyTo(res, 1);
            if (withData)
                Array.Copy(Data, 0, res, 3, DATALENGTH);
            return res;
        }
        #endregion

        #region BCD (8 байт, по две цифры в байте, 0xA - пустая цифра)
        public static ulong FromBcd(byte[] bcd)
        {
            ulong res = 0;
            foreach (byte b in bcd)
            {
                foreach (int digit in new int[] { b >> 4, b & 0x0F })
                {
                    // Returns at the first nibble above 9, so the 0xA filler ends the number; for
                    // example, 12 3A AA ... decodes to 123.
                    if (digit > 9)
                        return res;
                    res = res * 10 + (ulong)digit;
                }
            }
            return res;
        }

        public static byte[] ToBcd(ulong value)
        {
            // All 16 nibbles start as the empty digit 0xA, and digits fill from the high nibble of
            // byte 0, so 123 gives 12 3A AA AA AA AA AA AA. The value 0 leaves every byte at 0xAA,
            // which FromBcd reads back as 0. Only the first 16 digits are stored.
            byte[] res = Enumerable.Repeat((byte)0xAA, 8).ToArray();
            string digits = value == 0 ? "" : value.ToString();
            for (int i = 0; i < digits.Length && i < 16; i++)
            {
                int digit = digits[i] - '0';
                res[i / 2] = (i % 2 == 0) ? (byte)((res[i / 2] & 0x0F) | (digit << 4)) : (byte)((res[i / 2] & 0xF0) | digit);
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Идентификатор пользователя из кода ключа: Wiegand-26 "серия,номер", iButton - 6 байт номера в hex
        /// </summary>
        public static ulong GetUserIdentifier(byte[] bytes, IdType idType, out string text)
        {
            byte[] buf = new byte[8];
            CopyArray(bytes, buf, 0, 0);
            ulong id = BitConverter.ToUInt64(buf, 0);
            if (idType == IdType.Wiegand)
            {
                // Wiegand keeps the low 24 bits: the top 8 are the series and the low 16 are the
                // number, so 0x0A1234 gives "10,4660".
                id &= 0xFFFFFF;
                text = string.Format("{0},{1}", id >> 16, id & 0xFFFF);
            }
            else
            {
                // iButton keeps the low 48 bits and shows them as 12 uppercase hex digits.
                id &= 0xFFFFFFFFFFFF;
                text = id.ToString("X12");
            }
            return id;
        }
    }
}
