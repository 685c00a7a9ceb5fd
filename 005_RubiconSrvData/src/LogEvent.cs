/*
 * Parses one event-log entry from bytes: a packed time, two addresses in either 4-byte NDID or
 * 6-byte SNID form, a command, a two-byte status or user number, and an error code. Parsing stops
 * at the first field that does not fit and leaves the rest at their defaults. The helper methods
 * extract a card identifier from the bytes that follow the command.
 */
using System;

namespace RubiconSrv.Data
{
    public class LogEvent
    {
        public LogEvent(byte[] data, bool woSnid)
        {
            WithoutSnid = woSnid;
            GetFieldsByData(data);
        }

        /// <summary>
        /// Builds an empty event to be filled through the setters; WithoutSnid still decides which
        /// address properties apply.
        /// </summary>
        public LogEvent(bool woSnid)
        {
            WithoutSnid = woSnid;
        }

        void GetFieldsByData(byte[] data)
        {
            if (data == null || data.Length == 0)
                return;
            
            Int32 pos = 0;

            #region Время
            if (data.Length >= pos + 4)
                EventTime = Clock.UnpackTime(BitConverter.ToUInt32(data, pos));
            else
                return;
            pos += 4;
            #endregion Время

            // Offsets differ by mode. With NDIDs the command is at 12-13, the status at 14-15 and
            // the error at 16-17; with SNIDs they are at 16-17, 18-19 and 20-21.
            if (WithoutSnid)
            {
                #region NDID
                if (data.Length >= pos + 4)
                    area = new ConfigObject.NDID(data, pos);
                else
                    return;
                pos += 4;
                #endregion NDID

                #region NDID
                if (data.Length >= pos + 4)
                    node = new ConfigObject.NDID(data, pos);
                else
                    return;
                pos += 4;
                #endregion NDID

            }
            else
            {
                #region snidDest
                if (data.Length >= pos + 6)
                    snidDest = new ConfigObject.SNID(data, pos);
                else
                    return;
                pos += 6;
                #endregion snidDest

                #region snidSrc
                if (data.Length >= pos + 6)
                    snidSrc = new ConfigObject.SNID(data, pos);
                else
                    return;
                pos += 6;
                #endregion snidSrc
            }
            
            #region Command
            if (data.Length >= pos + 2)
                Command = (CMDCODE)BitConverter.ToUInt16(data, pos);
            else
                return;
            pos += 2;
            #endregion Command

            // AdditionParams takes everything after the command, so it also holds the status and
            // error-code bytes parsed below.
            if (data.Length - pos > 0)
            {
                AdditionParams = new byte[data.Length - pos];
                Array.Copy(data, pos, AdditionParams, 0, AdditionParams.Length);
            }

            #region ExtendedStatus
            if (data.Length >= pos + ExtendedStatus.STATUSLENGTH)
            {
                // The status gets its own copy, so editing Status leaves the input array
                // untouched.
                byte[] newdata = new byte[ExtendedStatus.STATUSLENGTH];
                Array.Copy(data, pos, newdata, 0, newdata.Length);
                // Only command 0 carries a status. For other commands the same two bytes are the
                // user number, so only one of Status and UserNum is set.
                if (Command == 0)
                    Status = new ExtendedStatus(newdata);
                else
                    UserNum = BitConverter.ToUInt16(newdata, 0);
            }
            else
                return;
            pos += ExtendedStatus.STATUSLENGTH;
            #endregion ExtendedStatus
            
            #region ErrorCode
            if (data.Length >= pos + 2)
                ErrorCode = (ERRORCODE)BitConverter.ToUInt16(data, pos);
            #endregion ErrorCode 
        }
        
        public bool WithoutSnid { get; private set; }
        public DateTime EventTime { get; set; }
        public ConfigObject.SNID snidDest { get; set; }
        public ConfigObject.SNID snidSrc { get; set; }
        public ConfigObject.NDID area { get; set; }
        public ConfigObject.NDID node { get; set; }
        public CMDCODE Command { get; set; }
        public ExtendedStatus Status { get; set; }
        public UInt16 UserNum { get; set; }
        public ERRORCODE ErrorCode { get; set; }
        public byte[] AdditionParams { get; set; }

        #region Карта пользователя
        public UInt64 GetWiegandFromAdditional(out string result)
        {
            return GetIdentifierFromAdditional(AdditionParams, UserDB.IdType.Wiegand, out result);
        }

        public UInt64 GetIButtonFromAdditional(out string result)
        {
            return GetIdentifierFromAdditional(AdditionParams, UserDB.IdType.IButton, out result);
        }

        /// <summary>
        /// Skips the first two bytes, which are the status or user-number slot, and passes the rest
        /// to UserDB.GetUserIdentifier, so 10 bytes give an 8-byte identifier. With two or fewer
        /// bytes it returns 0 and an empty result.
        /// </summary>
        internal static UInt64 GetIdentifierFromAdditional(Byte[] AdditionParams, UserDB.IdType idType, out string result)
        {
            result = string.Empty;

            if (AdditionParams == null || AdditionParams.Length == 0)
                return 0;

            if (AdditionParams.Length <= 2)
                return 0;

            byte[] bytes = new byte[AdditionParams.Length - 2];

            ConfigObject.CopyArray(AdditionParams, bytes, 2, 0);

            return UserDB.GetUserIdentifier(bytes, idType, out result);
        }
        #endregion Карта пользователя
    }
}
