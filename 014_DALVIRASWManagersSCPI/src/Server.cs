/*
 * Implements VXI-11 style device handlers for an SCPI instrument on top of a dedicated worker
 * thread. Start builds the handler set and launches Run. DeviceWrite only queues the raw bytes;
 * Run dequeues each message, splits it at ";", parses each request and calls the artifact's
 * GetValue or SetValue; DeviceRead waits for that work and hands back the reply. The state shared
 * between caller threads and the worker is the input queue, the output buffer and isOperating, and
 * the output buffer lock stops a read from taking a half-built reply. The remaining handlers do
 * nothing beyond logging and fixed return values.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using DALVIRA.SWManagers.VXI11;
using NLog;

namespace DALVIRA.SWManagers.SCPI
{
    public sealed class Server
    {
        public enum Operation_Complete_Command_State
        { 
            Idle = 0x0000, 
            Active = 0x0001,
        }
        public enum Operation_Complete_Query_State
        { 
            Idle = 0x0000, 
            Active = 0x0001, 
        } 
        public enum Wait_State
        { 
            Idle = 0x0000, 
            Active = 0x0001,
        }
        
        public static Operation_Complete_Command_State OCS;
        public static Operation_Complete_Query_State OQS;
        public static Wait_State WAI;
        private CancellationToken m_cancellationToken;
        private Logger Log { get; }

        private Handlers m_handlers;
        private Thread m_serverThread;

        /// <summary>
        /// True while Run is executing a message; DeviceRead spins until it is false and the queue
        /// is empty.
        /// </summary>
        private bool isOperating;
        
        /// <summary>
        /// These are static fields set in the constructor, so every Server instance works on the
        /// buffers of the most recently constructed one.
        /// </summary>
        private static ConcurrentQueue<ICollection<byte>> _inputBuffer;
        /// <summary>
        /// Holds the latest query reply until DeviceRead takes it, and also serves as the lock for
        /// a whole message.
        /// </summary>
        private static List<byte> _outputBuffer;

        private static ConcurrentBag<System.Threading.Tasks.Task> _overlappedCommands;

        private Parser _parser;

        public Server(CancellationToken token)
        {
            Log = LogManager.GetCurrentClassLogger();
            m_cancellationToken = token;
            _inputBuffer = new ConcurrentQueue<ICollection<byte>>();
            _outputBuffer = new List<byte>();
            _overlappedCommands = new ConcurrentBag<System.Threading.Tasks.Task>();
            _parser = new Parser();
        }

        public System.Threading.Tasks.Task<Handlers> Start()
        {
            // Each call builds a fresh handler set and starts another worker thread on the same
            // static buffers.
            CreateHandlers();
            
            //create new thread for handle incoming commands
            m_serverThread = new Thread(Run) {Name = "Scpi server thread"};
            m_serverThread.Start();

            // The Task is already complete, so the handlers are ready as soon as Start returns.
            return System.Threading.Tasks.Task.FromResult(m_handlers);
        }

        private void CreateHandlers()
        {
            m_handlers = new Handlers
            {
                DeviceCreateLink = DeviceCreateLink,
                DeviceDeleteLink = DeviceDeleteLink,
                DeviceWrite = DeviceWrite,
                DeviceRead = DeviceRead,
                DeviceLock = DeviceLock,
                DeviceUnlock = DeviceUnlock,
                DeviceEnableInterrupts = DeviceEnableInterrupts,
                DeviceClear = DeviceClear,
                DeviceReadStb = DeviceReadStb,
                DeviceLocal = DeviceLocal,
                DeviceRemote = DeviceRemote,
                DeviceExecuteCommand = DeviceExecuteCommand,
                DeviceTrigger = DeviceTrigger,
                DeviceCreateInterruptChannel = DeviceCreateInterruptChannel,
                DeviceDestroyInterruptChannel = DeviceDestroyInterruptChannel,
                DeviceAbort = DeviceAbort,
            };
        }

        /// <summary>
        /// Polls until cancelled; while the queue is empty it sleeps a millisecond between looks.
        /// </summary>
        private void Run()
        {
            while (!m_cancellationToken.IsCancellationRequested)
            {
                if (_inputBuffer.IsEmpty)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // Holding the output lock for the whole message stops DeviceRead from taking a
                // reply before every request in that message has run.
                lock (_outputBuffer)
                {
                    isOperating = true;
                    
                    ICollection<byte> requestBuffer;
                    lock (_inputBuffer)
                    {
                        _inputBuffer.TryDequeue(out requestBuffer);

                        if (requestBuffer == null)
                        {
                            isOperating = false;
                            continue;
                        }
                    }
                    
                    //Parse requests
                    string inputString = Encoding.Default.GetString(requestBuffer.ToArray());

                    // For example, "*ESE 16;*ESE?" yields two requests, which run in order within
                    // this lock.
                    string[] requestsString = inputString.Split(";");

                    var requests = new List<(SoftwareManager.SWMPrimitives.ScpiArtifact, List<string>)>();

                    foreach (string requestString in requestsString)
                    {
                        requests.Add(_parser.ParseInputRequest(requestString));
                    }

                    foreach ((SoftwareManager.SWMPrimitives.ScpiArtifact Artifact, List<string> Parameters) request in requests)
                    {
                        SoftwareManager.SWMPrimitives.ScpiArtifact artifact = request.Artifact;
                        List<string> parameters = request.Parameters;

                        // Requests that fail to parse are skipped and nothing is sent back for
                        // them; a command that is not in the tree sets the command error bit (5)
                        // of the event status register.
                        if (artifact == null)
                        {
                            // 0x20 is bit 5, so an Esr of 0 reads back as 32 on the next *ESR
                            // query.
                            if (parameters != null)
                                CommonCommands.ESR.Esr |= 0x20;
                            isOperating = false;
                            continue;
                        }

                        //Do what is needed
                        //if command query - get value, else set value
                        if (parameters.Contains("?"))
                        {
                            // .Result blocks the worker thread until the artifact's task finishes.
                            string responseValue = artifact.GetValue().Result;
                            // The buffer is cleared for each query, so with several queries in one
                            // message only the last reply is kept: "*ESE?;*ESR?" leaves just the
                            // *ESR value.
                            _outputBuffer.Clear();
                            _outputBuffer.AddRange(Encoding.Default.GetBytes(responseValue));
                        }
                        else
                            artifact.SetValue(parameters[0]);
                    }

                    isOperating = false;
                }
            }
        }
        
        public static bool IsBufferEmpty()
        {
            return _inputBuffer.Count > 0;
        }

        private int DeviceAbort(int linkId)
        {
            Log.Trace($"DeviceAbort(): current operation should be aborted! Link ID = {linkId}");
            return 0;
        }

        private void DeviceCreateInterruptChannel(int hostAddr, int hostPort, int progNum, int progVers,
            int progFamily)
        {
        }

        private void DeviceDestroyInterruptChannel(int hostAddr, int hostPort, int progFamily)
        {
        }

        private int DeviceTrigger(int linkId, int timeout)
        {
            Log.Trace($"DeviceTrigger(): Device triggered. Link ID = {linkId}");
            return 0;
        }

        private int DeviceExecuteCommand(int linkId, int timeout, int commandId, int itemDataSize, byte[] inputData,
            out byte[] outputData)
        {
            outputData = null;
            return 0;
        }

        private int DeviceRemote(int linkId, int timeout)
        {
            Log.Trace($"DeviceRemote(): Device switched to REMOTE mode. Link ID = {linkId}");
            return 0;
        }

        private int DeviceLocal(int linkId, int timeout)
        {
            Log.Trace($"DeviceLocal(): Device switched to LOCAL mode. Link ID = {linkId}");
            return 0;
        }

        private int DeviceReadStb(int linkId, int timeout, out byte stb)
        {
            // Reports a fixed byte with only bit 5 set (0x20); StatusSubsystem.STB is not read
            // here.
            stb = 0x20;
            Log.Trace($"DeviceReadSTB(): STB register value returned: {stb:X}. Link ID = {linkId}h");
            return 0;
        }

        private int DeviceClear(int linkId, int timeout)
        {
            Log.Trace($"DeviceClear(): Device cleared. Link ID = {linkId}");
            return 0;
        }

        private int DeviceEnableInterrupts(int linkId, bool interruptsEnabled, byte[] dataForHandle)
        {
            return 0;
        }

        private void DeviceLock(int linkId)
        {
           Log.Trace("DeviceLock(): device locked by Link ID = " + linkId);
        }

        private void DeviceUnlock(int linkId)
        {
            Log.Trace("DeviceUnlock(): device Unlocked by Link ID = " + linkId);
        }

        /// <summary>
        /// Waits until the queued requests are processed or for the timeout, then returns the
        /// kept reply followed by LF and CR and empties the buffer.
        /// </summary>
        private int DeviceRead(int linkId, int requestedAmountInBytes, byte terminateChar, int timeout,
            out byte[] data, out int reason)
        {
            int retValue = 0;

            DateTime start = DateTime.Now;
            // Busy-waits without sleeping. The timeout is divided by 1000 in integer arithmetic,
            // so 1500 gives 1 and the wait ends after more than one second, while 999 gives 0 and
            // the wait ends almost at once.
            while (isOperating || !_inputBuffer.IsEmpty)
            {
                if ((DateTime.Now - start).TotalSeconds > timeout/1000)
                    break;
            }
            lock (_outputBuffer)
            {
                // LF and then CR are appended to whatever reply is kept, so an empty buffer still
                // returns two bytes.
                _outputBuffer.Add(0x0A); //LF
                _outputBuffer.Add(0x0D);//CR
                data = _outputBuffer.ToArray();
                // The buffer is cleared after copying, so each reply reaches only one read.
                _outputBuffer.Clear();
            }

            reason = 0x04;
            return retValue;
        }

        private int DeviceWrite(int linkId, byte[] dataToWrite, bool endFlagPresent, int timeout, out int bytesWritten)
        {
            int retValue = 0;

            //The endFlagPresent argument is unused, any incoming data stream is regarded as a command.
            lock (_inputBuffer)
            {
                // The whole write is queued as one message whatever its size, and bytesWritten
                // always reports its full length.
                _inputBuffer.Enqueue(dataToWrite);
                bytesWritten = dataToWrite.Length;
            }

            return retValue;
        }

        private int DeviceDeleteLink(int linkToDelete)
        {
            Log.Debug("DeleteLink(): Link ID = {0}, Link deleted!", linkToDelete);
            return 0;
        }

        private int DeviceCreateLink(int newLink, int clientId, string deviceName, bool deviceLocked)
        {
            // Only the device name "inst0" is accepted, in any letter case; any other name is
            // refused with code 3.
            if (deviceName.ToLower().Equals("inst0", StringComparison.CurrentCultureIgnoreCase))
            {
                Log.Debug(
                    "CreateLink(): New link created! ID = {0}, ClientID = {1}, Device string: {2}, device lock requested: {3}",
                    newLink,
                    clientId, deviceName, deviceLocked);
                return 0;
            }

            Log.Debug("Invakid device requested ({0})!", deviceName);
            return 3;
        }
    }
}
