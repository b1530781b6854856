/*
 * Declares the driver contract for IP core classes: raw-pointer reads and writes addressed by a
 * NodeParam and offsets, driver shutdown, and per-IRQ subscription with IrqSignal callbacks.
 */
namespace DALVIRA.HWManagers.XDMAManager.Wrapper
{
    using System;
    using System.Runtime.CompilerServices;

    using DALVIRA.HWManagers.XDMAManager.DriverUtils;
    using LongUInt = System.UInt64;

    public delegate void IrqSignal(Object sender, EventArgs args);

    public interface IDriverWrapper
    {
        bool IsInitialized();

        /// <summary>
        /// The buffer pointer must stay valid for the whole call; DDR keeps it pinned with a fixed
        /// block.
        /// </summary>
        public unsafe int Read(NodeParam nodeParam, LongUInt buffOffset, void* buffer, LongUInt offset,  int size);

        public unsafe int Write(NodeParam nodeParam, LongUInt buffOffset, void* buffer, LongUInt offset,  int size);
        void CloseDriver();

        void WatchIrqEvent(byte irq, IrqSignal signalDelegate);

        void UnwatchIrqEvent(byte irq, IrqSignal signalDelegate);

    }
}
