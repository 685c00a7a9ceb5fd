/*
 * Models a script as a variable-length record: an 8-byte header, then one 12-byte block per
 * instruction, then the name bytes. Name and Instructions are held as separate objects and are
 * brought into line with Data only by two calls. SaveData rebuilds the buffer from them, and
 * LoadData parses them back out, so callers must invoke these around any direct use of Data. The
 * nested Instruction type exposes its 12 bytes through overlapping typed views of its argument
 * area. Its two status classes read and write flag bits directly in a byte array they hold by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public class Script : ConfigObject
    {
        /// <summary>
        /// Header size. Byte 0 holds flags, byte 1 the name length, bytes 2-3 Evcode and bytes 6-7
        /// the instruction count.
        /// </summary>
        public const int DATALENGTH = 8;
        /// <summary>
        /// Creates an empty script with an empty instruction list; Name stays null until it is
        /// assigned or loaded.
        /// </summary>
        public Script(ushort id)
        {
            this.ID = id;
            CreateInstructions();
        }

        /// <summary>
        /// Keeps the raw record without parsing it, so LoadData must run before Name or
        /// Instructions reflect the bytes.
        /// </summary>
        public Script(ushort id, byte[] data)
            : base(data)
        {
            this.ID = id;
        }

        /// <summary>
        /// Resets the instruction list to empty and turns on both logging bits, bits 2 and 3 of
        /// byte 0.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            CreateInstructions();
            base.SetDefaultProperties();
            Log_command = true;
            Log_started = true;
        }

        void CreateInstructions()
        {
            Instructions = new List<Instruction>();
        }

        /// <summary>
        /// Size of the serialized form, derived from the current Name and Instructions rather than
        /// from the buffer. It counts one byte per character of Name, so a 5-character name with 3
        /// instructions gives 8 + 36 + 5 = 49 bytes.
        /// </summary>
        protected override int DataLength
        {
            get
            {
                return DATALENGTH + (string.IsNullOrEmpty(Name) ? 0 : Name.Length) + (Instructions == null ? 0 : Instructions.Count * 12);
            }
        }

        /// <summary>
        /// Script number, which also forms the low part of FileID.
        /// </summary>
        public ushort ID { get; set; }

        /// <summary>
        /// Tags the ID with 0x3000 to form the file identifier, so ID 7 becomes 0x3007.
        /// </summary>
        public ushort FileID
        {
            get
            {
                return (ushort)(0x3000 | ID);
            }
        }

        /// <summary>
        /// Rebuilds Data from Name and Instructions. It keeps the existing header bytes, overwrites
        /// the name length and the instruction count, then lays out the instructions from offset 8
        /// and the name after them. With 3 instructions they fill offsets 8-43 and the name starts
        /// at 44.
        /// </summary>
        public void SaveData()
        {
            byte[] myData = new byte[DataLength];
            // Copies the first 8 bytes, which is how the flags and Evcode carry over; the current
            // Data must therefore hold at least the header.
            Array.Copy(Data, 0, myData, 0, DATALENGTH);

            // имя
            if (string.IsNullOrEmpty(Name))
                myData[1] = 0; // длина имени
            else
                myData[1] = (byte)(Name.Length);

            // инструкции
            if (Instructions != null && Instructions.Count > 0)
                BitConverter.GetBytes((ushort)Instructions.Count).CopyTo(myData, 6);
            else
                BitConverter.GetBytes((ushort)0).CopyTo(myData, 6);
            // Each instruction contributes exactly its first 12 bytes, in list order.
            int index = DATALENGTH;
            foreach (Instruction item in Instructions)
            {
                Array.Copy(item.Data, 0, myData, index, Instruction.DATALENGTH);
                index += Instruction.DATALENGTH;
            }

            // смещение имени
            RubiconConfigObject.SetName(Name, false).CopyTo(myData, index);

            // Replaces the buffer with a new array, so anything still holding the old array no
            // longer sees changes.
            Data = myData;
        }

        /// <summary>
        /// Parses Name and Instructions out of Data using the name length and count from the
        /// header. The name offset is 8 plus 12 per instruction, the same layout SaveData writes. A
        /// zero name length leaves Name as it was.
        /// </summary>
        public void LoadData()
        {
            byte nameLength = 0;
            ushort instructionsCount = 0;

            // имя
            nameLength = Data[1];
            // инструкции
            instructionsCount = BitConverter.ToUInt16(Data, 6);

            if (nameLength > 0)
                Name = RubiconConfigObject.GetName(Data, DATALENGTH + (instructionsCount * 12), nameLength);

            // The list is always replaced, so a count of zero gives an empty list instead of
            // keeping earlier instructions.
            Instructions = new List<Instruction>();
            if (instructionsCount > 0)
            {
                for (int i = DATALENGTH; i < DATALENGTH + (instructionsCount * 12); i += 12)
                {
                    // Each instruction gets its own copy of its 12 bytes, so later edits to an
                    // Instruction reach Script.Data only when SaveData runs.
                    byte[] myData = new byte[12];
                    Array.Copy(Data, i, myData, 0, 12);
                    Instructions.Add(new Instruction(myData));
                }
            }
        }

        public string Name { get; set; }
        public List<Instruction> Instructions { get; set; }

        /// <summary>
        /// Flag bits in byte 0: Manual is bit 0, Restart bit 1, Log_command bit 2 and Log_started
        /// bit 3.
        /// </summary>
        public bool Manual
        {
            get
            {
                return GetBit(Data[0], 0);
            }
            set
            {
                Data[0] = SetBit(Data[0], 0, value);
            }
        }

        public bool Restart
        {
            get
            {
                return GetBit(Data[0], 1);
            }
            set
            {
                Data[0] = SetBit(Data[0], 1, value);
            }
        }

        public bool Log_command
        {
            get
            {
                return GetBit(Data[0], 2);
            }
            set
            {
                Data[0] = SetBit(Data[0], 2, value);
            }
        }

        public bool Log_started
        {
            get
            {
                return GetBit(Data[0], 3);
            }
            set
            {
                Data[0] = SetBit(Data[0], 3, value);
            }
        }

        /// <summary>
        /// 16-bit value at header offset 2.
        /// </summary>
        public ushort Evcode
        {
            get
            {
                return BitConverter.ToUInt16(Data, 2);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(Data, 2);
            }
        }
        /// <summary>
        /// Fallback title built from the low 12 bits of ID; ID 0x3007 gives "Скрипт 7".
        /// </summary>
        public string DefaultName
        {
            get
            {
                return string.Format("Скрипт {0}", ID & 0xFFF);
            }
        }
        /// <summary>
        /// Uses Name when it is non-empty, otherwise DefaultName.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
                return this.Name;
            else
                return DefaultName;
        }

        /// <summary>
        /// One 12-byte script step: an NDID at offset 0, the type at byte 4, the argument type at
        /// byte 5, Evcode at bytes 6-7 and a 4-byte argument at offset 8. The argument is exposed
        /// through several overlapping properties, so writing any one of them changes what the
        /// others read.
        /// </summary>
        public class Instruction : ConfigObject
        {
            public const int DATALENGTH = 12;
            public Instruction() : base() { }
            /// <summary>
            /// Wraps the given bytes and builds the views over them right away.
            /// </summary>
            public Instruction(byte[] data) : base(data) { CreateProperties(); }
            /// <summary>
            /// Recreates the NDID and status views over the current Data after the base defaults
            /// have run.
            /// </summary>
            protected override void SetDefaultProperties()
            {
                base.SetDefaultProperties();
                CreateProperties();
            }

            /// <summary>
            /// The status views keep a reference to the Data array and index 8, so they read and
            /// write bytes 8 and 9 of this buffer directly. If Data is later replaced with a
            /// different array, they still point at the old one.
            /// </summary>
            void CreateProperties()
            {
                m_Ndid = new NDID(Data, 0);
                m_Ndid_Oper = new NDID(Data, 8);
                Area_Stat = new Status_Area(Data, 8);
                Tco_Stat = new Status_Tco(Data, 8);
            }

            public enum InstructionType
            {
                Command,
                Condition,
                Label
            }
            /// <summary>
            /// The upper-case names are aliases with the same values: CONSTANT, VARIABLE and AREA
            /// equal Default (0), Varndid (1) and Usecase (2).
            /// </summary>
            public enum ArgumentType
            {
                Default,
                Varndid,
                Usecase,
                CONSTANT = Default,
                VARIABLE = Varndid,
                AREA = Usecase
            }

            protected override int DataLength
            {
                get
                {
                    return DATALENGTH;
                }
            }
            /// <summary>
            /// Maps a step type to its display label. A value outside the enum falls to the default
            /// branch, and the text ends with its number, so 5 gives the prefix followed by "5".
            /// </summary>
            public static string ConvertInstructionTypeToString(InstructionType type)
            {
                switch (type)
                {
                    case InstructionType.Command:
                        return "Действие";
                    case InstructionType.Condition:
                        return "Условие";
                    case InstructionType.Label:
                        return "Метка";
                    default:
                        return "Неизвестный тип инструкции" + type.ToString();
                }
            }

            NDID m_Ndid;
            public NDID Ndid
            {
                get { return m_Ndid; }
                private set { m_Ndid = value; }
            }

            /// <summary>
            /// Raw byte 4 cast to the enum; a byte that names no member still converts without
            /// error.
            /// </summary>
            public InstructionType Type
            {
                get
                {
                    return (InstructionType)Data[4];
                }
                set
                {
                    Data[4] = (byte)value;
                }
            }

            public ArgumentType ArgType
            {
                get
                {
                    return (ArgumentType)Data[5];
                }
                set
                {
                    Data[5] = (byte)value;
                }
            }

            public ushort Evcode
            {
                get
                {
                    return BitConverter.ToUInt16(Data, 6);
                }
                set
                {
                    BitConverter.GetBytes(value).CopyTo(Data, 6);
                }
            }

            /// <summary>
            /// The whole 4-byte argument at offset 8. Time, Label, Usecase, Ndid_Oper and the
            /// status views share these same bytes.
            /// </summary>
            public uint Argument
            {
                get
                {
                    return BitConverter.ToUInt32(Data, 8);
                }
                set
                {
                    BitConverter.GetBytes(value).CopyTo(Data, 8);
                }
            }

            NDID m_Ndid_Oper;
            public NDID Ndid_Oper
            {
                get { return m_Ndid_Oper; }
                private set { m_Ndid_Oper = value; }
            }

            /// <summary>
            /// The argument read as seconds. Writing truncates fractions, so 90.7 seconds is stored
            /// as 90.
            /// </summary>
            public TimeSpan Time
            {
                get
                {
                    return TimeSpan.FromSeconds(BitConverter.ToUInt32(Data, 8));
                }
                set
                {
                    BitConverter.GetBytes((uint)value.TotalSeconds).CopyTo(Data, 8);
                }
            }

            /// <summary>
            /// [Read\Write] Метка перехода
            /// </summary>
            public UInt32 Label
            {
                get
                {
                    return BitConverter.ToUInt32(Data, 8);
                }
                set
                {
                    BitConverter.GetBytes(value).CopyTo(Data, 8);
                }
            }
            /// <summary>
            /// [Read\Write] Usecase объекта выполняемого команду
            /// </summary>
            public Usecase Usecase
            {
                get
                {
                    return (Usecase)BitConverter.ToUInt16(Data, 8);
                }
                // Writes only bytes 8-9 and leaves bytes 10-11 of the argument unchanged.
                set
                {
                    BitConverter.GetBytes((ushort)value).CopyTo(Data, 8);
                }
            }

            Status_Area m_Status;
            public Status_Area Area_Stat
            {
                get { return m_Status; }
                private set { m_Status = value; }
            }

            Status_Tco m_Status_tco;
            public Status_Tco Tco_Stat
            {
                get { return m_Status_tco; }
                private set { m_Status_tco = value; }
            }

            /// <summary>
            /// View over two bytes of a referenced array starting at m_Index. The first byte holds
            /// eight state bits and the second six more, and each setter changes one bit in place.
            /// </summary>
            public class Status_Area
            {
                /// <summary>
                /// Joins the labels of all set bits in a fixed order with ", ", then strips the
                /// trailing separator. Alarm and Armed together give "Тревога, На охране", and no
                /// set bits give an empty string.
                /// </summary>
                public static string GetDescription(Status_Area status)
                {
                    string result = "";
                    if (status.Fire2)
                    {
                        result += "Пожар 2";
                        result += ", ";
                    }
                    if (status.Fire1)
                    {
                        result += "Пожар 1";
                        result += ", ";
                    }
                    if (status.Alarm)
                    {
                        result += "Тревога";
                        result += ", ";
                    }
                    if (status.Silent_Alarm)
                    {
                        result += "Тихая тревога";
                        result += ", ";
                    }
                    if (status.Fault)
                    {
                        result += "Неисправность";
                        result += ", ";
                    }
                    if (status.Not_Ready)
                    {
                        result += "Не готов";
                        result += ", ";
                    }
                    if (status.Armed)
                    {
                        result += "На охране";
                        result += ", ";
                    }
                    if (status.Automatics_On)
                    {
                        result += "Автоматика включена";
                        result += ", ";
                    }
                    if (status.Evacuation)
                    {
                        result += "Эвакуация";
                        result += ", ";
                    }
                    if (status.Start)
                    {
                        result += "Пуск пожаротушения";
                        result += ", ";
                    }
                    if (status.Start_Passed)
                    {
                        result += "Пуск пожаротушения прошел";
                        result += ", ";
                    }
                    if (status.Bypassed)
                    {
                        result += "Пропуск";
                        result += ", ";
                    }
                    if (status.Burglary)
                    {
                        result += "Проникновение";
                        result += ", ";
                    }
                    if (status.Tech)
                    {
                        result += "Техн. сигнал";
                        result += ", ";
                    }
                    if (result != "")
                        result = result.Remove(result.Length - 2);
                    return result;
                }

                byte[] m_Data;
                int m_Index;
                public Status_Area(byte[] data, int index)
                {
                    m_Data = data;
                    m_Index = index;
                }
                public bool Fire2
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 0);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 0, value);
                    }
                }

                public bool Fire1
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 1);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 1, value);
                    }
                }

                public bool Alarm
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 2);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 2, value);
                    }
                }

                public bool Silent_Alarm
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 3);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 3, value);
                    }
                }

                public bool Fault
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 4);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 4, value);
                    }
                }

                public bool Not_Ready
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 5);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 5, value);
                    }
                }

                public bool Armed
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 6);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 6, value);
                    }
                }

                public bool Automatics_On
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 7);
                    }
                    set
                    {
                        m_Data[m_Index] = SetBit(m_Data[m_Index], 7, value);
                    }
                }

                /// <summary>
                /// Bits from Evacuation onward live in the second byte, at m_Index + 1.
                /// </summary>
                public bool Evacuation
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 0);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = SetBit(m_Data[m_Index + 1], 0, value);
                    }
                }

                public bool Start
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 1);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = SetBit(m_Data[m_Index + 1], 1, value);
                    }
                }
                public bool Start_Passed
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 2);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = SetBit(m_Data[m_Index + 1], 2, value);
                    }
                }
                public bool Bypassed
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 3);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = SetBit(m_Data[m_Index + 1], 3, value);
                    }
                }

                public bool Burglary
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 4);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = SetBit(m_Data[m_Index + 1], 4, value);
                    }
                }

                public bool Tech
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 5);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = SetBit(m_Data[m_Index + 1], 5, value);
                    }
                }
            }
            /// <summary>
            /// Same pattern as Status_Area for a different set of states: eight bits in the byte at
            /// m_Index and Holding in the next byte.
            /// </summary>
            public class Status_Tco
            {
                /// <summary>
                /// Builds the comma-separated list the same way; Fault and On together give
                /// "Неисправность, Включено".
                /// </summary>
                public static string GetDescription(Status_Tco status)
                {
                    string result = "";
                    if (status.Alarm)
                    {
                        result += "Тревога";
                        result += ", ";
                    }
                    if (status.Fault)
                    {
                        result += "Неисправность";
                        result += ", ";
                    }
                    if (status.No_connection)
                    {
                        result += "Нет связи";
                        result += ", ";
                    }
                    if (status.Tamper)
                    {
                        result += "Вскрытие корпуса";
                        result += ", ";
                    }
                    if (status.On)
                    {
                        result += "Включено";
                        result += ", ";
                    }
                    if (status.Wait)
                    {
                        result += "Ожидание";
                        result += ", ";
                    }
                    if (status.Blocked)
                    {
                        result += "Заблокированно";
                        result += ", ";
                    }
                    if (status.Released)
                    {
                        result += "Разблокированно";
                        result += ", ";
                    }
                    if (status.Holding)
                    {
                        result += "Удержание";
                        result += ", ";
                    }
                    if (result != "")
                        result = result.Remove(result.Length - 2);
                    return result;
                }


                byte[] m_Data;
                int m_Index;
                public Status_Tco(byte[] data, int index)
                {
                    m_Data = data;
                    m_Index = index;
                }
                public bool Alarm
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 0);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 0, value);
                    }
                }

                public bool Fault
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 1);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 1, value);
                    }
                }

                public bool No_connection
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 2);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 2, value);
                    }
                }

                public bool Tamper
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 3);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 3, value);
                    }
                }

                public bool On
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 4);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 4, value);
                    }
                }

                public bool Wait
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 5);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 5, value);
                    }
                }

                public bool Blocked
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 6);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 6, value);
                    }
                }

                public bool Released
                {
                    get
                    {
                        return GetBit(m_Data[m_Index], 7);
                    }
                    set
                    {
                        m_Data[m_Index] = (byte)SetBit(m_Data[m_Index], 7, value);
                    }
                }

                // байт 9
                public bool Holding
                {
                    get
                    {
                        return GetBit(m_Data[m_Index + 1], 0);
                    }
                    set
                    {
                        m_Data[m_Index + 1] = (byte)SetBit(m_Data[m_Index + 1], 0, value);
                    }
                }
            }
        }
    }
}
