/*
 * Drives APCUManager end to end inside one in-process Ark whose XDMA driver is XdmaDeviceStandIn
 * and whose serial units are answered by the separate APCUUnits process over a socat
 * pseudo-terminal. The ArkWithUnits fixture is built once and shared by every test in APCUTests,
 * so the card's memory and its CommandErrorCode carry over from one test to the next. Each test
 * reaches artifact methods by name through the manager's own request delegates. The sweep test
 * first loads the command unit's memory with a response page and a unit list, then reads back the
 * command page the manager wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.APCUManager;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Factory;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using Gamma.KernelHelpers;
using Xunit;
using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APCU.Tests
{
    /// <summary>
    /// Ark built in-process with XDMAmock=1 beside APCUManager and XDMAManager (the XDMA device
    /// stand-in), its serial units pointed at the units' stand-in behind a socat pseudo-terminal.
    /// </summary>
    public sealed class ArkWithUnits : IDisposable
    {
        static readonly string Folder = AppContext.BaseDirectory;
        /// <summary>
        /// A fresh temporary directory per fixture; socat creates a symbolic link named apcu there,
        /// pointing at the pseudo-terminal it opens, and the serial units are configured with that
        /// path.
        /// </summary>
        public readonly string Port = Path.Combine(Directory.CreateTempSubdirectory().FullName, "apcu");
        readonly Process socat;
        readonly Ark.Ark ark = new Ark.Ark();
        public readonly APCUManager Manager;
        public readonly XdmaDeviceStandIn Device;

        public ArkWithUnits()
        {
            // Five levels up from this project's bin/Debug/net10.0 folder is the repository root,
            // so the APCUUnits project must already be built in Debug for this path to exist.
            string units = Path.GetFullPath(Path.Combine(Folder, "../../../../../stubs/APCUUnits/bin/Debug/net10.0/APCUUnits.dll"));
            // The raw, echo-free pty end is linked at Port, while EXEC runs the units program with
            // its standard input and output on the other end, so bytes written to the port reach
            // that program.
            socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} EXEC:\"dotnet {units}\"");
            // Polls for the link at most 100 times, 50 ms apart, so for about 5 s; if it never
            // appears the loop ends without throwing and construction goes on.
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
                Thread.Sleep(50);
            string parameters = Path.Combine(Folder, "DPParameters.json");
            // Rewrites the output folder's DPParameters.json in place. The pattern only matches
            // the key followed by a colon and exactly one space, and it replaces every such
            // occurrence with Port.
            File.WriteAllText(parameters, Regex.Replace(File.ReadAllText(parameters), "\"connectionPort\": \"[^\"]*\"", $"\"connectionPort\": \"{Port}\""));
            // Set before Build so that DriverWrapperFactory hands XDMAManager an XdmaDeviceStandIn
            // in place of the Linux driver.
            Environment.SetEnvironmentVariable("XDMAmock", "1");
            ark.Build(true).GetAwaiter().GetResult();
            // Whether xdma sails too is XDMAManager.Tests' concern; the units need its AtConf channel only.
            ark.ArkSailed().GetAwaiter().GetResult();
            // Single throws unless exactly one APCUManager was built.
            Manager = ark.Managers.OfType<APCUManager>().Single();
            Assert.Equal(ManagerState.Ready, Manager.State);
            // The tests load and read the card's memory through this reference.
            Device = (XdmaDeviceStandIn)DriverWrapperFactory.GetFactory().GetWrapperInstance();
        }

        /// <summary>Calls a marked method of an apcu artifact as another manager would, through Ark.</summary>
        public object Call(string id, string method, params object[] args)
        {
            // Follows Ark's own lookup path: the artifact of type apcu with the given ID, then its
            // marked methods, exactly one of which must bear the name; property getters are
            // reached as get_ names. MethodInfo.Invoke wraps any exception in
            // TargetInvocationException and copies by-ref results back into args, which is how the
            // APSendHet get calls read their answer.
            IArtifact artifact = Manager.OnAsyncManagerRequestArtifactDelegate(new ManagerRequestEventArgs { Type = "apcu", ID = id, Parameter = "" }).GetAwaiter().GetResult();
            MethodInfo[] methods = Manager.OnAsyncManagerRequestArtifactMethodsDelegate(new ArtifactMethodsEventArgs { Artifact = artifact });
            return methods.Single(m => m.Name == method).Invoke(artifact, args);
        }

        public void Dispose()
        {
            // The exit token closes the XDMA driver, which ends its threads.
            ark.ExitToken.GetTokenSource().Cancel();
            // Kill(true) ends socat together with its process tree, including the units program it
            // started.
            socat.Kill(true);
        }
    }

    public class APCUTests : IClassFixture<ArkWithUnits>
    {
        readonly ArkWithUnits ark;

        public APCUTests(ArkWithUnits ark)
        {
            this.ark = ark;
        }

        [Fact]
        public void SubspanCommandsReachTheUnitsOverTheAtConfChannel()
        {
            Assert.True((bool)ark.Call("device_representer", "SetupATTables"));
            double[] stops = { 320e6, 4.8e9, 6.4e9, 8e9, 12e9, 18e9, 24e9 };
            // Each band's upper frequency maps to an IDP index: up to 320 MHz gives index 2, up to
            // 4.8 GHz gives index 3, and so on up to 24 GHz, which gives index 8.
            ark.Call("device_representer", "SetSweepParametersIDPTable", new object[] { stops.Select((f, i) => new sSweepIDPBand { FreqStop = f, IDPIndex = (uint)i + 2 }).ToArray() });

            // What the units hold: the response page (stepCount 1, sweep group, sweep mode, the
            // subspan point command, status OK) and CUATSR with two units.
            ulong unit = NodeList.CurrentReader.GetNode("m_axi", "*io_bram_dma")[0]._offset;
            // Offsets 0x1000 and 0x2000 past the command unit's node, on the DMA side (lite
            // false), hold the response page and CUATSR the manager reads back.
            ark.Device.Load(false, unit + 0x1000, new byte[] { 1, 0, (byte)eCUATType.modSweep, 1, (byte)eCUATCmdCode.CMDCODE_SUBSPAN_POINT, 0, 0 });
            var units = new[] { new cuInfoSPI { group = 1, type = (byte)cuInfoTypeEnum.cuInfoTypePres }, new cuInfoSPI { group = 1, type = (byte)cuInfoTypeEnum.cuInfoTypeIF, state = (byte)cuInfoStateSPIEnum.cuInfoState_SWEEP_NOINIT } };
            // The first byte is the unit count 2, followed by the two cuInfoSPI structures as
            // their raw in-memory bytes.
            ark.Device.Load(false, unit + 0x2000, new byte[] { 2 }.Concat(MemoryMarshal.AsBytes(units.AsSpan()).ToArray()).ToArray());

            // Both frequencies are set through doubleValue, so UFP64 itself derives the integer
            // form.
            Assert.True((bool)ark.Call("analog_path", "APSubspanSet", new UFP64(24) { doubleValue = 100e6 }, new UFP64(24) { doubleValue = 10e6 }, 5u, true));
            Assert.True((bool)ark.Call("analog_path", "APSubspanNextFreq"));

            // The last page: sweep group, subspan point, status and data, 1000 ms; step 1 at 110 MHz
            // (index 11) through the LPF320 filter (IDP 6145).
            Assert.Equal(new byte[] { 5, 131, 3, 0xE8, 3, 0, 0, 12, 1, 0, 0, 0, 11, 0, 0, 0, 0x01, 0x18, 0, 0 }, ark.Device.Memory(false, unit + 8, 20));
            // One subspan step has been answered so far.
            Assert.Equal(1u, ((sSweepParameters)ark.Call("device_representer", "get_SweepParameters")).NGSubspanStepReturnedCounter);
            // The count comes from the first CUATSR byte loaded above.
            Assert.Equal(2, (int)ark.Call("apcus_by_spi_common", "get_CuCount"));
            var infos = (cuInfoSPI[])ark.Call("apcus_by_spi_common", "get_CuInfos");
            // These are the raw type and state bytes as loaded: the preselector unit with its
            // state left at 0, and the IF unit as 4 with SWEEP_NOINIT as 7.
            Assert.Equal(new[] { ((byte)1, (byte)0), ((byte)4, (byte)7) }, infos.Select(i => (i.type, i.state)));

            // A unit that fails the command: the channel's error code makes the call fail.
            ark.Device.CommandErrorCode = 0x2A;
            // With 0x2A set, the command unit answers SET_COMMAND with SR = 4 | 0x2A << 3 = 0x154
            // in place of 1. The finally puts 0 back because the card is shared with later tests.
            try { Assert.False((bool)ark.Call("analog_path", "APSubspanNextFreq")); }
            finally { ark.Device.CommandErrorCode = 0; }
        }

        [Fact]
        public void HeterodyneSetAndGetRoundTripThroughTheUnit()
        {
            var set = new sHetParameters { mHetThird = eHetThird.thirdOn, mHetMix = eHetMix.mixExt, mHetRefOut = eHetRefOut.refouton, mHetRefOutFreq100 = eHetRefOutFreq100.refoutfreq100,
                mHetEXTRefIn = eHetEXTRefIn.extrefinauto, mHetEXTRefInFreq = 20, mHetLockTime = 500, mHetPauseTime = 2 };
            // The set command carries all eight fields to the unit over the serial link.
            Assert.True((bool)ark.Call("analog_path", "APSendHet", eHetCommand.hetCmdSetHetOut, set));

            // Passed as an object array, so the by-ref parameter's answer can be read from get[1]
            // after the call.
            object[] get = { eHetCommand.hetCmdGetHet, new sHetParameters() };
            Assert.True((bool)ark.Call("analog_path", "APSendHet", get));
            var got = (sHetParameters)get[1];
            Assert.Equal((set.mHetThird, set.mHetMix, set.mHetRefOut, set.mHetRefOutFreq100, set.mHetEXTRefIn, set.mHetEXTRefInFreq, set.mHetLockTime, set.mHetPauseTime),
                (got.mHetThird, got.mHetMix, got.mHetRefOut, got.mHetRefOutFreq100, got.mHetEXTRefIn, got.mHetEXTRefInFreq, got.mHetLockTime, got.mHetPauseTime));
            // The locker state was never set; it is what the unit reports on a get.
            Assert.Equal(eHetLocker1.lockerLocked1, got.mHetLocker1);
        }

        [Fact]
        public void OscillatorTrimsReadBackOnlyOnceStored()
        {
            // The stored trims are read first, so the next check does not depend on values an
            // earlier run left in the unit.
            object[] get = { eHetCommand.hetCmdGetOscDP, new sHetParameters() };
            Assert.True((bool)ark.Call("analog_path", "APSendHet", get));
            var stored = (sHetParameters)get[1];

            var set = new sHetParameters { mHetOscDP1 = 0x3FF, mHetOscDP2 = 0x155 };
            Assert.True((bool)ark.Call("analog_path", "APSendHet", eHetCommand.hetCmdSetOscDP, set));
            // The same get array is reused; each call replaces get[1].
            Assert.True((bool)ark.Call("analog_path", "APSendHet", get));
            // A set alone leaves what a get returns unchanged.
            Assert.Equal((stored.mHetOscDP1, stored.mHetOscDP2), (((sHetParameters)get[1]).mHetOscDP1, ((sHetParameters)get[1]).mHetOscDP2));

            Assert.True((bool)ark.Call("analog_path", "APSendHet", eHetCommand.hetCmdStoreValueOscDP, set));
            Assert.True((bool)ark.Call("analog_path", "APSendHet", get));
            // Only after StoreValueOscDP does a get return the values written.
            Assert.Equal((0x3FFu, 0x155u), (((sHetParameters)get[1]).mHetOscDP1, ((sHetParameters)get[1]).mHetOscDP2));
        }

        [Fact]
        public void TemperaturesAndPowersAreReadFromTheHeterodyneUnit()
        {
            // Both queries refresh the data the artifacts hold before it is read.
            Assert.True((bool)ark.Call("analog_path", "APGETT"));
            Assert.True((bool)ark.Call("analog_path", "APGETPMON"));

            var data = (List<cCUATData>)ark.Call("analog_path", "APGetCUATData");
            // == between a cCUATData and the object returned by Call compares references, so this
            // picks the list entry that is the very object apcus_by_uart_het holds.
            var het = data.Single(d => d == ark.Call("apcus_by_uart_het", "get_CUATData"));
            Assert.Equal((25.5, 45.0), (het.CUATTemperatures.T1.Temperature, het.CUATTemperatures.TCPU.Temperature));
            // Exact double equality: the voltages must come out as exactly these values.
            Assert.Equal(new[] { 5.02, 3.31, 12.05, -5.01 }, het.CUATPowers.PowersArray.Select(p => p.Voltage));
            Assert.All(het.CUATPowers.PowersArray, p => Assert.True(p.Valid));
        }

        [Fact]
        public void CalibrationSourceSetReachesTheShelfManager()
        {
            Assert.True((bool)ark.Call("analog_path", "APCalibrationSet", AnalogPath.eCalGenerator.CalGeneratorNoise, AnalogPath.ePhaseInput.PhaseInputRFIn3));

            // A separate UARTsCommonRoutines opens the same pty and asks the units directly, so
            // the state checked is the unit's own.
            var port = new UARTsCommonRoutines();
            port.CUATSerialPort.PortName = ark.Port;
            Assert.True(port.CUAT_queryData("calgetstate\r", out string[] state));
            // Closed before the assertion, so a failed match still releases the port.
            port.CUATSerialPort.Close();
            Assert.Equal(new[] { "PWRSWOFF SPDT1OFF SPDT2ON SNSOFF LED[NGNRG]" }, state);
        }

        [Fact]
        public void SetupATTablesLoadsThePreselectorAndIFTables()
        {
            Assert.True((bool)ark.Call("device_representer", "SetupATTables"));

            var filters = (sPresItemData[])ark.Call("device_representer", "get_PresFilters");
            Assert.Equal(9, filters.Length);
            Assert.Equal((ePresIDPFilter.PRES_FILT_LPF320, (ushort)1, 30e6, 320e6), (filters[2].IDP_Filter, filters[2].IDP_Band, filters[2].freqBandStart, filters[2].freqBandEnd));
            // m_IF2TableWP1 is read directly through the using static import of
            // APCUsCommonRoutines.
            Assert.Equal(new[] { 100e6, 300e6, 1e9, 4e9, 5e9, 10e9 }, m_IF2TableWP1.Select(i => i.freqHz));
            Assert.Equal(-10.0, m_IF2TableWP1[5].P1);
        }

        [Fact]
        public void FactoryValuesAgreeInTheirIntegerAndDoubleViews()
        {
            // The first argument is the number of fractional bits: 5·2^23 / 2^24 = 2.5.
            var single = (UFP64)ark.Call("ufp64_factory", "CreateSingle", 24u, 5L << 23);
            Assert.Equal((5L << 23, 2.5), (single.intValue, single.doubleValue));

            // Each of the three elements holds 98304 / 2^16 = 1.5.
            var array = (UFP64[])ark.Call("ufp64_factory", "CreateArray", 3, 16u, 98304L);
            Assert.All(array, v => Assert.Equal((98304L, 1.5), (v.intValue, v.doubleValue)));

            // Setting the double updates the integer: 0.25 · 2^16 = 16384.
            array[2].doubleValue = 0.25;
            // Start index 1 and count 2 take the last two elements.
            var span = (UFP64[])ark.Call("ufp64_factory", "CreateSpan", array, 1, 2);
            Assert.Equal(new[] { (98304L, 1.5), (16384L, 0.25) }, span.Select(v => (v.intValue, v.doubleValue)));
        }
    }
}
