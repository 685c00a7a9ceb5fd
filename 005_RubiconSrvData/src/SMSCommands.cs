/*
 * Models a variable-length list of SMS command records. The 4-byte header holds the record count
 * in its first two bytes and a default flag in the third, and 28-byte Command records follow.
 * LoadData splits Data into Command objects and runs after construction from bytes. SaveData
 * rebuilds Data from the Commands list, so list edits reach Data, and anything serialised from it,
 * only after SaveData is called. Each Command is itself a ConfigObject over its own 28-byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RubiconSrv.Data
{
    public class SMSCommands : ConfigObject
    {
        public const int DATALENGTH = 4;

        /// <summary>
        /// Layout: bytes 0 to 15 pattern, 16 and 20 the two NDID views, 24 to 25 event code.
        /// </summary>
        public class Command : ConfigObject
        {
            public const int DATALENGTH = 28;            

            public Command()
            { }

            public Command(byte[] data)
                : base(data)
            {
                CreateNdids();
            }

            protected override void SetDefaultProperties()
            {
                base.SetDefaultProperties();
                CreateNdids();
                // Written through the NDID view just created, so CreateNdids has to run before
                // this line.
                Area.ID = 0x4000;
            }

            private void CreateNdids()
            {
                m_AreaSnid = new NDID(Data, 16);
                m_TcSnid = new NDID(Data, 20);
            }

            protected override int DataLength
            {
                get { return DATALENGTH; }
            }

            public string Pattern
            {
                get
                {
                    string value = string.Empty;
                    try
                    {
                        int length = 0;
                        for (length = 0; length < 16; length++)
                        {
                            // Zero-terminated within 16 bytes. The read scans to the first zero;
                            // the write copies a fresh zeroed 16-byte buffer so older trailing
                            // bytes are cleared.
                            if (Data[length] == 0x00) break;
                        }
                        value = ConfigObject.DeviceEncoding.GetString(Data, 0, length);
                    }
                    catch { }

                    return value;
                }
                set
                {
                    if (value.Length > 16)
                    {
                        value = value.Substring(0, 16);
                    }

                    byte[] pattern = new byte[16];
                    byte[] valueAsArray = ConfigObject.DeviceEncoding.GetBytes(value);
                    Array.Copy(valueAsArray, 0, pattern, 0, valueAsArray.Length);
                    pattern.CopyTo(Data, 0);
                }
            }

            public NDID Area
            {
                get { return m_AreaSnid; }
            }

            public NDID TC
            {
                get { return m_TcSnid; }
            }

            public CMDCODE EvCode
            {
                get { return (CMDCODE)BitConverter.ToUInt16(Data, 24); }
                set { BitConverter.GetBytes((ushort)value).CopyTo(Data, 24); }
            }

            NDID m_AreaSnid;

            NDID m_TcSnid;
        }

        public SMSCommands()
        { }

        public SMSCommands(byte[] data)
            : base(data)
        {
            LoadData();
        }

        protected override void SetDefaultProperties()
        {
            base.SetDefaultProperties();
            CreateCommands();
            Defaults_sms = 0x01;
        }

        private void CreateCommands()
        {
            Commands = new List<Command>();
        }

        public void LoadData()
        {
            // A fresh list is started so repeated loads replace the commands instead of appending
            // duplicates.
            CreateCommands();
            // The count is read as 16 bits at offset 0. With a count of 2, records are copied from
            // offsets 4 and 32, so Data must hold at least 60 bytes or Array.Copy throws.
            ushort count = BitConverter.ToUInt16(Data, 0);
            int offset = SMSCommands.DATALENGTH;
            for (int i = 0; i < count; offset += Command.DATALENGTH, i++)
            {
                byte[] cmdData = new byte[Command.DATALENGTH];
                Array.Copy(Data, offset, cmdData, 0, cmdData.Length);
                Commands.Add(new Command(cmdData));
            }
        }

        public void SaveData()
        {
            // New buffer of 4 + 28 × n bytes. The old header is copied first so bytes 2 and 3
            // survive, then bytes 0 to 1 are overwritten with the current count.
            byte[] smsData = new byte[4 + (Command.DATALENGTH * Commands.Count)];
            Array.Copy(Data, 0, smsData, 0, 4);
            BitConverter.GetBytes((ushort)Commands.Count).CopyTo(smsData, 0);
            int offset = 4;
            foreach (Command cmd in Commands)
            {
                Array.Copy(cmd.Data, 0, smsData, offset, Command.DATALENGTH);
                offset += Command.DATALENGTH;
            }
            // Data is replaced by the new array; the Command objects keep their own arrays and are
            // not re-read.
            Data = smsData;
        }

        protected override int DataLength
        {
            get { return SMSCommands.DATALENGTH; }
        }


        /// <summary>
        /// Header byte 2, set to 1 by the defaults.
        /// </summary>
        public byte Defaults_sms
        {
            get { return Data[2]; }
            set { Data[2] = value; }
        }

        public List<Command> Commands
        {
            get 
            { 
                return m_Commands; 
            }
            private set
            {
                m_Commands = value;
            }
        }

        private List<Command> m_Commands;
    }
}
