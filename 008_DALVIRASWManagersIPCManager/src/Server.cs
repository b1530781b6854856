/*
 * Runs an IPC server that accepts pipe connections as transports. It receives packs from all of
 * them on one listener loop and sends responses through one sender loop. The pipe server's ready
 * and closed events call AddTransport and RemoveTransport, which change the transport set under a
 * mutex and set a flag that tells ListenTask to rebuild its snapshot. Each response borrows a pack
 * from a fixed pool of 30, is filled in, and waits in senderQueue until SenderTask sends it and
 * returns it to the pool. Neither loop runs until Start is called.
 */
using NLog;
using System;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace DALVIRA.SWManagers.IPCManager
{
    public delegate void PackReceived(IServerTransport _Sender, PackEventArgs _Args);
    public class Server
    {
        #region  Private Members
        private CancellationToken m_Token;
        private PipeServer m_PipeServer;

        private ConcurrentQueue<IServerTransport> m_Transports;
        private Task[] m_TransportTasks;
        /// <summary>
        /// Filled packs paired with the transport to send them on; SenderTask is the only code that
        /// dequeues them.
        /// </summary>
        private ConcurrentQueue<(IServerTransport, ServerPack)> senderQueue;
        /// <summary>
        /// Free packs. Together with senderQueue it holds the 30 packs made in PrivateCtor, and a
        /// pack is out of both queues only while a response is being built or sent.
        /// </summary>
        private ConcurrentQueue<(IServerTransport, ServerPack)> poolQueue;

        /// <summary>
        /// The pending AsyncListen task for each transport; ListenTask replaces an entry with a
        /// fresh task each time one completes.
        /// </summary>
        private ConcurrentDictionary<IServerTransport, Task<ServerPack>> m_Listeners;
        /// <summary>
        /// AddTransport and RemoveTransport set this flag and ListenTask clears it after copying
        /// m_Listeners, always while m_TransportMutex is held.
        /// </summary>
        private bool m_bTransportsChanged;
        private Mutex m_TransportMutex = new Mutex();
        #endregion

        #region Private Properties
        private Logger Log { get; }
        #endregion

        #region Public Events
        public event EventHandler OnTransportClosed;
        #endregion

        #region Public Callbacks
        /// <summary>
        /// Called on the ListenTask loop for each received pack, so a slow handler delays receiving
        /// on every transport.
        /// </summary>
        public PackReceived OnPackReceived;
        #endregion

        #region Constructors 
        public Server(CancellationToken _Token)
        {
            Log = LogManager.GetCurrentClassLogger();
            m_Token = _Token;
            PrivateCtor();
        }
        public Server()
        {
            Log = LogManager.GetCurrentClassLogger();
            m_Token = CancellationToken.None;
            PrivateCtor();
        }
        private void PrivateCtor()
        {
            m_TransportTasks = new Task[2];

            senderQueue = new ConcurrentQueue<(IServerTransport, ServerPack)>();
            poolQueue = new ConcurrentQueue<(IServerTransport, ServerPack)>();
            
            // With all 30 packs queued and not yet sent, any further sender polls until SenderTask
            // frees one.
            for (int i = 0;i < 30;i++)
            {
                poolQueue.Enqueue((null, new ServerPack()));
            }

            TransportInit();            
            m_Listeners = new ConcurrentDictionary<IServerTransport, Task<ServerPack>>();
            m_Transports = new ConcurrentQueue<IServerTransport>();
            m_PipeServer = new PipeServer(m_Token);
            // Each accepted pipe connection is wrapped in a PipeTransport that shares the server's
            // token; when the connection closes, it is removed by ID.
            m_PipeServer.OnTransportReady += (_Sender, _Args) => 
            {
                AddTransport(new PipeTransport(_Args.Transport, 
                    m_Token, _Args.IsLauncher, _Args.ID));
            };
            m_PipeServer.OnTransportClosed += (_Sender, _Args) => 
            {
                RemoveTransport(_Args.ID);
            };
        }
        private void TransportInit()
        {
            m_TransportTasks[0] = null;
            m_TransportTasks[1] = null;
            
        }
        #endregion

        #region Public Methods

        public void Start()
        {
            // Both loops get the server's token and stop when it is cancelled; with the
            // parameterless constructor the token is CancellationToken.None.
            TaskFactory l_Factory = new TaskFactory(m_Token);

            m_TransportTasks[0] = l_Factory.StartNew(() => { SenderTask(); });
            m_TransportTasks[1] = l_Factory.StartNew(async () => { await ListenTask(); });
            
            m_PipeServer.Start();
        }
        public void Stop()
        {
            
        }

        
        public void AddTransport(IServerTransport _Transport)
        {
            m_TransportMutex.WaitOne();
            m_Transports.Enqueue(_Transport);
            // Listening starts as soon as the transport is added, before ListenTask has seen it,
            // and ListenTask later waits on this pending task.
            m_Listeners[_Transport] = _Transport.AsyncListen();
            m_bTransportsChanged = true;
            m_TransportMutex.ReleaseMutex();
        }
        public void RemoveTransport(int _ID)
        {
            IServerTransport temp = null;
            m_TransportMutex.WaitOne();
            // Rotates the queue once until the matching ID comes out; other transports are
            // re-enqueued in order. An ID that isn't there is ignored.
            for (int i = m_Transports.Count; i > 0; i--)
            {
                if (m_Transports.TryDequeue(out temp))
                {
                    if (temp.ID != _ID)
                        m_Transports.Enqueue(temp);

                    if (temp.ID == _ID)
                        break;
                }
            }
            // temp is null when the queue was empty, or holds the last non-matching transport when
            // the loop ran out; in both cases nothing is removed.
            if (temp?.ID != _ID)
            {
                m_TransportMutex.ReleaseMutex();
                return;
            }
            Task<ServerPack> l_Task;
            m_Listeners.Remove(temp, out l_Task);
            temp.KillTransport();
            m_bTransportsChanged = true;
            m_TransportMutex.ReleaseMutex();
            // Raised after the transport is killed and the mutex released; handlers get
            // EventArgs.Empty and no ID.
            OnTransportClosed?.Invoke(this, EventArgs.Empty);
        }

        public void SendResponce(IServerTransport _Transport, PackDataContainer _Container, UInt16 _PackType = 0x01)
        {         
            // Locking the transport serializes responses to the same transport, while different
            // transports fill packs in parallel.
            lock (_Transport)
            {
                (IServerTransport, ServerPack) l_Pool = (null,null);
                //Wait for pool access
                while(!poolQueue.TryDequeue(out l_Pool))    
                {
                    Task.Delay(5).GetAwaiter().GetResult();
                }
             
                // The number comes from the static counter on ServerPack, which error responses
                // also advance.
                ServerPack.lastPackNumber++;
                l_Pool.Item2.PackNumber = ServerPack.lastPackNumber;
                l_Pool.Item2.PackType = _PackType;
                l_Pool.Item2.PackDataLength = _Container.Bytes.Length;

                // The pooled data object is created only when absent and is reused otherwise;
                // SendErrorResponce may have put its own object there earlier.
                if (l_Pool.Item2.PackData == null)
                    l_Pool.Item2.PackData = new PackSerializeableData();
                l_Pool.Item2.PackData.ReadContainer(_Container);
                l_Pool.Item1 = _Transport;

                senderQueue.Enqueue(l_Pool);
            }

        }
        
        public void SendBroadcastPack(ServerPack _Pack)
        {
            throw new NotSupportedException();
        }

        public void SendErrorResponce(IServerTransport _Transport, ServerPack _Pack, ErrorCodes _ErrorCode)
        {
            lock (_Transport)
            {
                (IServerTransport, ServerPack) l_Pool = (null, null);
                //Wait for pool access
                while (!poolQueue.TryDequeue(out l_Pool))
                {
                    Task.Delay(5).GetAwaiter().GetResult();
                }
                
                l_Pool.Item2.PackType = 0x02;
                // The payload is the error code as 2 bytes in the machine's byte order, e.g.
                // IPC_DbgNoDevice 0x7000 becomes 00 70 on a little-endian machine.
                l_Pool.Item2.PackData = new PackSerializeableData(
                        BitConverter.GetBytes((ushort)_ErrorCode));
                l_Pool.Item2.PackDataLength = sizeof(ushort);
            
                ServerPack.lastPackNumber++;
                l_Pool.Item2.PackNumber = ServerPack.lastPackNumber;
                l_Pool.Item1 = _Transport;

                senderQueue.Enqueue(l_Pool);
                
            }
        }

        #endregion

        #region  Private Methods
        
        /// <summary>
        /// Single consumer of senderQueue, so packs leave in the order they were queued across all
        /// transports; it polls every 10 ms when idle.
        /// </summary>
        private void SenderTask()
        {
            byte[] buffer = new byte[1048576];
            MemoryStream dataStream = new MemoryStream();
            GZipStream gz = new GZipStream(dataStream, CompressionMode.Compress, true);

            (IServerTransport, ServerPack) l_Pool;
            PackDataContainer l_Container = new PackDataContainer();
            while (!m_Token.IsCancellationRequested)
            {
                if (senderQueue.TryDequeue(out l_Pool))
                {
                    l_Pool.Item2.PackData.WriteToContainer(l_Container);
                    l_Pool.Item1.Send(l_Pool.Item2);
                    Log.Debug("Transport id " + l_Pool.Item1.ID + " sent pack " + l_Pool.Item2.PackType);
                    
                    //Return to pool
                    poolQueue.Enqueue(l_Pool);
                }            
                else
                {
                    //Slow down the flow frequency
                    Task.Delay(10).GetAwaiter().GetResult();    
                }
            }
        }
        /// <summary>
        /// Waits on the pending receives of all transports at once and hands each received pack to
        /// OnPackReceived, one at a time.
        /// </summary>
        private async Task ListenTask()
        {
            int l_SelectedTransportIndex = 0;
            Task<ServerPack>[] l_Listeners = null;      //Snapshot of all listeners
            IServerTransport[] l_Transports = null;     //Snapshot of all transports 
            List<Task<ServerPack>> l_NewListeners = new List<Task<ServerPack>>();
            while (!m_Token.IsCancellationRequested)
            {   
                try
                {
                    // With no transports it polls every 100 ms rather than calling WaitAny.
                    if (m_Listeners.Count == 0)
                    {
                        Task.Delay(100).GetAwaiter().GetResult();
                        continue;
                    }

                    // The mutex is taken and released with no await in between, because a Mutex
                    // must be released by the thread that acquired it.
                    m_TransportMutex.WaitOne();
                    if (m_bTransportsChanged)
                    {
                        l_Listeners = new Task<ServerPack>[m_Listeners.Count];
                        l_Transports = new IServerTransport[m_Listeners.Count];

                        int i = 0;
                        foreach (KeyValuePair<IServerTransport, Task<ServerPack>> kv in m_Listeners)
                        {
                            l_Listeners[i] = kv.Value; 
                            l_Transports[i] = kv.Key;
                            i++;
                        }
                        // -1 skips dispatch for this pass, and the next pass waits on the fresh
                        // snapshot.
                        l_SelectedTransportIndex = -1;
                        m_bTransportsChanged = false;
                    }
                    else
                    {
                        try
                        {
                            // WaitAny returns the index of a completed listener, or -1 after 100
                            // ms with none, so the loop comes back to check the flag and token.
                            l_SelectedTransportIndex = Task.WaitAny(l_Listeners, 100, m_Token);  
                        }
                        catch(OperationCanceledException e)
                        {
                            // The mutex is released before continuing so the next pass can take
                            // it, and the loop then exits on the cancelled token.
                            m_TransportMutex.ReleaseMutex();
                            continue;
                        }
                    }
                    m_TransportMutex.ReleaseMutex();

                    if (l_SelectedTransportIndex != -1)     //Transport message received
                    {
                        // A new receive is started before the finished one is read, so the
                        // transport keeps being listened to while the handler runs.
                        m_Listeners[l_Transports[l_SelectedTransportIndex]] = l_Transports[l_SelectedTransportIndex].AsyncListen();

                        // The task has already completed, so this await returns its pack at once
                        // or throws its exception.
                        var l_Pack = await l_Listeners[l_SelectedTransportIndex];
                        // The snapshot slot takes the new task; otherwise the next WaitAny would
                        // return this completed task again.
                        l_Listeners[l_SelectedTransportIndex] = m_Listeners[l_Transports[l_SelectedTransportIndex]];
                        OnPackReceived(l_Transports[l_SelectedTransportIndex],
                            new PackEventArgs
                            {
                                Pack = l_Pack,
                                IsAsync = false
                            });
                    }
                }
                catch(TaskCanceledException e)
                {
                }
            }
        }
        #endregion
    }
}
