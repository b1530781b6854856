using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwUpdate.Tests
{
    public class SwUpdateTests : IDisposable
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../"));
        readonly string home = Directory.CreateTempSubdirectory("swupdate-home").FullName;
        readonly string zips = Directory.CreateTempSubdirectory("swupdate-zips").FullName;
        Process server;

        // Serves phase/<version>.zip for each version; each zip holds an installer script that
        // writes a trace beside itself. The shipped settings point the manager at 127.0.0.1:5080.
        void StartServer(string key, params string[] versions)
        {
            Directory.CreateDirectory(Path.Combine(zips, "phase"));
            foreach (var version in versions)
            {
                string content = Directory.CreateTempSubdirectory().FullName, script = Path.Combine(content, "install.sh");
                File.WriteAllText(script, $"#!/bin/sh\necho {version} > \"$(dirname \"$0\")/installed.txt\"\n");
                File.SetUnixFileMode(script, (UnixFileMode)0b111_101_101);
                ZipFile.CreateFromDirectory(content, Path.Combine(zips, "phase", version + ".zip"));
            }
            server = Process.Start(new ProcessStartInfo("dotnet", $"{Root}stubs/UpdateServer/bin/Debug/net10.0/UpdateServer.dll {zips} {key}") { RedirectStandardOutput = true });
            Assert.StartsWith("Update server listening", server.StandardOutput.ReadLine());
        }

        async Task<(List<string> events, object result)> SetupUpdate()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            var ark = new Ark.Ark();
            await ark.Build(true);
            Assert.True(await ark.ArkSailed());
            var request = typeof(Ark.Ark).GetMethod("ManagerRequest", BindingFlags.NonPublic | BindingFlags.Instance);
            var service = await (Task<IArtifact>)request.Invoke(ark, new object[] { ark, new ManagerRequestEventArgs { Type = "sw_update", ID = "sw_update_service", Parameter = "" } });
            var methods = (MethodInfo[])typeof(Ark.Ark).GetMethod("ManagerRequestArtifactMethods", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ark, new object[] { ark, new ArtifactMethodsEventArgs { Artifact = service } });
            var events = new List<string>();
            service.OnArtifactEvent += (s, e) => events.Add(((dynamic)e).Status.ToString());
            dynamic task = methods.Single(m => m.Name == "SetupUpdateAsync").Invoke(service, null);
            object result = await task;
            return (events, result.ToString());
        }

        public void Dispose()
        {
            server?.Kill();
            server?.WaitForExit();
        }

        [Fact]
        public async Task SameVersionOnTheServerGivesNoUpdate()
        {
            StartServer("local-update-key", "0.9.0", "1.0.0");
            var (events, result) = await SetupUpdate();
            Assert.Equal(new[] { "Check", "NoUpdateAvailbale" }, events);
            Assert.Equal("NoUpdateAvailbale", result);
        }

        [Fact]
        public async Task NewerVersionIsDownloadedUnpackedAndInstalled()
        {
            StartServer("local-update-key", "1.0.0", "1.1.0");
            var (events, result) = await SetupUpdate();
            Assert.Equal(new[] { "Check", "Download", "Install", "Completed" }, events);
            Assert.Equal("Completed", result);
            string unpacked = Path.Combine(home, "TelbeRen", "phase", "1.1.0", "phase_1.1.0");
            Assert.Equal("1.1.0\n", File.ReadAllText(Path.Combine(unpacked, "installed.txt")));
        }

        [Fact]
        public async Task WrongKeyOrStoppedServerGivesError()
        {
            StartServer("another-key", "2.0.0");
            var (events, result) = await SetupUpdate();
            Assert.Equal(new[] { "Check", "Error" }, events);
            Assert.Equal("Error", result);

            Dispose();
            (events, result) = await SetupUpdate();
            Assert.Equal(new[] { "Check", "Error" }, events);
            Assert.Equal("Error", result);
        }
    }
}
