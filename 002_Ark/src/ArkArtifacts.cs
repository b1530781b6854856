using System;
using System.Threading;
using DALVIRA.Abstraction;

namespace Ark
{
    enum ArkState
    {
        Ready,
        Error
    }

    /// <summary>
    /// ark/exit_token: hands out the token source whose cancellation ends the program.
    /// </summary>
    public class ExitToken : IArtifact
    {
        private readonly CancellationTokenSource source = new CancellationTokenSource();

        public string Type => "ark";
        public string ID => "exit_token";
        public string Parameter => "";
        public event EventHandler OnArtifactEvent;

        [ArcMethod]
        public CancellationTokenSource GetTokenSource()
        {
            return source;
        }
    }

    /// <summary>
    /// ark/sailed_event: raised once every manager has loaded without error.
    /// </summary>
    public class SailedEvent : IArtifact
    {
        public string Type => "ark";
        public string ID => "sailed_event";
        public string Parameter => "";
        public event EventHandler OnArtifactEvent;

        public void Sail()
        {
            OnArtifactEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
