using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager.Wrapper
{
    public class LinuxDriverWrapper : IDriverWrapper
    {
        public void CloseDriver()
        {
            throw new NotImplementedException();
        }

        public bool IsInitialized()
        {
            throw new NotImplementedException();
        }

        public unsafe int Read(NodeParam nodeParam, UInt64 buffOffset, void* buffer, UInt64 offset, int size)
        {
            throw new NotImplementedException();
        }

        public void UnwatchIrqEvent(byte irq, IrqSignal signalDelegate)
        {
            throw new NotImplementedException();
        }

        public void WatchIrqEvent(byte irq, IrqSignal signalDelegate)
        {
            throw new NotImplementedException();
        }

        public unsafe int Write(NodeParam nodeParam, UInt64 buffOffset, void* pDspRegisters, UInt64 offset, int size)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// One worker thread per irq. Index 0 of WaitAny is the signal and runs the handlers; the close
    /// event ends the loop.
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
            // The loop runs until Close, and the thread is not a background thread.
            ThreadStart ts = new ThreadStart(() =>
            {
                WaitHandle[] events = new WaitHandle[2] { SignalEvent, closeEvent };
                while (true)
                {
                    if (0 != WaitHandle.WaitAny(events))
                        break;
                    // Locks on this, the same monitor Subscribe, Unsubscribe and Close use, so the
                    // handler list does not change mid-invoke.
                    lock (this)
                    {
                        OnSignal?.Invoke(this, EventArgs.Empty);
                    }
                }
            });
            Worker = new Thread(ts);
            Worker.Start();
        }

        public void Close()
        {
            // Join blocks until a running handler returns. EventChannel.Close calls this while it
            // holds the container lock, and the worker needs that lock to run handlers.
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
            // The check and the add are not atomic, so two concurrent first subscribers to one irq
            // can each start a container and thread.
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
            // Throws KeyNotFoundException when the irq was never subscribed.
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
                lock (delCont)
                {
                    delCont.Close();
                }
            }
        }

        public void Signal(byte irq)
        {
            // An irq with no subscriber is ignored. Several Sets before the worker wakes collapse
            // into one wake-up (AutoResetEvent).
            if(delegateDictionary.ContainsKey(irq))
                delegateDictionary[irq].SignalEvent.Set();
        }
    }


}
