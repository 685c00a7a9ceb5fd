/*
 * Holds one scan task's settings as a class that XmlSerializer can read and write, with each
 * setting placed at a fixed position in the element order. Most options are pairs: a bool flag
 * that turns a feature on, and the values it uses. The parameterless constructor sets the
 * defaults, and XmlSerializer needs it to create an instance before it fills in values from XML.
 * The copy constructor builds a separate instance, including new copies of both address lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RubiconScannerCtrl
{
    public class ScannerTask
    {
        [XmlElement(Order = 1)]
        public string TaskName { get; set; }     //Имя задачи
        [XmlElement(Order = 2)]
        public bool TaskEnabled { get; set; }     //Флажок включенности задачи

        [XmlElement(Order = 3)]
        public byte AddressDeviceType { get; set; }

        [XmlElement(Order = 4)]
        public byte VarNumber { get; set; }

        /// <summary>
        /// This flag is left out of both constructor default lists, so a new task starts with it
        /// false, as the language sets for bool.
        /// </summary>
        [XmlElement(Order = 5)]
        public bool AddressWiresListEnabled;
        /// <summary>
        /// XmlSerializer writes public fields as well as properties. Every member here has an Order
        /// value, so the element sequence stays fixed.
        /// </summary>
        [XmlElement(Order = 6)]
        public List<AddressWire> AddressWiresList;

        [XmlElement(Order = 7)]
        public bool AddressDevicesListEnabled;
        [XmlElement(Order = 8)]
        public List<AddressDevice> AddressDevicesList;

        [XmlElement(Order = 9)]
        public bool RepeatEnabled;
        [XmlElement(Order = 10)]
        public uint RepeatTime { get; set; }
        [XmlElement(Order = 11)]
        public uint RepeatCount { get; set; }

        [XmlElement(Order = 12)]
        public bool WriteEnabled;
        [XmlElement(Order = 13)]
        public byte WriteValue { get; set; }

        [XmlElement(Order = 14)]
        public bool VersionEnabled;
        [XmlElement(Order = 15)]
        public uint VersionFrom { get; set; }
        [XmlElement(Order = 16)]
        public uint VersionTo { get; set; }

        [XmlElement(Order = 17)]
        public bool SerialsEnabled;
        [XmlElement(Order = 18)]
        public uint SerialFirst { get; set; }
        [XmlElement(Order = 19)]
        public uint SerialLast { get; set; }

        [XmlElement(Order = 20)]
        public bool LimitsEnabled;
        [XmlElement(Order = 21)]
        public long LimitFrom;
        [XmlElement(Order = 22)]
        public long LimitTo;

        [XmlElement(Order = 23)]
        public bool RightShiftEnabled;
        [XmlElement(Order = 24)]
        public int RightShift;

        [XmlElement(Order = 25)]
        public bool BitLenghtEnabled;
        [XmlElement(Order = 26)]
        public int BitLenght;

        [XmlElement(Order = 27)]
        public bool Signed;

        /// <summary>
        /// Identifies one wire by the type and serial of its device and the wire's number.
        /// </summary>
        public class AddressWire
        {
            public byte DeviceType { get; set; }
            public uint DeviceSerial { get; set; }
            public byte WireNum { get; set; }
        }

        /// <summary>
        /// Joins an address to the wire it is on. The copy constructor reads Wire without a null
        /// check, so Wire must be set.
        /// </summary>
        public class AddressDevice
        {
            public byte Address { get; set; }
            public AddressWire Wire { get; set; }
        }

        /// <summary>
        /// Both constructors call this first. The lists are then non-null before any copy loop or
        /// deserialization adds items to them.
        /// </summary>
        private void Init()
        {
            AddressWiresList = new List<AddressWire>();
            AddressDevicesList = new List<AddressDevice>();
        }

        public ScannerTask()
        {
            Init();
            AddressDeviceType = 25;
            VarNumber = (byte)7;
            RepeatEnabled = false;
            RepeatTime = 600;
            RepeatCount = 100;
            WriteEnabled = false;
            WriteValue = 0x00;
            VersionEnabled = false;
            VersionFrom = 0;
            // ushort.MaxValue is 65535, but VersionTo is a uint, so larger upper bounds can still
            // be stored.
            VersionTo = ushort.MaxValue;
            SerialsEnabled = false;
            SerialFirst = 0;
            // 0x00FFFFFF is 16777215, the largest 24-bit value.
            SerialLast = 0x00FFFFFF;
            TaskEnabled = true;
            TaskName = "Задача";
            LimitsEnabled = false;
            LimitFrom = 0;
            // 4294967295 is uint.MaxValue. It is stored in a long, so LimitFrom can also hold
            // negative values.
            LimitTo = 4294967295; //4294967295
            RightShiftEnabled = false;
            RightShift = 0;
            BitLenghtEnabled = false;
            BitLenght = 32;
            Signed = false;
        }

        /// <summary>
        /// p, both of its lists and each device's Wire must be non-null, or this constructor throws
        /// NullReferenceException. Scalar values are assigned directly, and list items are rebuilt.
        /// </summary>
        public ScannerTask(ScannerTask p)
        {
            Init();
            TaskEnabled = p.TaskEnabled;
            VarNumber = p.VarNumber;
            AddressDeviceType = p.AddressDeviceType;
            TaskName = p.TaskName;

            AddressWiresListEnabled = p.AddressWiresListEnabled;
            // Each wire is copied into a new object, so changes to the copy's list items do not
            // reach p.
            foreach (AddressWire x in p.AddressWiresList)
            {
                AddressWire nx = new AddressWire();
                nx.DeviceType = x.DeviceType;
                nx.DeviceSerial = x.DeviceSerial;
                nx.WireNum = x.WireNum;
                AddressWiresList.Add(nx);
            }

            AddressDevicesListEnabled = p.AddressDevicesListEnabled;
            // The nested Wire is copied as well, so the two tasks never share an AddressWire.
            foreach (AddressDevice x in p.AddressDevicesList)
            {
                AddressWire w1 = new AddressWire();
                w1.DeviceType = x.Wire.DeviceType;
                w1.DeviceSerial = x.Wire.DeviceSerial;
                w1.WireNum = x.Wire.WireNum;

                AddressDevice d1 = new AddressDevice();
                d1.Address = x.Address;
                d1.Wire = w1;

                AddressDevicesList.Add(d1);
            }

            RepeatEnabled = p.RepeatEnabled;
            RepeatTime = p.RepeatTime;
            RepeatCount = p.RepeatCount;
            WriteEnabled = p.WriteEnabled;
            WriteValue = p.WriteValue;
            VersionEnabled = p.VersionEnabled;
            VersionFrom = p.VersionFrom;
            VersionTo = p.VersionTo;
            SerialsEnabled = p.SerialsEnabled;
            SerialFirst = p.SerialFirst;
            SerialLast = p.SerialLast;
            LimitsEnabled = p.LimitsEnabled;
            LimitFrom = p.LimitFrom;
            LimitTo = p.LimitTo;
            RightShiftEnabled = p.RightShiftEnabled;
            RightShift = p.RightShift;
            BitLenghtEnabled = p.BitLenghtEnabled;
            BitLenght = p.BitLenght;
            Signed = p.Signed;
        }
    }
}
