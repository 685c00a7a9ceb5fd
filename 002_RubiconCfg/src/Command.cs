/*
 * Holds the routed UI commands that the configurator's menus, toolbar and context menus invoke,
 * each created once as a static readonly instance owned by MainWindow. Controls refer to these
 * instances, and command bindings elsewhere supply the Execute and CanExecute handlers. Adding a
 * command therefore means adding a field here and a binding where it is handled. The first
 * constructor argument is the caption shown in menus, and the second is the command's name.
 */
using System.Windows.Input;


namespace RubiconCfg
{
    /// <summary>
    /// Central registration class which hosts and serves all configurator commands
    /// </summary>
    public static class Command
    {
        /// <summary>
        /// One instance per command for the whole program matters, because WPF matches a command
        /// binding to its command by object identity, not by name.
        /// </summary>
        public static readonly RoutedUICommand AddCommand = new RoutedUICommand("Add", "Add", typeof(MainWindow));
        public static readonly RoutedUICommand AddTCOCommand = new RoutedUICommand("Add TCO", "AddTCO", typeof(MainWindow));
        public static readonly RoutedUICommand RemoveCommand = new RoutedUICommand("Remove", "Remove", typeof(MainWindow));
        public static readonly RoutedUICommand AddLinkCommand = new RoutedUICommand("Add Link", "AddLink", typeof(MainWindow));
        public static readonly RoutedUICommand AddScriptLinkCommand = new RoutedUICommand("Add Script Link", "AddScriptLink", typeof(MainWindow));
        /// <summary>
        /// Device commands for writing, reading, removing and comparing the configuration share
        /// this group with the wire scanner and oscilloscope views below.
        /// </summary>
        public static readonly RoutedUICommand WriteDevCommand = new RoutedUICommand("Write to device", "WriteToDevice", typeof(MainWindow));
        public static readonly RoutedUICommand ReadDevCommand = new RoutedUICommand("Read from device", "ReadFromDevice", typeof(MainWindow));
        public static readonly RoutedUICommand RemoveDevCommand = new RoutedUICommand("Remove from device", "RemoveFromDevice", typeof(MainWindow));
        public static readonly RoutedUICommand CompareDevCommand = new RoutedUICommand("Compare configuration", "CompareFromDevice", typeof(MainWindow));
        public static readonly RoutedUICommand WireScannerCommand = new RoutedUICommand("Scanner devices on wires", "WireScanner", typeof(MainWindow));
        public static readonly RoutedUICommand OscilloscopeCommand = new RoutedUICommand("View oscilloscope", "Oscilloscope", typeof(MainWindow));

        //команды контекстного меню
        // область
        public static readonly RoutedUICommand ResetAreaCommand = new RoutedUICommand("Reset Area", "ResetArea", typeof(MainWindow));
        /// <summary>
        /// Context-menu commands for an area, grouped with ResetAreaCommand above.
        /// </summary>
        public static readonly RoutedUICommand ArmAreaCommand = new RoutedUICommand("Arm Area", "ArmArea", typeof(MainWindow));
        public static readonly RoutedUICommand DisarmAreaCommand = new RoutedUICommand("Disarm Area", "DisarmArea", typeof(MainWindow));
        public static readonly RoutedUICommand BypassAreaCommand = new RoutedUICommand("Bypass Area", "BypassArea", typeof(MainWindow));
        public static readonly RoutedUICommand OnDutyAreaCommand = new RoutedUICommand("Area on duty", "AreaOnDuty", typeof(MainWindow));


        //tco
        public static readonly RoutedUICommand ResetTCOCommand = new RoutedUICommand("Reset TCO", "ResetTCO", typeof(MainWindow));
        /// <summary>
        /// Context-menu commands for a TCO, grouped with ResetTCOCommand above.
        /// </summary>
        public static readonly RoutedUICommand OnTCOCommand = new RoutedUICommand("On TCO", "OnTCO", typeof(MainWindow));
        public static readonly RoutedUICommand OffTCOCommand = new RoutedUICommand("Off TCO", "OffTCO", typeof(MainWindow));
        /// <summary>
        /// Uses the same caption and name as BypassAreaCommand, and OnDutyTCOCommand below repeats
        /// those of OnDutyAreaCommand. Routed commands are matched by instance, not name, so each
        /// still needs its own binding, but menus show identical captions.
        /// </summary>
        public static readonly RoutedUICommand BypassTCOCommand = new RoutedUICommand("Bypass area", "BypassArea", typeof(MainWindow));
        public static readonly RoutedUICommand OnDutyTCOCommand = new RoutedUICommand("Area on duty", "AreaOnDuty", typeof(MainWindow));

        // дверь
        public static readonly RoutedUICommand OpenDoorCommand = new RoutedUICommand("Open door", "OpenDoor", typeof(MainWindow));
        /// <summary>
        /// Context-menu commands for a door, grouped with OpenDoorCommand above.
        /// </summary>
        public static readonly RoutedUICommand BlockDoorCommand = new RoutedUICommand("Block door", "BlockDoor", typeof(MainWindow));
        public static readonly RoutedUICommand ReleaseDoorCommand = new RoutedUICommand("Release door", "ReleaseDoor", typeof(MainWindow));

        /// <summary>
        /// Unlike the other fields, its name has no Command suffix, so XAML must reference it by
        /// exactly this name.
        /// </summary>
        public static readonly RoutedUICommand LogClean = new RoutedUICommand("Log Clean", "LogClean", typeof(MainWindow)); 
    }
}
