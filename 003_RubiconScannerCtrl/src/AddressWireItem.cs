/*
 * Builds the list of address wires to pick from, one entry per configured wire of the control
 * panel and of each KA2 module, each carrying that wire's sensor list. It also formats display
 * names for wires and sensors. GetWires passes device type, serial and wire number to Add. Add
 * skips wires that have no settings, so a device can contribute fewer than two entries.
 */
using System;
using System.Collections.Generic;

using RubiconSrv.Data;
using RubiconSrv.Links;

namespace RubiconScannerCtrl
{
    /// <summary>
    /// Адресный шлейф прибора (ППК или КА2) с его датчиками - для выбора в списках сканера и осциллографа
    /// </summary>
    class AddressWireItem
    {
        public ScannerTask.AddressWire Wire;            // null - все шлейфы
        public List<WireSettings.SNElement> Devices;

        public override string ToString()
        {
            if (Wire == null)
                return "Все шлейфы";
            return WireName(Wire.DeviceType, Wire.DeviceSerial, Wire.WireNum);
        }

        public static string WireName(byte deviceType, uint deviceSerial, byte wireNum)
        {
            return RubiconLink.ConvertHartdwareTypeToString((HARDWARETYPE)deviceType) + " " + deviceSerial + " / Шлейф " + wireNum;
        }

        public static string DeviceName(WireSettings.SNElement sne)
        {
            return RubiconLink.ConvertSisAddrTypeToString(sne.Type) + " " + sne.Address + " (" + sne.SerialNumber + ")";
        }

        static void Add(List<AddressWireItem> list, byte deviceType, uint deviceSerial, byte wireNum, WireSettings ws)
        {
            if (ws == null)
                return;
            AddressWireItem item = new AddressWireItem();
            item.Wire = new ScannerTask.AddressWire();
            item.Wire.DeviceType = deviceType;
            item.Wire.DeviceSerial = deviceSerial;
            item.Wire.WireNum = wireNum;
            // The entry holds a reference to the settings' own sensor list rather than a copy of
            // it.
            item.Devices = ws.SerialNumbers;
            list.Add(item);
        }

        // Шлейфы в том же порядке, что и матрица датчиков в Scanner.CalcSensors
        public static List<AddressWireItem> GetWires(RubiconConfig rubiconConfig, WireSettings wire1, WireSettings wire2, List<KA2> ka2s)
        {
            List<AddressWireItem> list = new List<AddressWireItem>();
            // The panel's two wires are added first, with type 34 and the panel serial, then both
            // wires of each KA2 in list order. For example, a panel with wire1 set and wire2 null
            // yields one panel entry before the KA2 entries.
            Add(list, 34, rubiconConfig.SerialNumber, 1, wire1);
            Add(list, 34, rubiconConfig.SerialNumber, 2, wire2);
            foreach (KA2 ka2 in ka2s)
            {
                Add(list, (byte)ka2.HWType, ka2.SerialNumber, 1, ka2.WireSetting1);
                Add(list, (byte)ka2.HWType, ka2.SerialNumber, 2, ka2.WireSetting2);
            }
            return list;
        }
    }
}
