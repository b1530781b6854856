/*
 * Raises events asking for a reset or reporting that one was interrupted.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface ICommonModule
    {
        event System.EventHandler ResetInterupted;
        event System.EventHandler ResetNeeded;
    }
}
