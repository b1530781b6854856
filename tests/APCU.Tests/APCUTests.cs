using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.APCUManager;
using Gamma.KernelHelpers;
using Xunit;
using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APCU.Tests
{
    /// <summary>
    /// Ark built in-process with XDMAmock=1, its APCUManager's serial units pointed at the units'
    /// stand-in behind a socat pseudo-terminal.
    /// </summary>
    public sealed class ArkWithUnits : IDisposable
    {
        static readonly string Folder = AppContext.BaseDirectory;
        public readonly string Port = Path.Combine(Directory.CreateTempSubdirectory().FullName, "apcu");
        readonly Process socat;
        public readonly APCUManager Manager;

        public ArkWithUnits()
        {
            string units = Path.GetFullPath(Path.Combine(Folder, "../../../../../stubs/APCUUnits/bin/Debug/net10.0/APCUUnits.dll"));
            socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} EXEC:\"dotnet {units}\"");
            for (int i = 0; i < 100 && !File.Exists(Port); i++)
                Thread.Sleep(50);
            string parameters = Path.Combine(Folder, "DPParameters.json");
            File.WriteAllText(parameters, Regex.Replace(File.ReadAllText(parameters), "\"connectionPort\": \"[^\"]*\"", $"\"connectionPort\": \"{Port}\""));
            Environment.SetEnvironmentVariable("XDMAmock", "1");
            var ark = new Ark.Ark();
            ark.Build(true).GetAwaiter().GetResult();
            Assert.True(ark.ArkSailed().GetAwaiter().GetResult());
            Manager = ark.Managers.OfType<APCUManager>().Single();
        }

        /// <summary>Calls a marked method of an apcu artifact as another manager would, through Ark.</summary>
        public object Call(string id, string method, params object[] args)
        {
            IArtifact artifact = Manager.OnAsyncManagerRequestArtifactDelegate(new ManagerRequestEventArgs { Type = "apcu", ID = id, Parameter = "" }).GetAwaiter().GetResult();
            MethodInfo[] methods = Manager.OnAsyncManagerRequestArtifactMethodsDelegate(new ArtifactMethodsEventArgs { Artifact = artifact });
            return methods.Single(m => m.Name == method).Invoke(artifact, args);
        }

        public void Dispose()
        {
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
        public void HeterodyneSetAndGetRoundTripThroughTheUnit()
        {
            var set = new sHetParameters { mHetThird = eHetThird.thirdOn, mHetMix = eHetMix.mixExt, mHetRefOut = eHetRefOut.refouton, mHetRefOutFreq100 = eHetRefOutFreq100.refoutfreq100,
                mHetEXTRefIn = eHetEXTRefIn.extrefinauto, mHetEXTRefInFreq = 20, mHetLockTime = 500, mHetPauseTime = 2 };
            Assert.True((bool)ark.Call("analog_path", "APSendHet", eHetCommand.hetCmdSetHetOut, set));

            object[] get = { eHetCommand.hetCmdGetHet, new sHetParameters() };
            Assert.True((bool)ark.Call("analog_path", "APSendHet", get));
            var got = (sHetParameters)get[1];
            Assert.Equal((set.mHetThird, set.mHetMix, set.mHetRefOut, set.mHetRefOutFreq100, set.mHetEXTRefIn, set.mHetEXTRefInFreq, set.mHetLockTime, set.mHetPauseTime),
                (got.mHetThird, got.mHetMix, got.mHetRefOut, got.mHetRefOutFreq100, got.mHetEXTRefIn, got.mHetEXTRefInFreq, got.mHetLockTime, got.mHetPauseTime));
            Assert.Equal(eHetLocker1.lockerLocked1, got.mHetLocker1);

            // The unit doesn't know storevalueoscdp: its reply carries no OK.
            Assert.False((bool)ark.Call("analog_path", "APSendHet", eHetCommand.hetCmdStoreValueOscDP, set));
        }

        [Fact]
        public void CalibrationSourceSetReachesTheShelfManager()
        {
            Assert.True((bool)ark.Call("analog_path", "APCalibrationSet", AnalogPath.eCalGenerator.CalGeneratorNoise, AnalogPath.ePhaseInput.PhaseInputRFIn3));

            var port = new UARTsCommonRoutines();
            port.CUATSerialPort.PortName = ark.Port;
            Assert.True(port.CUAT_queryData("calgetstate\r", out string[] state));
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
            Assert.Equal(new[] { 100e6, 300e6, 1e9, 4e9, 5e9, 10e9 }, m_IF2TableWP1.Select(i => i.freqHz));
            Assert.Equal(-10.0, m_IF2TableWP1[5].P1);
        }

        [Fact]
        public void FactoryValuesAgreeInTheirIntegerAndDoubleViews()
        {
            var single = (UFP64)ark.Call("ufp64_factory", "CreateSingle", 24u, 5L << 23);
            Assert.Equal((5L << 23, 2.5), (single.intValue, single.doubleValue));

            var array = (UFP64[])ark.Call("ufp64_factory", "CreateArray", 3, 16u, 98304L);
            Assert.All(array, v => Assert.Equal((98304L, 1.5), (v.intValue, v.doubleValue)));

            array[2].doubleValue = 0.25;
            var span = (UFP64[])ark.Call("ufp64_factory", "CreateSpan", array, 1, 2);
            Assert.Equal(new[] { (98304L, 1.5), (16384L, 0.25) }, span.Select(v => (v.intValue, v.doubleValue)));
        }
    }
}
