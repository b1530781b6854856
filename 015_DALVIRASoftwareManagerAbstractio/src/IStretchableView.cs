/*
 * A view that reports an unsigned stretch factor.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IStretchableView
    {
        uint StretchFactor { get; }
    }
}
