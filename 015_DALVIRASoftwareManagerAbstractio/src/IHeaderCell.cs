/*
 * An additional cell that also carries a menu pad.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IHeaderCell : IAdditionalCell
    {
        IPad Menu { get; }
    }
}
