/*
 * Turns one LogEvent into display strings for a journal row: time, event text, area, device, user,
 * extra text and a colour code. The constructor stores the event, then calls one of two decoders
 * chosen by WithoutSnid. Each decoder resolves names through the dictionaries passed in and falls
 * back to the identifiers' own ToString or fixed text. Both decoders split events the same way:
 * command events get user and command text, while status changes get a hint and colour from
 * Helper. Fields a path does not set stay at their defaults, so User is null for status changes.
 */
using RubiconSrv.Data;
using RubiconSrv.Links;
using System.Collections.Generic;

namespace RubiconCfg {
    public class RubiconEventObject
    {
        /// <summary>
        /// Background exposes the numeric value of these members (COLOR_FIRE is 0 and COLOR_COMMAND
        /// is 9), so reordering them changes the numbers callers receive.
        /// </summary>
        public enum COLORTYPE : uint { COLOR_FIRE, COLOR_ALARM, COLOR_NOT_READY, COLOR_FAULT, COLOR_BYPASS, COLOR_ON, COLOR_TECH, COLOR_ARMED, COLOR_DEFAULT, COLOR_COMMAND };
        /// <summary>
        /// Both decoders read this field rather than their le parameter, so it must be set before
        /// either is called, as the constructor does.
        /// </summary>
        private LogEvent logEvent;
        /// <summary>
        /// Formatted with the current culture's default DateTime format.
        /// </summary>
        public string Date { get { return logEvent.EventTime.ToString(); } }
        public uint Background { get { return (uint)m_background; } }
        public string LogEvent { get { return m_logevent; } }
        public string SrcArea { get { return m_area; } }
        public string SrcTCO { get { return m_tco; } }
        public string User { get { return m_user; } }
        public string Additional { get { return m_additional; } }
        private COLORTYPE m_background;
        private string m_logevent;
        private string m_area;
        private string m_tco;
        private string m_user;
        private string m_additional;
        /// <summary>
        /// Adds user text only for the three access command codes, and only when AdditionParams
        /// holds at least 4 bytes. Every other case returns an empty string.
        /// </summary>
        private string AdditionalCommandData(LogEvent le, Dictionary<ulong, string> AllUsersNames, Dictionary<ulong, string> AllDevicesNames, ulong sn)
        {
            string res = "";
            if (le.AdditionParams == null || le.AdditionParams.Length < 4)
                return res;
            switch (le.Command)
            {
                case CMDCODE.ACCODE_ACCESS_PASSED:
                case CMDCODE.ACCODE_ACCESS_DENY:
                case CMDCODE.ACCODE_ACCESS_ALLOWED:
                    // Reads bytes 2 and 3 in machine byte order. On a little-endian machine, 0x07
                    // 0x00 gives user 7.
                    ushort userNum = System.BitConverter.ToUInt16(le.AdditionParams, 2);
                    // User keys put the user number in the upper 32 bits and the serial number in
                    // the lower bits. User 7 with sn 0x10 gives key 0x0000000700000010.
                    if (!AllUsersNames.TryGetValue(((ulong)userNum << 32) | sn, out res))
                    {
                        res = "Пользователь " + userNum;
                    }
                    res = ": " + res;
                    break;
                default:
                    break;
            }
            return res;
        }
        /// <summary>
        /// Decoder for events that carry serial-number identifiers. Device keys put the ID in the
        /// top 16 bits and the serial number below, so ID 16400 with serial 5 gives (16400 &lt;&lt;
        /// 48) | 5.
        /// </summary>
        public void DecodeSNID(LogEvent le, Dictionary<ulong, string> AllUsersNames, Dictionary<ulong, string> AllDevicesNames, ulong sn)
        {
            // A destination ID strictly between 16384 and 20480 takes this branch. Here both names
            // are resolved, and each falls back to the identifier's ToString.
            if (logEvent.snidDest.ID > 16384 && logEvent.snidDest.ID < 20480)
            {
                string area, tco;
                if (!AllDevicesNames.TryGetValue((((ulong)logEvent.snidDest.ID) << 48) | logEvent.snidDest.SerialNumber, out area))
                {
                    area = logEvent.snidDest.ToString();
                }
                if (!AllDevicesNames.TryGetValue(((ulong)logEvent.snidSrc.ID << 48) | logEvent.snidSrc.SerialNumber, out tco))
                {
                    tco = logEvent.snidSrc.ToString();
                }
                m_area = area;
                m_tco = tco;
            }
            else
            {
                string tco;
                if (!AllDevicesNames.TryGetValue((((ulong)logEvent.snidSrc.ID) << 48) | logEvent.snidSrc.SerialNumber, out tco))
                {
                    tco = logEvent.snidSrc.ToString();
                }
                // The event's area name comes from the source when the source ID lies in that same
                // range. Otherwise the destination name is used, or "-" when that lookup fails.
                if (logEvent.snidSrc.ID > 16384 && logEvent.snidSrc.ID < 20480)
                {
                    m_area = tco;
                    m_tco = "-";
                }
                else
                {
                    m_area = "-";
                    // TryGetValue sets its out argument to null on a miss, so the "-" must be
                    // reassigned after a failed lookup.
                    if (!AllDevicesNames.TryGetValue((((ulong)logEvent.snidDest.ID) << 48) | logEvent.snidDest.SerialNumber, out m_area))
                    {
                        m_area = "-";
                    }
                    m_tco = tco;
                }
            }
            // User number 0 and 0xFFFF get fixed text without a dictionary lookup. Any other
            // number is looked up with the same key layout as AdditionalCommandData, and a miss
            // gives the literal prefix plus the number.
            if (logEvent.Command != CMDCODE.CMDCODE_STATUS_CHANGED)
            {
                if (logEvent.UserNum == 0)
                {
                    m_user = "Администратор";
                }
                else
                {
                    if (logEvent.UserNum == 0xFFFF)
                    {
                        m_user = "";
                    }
                    else
                    {
                        if (!AllUsersNames.TryGetValue((((ulong)logEvent.UserNum) << 32) | sn, out m_user))
                            m_user = "Пользователь " + logEvent.UserNum.ToString();
                    }
                }

                m_logevent = RubiconLink.ConvertEventCodeToString(logEvent.Command);
                m_logevent += AdditionalCommandData(logEvent, AllUsersNames, AllDevicesNames, sn);
                m_background = COLORTYPE.COLOR_COMMAND;
                return;
            }
            // Status changes with a destination ID of 0 use the TCO hint and colour. A source in
            // the area range uses the area hint, and every other case falls back to TCO.
            if (logEvent.snidDest.ID == 0)
            {
                m_logevent = Helper.GetTCOHint(logEvent.Status);
                m_background = Helper.GetTCOColorType(logEvent.Status);
                return;
            }
            if (logEvent.snidSrc.ID > 16384 && logEvent.snidSrc.ID < 20480)
            {
                m_logevent = Helper.GetAreaHint(logEvent.Status);
                m_background = Helper.GetAreaColorType(logEvent.Status);
                return;
            }
            m_logevent = Helper.GetTCOHint(logEvent.Status);
            m_background = Helper.GetTCOColorType(logEvent.Status);
        }
        /// <summary>
        /// Mirrors DecodeSNID for events without serial-number identifiers. It uses area and node
        /// identifiers, an upper bound of 24576, and keys built as (ID &lt;&lt; 48) | (ND &lt;&lt;
        /// 32) | sn.
        /// </summary>
        public void DecodeNDID(LogEvent le, Dictionary<ulong, string> AllUsersNames, Dictionary<ulong, string> AllDevicesNames, ulong sn)
        {
            if (logEvent.area.ID > 16384 && logEvent.area.ID < 24576)
            {
                string area, tco;
                // With ID 16400, ND 2 and sn 5, the key is (16400 << 48) | (2 << 32) | 5. The node
                // number and serial number share the lower 48 bits.
                if (!AllDevicesNames.TryGetValue((((ulong)logEvent.area.ID) << 48) | (((ulong)logEvent.area.ND) << 32) | sn, out area))
                {
                    area = logEvent.area.ToString();
                }
                if (!AllDevicesNames.TryGetValue(((ulong)logEvent.node.ID << 48) | ((ulong)logEvent.node.ND << 32) | sn, out tco))
                {
                    tco = logEvent.node.ToString();
                }
                m_area = area;
                m_tco = tco;
            }
            else
            {
                string tco;
                if (!AllDevicesNames.TryGetValue((((ulong)logEvent.node.ID) << 48) | ((ulong)logEvent.node.ND << 32) | sn, out tco))
                {
                    tco = logEvent.node.ToString();
                }
                if (logEvent.node.ID > 16384 && logEvent.node.ID < 24576)
                {
                    m_area = tco;
                    m_tco = "-";
                }
                else
                {
                    m_area = "-";
                    if (!AllDevicesNames.TryGetValue((((ulong)logEvent.area.ID) << 48) | ((ulong)logEvent.area.ND << 32) | sn, out m_area))
                    {
                        m_area = "-";
                    }
                    m_tco = tco;
                }
            }
            // The same user and command handling as DecodeSNID.
            if (logEvent.Command != CMDCODE.CMDCODE_STATUS_CHANGED)
            {
                if (logEvent.UserNum == 0)
                {
                    m_user = "Администратор";
                }
                else
                {
                    if (logEvent.UserNum == 0xFFFF)
                    {
                        m_user = "";
                    }
                    else
                    {
                        if (!AllUsersNames.TryGetValue((((ulong)logEvent.UserNum) << 32) | sn, out m_user))
                            m_user = "Пользователь " + logEvent.UserNum.ToString();
                    }
                }

                m_logevent = RubiconLink.ConvertEventCodeToString(logEvent.Command);
                m_logevent += AdditionalCommandData(logEvent, AllUsersNames, AllDevicesNames, sn);
                m_background = COLORTYPE.COLOR_COMMAND;
                return;
            }
            if (logEvent.area.ID == 0)
            {
                m_logevent = Helper.GetTCOHint(logEvent.Status);
                m_background = Helper.GetTCOColorType(logEvent.Status);
                return;
            }
            if (logEvent.node.ID > 16384 && logEvent.node.ID < 24576)
            {
                m_logevent = Helper.GetAreaHint(logEvent.Status);
                m_background = Helper.GetAreaColorType(logEvent.Status);
                return;
            }
            m_logevent = Helper.GetTCOHint(logEvent.Status);
            m_background = Helper.GetTCOColorType(logEvent.Status);
        }
        /// <summary>
        /// Sets defaults before decoding because the decoders assign only some fields. Background
        /// stays COLOR_DEFAULT unless a path replaces it, and Additional stays empty.
        /// </summary>
        public RubiconEventObject(LogEvent le, Dictionary<ulong, string> AllUsersNames, Dictionary<ulong, string> AllDevicesNames, ulong sn)
        {
            m_background = COLORTYPE.COLOR_DEFAULT;
            logEvent = le;
            m_additional = "";
            // WithoutSnid chooses the decoder, and the two are never both run for one event.
            if (le.WithoutSnid)
            {
                DecodeNDID(le, AllUsersNames, AllDevicesNames, sn);
                return;
            }
            DecodeSNID(le, AllUsersNames, AllDevicesNames, sn);
        }
    }
}
