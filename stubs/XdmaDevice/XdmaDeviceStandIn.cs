// Stand-in for the XDMA PCIe card and its FPGA (hardware, not available here). Compiled into
// XDMAManager and handed out by DriverWrapperFactory with XDMAmock=1 in place of the Linux driver.
using System;
using System.Collections.Generic;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.XdmaDriverWrapperDataTypes;

namespace DALVIRA.HWManagers.XDMAManager.Wrapper
{
    /// <summary>
    /// Memory stands behind every address, one space for the user BAR (m_axi_lite) and one behind
    /// the DMA channels (m_axi); it starts zeroed, so the config ROM reads empty. Beside plain memory
    /// the card has only the register behaviour the cores wait for: the command unit's handshake
    /// behind "*io_bram_dma", the DSP's done flags after a start, the AXI DMA's self-clearing reset
    /// and halted bit, and the output buffer's FIFO with its counters, level flags and interrupt.
    /// The members under "device side" are what the card itself does: load its memory, produce
    /// output data, raise an interrupt, fail a command.
    /// </summary>
    public class XdmaDeviceStandIn : IDriverWrapper
    {
        private const int PAGE = 4096;
        private readonly Dictionary<(bool, ulong), byte[]> pages = new Dictionary<(bool, ulong), byte[]>();
        private readonly EventChannel events = new EventChannel();
        private readonly Queue<byte> outputFifo = new Queue<byte>();
        private bool closed;

        public bool IsInitialized() => !closed;

        public void CloseDriver()
        {
            closed = true;
            events.Close();
        }

        public void WatchIrqEvent(byte irq, IrqSignal signalDelegate) => events.Subscribe(irq, signalDelegate);

        public void UnwatchIrqEvent(byte irq, IrqSignal signalDelegate) => events.Unsubscribe(irq, signalDelegate);

        public unsafe int Read(NodeParam nodeParam, ulong buffOffset, void* buffer, ulong offset, int size)
        {
            var data = new Span<byte>((byte*)buffer + buffOffset, size);
            lock (pages)
            {
                if (nodeParam._barRead != BarType.USER && Is(nodeParam, "output_buffer"))
                {
                    for (int i = 0; i < size; i++)
                        data[i] = outputFifo.Count > 0 ? outputFifo.Dequeue() : (byte)0;
                    OutputBufferLevels();
                }
                else
                    Copy(nodeParam._barRead == BarType.USER, nodeParam._offset + offset, data, false);
            }
            return 0;
        }

        public unsafe int Write(NodeParam nodeParam, ulong buffOffset, void* buffer, ulong offset, int size)
        {
            bool lite = nodeParam._barWrite == BarType.USER;
            ulong node = nodeParam._offset;
            lock (pages)
            {
                Copy(lite, node + offset, new Span<byte>((byte*)buffer + buffOffset, size), true);
                if (Is(nodeParam, "io_bram_dma"))
                    CommandUnit(node);
                else if (Is(nodeParam, "confer") && offset == 0 && (Word(true, node) & 1) != 0)
                {
                    // ap_start: the step is done at once, ApCtrl shows done and idle, and the
                    // interrupt GPIO's low word goes up until it is acknowledged.
                    SetWord(true, node, (Word(true, node) & ~1u) | 0x6);
                    SetWord(true, Node("m_axi_lite", "axi_gpio_intr"), 1);
                }
                else if (Is(nodeParam, "axi_intr_ack") && Word(true, node) == 0xFFFFFFFF)
                    SetWord(true, Node("m_axi_lite", "axi_gpio_intr"), 0);
                else if (Is(nodeParam, "level_1_dma"))
                {
                    // CR bit 2 resets the engine and clears itself; SR bit 0 (halted) follows CR bit 0.
                    if ((Word(true, node) & 4) != 0)
                        SetWord(true, node, 0);
                    SetWord(true, node + 4, (Word(true, node + 4) & ~1u) | (~Word(true, node) & 1));
                }
                else if (lite && Is(nodeParam, "output_buffer"))
                    OutputBufferLevels();
            }
            return 0;
        }

        /// <summary>
        /// The command unit: SET_COMMAND raises GET_COMMAND (or ERR_COMMAND with the error code),
        /// ACK_COMMAND raises ACCMP_COMMAND, ACK_STATUS clears SR. The response page and CUATSR are
        /// whatever the unit holds in its memory.
        /// </summary>
        private void CommandUnit(ulong node)
        {
            uint cr = Word(false, node + 4), sr = Word(false, node);
            if ((cr & 4) != 0)
                SetWord(false, node, 0);
            else if ((cr & 2) != 0 && (sr & 1) != 0)
                SetWord(false, node, 2);
            else if ((cr & 1) != 0 && sr == 0)
                SetWord(false, node, CommandErrorCode == 0 ? 1u : 4u | (uint)CommandErrorCode << 3);
        }

        /// <summary>
        /// Output buffer registers: Ctrl 0x00 (bit 3 enables), LowLevel 0x0C, HighLevel 0x10,
        /// State 0x14 (bit 1 low level, bit 2 high level), ReadDataCount 0x18 in 32-byte words.
        /// </summary>
        private uint OutputBufferLevels()
        {
            ulong node = Node("m_axi_lite", "*output_buffer*");
            uint count = (uint)outputFifo.Count / 32;
            uint state = (count <= Word(true, node + 0xC) ? 2u : 0) | (count >= Word(true, node + 0x10) ? 4u : 0);
            SetWord(true, node + 0x18, count);
            SetWord(true, node + 0x14, state);
            return state;
        }

        // ---- device side ----

        /// <summary>
        /// The error code the command unit answers the next commands with; 0 answers them.
        /// </summary>
        public byte CommandErrorCode { get; set; }

        /// <summary>
        /// Raises interrupt line irq.
        /// </summary>
        public void Interrupt(byte irq) => events.Signal(irq);

        /// <summary>
        /// Writes data into the card's memory (lite: the user BAR, else the DMA side).
        /// </summary>
        public void Load(bool lite, ulong address, byte[] data)
        {
            lock (pages)
                Copy(lite, address, data, true);
        }

        /// <summary>
        /// A copy of length bytes of the card's memory.
        /// </summary>
        public byte[] Memory(bool lite, ulong address, int length)
        {
            var data = new byte[length];
            lock (pages)
                Copy(lite, address, data, false);
            return data;
        }

        /// <summary>
        /// Output data arriving in the output buffer while it is enabled; crossing the high level
        /// raises the output buffer's interrupt line.
        /// </summary>
        public void Produce(byte[] data)
        {
            lock (pages)
            {
                if ((Word(true, Node("m_axi_lite", "*output_buffer*")) & 0b1000) == 0)
                    return;
                bool wasHigh = (OutputBufferLevels() & 4) != 0;
                foreach (var b in data)
                    outputFifo.Enqueue(b);
                if (!wasHigh && (OutputBufferLevels() & 4) != 0)
                    Interrupt((byte)NodeList.CurrentReader.OBChannel);
            }
        }

        // ---- memory ----

        private static bool Is(NodeParam nodeParam, string name) => nodeParam._coreName?.Contains(name) == true;

        private static ulong Node(string bus, string name) => NodeList.CurrentReader.GetNode(bus, name)[0]._offset;

        private uint Word(bool lite, ulong address)
        {
            Span<byte> word = stackalloc byte[4];
            Copy(lite, address, word, false);
            return BitConverter.ToUInt32(word);
        }

        private void SetWord(bool lite, ulong address, uint value) => Copy(lite, address, BitConverter.GetBytes(value), true);

        private void Copy(bool lite, ulong address, Span<byte> data, bool write)
        {
            for (int done = 0; done < data.Length;)
            {
                ulong at = address + (ulong)done;
                if (!pages.TryGetValue((lite, at / PAGE), out var page))
                    pages[(lite, at / PAGE)] = page = new byte[PAGE];
                int n = Math.Min(PAGE - (int)(at % PAGE), data.Length - done);
                if (write)
                    data.Slice(done, n).CopyTo(page.AsSpan((int)(at % PAGE), n));
                else
                    page.AsSpan((int)(at % PAGE), n).CopyTo(data.Slice(done, n));
                done += n;
            }
        }
    }
}
