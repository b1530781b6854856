/*
 * Runs four named-pipe server instances, each served by its own long-running task. Each task waits
 * for a client and raises OnTransportReady once per connection. On disconnect it raises
 * OnTransportClosed and replaces the pipe with a fresh instance. Instance 0 listens under one pipe
 * name and is flagged as the launcher, while instances 1 to 3 share a second name. No instance
 * accepts connections until Start is called, and the constructor's token ends every loop.
 */
using System;
using System.Threading;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using NLog;

namespace DALVIRA.SWManagers.IPCManager {
    public delegate void PipeServerDelegate(object sender, PipeServerEventArgs args);

    public class PipeServerEventArgs : EventArgs {
        public Stream Transport { get; set; }
        public bool IsLauncher { get; set; }
        public int ID { get; set; }
    }

    public class PipeServer {
        /// <summary>
        /// Also passed as the maximum instance count, so each pipe name allows up to four server
        /// instances.
        /// </summary>
        private const int cServerInstances = 4;

        protected        NamedPipeServerStream[] m_Pipe;
        protected        bool[]                  m_PipeInUse;

        /// <summary>
        /// A manual-reset event, so one Start call releases every reader task, for the first
        /// connection and all later ones.
        /// </summary>
        private ManualResetEvent m_ServerStartEvent = new ManualResetEvent(false);
        private Logger           Log { get; }

        private Task[] m_ReaderTask;

        private CancellationToken m_Token;
        public event PipeServerDelegate OnTransportReady;
        public event PipeServerDelegate OnTransportClosed;

        public void Start() => m_ServerStartEvent.Set();

        public PipeServer(CancellationToken _Token) {
            Log                = LogManager.GetCurrentClassLogger();
            // The factory takes the index as a parameter, so each task captures its own number
            // rather than the loop variable.
            Func<int, Action> l_Action = new Func<int, Action>((_Number) => { return new Action(() => ReaderTask(_Number)); });
            m_Token            = _Token;
            m_Pipe = new NamedPipeServerStream[cServerInstances];
            m_PipeInUse = new bool[cServerInstances];
            m_ReaderTask = new Task[cServerInstances];
            for (int i = 0; i < cServerInstances; i++) {
                if(i == 0) {
                    m_Pipe[i] = new NamedPipeServerStream("FormLauncher.Pipe", PipeDirection.InOut, cServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                } else {
                    m_Pipe[i] = new NamedPipeServerStream("arkguisocket.Pipe", PipeDirection.InOut, cServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                }
                m_PipeInUse[i] = false;
                // LongRunning asks for a dedicated thread, since each task blocks for its whole
                // life.
                m_ReaderTask[i] = new Task(l_Action(i), TaskCreationOptions.LongRunning);
                m_ReaderTask[i].Start();
            }
        }


        /// <summary>
        /// A pipe that is not connected is either fresh (m_PipeInUse false: mark it in use and
        /// wait) or has lost its client (true: report closure, dispose it and recreate it under the
        /// same name). After a connection, l_IsReady keeps OnTransportReady to one call until the
        /// next disconnect.
        /// </summary>
        public void ReaderTask(int _Number) {
            Task l_State = null;
            bool l_IsReady = false;
            while (m_Token.IsCancellationRequested == false) {
                try {
                    if (m_Pipe[_Number].IsConnected == false) {
                        if (m_PipeInUse[_Number] == true) {
                            Log.Debug("Pipe client with ID: " + _Number + " disconnected");
                            // Handlers receive the old stream before it is disposed below.
                            OnTransportClosed?.Invoke(this, new PipeServerEventArgs() { Transport = m_Pipe[_Number], ID = _Number });
                            m_Pipe[_Number].Disconnect();
                            m_Pipe[_Number].Dispose();
                            m_Pipe[_Number] = null;
                            if (_Number == 0) {
                                m_Pipe[_Number] = new NamedPipeServerStream("FormLauncher.Pipe", PipeDirection.InOut, cServerInstances,
                                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                            } else {
                                m_Pipe[_Number] = new NamedPipeServerStream("arkguisocket.Pipe", PipeDirection.InOut, cServerInstances,
                                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                            }
                            l_IsReady = false;
                        } else {
                            m_PipeInUse[_Number] = true;
                        }
                        // Returns at once after Start has been called.
                        m_ServerStartEvent.WaitOne();
                        l_State = m_Pipe[_Number].WaitForConnectionAsync(m_Token);
                        // Blocks this thread until a client connects or the wait fails.
                        l_State.GetAwaiter().GetResult();
                        Log.Debug("Pipe client with ID: " + _Number + " connected");
                    }

                    if (l_State.Status == TaskStatus.RanToCompletion && !l_IsReady) {
                        l_IsReady = true;
                        OnTransportReady?.Invoke(this, new PipeServerEventArgs() { Transport = m_Pipe[_Number], IsLauncher = _Number == 0, ID = _Number });
                    }
                    // Connected pipes are only polled every 100 ms for disconnection; the data
                    // itself is read elsewhere through the Transport stream.
                    Task.Delay(100).GetAwaiter().GetResult();
                } catch (IOException) {
                    // Dropping the connection makes the next pass see IsConnected false and take
                    // the recycle path.
                    if (m_Pipe[_Number].IsConnected == true)
                        m_Pipe[_Number].Disconnect();
                } catch (TaskCanceledException) {
                    if (m_Pipe[_Number].IsConnected == true)
                        m_Pipe[_Number].Disconnect();
                }
            }
        }
    }
}
