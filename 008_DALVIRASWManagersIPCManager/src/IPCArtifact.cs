/*
 * Holds an artifact's ID, type and parameter, each set once in the constructor and exposed
 * read-only through IArtifact.
 */
using System;
using DALVIRA.Abstraction;

namespace DALVIRA.SWManagers.IPCManager {
    public class IPCArtifact : IArtifact {
        public IPCArtifact(string _id, string _type, string _param) {
            ID = _id;
            Type = _type;
            Parameter = _param;
        }

        // Реализация IArtifact
        public string Type { get; }
        public string ID { get; }
        public string Parameter { get; }
        public event EventHandler OnArtifactEvent;

        public void AddArtifactEventDelegate(Action<object, EventArgs> _Delegate) {
        }
    }
}
