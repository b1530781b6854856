using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Immutable;
using System.Reflection.Emit;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// Hands out process-wide increasing numbers starting at 1. Constructor IDs and UniqueID values
    /// come from the same counter, so none repeats until uint wraps.
    /// </summary>
    internal class UniqueArranger : IUnique, IUniqueSource
    {
        static object syncRoot;
        static uint privateId;

        public uint ID
        {
            get;
        }
        public uint UniqueID
        {
            get
            {
                uint res;
                // The lock keeps the read and the increment atomic across threads, so two callers
                // never get the same value.
                lock (syncRoot)
                {
                    res = privateId;
                    privateId++;
                }
                return res;
            }
        }
        static UniqueArranger()
        {
            syncRoot = new Object();
            privateId = 1;
        }
        /// <summary>
        /// Each instance takes its ID once at construction and keeps it.
        /// </summary>
        public UniqueArranger()
        {
            lock (syncRoot)
            {
                ID = privateId;
                privateId++;
            }
        }

    }

    /// <summary>
        /// This class defines base element of manager ecosystem, an Artifact, which helps to provide 
        /// unification and replacibility for all artifacts we use. 
        /// </summary>
        public abstract class Artifact : IArtifact
        {
            #region ManagerArtifacts
            /// <summary>
            /// host PhaseManager
            /// </summary>
            protected PhaseManager manager;
            #endregion
            public abstract string Type { get; }

            public abstract string ID { get;}

            public abstract string Parameter { get;}

            /// <summary>
            /// This event <i>MUST</i> be propagated to subscribers.
            /// </summary>
            public abstract event EventHandler OnArtifactEvent;
            /// <param type="manager">host manager</param>
            public Artifact(PhaseManager manager)
            {
                // The artifact is bound to its host manager for life. All pool requests go through
                // it.
                this.manager = manager;
            }
            /// <summary>
            /// This method requests an artifact from manager-based pool of artifacts
            /// </summary>
            /// <param type="type">artifact type</param>
            /// <param type="id">artifact ID</param>
            /// <param type="param">artifact parameter</param>
            /// <returns>artifact instance</returns>
            protected virtual Artifact GetManagerArtifact(string type, string id, string param)
            {
                // Returns null when the requested artifact is not an Artifact.
                return manager.RequestArtifact(type, id, param) as Artifact;
            }
            protected virtual async Task<IArtifact> GetArkArtifact(string type, string id, string param)
            {
                return await manager.GetArkArtifact(type, id, param);
            }
        }
}
