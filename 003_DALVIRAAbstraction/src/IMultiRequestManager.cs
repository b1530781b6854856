/*
 * Extends IManager so one request yields several artifacts as an asynchronous stream, either
 * through a direct call or through an event handler.
 */
using System.Collections.Generic;

namespace DALVIRA.Abstraction
{
    public delegate IAsyncEnumerable<IArtifact> ManagerMultiRequestEvent(object sender, ManagerRequestEventArgs args);
    public interface IMultiRequestManager: IManager
    {
        IAsyncEnumerable<IArtifact> MultiRequestArtifact(string type, string id, string param);
        event ManagerMultiRequestEvent OnAsyncManagerMultiRequestArtifact;
    }
}
