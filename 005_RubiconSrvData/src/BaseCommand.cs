/*
 * Defines the one-byte command codes sent to the device through DoBaseCommand. Several names are
 * aliases that share a value with another member, such as BC_GET_CONFIGOBJ and DC_CONFIGOBJ at
 * 0x84.
 */
using RubiconSrv.Links;

namespace RubiconSrv.Data
{
    public enum BASECOMMAND : byte
    {
        BC_VERSION = 0x80,
        BC_STATEWORD = 0x81,
        DC_CONFIGOBJ = 0x84,
        /// <summary>
        /// Aliases share a value, so Enum.ToString on such a value may return either name, and a
        /// switch cannot list both names as separate cases.
        /// </summary>
        BC_GET_CONFIGOBJ = DC_CONFIGOBJ,

        BC_GET_OBJSTATE = 0x85,
        BC_GET_EVENTS_LIC = 0x86,
        BC_OBJ_CONTROL = 0x87,
        HARTCOMMAND = BC_OBJ_CONTROL,
        BC_SNID_NEW_STATUSES = 0x89,
        BC_GET_STATUS = BC_SNID_NEW_STATUSES,
        BC_GET_LISTOBJINFO = 0x91,

        BC_PCCMD_USERS = 0x94,
        BC_GET_FIND_SERIALS = 0x93,
        BC_WIRELESS = 0x95,
        BC_AWINFO = 0x98,

        BC_FILELIST_ADVANCED = 0xa9,

        BC_FILELIST = 0xaa,
        BC_FILEWRITE = 0xab,
        BC_FILEREAD = 0xac,
        BC_FILEDELETE = 0xad,
        BC_GETNAME = 0xae,
        BC_API = 0xaf,

        BC_OSCILLOSCOPE_START = 0xB1,
        BC_OSCILLOSCOPE_STOP = 0xB2,
        BC_OSCILLOSCOPE_READ = 0xB3,

        BC_TEXTINFO = 0xBA,
        BC_NDID_NEW_EVENTS = 0xD0,
        BC_NDID_CONTROL = 0xD1,
        BC_NDID_NEW_STATUSES = 0xD2,
        BC_NDID_REP_STATUS = BC_NDID_NEW_STATUSES,
        BC_NDID_INFO = 0xD3
    };
}
