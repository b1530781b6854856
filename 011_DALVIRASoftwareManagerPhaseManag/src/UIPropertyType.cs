/*
 * Two enums: UIPropertyType gives primitive property kinds numeric codes, and
 * JSONSerializationError reports success as 0 and failure as 1.
 */
namespace DALVIRA.SoftwareManager.PhaseManager
{
    enum UIPropertyType
    {
        uipByte = 0x0,
        uipInt16 = 0x1,
        uipUInt16 = 0x2,
        uipInt32 = 0x3,
        uipUInt32 = 0x4,
        uipInt64 = 0x5,
        uipUInt64 = 0x6,
        uipDouble = 0x10,
        uipBool = 0x20,
        uipString = 0x80,
        uipArrayOffset = 0xFF00
    }

    public enum JSONSerializationError
    {
        Success = 0,
        Failture = 1  
    }
}
