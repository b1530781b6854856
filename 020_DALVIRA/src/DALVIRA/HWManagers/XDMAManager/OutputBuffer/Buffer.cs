/*
 * Moves data from the device's output-buffer core into a large native buffer from
 * StreamAudioPlayer.dll and hands it to several consumers, each through its own native reader kept
 * in _readers. _readFromSource asks the paired Control for the pending count, scales it by
 * multiplier, and reads that many bytes over the node given by SetNode into a page-aligned part of
 * a managed array. It then appends those bytes to the native buffer; it runs from
 * UpdateFromHWBuffer or from a one-shot timer. Init swaps in the outputBufferControl artifact and
 * writes its setup registers, after which threshold, enable and ack calls are forwarded to it. IRQ
 * callbacks only raise OnArtifactEvent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager.OutputBuffer
{
    public class Buffer : IArtifact, ICoreSelector
    {
        public const string IP_CORE_NAME = "*output_buffer*";
        public const string ARTEFACT_ID = "outputBuffer";
        private const int READ_INTERVAL = 1000;
        private Timer _creatorTimer;
        private NodeParam _nodeParam;
        private Control _control;
        private bool _ready;
        private readonly IntPtr _rawBuffer;
        private readonly Wrapper.IDriverWrapper _driverWrapper;

        /// <summary>
        /// размер блоков передачи в соответствии с возможностями ПЛИС
        /// </summary>
        private const uint constBlockSize = 2048;
        /// <summary>
        /// The buffer max capacity in HW.
        /// </summary>
        private const uint HW_BUFFER_CAPACITY = 16384; // 16.384 * 1024 Кб

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern IntPtr CreateBuffer(uint size, uint blockSize); // создает указанный размер и возвращает указатель

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern IntPtr CreateReaderForBuffer(IntPtr buffer); // создает читателя и возврвт. указатель

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern IntPtr ResetReaderForBuffer(IntPtr reader, IntPtr buffer);

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern uint getCountFor(IntPtr reader);

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern byte getLoadPercentsFor(IntPtr reader);

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern void FreeBuffer(IntPtr buffer);

        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern void FreeReader(IntPtr reader);

        //выдает ссылку на массив по указателю читателя
        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern long ReadDataBy(IntPtr reader, byte[] data, uint size);

        //записывает массив байтов в конец буфера, написанного там, добавляет метаинформацию o размере
        [DllImport(@"Sound\StreamAudioPlayer.dll")]
        public static extern long AppendBufferData(IntPtr buffer, byte[] data, uint size);
        private readonly Dictionary<object, (IntPtr, byte[])> _readers = new Dictionary<object, (IntPtr, byte[])>();
        private static Object Timerlock = new Object();

        private byte currentIrq = 0xFF;

        public event EventHandler OnArtifactEvent;

        public string Type => "ipcores";
        public string ID => ARTEFACT_ID;
        public string Parameter => "";
        public string Bus => "m_axi";
        public string CoreName => IP_CORE_NAME;
        public bool IsInited => _ready && _control.IsInited;

        public uint multiplier = 32;

        private NLog.Logger Log { get; }

        public void SetNode(NodeParam param)
        {
            _nodeParam = param;
            _ready = true;
            Log.Trace("run setNode()");
        }

        public Buffer(Wrapper.IDriverWrapper source)
        {
            Log = LogManager.GetCurrentClassLogger();
            // Creates a native buffer of size 1024 * 1000 * 1600 = 1,638,400,000 with 2048-byte
            // blocks. The Control created here has no node yet and is replaced by Init.
            _rawBuffer = CreateBuffer(1024 * 1000 * 1600, BlockSize);
            _driverWrapper = source;
            _control = new Control(source);

        }

        // For managing sound
        [MethodMark]
        public void AddNewConsumer(object consumer)
        {
            // Each consumer gets its own native reader over the shared buffer; a second
            // registration only logs a warning and keeps the existing reader.
            if (!_readers.ContainsKey(consumer))
            {
                _readers.Add(consumer, (CreateReaderForBuffer(_rawBuffer), new byte[0]));
            }
            else //Consumer already registered
            {
                Log.Warn("The consumer is alreaady registered");
            }
        }

        public uint BlockSize { [MethodMark] get => constBlockSize; }


        /// <summary>
        /// Unknown consumers are registered on first use. The per-consumer byte array is reused and
        /// reallocated only when size changes, so the returned array is overwritten by the same
        /// consumer's next Read of that size.
        /// </summary>
        [MethodMark]
        public byte[] Read(uint size, object consumer)
        {
            if (!_readers.ContainsKey(consumer))
            {
                _readers.Add(consumer, (CreateReaderForBuffer(_rawBuffer), new byte[0]));
            }
            

            if (_readers[consumer].Item2.Length != size)
            {
                _readers[consumer] = (_readers[consumer].Item1, new byte[size]);
            }

            ReadDataBy(_readers[consumer].Item1, _readers[consumer].Item2, size);
            return _readers[consumer].Item2;
        }

        /// <summary>
        ///  Manual trigger for reading data from card and appending it to buffer. It's needed for bufferisation in cycle. 
        /// </summary>
        [MethodMark]
        public void UpdateFromHWBuffer()
        {
            // Passes null as the timer state, which _readFromSource does not use.
            _readFromSource(null);

        }

        /// <summary>
        /// This function add buffer to IRQ channer watch list. And buffer will called to read data from card.
        ///  WARNING! use it if IRQ emits when the buffer is gotten HIGH_TRESHOLD 
        /// </summary>
        /// <param name="irqNum"> IRQ number on wich buffer need connect</param>
        [MethodMark]
        public void ConnectToIrq(byte irqNum)
        {
            // currentIrq records the watched channel, with 0xFF meaning none, so that
            // DisconnectFromIrq knows which channel to release.
            currentIrq = irqNum;
            _driverWrapper.WatchIrqEvent(currentIrq, IrqSignal);
        }

        [MethodMark]
        public void DisconnectFromIrq()
        {
            _driverWrapper.UnwatchIrqEvent(currentIrq, IrqSignal);
            currentIrq = 0xFF;

        }

        [MethodMark]
        public void SetMultiplier(uint value)
        {
            multiplier = value;
        }

        // constant data time reading
        private static bool inProgress = false;
        private static readonly Object inProgressLock = new Object();
        int alignment = Environment.SystemPageSize;
        const int obSize = 131072;
        const int packSize = 65536;
        /// <summary>
        /// Sized one page larger than obSize, so that a read of up to obSize bytes still fits after
        /// its start is moved forward to the next page boundary.
        /// </summary>
        byte[] data = new byte[obSize + (int)Environment.SystemPageSize];
        private void _readFromSource(Object state)
        {
            // A static flag, shared by all instances, that drops re-entrant calls from the timer
            // and manual triggers. It is checked and set under a lock and cleared even when a read throws.
            lock (inProgressLock)
            {
                if (inProgress) return;
                inProgress = true;
            }
            try
            {
            // Disposes any pending timer first; the timer fires once, and this method does not
            // schedule another.
            stopCycleReading();
            var count = _control.ReadDataCount;
            
            Log.Trace("count available for reading from card: {0}", count);

            if (count > 0)
            {
                // The count from Control is scaled by multiplier and capped at obSize. With
                // multiplier 32, a count of 100 reads 3200 bytes, while 5000 gives 160000 and is
                // capped to 131072 with a warning; a count of zero or less reads nothing.
                long requested = (long)count * multiplier;
                if (requested > obSize)
                {
                    Log.Warn("Requested count {0} exceeds buffer size {1}, reading {1}", requested, obSize);
                }
                count = (int)Math.Min(requested, obSize);
                Log.Trace("count for reading from card: {0}", count);

                var index = 0;
                // Any part of the appended range that the driver does not fill stays 0xFF.
                Array.Fill<byte>(data, 255);

                unsafe
                {
                    fixed (byte* ptr = &(data[0]))
                    {
                        // fixed pins the array, so the address stays stable during the driver
                        // read. index moves to the next page boundary: with a 4096-byte page and
                        // an address 100 past a boundary, index is 3996. An already aligned
                        // address gives 4096, not 0, which the extra page in data allows.
                        index = alignment - (int)((ulong)ptr % (ulong)alignment);

                        void* targetPtr = (ptr + index);

                        _driverWrapper.Read(_nodeParam, 0, targetPtr, 0, count);
                    }
                }
                
                // Copies exactly count bytes from the aligned offset and appends them to the
                // native buffer.
                AppendBufferData(_rawBuffer, new ArraySegment<byte>(data, index, count).ToArray(), (uint)count);

                
            }

            }
            finally
            {
                lock (inProgressLock)
                {
                    inProgress = false;
                }
            }
        }

        [MethodMark]
        public void startCycleReading()
        {
            lock (Timerlock)
            {
                // Schedules a single call of _readFromSource after READ_INTERVAL (1000 ms); the
                // infinite period means it does not repeat.
                _creatorTimer = new Timer(_readFromSource, null, READ_INTERVAL, Timeout.Infinite);
            }
        }
        [MethodMark]
        public void stopCycleReading()
        {
            lock (Timerlock)
            {
                if (_creatorTimer != null)
                {

                    _creatorTimer.Dispose();
                } 
            }
               
        }

        Task<bool> initTask;
        public async Task<bool> Init()
        {
            // StartNew with an async lambda yields a Task<Task<bool>>. Awaiting it once stores the
            // inner task, so later calls await the same initialisation instead of repeating it.
            if (initTask == null)
                initTask = await Task<Task<bool>>.Factory.StartNew(async () => { return await privateInit(); });
            return await initTask;
            
        }

        public async Task<bool> privateInit()
        {
            TaskFactory<IArtifact> tf = new();
            // RequestArtifact runs on a thread-pool thread. If its result is not a Control,
            // _control becomes null and Init returns false; Enable and the other forwarding
            // methods need a non-null _control.
            IArtifact found = await tf.StartNew(() => XDMAManager.Manager.RequestArtifact("ipcores", "outputBufferControl", ""));
            _control = found as Control;
            _control?.SetupOutputBuffer();
            return _control != null;   
        }

        [MethodMark]
        public IntPtr getRawReader(object consumer)
        {
            if (!_readers.ContainsKey(consumer))
            {
                _readers.Add(consumer, (CreateReaderForBuffer(_rawBuffer), new byte[0]));
            }
            return _readers[consumer].Item1;
        } 

        [MethodMark]
        public void resetReader(object consumer)
        {
            // A consumer without a reader is ignored rather than registered.
            if (_readers.ContainsKey(consumer)) 
            {
                ResetReaderForBuffer(_readers[consumer].Item1, _rawBuffer);
            }
        }
        [MethodMark]
        public void MonitorChannel(byte channel)
        {
            // Unlike ConnectToIrq, this does not update currentIrq, so DisconnectFromIrq does not
            // remove this watch.
            _driverWrapper.WatchIrqEvent(channel, IrqSignal);
        }

        public void IrqSignal(object sender, EventArgs args)
        {
            Log.Trace("IRQ");
            Log.Info("Словили прерывание в " + CoreName);
            // Only raises the event; data is read only when UpdateFromHWBuffer or the timer runs.
            OnArtifactEvent?.Invoke(this, EventArgs.Empty);
        }

        // пришлось придумать способ связать два артифакта дабы выполнялись необходимые команды
        [MethodMark]
        public void Enable()
        {
            // Forwarded to the Control set by Init. The threshold and timer setters below only
            // change its cached registers until Enable or Disable writes them to the device.
            _control.Enable();
        }

        [MethodMark]
        public void Disable()
        {
            _control.Disable();
        }

        [MethodMark]
        public void SetHighLevel(uint value)
        {
            _control.SetHighLevel(value);
        }

        [MethodMark]
        public void SetLowLevel(uint value)
        {
            _control.SetLowLevel(value);
        }

        [MethodMark]
        public void SetTimerLevel(uint value)
        {
            _control.SetTimerLevel(value);
        }

        [MethodMark]
        public void Ack()
        {
            _control.SetAck();
        }
    }
}
