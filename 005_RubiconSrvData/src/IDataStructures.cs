/*
 * Declares contracts for changing, deleting or requesting a configuration on a device, with or
 * without a given link, and for an object stored as a typed, versioned file.
 */
namespace RubiconSrv.Data
{
    using RubiconSrv.Links;

    public interface IConfigurationCmd
    {
        RETCODE ChangeInDevice();
        RETCODE DeleteFromDevice();
        RETCODE RequestFromDevice();
        RETCODE ChangeInDevice(RubiconLink rubicon);
        RETCODE DeleteFromDevice(RubiconLink rubicon);
        RETCODE RequestFromDevice(RubiconLink rubicon);
    }
    public interface IFilepackable
    {
        FILETYPE FileType { get; set; }

        ushort FileVersion { get; set; }

        FILEIDS FileID { get; set; }

        ushort FileHID { get; set; }

        ushort FileDataSize { get; set; }

        byte[] FileData { get; set; }

        /// <summary>
        /// Description and CRC have no setter here, so callers of this interface can only read
        /// them.
        /// </summary>
        string Description { get; }

        ushort CRC { get; }
    }
}
