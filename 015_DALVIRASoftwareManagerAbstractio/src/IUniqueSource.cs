/*
 * Supplies an unsigned identifier, as passed to ICrateDevice.SetUniqueSpource.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IUniqueSource
    {
        uint UniqueID { get; }
    }
}
