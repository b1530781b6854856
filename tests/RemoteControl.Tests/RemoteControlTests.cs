/*
 * Starts the built Ark as a child process on loopback and drives it as a VXI-11 instrument from
 * xUnit tests. ArkProcess is a class fixture, so one Ark serves every test in RemoteControlTests,
 * and its status registers carry over from test to test; parallel runs are off for the assembly.
 * Link wraps one RPC client and one device link. Its constructor creates the link, and Write,
 * Query, Lock, Unlock and Destroy all reuse the lid from that first response. The tests cover IEEE
 * 488.2 common commands and the server's rules for creating, locking and destroying links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using DALVIRA.SoftwareManager.Vxi11package;
using org.acplt.oncrpc;
using VelleVo.FPGADevice.Vxi11package;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteControl.Tests
{
    /// <summary>The real Ark, started once for the class, serving VXI-11 on 127.0.0.1.</summary>
    public sealed class ArkProcess : IDisposable
    {
        /// <summary>
        /// Goes five levels up from the test's output folder, then into the Ark build output; the
        /// IDN test also reads sw_info.json from this folder.
        /// </summary>
        public static readonly string Folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../002_Ark/bin/Debug/net10.0/"));
        private readonly Process m_ark;

        public ArkProcess()
        {
            var info = new ProcessStartInfo(Path.Combine(Folder, "Ark"), "--skip-integrity-check") { WorkingDirectory = Folder, RedirectStandardOutput = true };
            info.Environment["ONCRPC_BIND_ADDRESS"] = "127.0.0.1";
            m_ark = Process.Start(info);
            string output = "";
            // Collects log lines until one contains "sailed". A null line means Ark's output
            // closed before that, and the exception then carries every line read so far.
            while (!output.Contains("sailed"))
                output += (m_ark.StandardOutput.ReadLine() ?? throw new Exception("Ark ended: " + output)) + "\n";
            // Drains the rest of the output in the background, since an unread redirected pipe can
            // fill up and block Ark on a later write.
            m_ark.StandardOutput.ReadToEndAsync();
            // Both checks run only on the startup log gathered above, that is, on lines up to the
            // "sailed" line.
            Assert.Contains("NetworkManager", output);
            Assert.Contains("VXI-11 server: device inst0", output);
        }

        public void Dispose()
        {
            // Kills Ark together with its child processes, then waits for it to end.
            m_ark.Kill(true);
            m_ark.WaitForExit();
        }
    }

    /// <summary>A VXI-11 client: core channel 395183 v1 over TCP, its port asked from the portmapper.</summary>
    sealed class Link : IDisposable
    {
        private readonly OncRpcClient m_rpc = new OncRpcClient(IPAddress.Loopback, 395183, 1, 0, 6) { Timeout = 10000 };
        public Create_LinkResp Created;
        /// <summary>
        /// Every call after construction sends this lid, so after Destroy the same number goes out
        /// again and the server answers InvalidLinkIdentifier.
        /// </summary>
        public int Lid => Created.lid.value;

        public Link(string device = "inst0") { Created = Create(device); }

        /// <summary>
        /// Does not replace Created, so a test can ask for another link, or a wrong device name,
        /// through the same client and keep using the first lid.
        /// </summary>
        public Create_LinkResp Create(string device)
        {
            var resp = new Create_LinkResp();
            m_rpc.call(10, 1, new Create_LinkParms { clientId = 1, device = device }, resp);
            return resp;
        }

        public int Write(string command)
        {
            var resp = new Device_WriteResp();
            m_rpc.call(11, 1, new Device_WriteParms { lid = new Device_Link(Lid), io_timeout = 5000, flags = new Device_Flags(8), data = Encoding.ASCII.GetBytes(command) }, resp);
            // Returns the error code instead of asserting it, so lock tests can expect a nonzero
            // code such as DeviceLockedByAnotherLink.
            return resp.error.value;
        }

        public string Query(string command)
        {
            // A query is a write followed by a read on the same link; both must report error 0, or
            // the test fails here.
            Assert.Equal(0, Write(command));
            var resp = new Device_ReadResp();
            m_rpc.call(12, 1, new Device_ReadParms { lid = new Device_Link(Lid), requestSize = 1024, io_timeout = 5000 }, resp);
            Assert.Equal(0, resp.error.value);
            // Reads at most 1024 bytes and strips trailing line ends, so an answer of "32\n" comes
            // back as "32" and an empty answer as "".
            return Encoding.ASCII.GetString(resp.data).TrimEnd('\n', '\r');
        }

        public int Call(int procedure, XdrAble args, XdrAble result)
        {
            m_rpc.call(procedure, 1, args, result);
            // dynamic reads error.value from whatever response type was passed; a result type
            // without an error member fails at run time with a binder exception.
            return ((dynamic)result).error.value;
        }

        public int Lock(uint timeout = 0) => Call(18, new Device_LockParms { lid = new Device_Link(Lid), lock_timeout = timeout }, new Device_Error());
        public int Unlock() => Call(19, new Device_Link(Lid), new Device_Error());
        public int Destroy() => Call(23, new Device_Link(Lid), new Device_Error());

        public void Dispose() => m_rpc.close();
    }

    public class RemoteControlTests : IClassFixture<ArkProcess>
    {
        [Fact]
        public void IdnAnswersTheIdentificationFromSwInfo()
        {
            var info = JsonDocument.Parse(File.ReadAllText(Path.Combine(ArkProcess.Folder, "sw_info.json"))).RootElement.GetProperty("SwInfo");
            // Joins the four SwInfo fields in this order with ", ", so values A, B, C and D give
            // "A, B, C, D".
            string expected = string.Join(", ", new[] { "Manufacturer", "ProductType", "ProductNumber", "SwVersion" }.Select(k => info.GetProperty(k).GetString()));
            using var link = new Link();
            Assert.Equal(expected, link.Query("*IDN?"));
        }

        [Fact]
        public void StatusRegistersAreSetAndRead()
        {
            using var link = new Link();
            // Each register is written, then read back as decimal text.
            Assert.Equal(0, link.Write("*ESE 32"));
            Assert.Equal("32", link.Query("*ESE?"));
            Assert.Equal(0, link.Write("*SRE 16"));
            Assert.Equal("16", link.Query("*SRE?"));
            Assert.Equal(0, link.Write("*ESR 32"));
            Assert.Equal("32", link.Query("*STB?"));   // event summary: ESR & ESE
            Assert.Equal("32", link.Query("*ESR?"));
            Assert.Equal("0", link.Query("*ESR?"));    // reading clears it
            Assert.Equal("0", link.Query("*STB?"));
        }

        [Fact]
        public void OperationCompleteAndWaitDoNotHang()
        {
            using var link = new Link();
            // *OPC? must answer 1 both before and after *WAI and *OPC, and the trailing *IDN?
            // shows the server still handles commands.
            Assert.Equal("1", link.Query("*OPC?"));
            Assert.Equal(0, link.Write("*WAI"));
            Assert.Equal(0, link.Write("*OPC"));
            Assert.Equal("1", link.Query("*OPC?"));
            Assert.StartsWith("DALVIRA", link.Query("*IDN?"));
        }

        [Fact]
        public void WaitQueryAnswersEmptyAndTheServerGoesOn()
        {
            using var link = new Link();
            // *WAI is sent in query form here; the read still ends, with an empty answer, instead
            // of timing out.
            Assert.Equal("", link.Query("*WAI?"));
            Assert.StartsWith("DALVIRA", link.Query("*IDN?"));
        }

        [Fact]
        public void UnknownCommandSetsTheCommandErrorAndTheServerGoesOn()
        {
            using var link = new Link();
            // One Ark serves all tests, so this first read clears any event bits that earlier
            // tests left. The 32 read below therefore comes only from the unknown command.
            link.Query("*ESR?");
            // The unknown query still writes and reads with error 0; only the answer is empty.
            Assert.Equal("", link.Query("NOSUCH:COMMAND?"));
            Assert.Equal("32", link.Query("*ESR?"));
            Assert.StartsWith("DALVIRA", link.Query("*IDN?"));
        }

        [Fact]
        public void LinksAreCreatedLockedAndDestroyed()
        {
            using var first = new Link();
            using var second = new Link();
            Assert.Equal(0, first.Created.error.value);
            Assert.NotEqual(first.Lid, second.Lid);
            Assert.Equal(32768u, first.Created.maxRecvSize);
            Assert.NotEqual(0, first.Created.abortPort);
            // An unknown device name fails with DeviceNotAccessible through first's client and
            // leaves first.Created unchanged.
            Assert.Equal(Device_ErrorCode.DeviceNotAccessible, first.Create("inst7").error.value);

            Assert.Equal(0, first.Lock());
            // While first holds the lock, second can neither lock, write nor unlock, and each
            // attempt returns its error code.
            Assert.Equal(Device_ErrorCode.DeviceLockedByAnotherLink, second.Lock());
            Assert.Equal(Device_ErrorCode.DeviceLockedByAnotherLink, second.Write("*IDN?"));
            Assert.Equal(Device_ErrorCode.NoLockHeldByThisLink, second.Unlock());
            // Once first unlocks, second can take and release the lock.
            Assert.Equal(0, first.Unlock());
            Assert.Equal(0, second.Lock());
            Assert.Equal(0, second.Unlock());

            var stb = new Device_ReadStbResp();
            // Procedure 13 is the VXI-11 read-status-byte call; its response carries both error
            // and stb.
            Assert.Equal(0, first.Call(13, new Device_GenericParms { lid = new Device_Link(first.Lid) }, stb));
            Assert.Equal(0x20, stb.stb);

            // After Destroy, a second Destroy and any later call on the same lid fail with
            // InvalidLinkIdentifier, while second can still lock.
            Assert.Equal(0, first.Destroy());
            Assert.Equal(Device_ErrorCode.InvalidLinkIdentifier, first.Destroy());
            Assert.Equal(Device_ErrorCode.InvalidLinkIdentifier, first.Call(13, new Device_GenericParms { lid = new Device_Link(first.Lid) }, new Device_ReadStbResp()));
            Assert.Equal(Device_ErrorCode.InvalidLinkIdentifier, first.Lock());
            Assert.Equal(0, second.Lock());
            Assert.Equal(0, second.Unlock());
        }
    }
}
