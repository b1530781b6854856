/*
 * Runs the launcher and the Ark host end to end and in-process. Two tests start ArkLauncher.dll
 * through dotnet with small shell scripts: one checks that it returns when the first child exits,
 * the other that it copes with a program that cannot start. One test runs Ark.dll with
 * --skip-integrity-check and reads its console until it reports sailing. The other two build an
 * Ark in-process and reach its non-public request handlers by reflection. The integrity test
 * writes and removes a .correctness file in the shared test folder, so tests in this assembly run
 * one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using MELTABEX.HashLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ark.Tests
{
    public class ArkTests
    {
        /// <summary>
        /// The test output folder, which must hold Ark.dll, ArkLauncher.dll and every DLL that goes
        /// into the integrity hash.
        /// </summary>
        static readonly string Folder = AppContext.BaseDirectory;
        static string CorrectnessPath => Path.Combine(Folder, ".correctness");

        static string HashOfFolder()
        {
            // Sorting the paths fixes the order of concatenation whatever order the file system
            // lists them in, so the same set of DLLs always gives the same hash.
            var dlls = Directory.GetFiles(Folder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            // Every DLL is read as text, the texts are joined and hashed at 512 bits. Build(false)
            // only passes if Ark arrives at the same value, so any added or changed DLL breaks the
            // match.
            return HashCalculator.CalculateStreebog(string.Concat(dlls.Select(File.ReadAllText)), HashLenght.bit512);
        }

        /// <summary>
        /// Invokes Ark's non-public ManagerRequest with the Ark itself as sender and an empty
        /// Parameter. The result is cast to the task it returns.
        /// </summary>
        static Task<IArtifact> Request(Ark ark, string type, string id) =>
            (Task<IArtifact>)typeof(Ark).GetMethod("ManagerRequest", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ark, new object[] { ark, new ManagerRequestEventArgs { Type = type, ID = id, Parameter = "" } });

        [Fact]
        public void LauncherStartsBothAndReturnsWhenTheFirstEnds()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            string quick = Path.Combine(dir, "quick.sh"), slow = Path.Combine(dir, "slow.sh");
            // The quick script exits after about one second.
            File.WriteAllText(quick, "#!/bin/sh\nsleep 1\n");
            // The slow script records its own PID in slow.pid before sleeping 20 s, so the test
            // can later look it up under /proc.
            File.WriteAllText(slow, $"#!/bin/sh\necho $$ > {dir}/slow.pid\nsleep 20\n");
            // Read and execute bits let the launcher run the script directly through its shebang
            // line.
            File.SetUnixFileMode(quick, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            File.SetUnixFileMode(slow, UnixFileMode.UserRead | UnixFileMode.UserExecute);

            var watch = Stopwatch.StartNew();
            var launcher = Process.Start("dotnet", $"{Path.Combine(Folder, "ArkLauncher.dll")} {quick} {slow}");
            // Fifteen seconds is well under the slow script's 20 s sleep, so returning in time
            // shows the launcher did not wait for it.
            Assert.True(launcher.WaitForExit(15000));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
            // The one still running is ended with it.
            string slowProcess = "/proc/" + File.ReadAllText(Path.Combine(dir, "slow.pid")).Trim();
            // Polls for up to 5 s until the slow process's /proc entry is gone.
            Assert.True(SpinWait.SpinUntil(() => !Directory.Exists(slowProcess), 5000));
        }

        [Fact]
        public void LauncherSkipsAProgramThatDoesNotStart()
        {
            string script = Path.Combine(Directory.CreateTempSubdirectory().FullName, "quick.sh");
            File.WriteAllText(script, "#!/bin/sh\nsleep 1\n");
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserExecute);

            // The missing program comes first, so the launcher must get past the failed start and
            // still run the script.
            var info = new ProcessStartInfo("dotnet", $"{Path.Combine(Folder, "ArkLauncher.dll")} /no/such/program {script}") { RedirectStandardError = true };
            using var launcher = Process.Start(info);
            Assert.True(launcher.WaitForExit(15000));
            // Exit code 0 and no exception text on standard error show that the failed start was
            // handled rather than crashing the launcher.
            Assert.Equal(0, launcher.ExitCode);
            Assert.DoesNotContain("Exception", launcher.StandardError.ReadToEnd());
        }

        [Fact]
        public void StartLogsIdentificationLoadsManagersAndSails()
        {
            var info = new ProcessStartInfo("dotnet", $"{Path.Combine(Folder, "Ark.dll")} --skip-integrity-check") { RedirectStandardOutput = true };
            using var ark = Process.Start(info);
            string output = "";
            // Ark keeps running after it sails, so output is read line by line until the sailing
            // line appears, and the process is then killed.
            while (!output.Contains("sailed"))
                output += ark.StandardOutput.ReadLine() + "\n";
            ark.Kill();
            Assert.Contains("Номер версии (идентификационный номер) программного обеспечения: 1.0.0", output);
            Assert.Contains("Проверка целостности ПО пропущена", output);
            Assert.Contains("ArkGUIManager", output);
            Assert.Contains("sailed: True", output);
        }

        [Fact]
        public async Task IntegrityCheckGuardsTheManagers()
        {
            File.Delete(CorrectnessPath);
            // Without the .correctness file, Build(false) fails with FileNotFoundException instead
            // of loading anything.
            await Assert.ThrowsAsync<FileNotFoundException>(() => new Ark().Build(false));

            File.WriteAllText(CorrectnessPath, HashOfFolder());
            var ark = new Ark();
            await ark.Build(false);
            Assert.True(await ark.ArkSailed());
            Assert.Contains(ark.Managers, m => m.ID == "ArkGUIManager");

            // Any extra DLL changes the concatenated text and therefore the hash, whatever its
            // content.
            string extra = Path.Combine(Folder, "zz_changed.dll");
            File.WriteAllText(extra, "changed");
            try
            {
                var broken = new Ark();
                var e = await Assert.ThrowsAsync<InvalidOperationException>(() => broken.Build(false));
                Assert.Equal("Нарушена целостность ПО. Дальнейшая работа невозможна.", e.Message);
                // A failed check leaves the manager list empty.
                Assert.Empty(broken.Managers);
            }
            finally
            {
                // Both files are removed so later tests in this folder see the DLL set without the
                // extra file and no stored hash.
                File.Delete(extra);
                File.Delete(CorrectnessPath);
            }
        }

        [Fact]
        public async Task ArtifactsAreServedByTheirManagers()
        {
            var ark = new Ark();
            // Unlike the integrity test, this one writes no .correctness file before building with
            // true.
            await ark.Build(true);
            Assert.True(await ark.ArkSailed());

            var window = await Request(ark, "dialog", "typebasedwindow");
            Assert.Equal("DALVIRA.ArkGUIManager.SubWindows.TypeBasedWindow", window.GetType().FullName);
            var gui = ark.Managers.First(m => m.ID == "ArkGUIManager");
            var methods = (MethodInfo[])typeof(Ark).GetMethod("ManagerRequestArtifactMethods", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ark, new object[] { gui, new ArtifactMethodsEventArgs { Artifact = window } });
            // Ordinal sorting puts upper-case names first, which is why createGuiControl comes
            // last.
            Assert.Equal(new[] { "DialogClosed", "ShowDialog", "createGuiControl" }, methods.Select(m => m.Name).OrderBy(n => n, StringComparer.Ordinal));

            // An unknown id, or an unknown type with a known id, gives null rather than an
            // exception.
            Assert.Null(await Request(ark, "dialog", "nowindow"));
            Assert.Null(await Request(ark, "nothing", "typebasedwindow"));

            var exit = await Request(ark, "ark", "exit_token");
            var exitMethods = (MethodInfo[])typeof(Ark).GetMethod("ManagerRequestArtifactMethods", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ark, new object[] { gui, new ArtifactMethodsEventArgs { Artifact = exit } });
            // The exit token's first method, bound to the artifact, must return the very
            // CancellationTokenSource held by the Ark's ExitToken.
            Assert.Same(ark.ExitToken.GetTokenSource(), exitMethods[0].CreateDelegate<Func<CancellationTokenSource>>(exit)());
        }
    }
}
