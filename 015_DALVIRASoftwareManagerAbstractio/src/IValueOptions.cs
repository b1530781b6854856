/*
 * Declares the options a value exposes: one read-write IsResetDefault flag.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IValueOptions
    {
        bool IsResetDefault { get; set; }
    }
}
