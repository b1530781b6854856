/*
 * Anything identified by an unsigned integer ID.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IUnique
    {
        uint ID { get; }
    }
}
