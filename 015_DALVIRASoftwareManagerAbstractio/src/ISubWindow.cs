namespace SWMAbstractions
{
    /// <summary>
    /// Marks an artifact as a window the GUI shows over the main screen.
    /// </summary>
    public interface ISubWindow : DALVIRA.Abstraction.IArtifact
    {
    }
}
