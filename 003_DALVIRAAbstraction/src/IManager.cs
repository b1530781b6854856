using System;
using System.Reflection;
using System.Threading.Tasks;

namespace DALVIRA.Abstraction
{
    /// <summary>
    /// Raised with the manager's new lifecycle state.
    /// </summary>
    public delegate void ManagerEvent(object sender, ManagerEventArgs args);
    /// <summary>
    /// Lets a manager ask another for an artifact asynchronously.
    /// </summary>
    public delegate Task<IArtifact> ManagerRequestEvent(object sender, ManagerRequestEventArgs args);
    /// <summary>
    /// Returns the reflected methods an artifact exposes to scripts.
    /// </summary>
    public delegate MethodInfo[] RequestArtifactMethods(object sender, ArtifactMethodsEventArgs args);

    /// <summary>
    /// The generic manager interface
    /// </summary>
    public interface IManager
    {
        /// <summary>
        /// The identifier adhering to the manager URL
        /// </summary>
        string ID { get; }

        /// <summary>
        /// The type of attribute to mark the target methods
        /// called from the script interpreter
        /// </summary>
        Type MethodMark { get; }

        /// <summary>
        /// Synchronous lookup by the three artifact address parts.
        /// </summary>
        IArtifact RequestArtifact(string type, string id, string param);

        ManagerState State { get; }

        event ManagerEvent OnManagerStateChanged;

        /// <summary>
        /// Raised to obtain an artifact from another manager without blocking.
        /// </summary>
        event ManagerRequestEvent OnAsyncManagerRequestArtifact;

        event RequestArtifactMethods OnRequestArtifactMethods;
    }
}
