/*
 * Names two numeric offsets, a count at 0 and info at 1.
 */
namespace DALVIRA.HWManagers.APCUManager.utils.ATConfProtocolPart
{
    enum eCUATSROffset
    {
        cuCount = 0,
        cuInfo = 1
    }
}
