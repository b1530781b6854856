/*
 * Defines the enum values used with the XDMA driver wrapper: which BAR or channel a transfer
 * targets, whether an operation reads or writes, and Win32 status codes held as unsigned 32-bit
 * values.
 */
using System.Runtime.Serialization.Formatters;
using LongUInt = System.UInt64;
using DWORD = System.UInt32;


namespace DALVIRA.HWManagers.XDMAManager.XdmaDriverWrapperDataTypes
{
    public enum BarType
    {
        USER = 0x00,
        C2H_0 = 0x01,
        C2H_1 = 0x02,
        C2H_2 = 0x03,
        C2H_3 = 0x04,
        H2C_0 = 0x05,
        H2C_1 = 0x06,
        H2C_2 = 0x07,
        H2C_3 = 0x08,
        CONTROL = 0x09,
        EVENT_0 = 0x0A,
        EVENT_1 = 0x0B,
        EVENT_2 = 0x0C,
        EVENT_3 = 0x0D,
        EVENT_4 = 0x0E,
        EVENT_5 = 0x0F,
        EVENT_6 = 0x10,
        EVENT_7 = 0x11,
        /// <summary>
        /// The leading zero in 0x012 changes nothing; EVENT_8 through EVENT_15 continue the run at
        /// 0x12 through 0x19.
        /// </summary>
        EVENT_8 = 0x012,
        EVENT_9 = 0x013,
        EVENT_10 = 0x014,
        EVENT_11 = 0x015,
        EVENT_12 = 0x016,
        EVENT_13 = 0x017,
        EVENT_14 = 0x018,
        EVENT_15 = 0x019,
    }

    public enum OperationType
    {
        read = 0x00,
        write = 0x01
    }

    public enum WindowsErrors : DWORD
    {
        ERROR_SUCCESS = 0,
        /// <summary>
        /// NO_ERROR shares the value 0 with ERROR_SUCCESS, so turning 0 back into a name may give
        /// either one.
        /// </summary>
        NO_ERROR = 0,
        ERROR_INVALID_FUNCTION = 1,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_PATH_NOT_FOUND = 3,
        ERROR_TOO_MANY_OPEN_FILES = 4,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INSUFFICIENT_BUFFER = 122,
        ERROR_DEVICE_HARDWARE_ERROR = 483,
        ERROR_SYNCHRONIZATION_REQUIRED = 569,
        ERROR_REQUEST_OUT_OF_SEQUENCE = 776,
        ERROR_IO_PENDING = 997,
        ERROR_ALREADY_INITIALIZED = 1247,
        ERROR_TIMEOUT = 1460
    }
}
