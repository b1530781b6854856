/*
 * An artifact whose value is read and written as SCPI text asynchronously, with writes cancellable
 * through a token.
 */
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IScpiArtifact : IArtifact
    {
        Task<string> GetValue();
        Task<bool> SetValue(string strValue, CancellationToken token);
    }
}
