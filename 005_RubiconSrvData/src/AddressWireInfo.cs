/*
 * Decodes a binary status block for an address line into eight 16-bit error counters, an error
 * code, a flags byte, a write-progress percentage and 256 two-bit device states packed four to a
 * byte. The constructor parses everything at once. ToString then formats the counters, the
 * packet-loss figure and, when flag bit 0 is set, the progress.
 */
using System;

namespace RubiconSrv.Data
{
    public class AddressWireInfo
    {
        private byte[] m_data;
        /// <summary>
        /// ToString reads indices 0-2 as CRC, Hw and Wire error counts and index 3 as lost packets
        /// in hundredths of a percent.
        /// </summary>
        private UInt16[] errors;

        public ERRORCODE errorcode;  // код ошибки
        private byte flags;          // флаги
        public byte percent;         // процент записи настроек в АУ

        public enum AUSTATE : byte
        {
            AUSTATE_UNCONFIGURED = 0,
            AUSTATE_NO_CONNECTION = 1,
            AUSTATE_NOT_SYNCED = 2,
            AUSTATE_ONLINE = 3,
            AUSTATE_UNKNOWN = 255,
            AU_UNKNOWN = AUSTATE_UNKNOWN
        }

        public AUSTATE[] austates;

        public bool ViewPercent { get { return (flags & 0x01) > 0; } }

        public AddressWireInfo(byte[] data)
        {
            errors = new UInt16[8];
            austates = new AUSTATE[256];

            m_data = data;
            // A null array is treated as empty, so every field keeps its default and every state
            // becomes unknown.
            if (data == null)
                data = new byte[0];

            // pos advances even when a field is missing, so offsets are fixed: counters 0-15,
            // errorcode 16-17, flags 18, percent 19, states from 20.
            int pos = 0;

            for(int i = 0; i < errors.Length; i++)
            {
                if (data.Length >= pos + 2)
                    errors[i] = BitConverter.ToUInt16(data, pos);
                pos += 2;
            }

            if (data.Length >= pos + 2)
                errorcode = (ERRORCODE)BitConverter.ToUInt16(data, pos);
            pos += 2;
            if (data.Length > pos)
                flags = data[pos];
            pos++;
            if (data.Length > pos)
                percent = data[pos];
            pos++;

            for (int i = 0; i < 256; i++)
            {
                // Four states per byte, lowest bits first: for i = 5, idx = 20 + 1 = 21 and the
                // shift is (5 & 3) << 1 = 2, giving bits 2-3 of byte 21.
                int idx = pos + (i >> 2);
                austates[i] = idx < data.Length
                    ? (AUSTATE)(byte)((data[idx] >> ((i & 3) << 1)) & 3)
                    : AUSTATE.AUSTATE_UNKNOWN;
            }
        }

        public override string ToString()
        {
            string info = "Количество ошибок: ";
            // Only the first three counters form the total; counts 3, 0, 2 give "3 (CRC 3, Wire
            // 2)".
            int total = errors[0] + errors[1] + errors[2];
            info += total.ToString();
            if (total > 0)
            {
                info+= " (";
                if (errors[0] > 0)
                {
                    info += "CRC ";
                    info += errors[0].ToString();
                }
                if (errors[1] > 0)
                {
                    if (errors[0] > 0)
                        info += ", ";
                    info += "Hw ";
                    info += errors[1].ToString();
                }
                if (errors[2] > 0)
                {
                    if (errors[0] + errors[1] > 0)
                        info += ", ";
                    info += "Wire ";
                    info += errors[2].ToString();
                }
                info += ")";
            }

            if (errors[3] > 0)
            {
                // Stored in hundredths, so 1234 prints as 12.34%.
                float f = (float)errors[3] / 100;
                info += "\nПроцент потерянных пакетов: " + f.ToString() + "%";
            }

            if (ViewPercent)
            {
                info += "\nИдет запись настроек в АУ: ";
                info += percent;
                info += "%";
            }

            return info;
        }
    }
}
