/*
 * Wraps a configuration object that the device can control. It holds the object's SNID and NDID
 * and builds control commands, choosing the identifier form by Version, then sends them through
 * Rubicon.DoBaseCommand. Static helpers convert names between strings and device bytes in
 * DeviceEncoding, either length-prefixed or zero-terminated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RubiconSrv.Data
{
    /// <summary>
    /// Объект конфигурации, которым можно управлять в приборе (область, ТСО)
    /// </summary>
    public class RubiconConfigObject : Object
    {
        private SNID m_SNID;
        private NDID m_NDID;

        public RubiconConfigObject()
        {
        }

        public RubiconConfigObject(byte[] data)
            : base(data)
        {
        }

        public RubiconConfigObject(ushort version)
            : base((byte[])null)
        {
            // длина данных зависит от версии
            Version = version;
            Data = new byte[DataLength];
        }

        public ushort Version { get; set; }

        public virtual SNID ObjSNID
        {
            get { return m_SNID; }
            set { m_SNID = value; }
        }

        public virtual NDID ObjNDID
        {
            get { return m_NDID; }
            set { m_NDID = value; }
        }

        /// <summary>
        /// Команда объекту: [SNID|NDID][код u16][пользователь u16][параметры]
        /// </summary>
        public RETCODE DoAction(ushort userID, CMDCODE code, byte[] param = null)
        {
            List<byte> cmd = new List<byte>();
            BASECOMMAND bc;
            // Version 4 and above address the object by its NDID with BC_NDID_CONTROL, and lower
            // versions use the SNID with BC_OBJ_CONTROL. In both cases exactly LENGTH bytes are
            // copied, starting at m_Index of the identifier's buffer.
            if (Version >= 4)
            {
                bc = BASECOMMAND.BC_NDID_CONTROL;
                cmd.AddRange(ObjNDID.Data.Skip(ObjNDID.m_Index).Take(NDID.LENGTH));
            }
            else
            {
                bc = BASECOMMAND.BC_OBJ_CONTROL;
                cmd.AddRange(ObjSNID.Data.Skip(ObjSNID.m_Index).Take(SNID.LENGTH));
            }
            // The code and the user ID take two bytes each, in BitConverter's host byte order, and
            // follow the identifier directly.
            cmd.AddRange(BitConverter.GetBytes((ushort)code));
            cmd.AddRange(BitConverter.GetBytes(userID));
            if (param != null)
                cmd.AddRange(param);
            // The device's answer is discarded, so only the return code reaches the caller.
            byte[] ans;
            return Rubicon.DoBaseCommand(bc, cmd.ToArray(), out ans);
        }

        #region Имена
        /// <summary>
        /// Имя с байтом длины в позиции index
        /// </summary>
        public static string GetName(byte[] data, int index)
        {
            // The byte at index holds the length and the text starts right after it; for example
            // data[index] = 3 decodes the three bytes at index+1 to index+3.
            return GetName(data, index + 1, data[index]);
        }

        public static string GetName(byte[] data, int index, int length)
        {
            return DeviceEncoding.GetString(data, index, length);
        }

        public static string GetNillTerminatedString(byte[] data, int index)
        {
            // Reads up to the first zero byte at or after index, or to the end of the array when
            // there is no zero byte.
            int end = Array.IndexOf(data, (byte)0, index);
            return DeviceEncoding.GetString(data, index, (end < 0 ? data.Length : end) - index);
        }

        /// <summary>
        /// Имя в байтах прибора, с байтом длины впереди или без него
        /// </summary>
        public static byte[] SetName(string name, bool withLength)
        {
            // A null name is encoded as an empty string; with withLength the result is one byte
            // longer and starts with the encoded length.
            byte[] text = DeviceEncoding.GetBytes(name ?? "");
            if (!withLength)
                return text;
            byte[] res = new byte[text.Length + 1];
            res[0] = (byte)text.Length;
            text.CopyTo(res, 1);
            return res;
        }
        #endregion
    }
}
