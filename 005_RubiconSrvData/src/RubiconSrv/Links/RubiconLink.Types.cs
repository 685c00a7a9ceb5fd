/*
 * Declares the types the link's device jobs exchange: wireless sub-command codes, request codes,
 * status request structs, the firmware version struct and the content container. It also
 * implements two groups of jobs over DoBaseCommand. GetFilesList builds file descriptors either
 * from files in the SDCardPath directory or by paging BC_FILELIST or BC_FILELIST_ADVANCED replies
 * until the device reports the end of the list. The three wireless jobs first send a stop-bind
 * payload, then resend their own payload every 100 ms while the device answers
 * RC_COMMAND_IN_PROGRESS, reporting a cycling progress value. They share the m_BindProcess flag,
 * which DoRieltaStopBind clears; a cleared flag ends the bind loop and turns the result of any of
 * the three jobs into RC_OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RubiconSrv.Data;
using System.Threading;
using TimeZone = RubiconSrv.Data.TimeZone;

namespace RubiconSrv.Links
{
    public partial class RubiconLink
    {
        /// <summary>
        /// Sub-command codes sent as byte 0 of every BC_WIRELESS payload built below; the device
        /// receives the byte values 1 to 4.
        /// </summary>
        enum WIRELESS_COMMAND
        {
            WIRELESS_COMMAND_START_BIND = 1,
            WIRELESS_COMMAND_STOP_BIND = 2,
            WIRELESS_COMMAND_DELETE = 3,
            WIRELESS_COMMAND_ERASE_ALL = 4
        }

        public delegate void OnProgressChanged(byte percent, string description);
        public delegate void delegate_ConnectStateChanged(bool state, UInt64 id, string err);
        public delegate void delegate_ConnetionSwitched(string msg, UInt64 id);
        delegate int delegate_WordStateChanged(int word);
        public delegate void delegate_FindNewSerials(SerialsReply serials, UInt64 id);
        public delegate void delegate_FindStateChanged(bool state, UInt64 id);
        public delegate void delegate_NewEvent(LogEvent[] evt, UInt64 id);
        public delegate void delegate_NewStatuses(RequestedStatus[] statuses, UInt64 id);
        public delegate void delegate_NewStatusesV4(RequestedStatusV4[] statuses, UInt64 id);

        /// <summary>
        /// The numeric values are fixed: CN_NO is 0, CN_RS485 is 1 and CN_ETHERNET is 3, so no
        /// member has the value 2.
        /// </summary>
        public enum CONNECTIONKIND : int
        {
            CN_NO,
            CN_RS485,
            CN_ETHERNET = 3
        }
        public enum OUTSYSTEM
        {
            FILESYSTEM,
            COMPORT
        }

        /// <summary>
        /// The tests run both ON and ONLY_INCOMING. With ON, a failed outgoing attempt is reported
        /// first and the incoming session still connects the link.
        /// </summary>
        public enum INTERNETCONNECTIONKIND : int
        {
            OFF,
            ON,
            ONLY_INCOMING
        }

        public enum CONFIGURATIONREQUEST : int
        {
            ALL_V2 = 2,
            ALL_V4 = 3,
            ALL_AREAS_V2 = 8,
            ALL_AREAS_V4 = 10,
            WIRESETTINGS_V2 = 16,
            ONE_AREA = 32,
            ALL_USERS = 64,
            COM_SETTINGS = 128,
            RS485_SETTINGS = 256,
            RS485_SETTINGS_1 = 256 + 1,
            RS485_SETTINGS_2 = 256 + 2,
            RS485_SETTINGS_3 = 256 + 3,
            RS485_SETTINGS_LIGHT = 512,
            AISETTINGS = 1024,
            AISETTINGSWITHWIRE = 2048,
            USERS_V2 = 4096,
            USERS_V4 = 4096 | 4,
            ACCESSLEVELS = 8192,
            ACCESSLEVELS_V4 = 8192 | 4,
            CALENDAR = 16384,
            TIMEZONE = 32768,
            IPSETTINGS = 32768 | 4096,
            SCRIPTS = 32768 | 4096 | 1,
            RS232_SETTINGS = 32768 | 4096 | 2,
            SMS = 32768 | 4096 | 2 | 1,
            //V4
            PERIPHERYCONF = 65536,
            /// <summary>
            /// The V4 codes above 65536 add the same 4096 and 8192 flags used by the V2 codes,
            /// giving 69632, 73728 and 77824.
            /// </summary>
            UDPSETTINGS = 65536 + 4096,
            IP_DEVICES = 65536 + 8192,
            RS485_NDEVICE = (65536 + 8192 + 4096),
        }

        /// <summary>
        /// Addresses one object for a V2 status request by the SNID pair of its area and its
        /// technical object; in the tests, RequestStatus returns statuses in list order.
        /// </summary>
        public struct RequestStruct
        {
            public ConfigObject.SNID areaSNID;
            public ConfigObject.SNID technicSNID;
            public string Name;

            /// <summary>
            /// Returns Name unless it is exactly the empty string; only "", not null, selects the
            /// formatted SNID text.
            /// </summary>
            public override string ToString()
            {
                if (Name != "")
                {
                    return Name;
                }
                else
                {
                    return string.Format("tech: {0}; area: {1};", technicSNID, areaSNID);
                }
            }
        }
        /// <summary>
        /// V4 counterpart that addresses objects by NDID (node and area) instead of SNID, and is
        /// passed to RequestStatusV4.
        /// </summary>
        public struct RequestStructV4
        {
            public ConfigObject.NDID area;
            public ConfigObject.NDID node;
            public string Name;

            public override string ToString()
            {
                if (Name != "")
                {
                    return Name;
                }
                else
                {
                    return string.Format("tech: {0}; area: {1};", node, area);
                }
            }
        }

        /// <summary>
        /// Version data the link holds after connecting: hardware code, build, time and hardware
        /// serial. The derived properties turn the hardware code into a family and a display name.
        /// </summary>
        public struct FirmwareVersion
        {
            public uint Hardware_Version;
            public uint Build;
            public DateTime Time;
            public HardwareID Serial;

            public const string NAME_PPK = "ППК";
            public const string NAME_PPKM = "ППК-М";
            public const string NAME_PPKE = "ППК-E";
            public const string NAME_PPKE9 = "ППК-Р";
            public const string NAME_PPKTEBOX = "ППК-Т";

            /// <summary>
            /// Computed on every read from Base_Version, so it follows any change to
            /// Hardware_Version.
            /// </summary>
            public string Hardware_Name {  get { return ConvertHwVersionToString(Base_Version); } }    

            /// <summary>
            /// Maps a family to its display constant. Any other value, including NONE and UNKNOWN,
            /// gives a text holding the hex of its 32-bit sign extension: UNKNOWN (-2) prints
            /// fffffffe.
            /// </summary>
            public static string ConvertHwVersionToString(HW_BASE_VERSION version)
            {
                switch(version)
                {
                    case HW_BASE_VERSION.PPK:
                        return NAME_PPK;
                    case HW_BASE_VERSION.PPKM:
                        return NAME_PPKM;
                    case HW_BASE_VERSION.PPKE:
                        return NAME_PPKE;
                    case HW_BASE_VERSION.PPKE9:
                        return NAME_PPKE9;
                    case HW_BASE_VERSION.PPKTEBOX:
                        return NAME_PPKTEBOX;
                    default:
                        return "Неизвестная версия [0x" + ((int)(sbyte)version).ToString("x") + "]";
                }
            }

            /// <summary>
            /// Takes the low byte of Hardware_Version and uses its high nibble as the family. For
            /// example, 0x30 gives 3 (PPKE9), PPKM11 (0x11) gives 1 (PPKM) and PPK7 (7) gives 0
            /// (PPK). Higher bytes are ignored and the result is 0 to 15, so NONE and UNKNOWN never
            /// come from here.
            /// </summary>
            public HW_BASE_VERSION Base_Version { get { return (HW_BASE_VERSION)(sbyte)(((byte)Hardware_Version) >> 4); } }


            /// <summary>
            /// Full hardware codes; each family occupies one high nibble of the low byte, which is
            /// what Base_Version extracts.
            /// </summary>
            public enum HW_VERSION : uint
            {
                NONE    = 0,
                PPK5    = 5,
                PPK7    = 7,
                PPKM10  = 16,
                PPKM11  = 17,
                PPKE    = 32,
                PPKE9   = 48,
                PPKTEBOX = 64
            };

            /// <summary>
            /// Signed, so NONE (-1) and UNKNOWN (-2) fit beside the nibble values 0 to 4.
            /// </summary>
            public enum HW_BASE_VERSION : sbyte
            {
                NONE = -1,
                PPK = 0,
                PPKM = 1,
                PPKE = 2,
                PPKE9 = 3,
                PPKTEBOX = 4,
                UNKNOWN = -2
            };

        }

        /// <summary>
        /// Container passed to ReadConfiguration, WriteConfiguration and RemoveConfiguration. Every
        /// part starts null; the tests fill only what they write, and an ALL_V4 read fills the
        /// settings, devices, area files, users, access levels, time zones and calendar.
        /// </summary>
        public class RubiconContent
        {
            /// <summary>
            /// Version is NONE when no family is given.
            /// </summary>
            public RubiconContent(FirmwareVersion.HW_BASE_VERSION version = FirmwareVersion.HW_BASE_VERSION.NONE)
            {
                this.Version = version;
            }
            public FirmwareVersion.HW_BASE_VERSION Version { get; set; }
            public CommonSettings CommonSettings { get; set; }
            public RS485Settings RS485Settings { get; set; }
            public AISettings AISettings { get; set; }
            public RubiconConfig RubiconConfig { get; set; }
            public RS232Settings RS232Settings { get; set; }
            public SMSCommands SMSCommands { get; set; }
            public WireSettings WireSettings1 { get; set; }
            public WireSettings WireSettings2 { get; set; }
            public List<User> ListofUsers { get; set; }
            public List<AreaFile> ListofAreaFiles { get; set; }
            public List<AreaFile> ListofAreaFilesV4 { get; set; }
            public List<UserDB> ListofUsers_v2 { get; set; }
            public List<AccessLevel> ListofAccLevels { get; set; }
            public IPDeviceSettings IPDeviceSettings { get; set; }
            public List<Script> ListofScripts { get; set; }
            public List<TimeZone> ListofTimeZone { get; set; }
            public Calendar Calendar { get; set; }
            public PeripheryConf PeripheryConf { get; set; }
            public UDPServerSettings UdpSettings { get; set; }
            public List<IpHardware> IpDevices { get; set; }
            public List<Hardware> NDevices { get; set; }
            public List<RS485Line> RS485Lines { get; set; }
        }



        /// <summary>
        /// Returns descriptors of files whose IDs lie in from..to inclusive. With fromDisk it reads
        /// the SDCardPath directory; otherwise it queries the device page by page, using
        /// BC_FILELIST_ADVANCED when line is above 0 and BC_FILELIST when it is 0. A device error
        /// or an empty reply clears the list, so the caller gets either the full set or nothing.
        /// </summary>
        private List<RubiconFileInfo> GetFilesList(UInt16 from, UInt16 to, bool fromDisk, UInt16 line = 0)
        {
            List<RubiconFileInfo> filesList = new List<RubiconFileInfo>();
            if (fromDisk)
            {
                // A missing directory counts as no files rather than as an error.
                if (!Directory.Exists(SDCardPath))
                {
                    return filesList;
                }
                string[] files = Directory.GetFiles(SDCardPath);
                for (int i = 0; i < files.Length; i++)
                {
                    // Names are read as hex IDs, so a file named 1010 gives ID 0x1010 = 4112.
                    // Names that do not parse as a hex UInt16 are skipped. Contains tests the
                    // whole path string for the extension constant.
                    if (files[i].Contains(FILEEXTENTION))
                    {
                        string fileName = Path.GetFileNameWithoutExtension(files[i]);
                        UInt16 fID = 0;
                        if (UInt16.TryParse(fileName, System.Globalization.NumberStyles.HexNumber, null, out fID))
                        {
                            if (fID >= from && fID <= to)
                            {
                                // Size is the file length cast to UInt16; the two other fields are
                                // 0.
                                filesList.Add(new RubiconFileInfo(fID, 0, (UInt16)new FileInfo(files[i]).Length, 0));
                            }
                        }
                    }
                }
            }
            else
            {
                byte[] outBytes = null;
                byte[] inBytes = null;

                UInt16 fromTemp = from;
                UInt16 toTemp = to;
                RETCODE answer = RETCODE.RC_OK;
                // Each pass fetches one page starting at fromTemp. The page that comes with
                // RC_ENDOFOBJECTLIST is still parsed before the loop ends.
                while (answer != RETCODE.RC_ENDOFOBJECTLIST)
                {
                    if (line > 0)
                    {
                        // The 10-byte request holds from at offset 0, to at 2 and line at 4, each
                        // a UInt16 in host byte order; bytes 6 to 9 stay zero.
                        inBytes = new byte[10];
                        BitConverter.GetBytes(fromTemp).CopyTo(inBytes, 0);
                        BitConverter.GetBytes(toTemp).CopyTo(inBytes, 2);
                        BitConverter.GetBytes(line).CopyTo(inBytes, 4);
                        answer = DoBaseCommand(BASECOMMAND.BC_FILELIST_ADVANCED, inBytes, out outBytes);
                    }
                    else
                    {
                        // The plain request carries only the 2-byte start ID, so the upper bound
                        // is applied locally below.
                        answer = DoBaseCommand(BASECOMMAND.BC_FILELIST, BitConverter.GetBytes(fromTemp), out outBytes);
                    }
                    if (answer == RETCODE.RC_OK || answer == RETCODE.RC_ENDOFOBJECTLIST)
                    {
                        if (outBytes.Length > 0)
                        {
                            // After the 4 skipped bytes the reply holds a UInt16 count, then count
                            // records of 8 bytes, with record i starting at 2 + 8*i.
                            byte[] rcResult = outBytes.Skip(4).ToArray();
                            UInt16 fileAmount = BitConverter.ToUInt16(rcResult, 0);
                            int startPos = 2;

                            for (int i = 0; i < fileAmount; i++)
                            {
                                byte[] oneFileInfo = new byte[8];
                                Array.Copy(rcResult, startPos, oneFileInfo, 0, oneFileInfo.Length);

                                RubiconFileInfo objfileInfo = new RubiconFileInfo(oneFileInfo);

                                // IDs are taken as ascending, so the first one beyond to ends the
                                // whole scan and returns the list collected so far.
                                if (objfileInfo.ID <= to)
                                    filesList.Add(objfileInfo);
                                else
                                    return filesList;

                                startPos = startPos + oneFileInfo.Length;
                            }
                            if (filesList.Count > 0)
                            {
                                // The next page starts after the last ID kept: with files 0x1000,
                                // 0x1003 and 0x1005 so far, the next request starts at 0x1006.
                                fromTemp = (UInt16)(filesList[filesList.Count - 1].ID + 1);
                            }
                        }
                        else
                        {
                            filesList.Clear();
                            break;
                        }
                    }
                    else
                    {
                        filesList.Clear();
                        break;
                    }
                }
            }

            return filesList;
        }

        

        /// <summary>
        /// Sends a stop-bind for the same serial first and returns its code unchanged if that
        /// fails. Otherwise it resends the start payload every 100 ms while the device answers
        /// RC_COMMAND_IN_PROGRESS and m_BindProcess stays set. Any other answer ends the loop and
        /// is returned; a flag cleared by DoRieltaStopBind ends it with RC_OK.
        /// </summary>
        internal RETCODE DoRieltaStartBind(uint serial, byte address, Data.RkLadoga.RIELTA_TYPE type, Action<int, string> actionProgress)
        {
            byte[] inBytes = GetStartData(serial, address, type);
            byte[] outBytes;

            byte[] stopInBytes = GetStopData(serial);
            RETCODE ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, stopInBytes, out outBytes);
            if (ret == RETCODE.RC_OK)
            {
                int wordIndex = 0;
                ret = RETCODE.RC_COMMAND_IN_PROGRESS;
                // Set before the loop so that DoRieltaStopBind on another thread can end it; the
                // flag is cleared again on every exit from this branch.
                m_BindProcess = true;
                while (ret == RETCODE.RC_COMMAND_IN_PROGRESS && m_BindProcess)
                {

                    ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, inBytes, out outBytes);

                    if (ret != RETCODE.RC_COMMAND_IN_PROGRESS) break;

                    Thread.Sleep(100);
                    // Progress rises by 2 on each poll and wraps: 98, then 100, then 102 becomes
                    // 0. The cycle through 0 to 100 repeats about every 51 polls.
                    wordIndex += 2;
                    if (wordIndex > 100) wordIndex = 0;

                    actionProgress(wordIndex, string.Format("Убедитесь, что устройство {0} подготовлено для связывания с КР-Ладога.", RkLadoga.RieltaTypeToString(type)));


                }
                // A cleared flag means the bind was stopped from outside, which is reported as
                // success instead of the in-progress code the loop left behind.
                if (!m_BindProcess) ret = RETCODE.RC_OK;
                m_BindProcess = false;
            }
            return ret;
        }

        /// <summary>
        /// The 7-byte start payload holds sub-command 1 at 0, the serial in host byte order at 1 to
        /// 4, the address at 5 and the type at 6.
        /// </summary>
        static byte[] GetStartData(uint serial, byte address, RkLadoga.RIELTA_TYPE type)
        {
            byte[] inBytes;
            inBytes = new byte[7];
            inBytes[0] = (byte)WIRELESS_COMMAND.WIRELESS_COMMAND_START_BIND;
            BitConverter.GetBytes(serial).CopyTo(inBytes, 1);
            inBytes[5] = address;
            inBytes[6] = (byte)type;
            return inBytes;
        }

        /// <summary>
        /// Sends the stop payload and clears m_BindProcess whatever the device answers, which ends
        /// a bind loop running on another thread at its next check.
        /// </summary>
        internal RETCODE DoRieltaStopBind(uint serial, byte address)
        {
            byte[] inBytes = GetStopData(serial);
            byte[] outBytes;

            RETCODE ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, inBytes, out outBytes);

            m_BindProcess = false;
            return ret;
        }

        /// <summary>
        /// The 5-byte stop payload holds sub-command 2 followed by the serial; it is also sent
        /// before every start, remove and erase.
        /// </summary>
        static byte[] GetStopData(uint serial)
        {
            byte[] inBytes;
            inBytes = new byte[5];
            inBytes[0] = (byte)WIRELESS_COMMAND.WIRELESS_COMMAND_STOP_BIND;
            BitConverter.GetBytes(serial).CopyTo(inBytes, 1);
            return inBytes;
        }

        /// <summary>
        /// Uses the same stop-then-poll scheme as DoRieltaStartBind with the delete payload, but
        /// the loop does not read m_BindProcess, so it runs until the device stops answering
        /// RC_COMMAND_IN_PROGRESS. A flag cleared meanwhile still turns the result into RC_OK. A
        /// failing stop, as on a closed link, returns its code without sending the delete.
        /// </summary>
        internal RETCODE DoRieltaRemove(uint serial, byte address, Action<int, string> actionProgress)
        {
            byte[] inBytes = GetRemoveData(serial, address);
            byte[] outBytes;

            byte[] stopInBytes = GetStopData(serial);
            RETCODE ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, stopInBytes, out outBytes);

            if (ret == RETCODE.RC_OK)
            {
                int wordIndex = 0;
                ret = RETCODE.RC_COMMAND_IN_PROGRESS;
                m_BindProcess = true;
                while (ret == RETCODE.RC_COMMAND_IN_PROGRESS)
                {
                    ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, inBytes, out outBytes);

                    if (ret != RETCODE.RC_COMMAND_IN_PROGRESS) break;

                    Thread.Sleep(100);
                    wordIndex += 2;
                    if (wordIndex > 100) wordIndex = 0;

                    actionProgress(wordIndex, string.Format("Идет удаление устройства с адреса: {0}.", address));

                }

                if (!m_BindProcess) ret = RETCODE.RC_OK;
                m_BindProcess = false;
            }
            return ret;
        }

        /// <summary>
        /// Stop-then-poll with the erase payload. Here the sleep and the progress report follow
        /// every answer, including the last one, before the loop condition is checked.
        /// </summary>
        internal RETCODE DoRieltaErase(uint serial, Action<int, string> actionProgress)
        {
            byte[] inBytes = GetEraseData(serial);
            byte[] outBytes;


            byte[] stopInBytes = GetStopData(serial);
            RETCODE ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, stopInBytes, out outBytes);

            if (ret == RETCODE.RC_OK)
            {
                int wordIndex = 0;
                ret = RETCODE.RC_COMMAND_IN_PROGRESS;
                m_BindProcess = true;
                while (ret == RETCODE.RC_COMMAND_IN_PROGRESS)
                {

                    ret = DoBaseCommand(BASECOMMAND.BC_WIRELESS, inBytes, out outBytes);
                    Thread.Sleep(100);
                    wordIndex += 2;
                    if (wordIndex > 100) wordIndex = 0;

                    actionProgress(wordIndex, string.Format("Идет очищение всей конфигурации устройства."));
                }
                if (!m_BindProcess) ret = RETCODE.RC_OK;
                m_BindProcess = false;
            }
            return ret;
        }

        /// <summary>
        /// The 6-byte delete payload holds sub-command 3, the serial at 1 to 4 and the address at
        /// 5.
        /// </summary>
        static byte[] GetRemoveData(uint serial, byte address)
        {
            byte[] inBytes;
            inBytes = new byte[6];
            inBytes[0] = (byte)WIRELESS_COMMAND.WIRELESS_COMMAND_DELETE;
            BitConverter.GetBytes(serial).CopyTo(inBytes, 1);
            inBytes[5] = address;
            return inBytes;
        }

        /// <summary>
        /// The 5-byte erase payload holds sub-command 4 and the serial, with no address byte.
        /// </summary>
        static byte[] GetEraseData(uint serial)
        {
            byte[] inBytes;
            inBytes = new byte[5];
            inBytes[0] = (byte)WIRELESS_COMMAND.WIRELESS_COMMAND_ERASE_ALL;
            BitConverter.GetBytes(serial).CopyTo(inBytes, 1);
            return inBytes;
        }
    }
}
