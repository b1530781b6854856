/*
 * Holds two end-to-end checks. One builds Ark in-process with XDMAmock=1 and follows card output
 * through the output buffer into the SoundPlayer's WAV file. The other starts the built Ark
 * program as a child process and reads its standard output until it reports sailing. The
 * in-process check reaches artifacts through Ark's private ManagerRequest by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.PCDeviceManager;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Factory;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using Xunit;
using OutputBuffer = DALVIRA.HWManagers.XDMAManager.OutputBuffer.Buffer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PCDeviceManager.Tests
{
    public class PCDeviceTests
    {
        // The native library reads its settings from the process environment, which
        // Environment.SetEnvironmentVariable does not change on Linux.
        [DllImport("libc.so.6")]
        static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Calls ManagerRequest with Ark itself as sender and blocks on the task; the cast throws
        /// if the artifact is of another type.
        /// </summary>
        static T Request<T>(Ark.Ark ark, string type, string id) =>
            (T)((Task<IArtifact>)typeof(Ark.Ark).GetMethod("ManagerRequest", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ark, new object[] { ark, new ManagerRequestEventArgs { Type = type, ID = id, Parameter = "" } })).Result;

        [Fact]
        public void SoundPlayerPlaysTheOutputBufferIntoTheWavFileUntilStopped()
        {
            string wav = Path.Combine(Directory.CreateTempSubdirectory().FullName, "played.wav");
            // Set before Build so the native player sees the WAV path.
            setenv("SoundPlayerWav", wav, 1);
            Environment.SetEnvironmentVariable("XDMAmock", "1");
            var ark = new Ark.Ark();
            ark.Build(true).GetAwaiter().GetResult();
            ark.ArkSailed().GetAwaiter().GetResult();
            try
            {
                var buffer = Request<OutputBuffer>(ark, "ipcores", "outputBuffer");
                var player = Request<SoundPlayer>(ark, "default_hw", "SoundPlayer");
                var device = (XdmaDeviceStandIn)DriverWrapperFactory.GetFactory().GetWrapperInstance();
                // Levels count 32-byte words: 128 bytes are 4 words, which reaches the high level
                // of 4 and raises the output buffer interrupt. Enable is needed because
                // XdmaDeviceStandIn drops produced data while the enable bit is clear.
                buffer.SetLowLevel(1);
                buffer.SetHighLevel(4);
                buffer.Enable();
                IntPtr reader = buffer.getRawReader(player);
                player.Init(reader, 8000, 1, 8, buffer.BlockSize);
                player.Start();

                // The buffer reads from the card when the card's interrupt arrives.
                buffer.OnArtifactEvent += (s, e) => buffer.UpdateFromHWBuffer();
                buffer.ConnectToIrq((byte)Request<NodeList>(ark, "xdma", "nodelist").OBChannel);
                var samples = Enumerable.Range(0, 128).Select(i => (byte)(i * 2)).ToArray();
                device.Produce(samples);
                // Waits up to 5 s for a 44-byte WAV header plus all 128 samples.
                Assert.True(SpinWait.SpinUntil(() => new FileInfo(wav).Length == 44 + samples.Length, 5000));
                player.Stop();
                buffer.DisconnectFromIrq();

                // After Stop and the disconnect, a second batch still reaches the reader on a
                // manual pull, while the file must keep only the first batch.
                device.Produce(samples);
                buffer.UpdateFromHWBuffer();
                Assert.Equal(128u, OutputBuffer.getCountFor(reader));

                byte[] file = File.ReadAllBytes(wav);
                Assert.Equal(samples, file[44..]);
                Assert.Equal("RIFF WAVEfmt  data", $"{System.Text.Encoding.ASCII.GetString(file, 0, 4)} {System.Text.Encoding.ASCII.GetString(file, 8, 8)} {System.Text.Encoding.ASCII.GetString(file, 36, 4)}");
                // PCM format 1, one channel, 8000 Hz, a byte rate of 8000 × 1 × 8 / 8 = 8000,
                // block align 1, 8 bits, and a data size of 128.
                Assert.Equal((1, 1, 8000, 8000, 1, 8, 128), (BitConverter.ToInt16(file, 20), BitConverter.ToInt16(file, 22),
                    BitConverter.ToInt32(file, 24), BitConverter.ToInt32(file, 28), BitConverter.ToInt16(file, 32),
                    BitConverter.ToInt16(file, 34), BitConverter.ToInt32(file, 40)));
            }
            finally
            {
                // Cancelling the exit token ends the in-process Ark, and the temporary folder is
                // deleted with it.
                ark.ExitToken.GetTokenSource().Cancel();
                Directory.Delete(Path.GetDirectoryName(wav), true);
            }
        }

        [Fact]
        public void NativeLogLinesReachTheProgramsNLogOutput()
        {
            // The Ark program's Debug build, five levels above this project's output folder.
            string folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../002_Ark/bin/Debug/net10.0/"));
            var info = new ProcessStartInfo(Path.Combine(folder, "Ark"), "--skip-integrity-check") { RedirectStandardOutput = true };
            // Only the child's environment gets XDMAmock; this process's environment is left as it
            // is.
            info.Environment["XDMAmock"] = "1";
            using var ark = Process.Start(info);
            try
            {
                string output = "";
                // Reads line by line until sailed appears; if the output ends first, the text read
                // so far goes into EndOfStreamException.
                while (!output.Contains("sailed"))
                    output += (ark.StandardOutput.ReadLine() ?? throw new EndOfStreamException(output)) + "\n";
                Assert.Contains("INFO Common.NativeLoggerWrapper StreamAudioPlayer: log callback set", output);
                // The whole program sails: every manager, xdma's DSP blocks included, reaches Ready.
                Assert.Contains("sailed: True", output);
            }
            finally
            {
                // The child is killed whether or not the assertions passed.
                ark.Kill();
            }
        }
    }
}
