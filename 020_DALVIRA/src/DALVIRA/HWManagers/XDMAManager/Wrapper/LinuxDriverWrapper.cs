/*
 * Implements the driver interface over Linux device files through libc open, pread, pwrite and
 * read, opening each BAR's file on first use and caching its descriptor. Reads and writes go to
 * the node's read or write BAR at the node's offset plus the caller's offset. Interrupts travel in
 * stages: a reader thread per line blocks on its events file, EventChannel.Signal sets that line's
 * AutoResetEvent, and the line's DelegateContainer worker runs the subscribed handlers under the
 * container lock. CloseDriver sets the closed flag, stops the workers and closes the cached
 * descriptors.
 */
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using DALVIRA.HWManagers.XDMAManager.XdmaDriverWrapperDataTypes;

namespace DALVIRA.HWManagers.XDMAManager.Wrapper
{
    /// <summary>
    /// Driver over the Xilinx XDMA character devices: "&lt;prefix&gt;_user" is the user BAR
    /// (m_axi_lite), "&lt;prefix&gt;_c2h_N" / "&lt;prefix&gt;_h2c_N" the card-to-host and host-to-card
    /// DMA channels (m_axi), and a read of "&lt;prefix&gt;_events_N" returns when interrupt N fires.
    /// The file offset is the device address.
    /// </summary>
    public class LinuxDriverWrapper : IDriverWrapper
    {
        private const int O_RDONLY = 0, O_RDWR = 2;
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        /// <summary>
        /// pread and pwrite take the offset on each call and leave the file position alone, so
        /// threads can share one descriptor.
        /// </summary>
        [DllImport("libc", SetLastError = true)] private static extern unsafe nint pread(int fd, void* buf, nint count, long offset);
        [DllImport("libc", SetLastError = true)] private static extern unsafe nint pwrite(int fd, void* buf, nint count, long offset);
        [DllImport("libc", SetLastError = true)] private static extern unsafe nint read(int fd, void* buf, nint count);

        private readonly string prefix;
        /// <summary>
        /// GetOrAdd caches whatever Open returns, including a negative descriptor, so a failed open
        /// is not retried until CloseDriver clears the cache.
        /// </summary>
        private readonly ConcurrentDictionary<BarType, int> files = new ConcurrentDictionary<BarType, int>();
        private readonly EventChannel eventChannel = new EventChannel();
        private readonly ConcurrentDictionary<byte, Thread> eventReaders = new ConcurrentDictionary<byte, Thread>();
        /// <summary>
        /// Volatile so reader threads and callers see the flag set by CloseDriver without taking a
        /// lock.
        /// </summary>
        private volatile bool closed;
        private Logger Log = LogManager.GetCurrentClassLogger();

        public LinuxDriverWrapper(string devicePrefix)
        {
            prefix = devicePrefix;
        }

        /// <summary>
        /// Example: C2H_2 gives "_c2h_2". Every value not named above is taken as an event line
        /// counted from EVENT_0, so EVENT_0 + 3 gives "_events_3".
        /// </summary>
        private static string FileSuffix(BarType bar) => bar switch
        {
            BarType.USER => "_user",
            BarType.CONTROL => "_control",
            >= BarType.C2H_0 and <= BarType.C2H_3 => "_c2h_" + (bar - BarType.C2H_0),
            >= BarType.H2C_0 and <= BarType.H2C_3 => "_h2c_" + (bar - BarType.H2C_0),
            _ => "_events_" + (bar - BarType.EVENT_0)
        };

        /// <summary>
        /// The descriptor of a BAR's device file, opened on first use; negative if it can't be opened.
        /// </summary>
        private int Open(BarType bar)
        {
            return files.GetOrAdd(bar, b =>
            {
                int fd = open(prefix + FileSuffix(b), b >= BarType.EVENT_0 ? O_RDONLY : O_RDWR);
                if (fd < 0)
                    Log.Error("Can't open {0}{1}: errno {2}", prefix, FileSuffix(b), Marshal.GetLastPInvokeError());
                return fd;
            });
        }

        public void CloseDriver()
        {
            // The flag is set first so the reader loops and later reads or writes stop before the
            // descriptors close.
            closed = true;
            eventChannel.Close();
            foreach (var fd in files.Values)
                if (fd >= 0)
                    close(fd);
            files.Clear();
        }

        public bool IsInitialized()
        {
            return !closed && Open(BarType.USER) >= 0;
        }

        /// <summary>
        /// 0 when all size bytes moved, else the errno of the failed transfer (or -1 for a short one).
        /// </summary>
        private static int Result(nint done, int size)
        {
            if (done == size)
                return 0;
            // Example: size 8 with done 4 gives -1, and done -1 gives the errno saved by
            // SetLastError.
            return done < 0 ? Marshal.GetLastPInvokeError() : -1;
        }

        public unsafe int Read(NodeParam nodeParam, UInt64 buffOffset, void* buffer, UInt64 offset, int size)
        {
            int fd = Open(nodeParam._barRead);
            if (closed || fd < 0)
                return -1;
            // Example: node offset 0x100 and offset 8 transfer at device address 0x108, into
            // buffer plus buffOffset.
            return Result(pread(fd, (byte*)buffer + buffOffset, size, (long)(nodeParam._offset + offset)), size);
        }

        /// <summary>
        /// A thread per watched line waits on its events file and signals the line's handlers.
        /// </summary>
        public void WatchIrqEvent(byte irq, IrqSignal signalDelegate)
        {
            // Subscribing first creates the line's container, because Signal drops events for
            // lines that have none.
            eventChannel.Subscribe(irq, signalDelegate);
            // Only the first watch of a line starts a reader thread; later watches just add
            // handlers.
            eventReaders.GetOrAdd(irq, line =>
            {
                var reader = new Thread(() => WaitEvents(line)) { IsBackground = true };
                reader.Start();
                return reader;
            });
        }

        private unsafe void WaitEvents(byte irq)
        {
            int fd = Open(BarType.EVENT_0 + irq);
            uint count;
            // Each complete 4-byte read counts as one interrupt and the value read is not used. A
            // failed or short read ends the thread.
            while (!closed && fd >= 0 && read(fd, &count, sizeof(uint)) == sizeof(uint))
                eventChannel.Signal(irq);
        }

        public void UnwatchIrqEvent(byte irq, IrqSignal signalDelegate)
        {
            // Only the handler is removed; the line's reader thread and worker keep running.
            eventChannel.Unsubscribe(irq, signalDelegate);
        }

        public unsafe int Write(NodeParam nodeParam, UInt64 buffOffset, void* pDspRegisters, UInt64 offset, int size)
        {
            int fd = Open(nodeParam._barWrite);
            if (closed || fd < 0)
                return -1;
            return Result(pwrite(fd, (byte*)pDspRegisters + buffOffset, size, (long)(nodeParam._offset + offset)), size);
        }
    }

    /// <summary>
    /// Holds one line's handlers and a worker thread. SignalEvent auto-resets, so several signals
    /// that arrive before the worker wakes run the handlers once.
    /// </summary>
    class DelegateContainer
    {
        public event IrqSignal OnSignal;
        public AutoResetEvent SignalEvent { get; }
        public Thread Worker { get; }
        private ManualResetEvent closeEvent;

        public DelegateContainer(byte irq)
        {
            SignalEvent = new AutoResetEvent(false);
            closeEvent = new ManualResetEvent(false);
            ThreadStart ts = new ThreadStart(() =>
            {
                WaitHandle[] events = new WaitHandle[2] { SignalEvent, closeEvent };
                while (true)
                {
                    // WaitAny returns the lowest signaled index, so when a signal and close are
                    // both pending the handlers run once more before the loop ends.
                    if (0 != WaitHandle.WaitAny(events))
                        break;
                    // EventChannel takes this same lock to add or remove handlers, so handler runs
                    // and subscription changes don't overlap.
                    lock (this)
                    {
                        OnSignal?.Invoke(this, EventArgs.Empty);
                    }
                }
            });
            Worker = new Thread(ts);
            // Unlike the reader threads, this worker is not a background thread, so it keeps the
            // process alive until Close stops it.
            Worker.Start();
        }

        public void Close()
        {
            // Join blocks until a running handler returns, so the caller must not hold the
            // container lock, which the worker needs to run handlers.
            closeEvent.Set();
            Worker.Join();
        }
    }

    class EventChannel
    {
        private ConcurrentDictionary<byte, DelegateContainer> delegateDictionary;
        private TaskFactory taskFactory;
        private Logger Log = LogManager.GetCurrentClassLogger();
        DateTime st = DateTime.Now;

        public EventChannel()
        {
            delegateDictionary = new ConcurrentDictionary<byte, DelegateContainer>();
            taskFactory = new TaskFactory();
        }

        public void Subscribe(byte irq, IrqSignal signalDelegate)
        {
            DelegateContainer delCont;
            if (delegateDictionary.ContainsKey(irq))
            {
                delCont = delegateDictionary[irq];
            }
            else
            {
                delCont = new DelegateContainer(irq);
                delegateDictionary[irq] = delCont;
            }
            lock (delCont)
            {
                delCont.OnSignal += signalDelegate;
            }
        }

        public void Unsubscribe(byte irq, IrqSignal signalDelegate)
        {
            // The indexer throws KeyNotFoundException for a line that was never subscribed.
            var delCont = delegateDictionary[irq];
            lock (delCont)
            {
                delCont.OnSignal -= signalDelegate;
            }
        }

        public void Close()
        {
            foreach (var delCont in delegateDictionary.Values)
            {
                // Joins each worker in turn; the containers stay in the dictionary afterwards.
                delCont.Close();
            }
        }

        public void Signal(byte irq)
        {
            if(delegateDictionary.ContainsKey(irq))
                delegateDictionary[irq].SignalEvent.Set();
        }
    }


}
