/*
 * Runs Ark in-process with the XDMA mock switch on and tests XDMAManager's IP cores against the
 * XdmaDeviceStandIn that the driver factory returns. StartedArk is the class fixture: it builds
 * and sails Ark once, then fetches artifacts by calling Ark's non-public ManagerRequest through
 * reflection. Tests act through a core's own methods and then check device memory words. Others
 * load memory or raise interrupts on the device and check what the core reads. GatedDriver
 * replaces the device for one core to hold its init open, and LinuxDriverWrapperTests points the
 * Linux wrapper at plain files without any Ark.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.XDMAManager;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Factory;
using DALVIRA.HWManagers.XDMAManager.ipCores;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using DALVIRA.HWManagers.XDMAManager.XdmaDriverWrapperDataTypes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XDMAManager.Tests
{
    /// <summary>
    /// The program started once with XDMAmock=1: Ark loads XDMAManager beside it and sails.
    /// </summary>
    public class StartedArk : IDisposable
    {
        internal Ark.Ark Ark { get; } = new Ark.Ark();
        public XdmaDeviceStandIn Device { get; }

        public StartedArk()
        {
            // Set before Build, so the switch is in place while Ark loads XDMAManager.
            Environment.SetEnvironmentVariable("XDMAmock", "1");
            Ark.Build(true).GetAwaiter().GetResult();
            Assert.True(Ark.ArkSailed().GetAwaiter().GetResult());
            // The cast fails unless the factory hands back an XdmaDeviceStandIn, which the tests
            // then load and inspect.
            Device = (XdmaDeviceStandIn)DriverWrapperFactory.GetFactory().GetWrapperInstance();
        }

        /// <summary>
        /// An artifact as another manager asks Ark for it.
        /// </summary>
        public T Request<T>(string type, string id) =>
            (T)((Task<IArtifact>)typeof(Ark.Ark).GetMethod("ManagerRequest", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Ark, new object[] { this, new ManagerRequestEventArgs { Type = type, ID = id, Parameter = "" } })).Result;

        /// <summary>
        /// Takes the first node matching the bus and a core pattern, which may hold * wildcards as
        /// in *_strobe.
        /// </summary>
        public ulong Address(string bus, string core) => NodeList.CurrentReader.GetNode(bus, core)[0]._offset;

        public void Dispose()
        {
            // The exit token closes the driver, which ends its interrupt threads.
            Ark.ExitToken.GetTokenSource().Cancel();
            // Waits at most 5 s for the device to report closed; the result is not checked.
            SpinWait.SpinUntil(() => !Device.IsInitialized(), 5000);
        }
    }

    public class XdmaTests : IClassFixture<StartedArk>
    {
        private readonly StartedArk program;
        private XdmaDeviceStandIn Device => program.Device;

        public XdmaTests(StartedArk program) => this.program = program;

        /// <summary>
        /// Reads one 32-bit word in the machine's byte order. Tests pass true with m_axi_lite
        /// addresses and false with m_axi addresses.
        /// </summary>
        private uint Word(bool lite, ulong address) => BitConverter.ToUInt32(Device.Memory(lite, address, 4));

        [Fact]
        public void NodeListFindsCoresAndTheDeviceVersion()
        {
            var nodes = program.Request<NodeList>("xdma", "nodelist");
            // Assert.Single fails if the pattern matches no node or several.
            var gpio = Assert.Single(nodes.GetNode("m_axi_lite", "*_gpio"));
            Assert.Equal(("rst_gpio", 0x38000ul, BarType.USER), (gpio._coreName, gpio._offset, gpio._barWrite));
            var buffer = Assert.Single(nodes.GetNode("m_axi", "*output_buffer*"));
            Assert.Equal((BarType.C2H_0, BarType.H2C_0), (buffer._barRead, buffer._barWrite));
            // A core absent from the map gives an empty list rather than an exception.
            Assert.Empty(nodes.GetNode("m_axi", "conf_rom"));
            Assert.Equal(("2020.2", "1.0"), (nodes.DevVersion.Vivado, nodes.DevVersion.hw));
            Assert.Equal((1, 2, 3), (nodes.OBChannel, nodes.ATChannel, nodes.HOSTChannel));
        }

        [Fact]
        public void RegistersReadBackWhatWasWritten()
        {
            var gpio = program.Request<GPIOCore>("ipcores", "rst_gpio");
            // SetBit and ResetBit are checked through the core's own ReadData rather than through
            // device memory.
            gpio.SetBit();
            Assert.Equal(1u, gpio.ReadData());
            gpio.ResetBit();
            Assert.Equal(0u, gpio.ReadData());

            program.Request<IntcCore>("ipcores", "intc").SetMask(0x5);
            // Only the low 16 bits of the word at intc+0x8 are compared with the mask.
            Assert.Equal(0x5u, Word(true, program.Address("m_axi_lite", "*_intc_*") + 0x8) & 0xFFFF);

            program.Request<AXISwitchCore>("ipcores", "adc_axis_switch").SetChannel(3);
            ulong sw = program.Address("m_axi_lite", "*_axis_switch");
            // SetChannel(3) must leave 3 at switch+0x40 and 2 in the switch's first word.
            Assert.Equal((3u, 2u), (Word(true, sw + 0x40), Word(true, sw)));

            var strobe = program.Request<StrobeCore>("ipcores", "sync_strobe");
            strobe.SetStrobe();
            Assert.Equal(0xEBACA08Du, Word(true, program.Address("m_axi_lite", "*_strobe")));
            // The handler is subscribed before MonitorChannel and before the device raises
            // interrupt 5, so the event cannot pass unseen.
            using var fired = new ManualResetEventSlim();
            strobe.SubscribeIRq(fired.Set);
            strobe.MonitorChannel(5);
            Device.Interrupt(5);
            Assert.True(fired.Wait(5000));
        }

        [Fact]
        public void DmaMovesBlocksAndTheAxiDmaStartsOnAChain()
        {
            var block = Enumerable.Range(1, 256).ToArray();
            // The 256 ints from 1 to 256 become 1024 bytes at the _dsp_bram node, and DmaToHost
            // must return them in order.
            Device.Load(false, program.Address("m_axi", "_dsp_bram"), block.SelectMany(BitConverter.GetBytes).ToArray());
            var read = new int[256];
            program.Request<DmaCore>("ipcores", "dma").DmaToHost(ref read);
            Assert.Equal(block, read);

            var ddr = program.Request<DDR>("ipcores", "ddr4_2");
            // i*7 wraps in the byte cast, so i = 37 gives 259 and stores 3.
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            ddr.Write(bytes, 0x2000);
            Assert.Equal(bytes, ddr.Read(0x2000, 5000));

            // XDMAmock=1 makes the AXI DMA skip the card; with the switch off for this call it
            // runs against the stand-in.
            Environment.SetEnvironmentVariable("XDMAmock", "0");
            try { program.Request<AxiDMACore>("ipcores", "axidma").InitAndStart(0x1000, 0x1FC0); }
            finally { Environment.SetEnvironmentVariable("XDMAmock", "1"); }
            ulong dma = program.Address("m_axi_lite", "*level_1_dma");
            // The two arguments given to InitAndStart, 0x1000 and 0x1FC0, must appear at dma+8 and
            // dma+16.
            Assert.Equal((0x5001u, 0u, 0x1000u, 0x1FC0u), (Word(true, dma), Word(true, dma + 4), Word(true, dma + 8), Word(true, dma + 16)));
        }

        /// <summary>
        /// A driver that turns ready only when its gate opens, so a core's init is still running.
        /// </summary>
        private class GatedDriver : IDriverWrapper
        {
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();
            /// <summary>
            /// Blocks up to 5 s on the gate: true once it is set, false on time-out.
            /// </summary>
            public bool IsInitialized() => Gate.Wait(5000);
            /// <summary>
            /// Reads and writes do nothing and report 0.
            /// </summary>
            public unsafe int Read(NodeParam n, ulong buffOffset, void* buffer, ulong offset, int size) => 0;
            public unsafe int Write(NodeParam n, ulong buffOffset, void* buffer, ulong offset, int size) => 0;
            public void CloseDriver() { }
            public void WatchIrqEvent(byte irq, IrqSignal signal) { }
            public void UnwatchIrqEvent(byte irq, IrqSignal signal) { }
        }

        [Fact]
        public void IsInitedWaitsForAnInitThatIsStillRunning()
        {
            // A DSP block's init reads its mux and interrupt cores' IsInited while their Init may run.
            var driver = new GatedDriver();
            var ftp = new FTPCore(driver);
            // The node comes from the current reader, matched by the core's own bus and name.
            ftp.SetNode(NodeList.CurrentReader.GetNode(ftp.Bus, ftp.CoreName)[0]);
            // Init returns a task still waiting on the gate. The gate opens 300 ms later on
            // another thread, and IsInited must block until then and return true.
            var init = ftp.Init();
            Task.Delay(300).ContinueWith(_ => driver.Gate.Set());
            Assert.True(ftp.IsInited);
            Assert.True(init.Result);
        }

        [Fact]
        public void DspBlocksRunAStep()
        {
            var dsp = program.Request<DspBlocks>("ipcores", "dsp_confer");
            // Sets FFT size 1024 and DP mode 0 with 58 zero coefficients; the size is read back at
            // faza_confer_a_0 + 0x628 below, and mode 0 goes with DspInFFTmode.
            var data = new MeasurementCycleData { bDspConfigurationChanged = true, dwFiltercoeff = new ulong[58], dwFFTsize = 1024, dwDPMode = 0 };
            Assert.True(dsp.ConfigureDspBlocks(data));
            Assert.Equal(DspWorkMode.DspInFFTmode, dsp.CurrentDspMode);
            Assert.Equal(1024u, Word(true, program.Address("m_axi_lite", "faza_confer_a_0") + 0x628));
            Assert.Equal(0, dsp.ExecuteStep());
            Assert.True(dsp.IsDspBlocksReady());
        }

        [Fact]
        public void CommandChannelAnswersWithTheResponsePageOrTheErrorCode()
        {
            var channel = program.Request<AtConfFSM>("ipcores", "bram_at_conf");
            ulong unit = program.Address("m_axi", "*io_bram_dma");
            // With a 251-byte period, a copy shifted by any whole number of 256 bytes would not
            // match.
            var page = Enumerable.Range(0, 4096).Select(i => (byte)(i % 251)).ToArray();
            var cuatsr = Enumerable.Range(0, 64).Select(i => (byte)(255 - i)).ToArray();
            // The response page lies at unit+0x1000 and the 64 telemetry bytes at unit+0x2000,
            // while the command is expected at unit+8.
            Device.Load(false, unit + 0x1000, page);
            Device.Load(false, unit + 0x2000, cuatsr);

            byte[] response = new byte[4096], telemetry = new byte[64];
            channel.Send(new byte[] { 1, 2, 3, 4 }, response, telemetry);
            Assert.Equal(page, response);
            Assert.Equal(cuatsr, telemetry);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Device.Memory(false, unit + 8, 4));
            Assert.Equal(0u, channel.LastErrorCode);

            // While the device reports 0x2A, Send stores it in LastErrorCode, and the words at
            // unit and unit+4 then read 0. The finally resets the code for later sends.
            Device.CommandErrorCode = 0x2A;
            try { channel.Send(new byte[] { 5 }, new byte[16]); }
            finally { Device.CommandErrorCode = 0; }
            Assert.Equal(0x2Au, channel.LastErrorCode);
            Assert.Equal((0u, 0u), (Word(false, unit), Word(false, unit + 4)));
        }

        [Fact]
        public void OutputBufferHandsInterruptDataToTheConsumer()
        {
            var buffer = program.Request<DALVIRA.HWManagers.XDMAManager.OutputBuffer.Buffer>("ipcores", "outputBuffer");
            var control = program.Request<DALVIRA.HWManagers.XDMAManager.OutputBuffer.Control>("ipcores", "outputBufferControl");
            buffer.SetLowLevel(1);
            buffer.SetHighLevel(4);
            buffer.Enable();
            buffer.AddNewConsumer(this);
            var samples = Enumerable.Range(0, 128).Select(i => (byte)(i + 3)).ToArray();

            // 64 bytes give ReadDataCount 2, above low level 1 and below high level 4, so neither
            // flag is set.
            Device.Produce(samples[..64]);
            Assert.Equal((2, false, false), (control.ReadDataCount, control.LowLevel, control.HighLevel));

            // The consumer reads from the card when the buffer's interrupt arrives.
            using var appended = new ManualResetEventSlim();
            // Attached before ConnectToIrq, so the interrupt from the second Produce finds the
            // handler, which pulls the card's data with UpdateFromHWBuffer.
            buffer.OnArtifactEvent += (s, e) => { buffer.UpdateFromHWBuffer(); appended.Set(); };
            // The interrupt line is the node list's OBChannel, which the node list test expects to
            // be 1.
            buffer.ConnectToIrq((byte)program.Request<NodeList>("xdma", "nodelist").OBChannel);
            Device.Produce(samples[64..]);
            Assert.True(appended.Wait(5000));
            buffer.DisconnectFromIrq();

            // All 128 bytes must come back in order, and the emptied buffer shows count 0 with the
            // low flag set.
            Assert.Equal(samples, buffer.Read(128, this));
            Assert.Equal((0, true, false), (control.ReadDataCount, control.LowLevel, control.HighLevel));
        }
    }

    public class LinuxDriverWrapperTests
    {
        [Fact]
        public unsafe void ReadAndWriteReachTheRightFileAndOffset()
        {
            // The files are the prefix plus _user, _c2h_0 and _h2c_0, each 0x400 bytes; _c2h_0
            // holds i mod 256 at byte i.
            string prefix = Path.Combine(Directory.CreateTempSubdirectory().FullName, "xdma0");
            foreach (var name in new[] { "_user", "_c2h_0", "_h2c_0" })
                File.WriteAllBytes(prefix + name, new byte[0x400]);
            File.WriteAllBytes(prefix + "_c2h_0", Enumerable.Range(0, 0x400).Select(i => (byte)i).ToArray());
            File.WriteAllBytes(prefix + "_events_3", new byte[4]);
            var driver = new LinuxDriverWrapper(prefix);
            Assert.True(driver.IsInitialized());

            var lite = new NodeParam(BarType.USER, BarType.USER, 0x100, "lite");
            var full = new NodeParam(BarType.C2H_0, BarType.H2C_0, 0x200, "full");
            byte[] data = { 9, 8, 7, 6, 5, 4 };
            fixed (byte* p = data)
            {
                // Write(lite, 2, p, 0x10, 4) takes data[2..6], that is 7, 6, 5, 4, to 0x100+0x10 =
                // 0x110 of _user, the node's write file.
                Assert.Equal(0, driver.Write(lite, 2, p, 0x10, 4));
                // Writes all six bytes at 0x200+0x20 = 0x220 of _h2c_0, the full node's write
                // file.
                Assert.Equal(0, driver.Write(full, 0, p, 0x20, 6));
                // Fills data[1] and data[2] from _c2h_0 at 0x230, bytes 0x30 and 0x31, so data
                // becomes 9, 0x30, 0x31, 6.
                Assert.Equal(0, driver.Read(full, 1, p, 0x30, 2));
                // Reading 4 bytes at 0x200+0x3FF runs past the end of the 0x400-byte file and must
                // give a nonzero result.
                Assert.NotEqual(0, driver.Read(full, 0, p, 0x3FF, 4));
            }
            Assert.Equal(new byte[] { 7, 6, 5, 4 }, File.ReadAllBytes(prefix + "_user")[0x110..0x114]);
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5, 4 }, File.ReadAllBytes(prefix + "_h2c_0")[0x220..0x226]);
            Assert.Equal(new byte[] { 9, 0x30, 0x31, 6 }, data[..4]);

            using var fired = new ManualResetEventSlim();
            // Watches interrupt 3, whose _events_3 file exists, and the handler must fire within 5
            // s.
            driver.WatchIrqEvent(3, (s, e) => fired.Set());
            Assert.True(fired.Wait(5000));
            driver.CloseDriver();
            Assert.False(driver.IsInitialized());
            // A prefix with no files behind it is not initialized.
            Assert.False(new LinuxDriverWrapper(prefix + "_missing").IsInitialized());
        }
    }
}
