/*
 * A uniquely identified, activatable menu pad with a caption, hotkey and actual identifier.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IPad : IUnique
    {
        uint Hotkey { get; }
        string Caption { get; }
        uint ActualID { get; }
        void Activate();
    }
}
