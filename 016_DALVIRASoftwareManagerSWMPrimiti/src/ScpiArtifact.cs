/*
 * Wraps an SCPI artifact so that a write can wait for its data source to report completion. A
 * static map keeps one ManualResetEvent per data source, shared by every wrapper of that source.
 * The source's ResetComplete and ResetInterupted events set it. SetValue clears it before writing
 * and then blocks until it is set or 5000 ms pass.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    public class ScpiArtifact : IScpiArtifact
    {
        /// <summary>
        /// The first wrapper built for a data source subscribes its completion handlers and creates
        /// this entry. Later wrappers for the same source reuse the entry.
        /// </summary>
        private static ConcurrentDictionary<IDataSource, ManualResetEvent> sourceDict = new ConcurrentDictionary<IDataSource, ManualResetEvent>();
        private readonly IScpiArtifact artifact;
        private IDataSource privateDS;
        private CancellationToken cancellationToken;


        public ScpiArtifact(IScpiArtifact artifact, IDataSource ds, ScpiAttribute scpiAttribute = null) 
        {
            this.artifact = artifact;
            Type = "scpi";
            ID = artifact.ID;
            Parameter = artifact.Parameter;
            privateDS = ds;
            // The membership check keeps CompleteOperation from being attached again when several
            // wrappers share one source.
            if (ds!=null&&!sourceDict.Keys.Contains(ds))
            {
                ds.ResetComplete += CompleteOperation;
                ds.ResetInterupted += CompleteOperation;

                sourceDict[ds] = new ManualResetEvent(false);
            }
            if (scpiAttribute != null)
            {
                LongName = scpiAttribute.LongName;
                ShortName = scpiAttribute.ShortName;
                IsDefaultCommand = scpiAttribute.IsDefaultCommand;
                IsOverlapped = scpiAttribute.IsOverlapped;
            }
            // A freshly constructed token never signals cancellation, so the one-argument SetValue
            // cannot be cancelled.
            cancellationToken = new CancellationToken();
            


        }
        public string LongName { get; }
        public string ShortName { get; }
        public bool IsDefaultCommand { get; }
        public bool IsOverlapped { get; }
        public string Type { get; }

        public string ID { get;  }

        public string Parameter { get;  }

        public event EventHandler OnArtifactEvent;

        /// <summary>
        /// The sender must be a data source that a constructor registered in sourceDict, since the
        /// lookup is by that key.
        /// </summary>
        public static void CompleteOperation(object sender, EventArgs arg)
        {

            var ev = sourceDict[sender as IDataSource];
            ev.Set();
        }
      
        [Method]
        public async Task<bool> SetValue(string value)
        {
            // Without a data source (the common commands) there is no reset to wait for.
            if (privateDS == null)
                return await artifact.SetValue(value, cancellationToken);

            // Resetting before the write means a completion signalled by an earlier operation
            // cannot release this wait early.
            sourceDict[privateDS].Reset();

            var result = await artifact.SetValue(value,cancellationToken);
            // The result of the wait is not checked, so the write's result is returned whether the
            // event was set or 5000 ms ran out.
            sourceDict[privateDS].WaitOne(5000);
            return result;

            
        }

        /// <summary>
        /// The caller's token reaches only the artifact's write, not the 5000 ms wait that follows.
        /// </summary>
        [Method]
        public async Task<bool> SetValue(string value, CancellationToken token)
        {

            if (privateDS == null)
                return await artifact.SetValue(value, token);
            sourceDict[privateDS].Reset();
            var result = await artifact.SetValue(value, token);
            sourceDict[privateDS].WaitOne(5000);
            return result;


        }

        /// <summary>
        /// Reads pass straight through with no wait on the data source.
        /// </summary>
        [Method]
        public async Task<string> GetValue() => await artifact.GetValue();


    }
}
