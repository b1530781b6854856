/*
 * Builds a full update session from three processes and checks Ark's software update path end to
 * end. Session writes one zip per requested version, each holding an install.sh that records its
 * version. It then starts the update server stub on those zips, Ark and GuiStandIn, all sharing a
 * temporary HOME and TMPDIR. Tests drive GuiStandIn with text commands through Send and read its
 * reply and event lines. Meanwhile Ark's log is gathered in the background, where SetupUpdate
 * finds the UpdateResult line. Each test makes its own Session, and Dispose stops the three
 * processes and deletes the temporary folders.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwUpdate.Tests
{
    /// <summary>
    /// The update-server stand-in on 127.0.0.1:5080 (where the shipped UpdateManagerSettings.json points),
    /// the real Ark from 002_Ark/bin with HOME in a temporary folder, and the GUI stand-in as the user.
    /// </summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Five levels up from the test output folder; every built program the session starts lies
        /// below it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../"));
        public readonly string Home = Directory.CreateTempSubdirectory("swupdate-home").FullName;
        readonly string zips = Directory.CreateTempSubdirectory("swupdate-zips").FullName;
        /// <summary>
        /// Filled by Ark's output handler on another thread and emptied by SetupUpdate, so each
        /// logged line is taken at most once.
        /// </summary>
        readonly BlockingCollection<string> arkLog = new BlockingCollection<string>();
        public readonly Process Ark;
        readonly string pipes;
        Process server, gui;

        // Serves phase/<version>.zip for each version; each zip holds an installer script that
        // writes a trace beside itself.
        public Session(string key, params string[] versions)
        {
            Directory.CreateDirectory(Path.Combine(zips, "phase"));
            foreach (var version in versions)
            {
                // For version 1.1.0 this makes zips/1.1.0/install.sh, which is packed below as
                // zips/phase/1.1.0.zip.
                string content = Directory.CreateDirectory(Path.Combine(zips, version)).FullName, script = Path.Combine(content, "install.sh");
                File.WriteAllText(script, $"#!/bin/sh\necho {version} > \"$(dirname \"$0\")/installed.txt\"\n");
                // Mode bits rwx for the owner and r-x for group and others, which marks the script
                // executable.
                File.SetUnixFileMode(script, (UnixFileMode)0b111_101_101);
                // CreateFromDirectory puts the folder's contents at the top of the zip, with no
                // folder for the version itself.
                ZipFile.CreateFromDirectory(content, Path.Combine(zips, "phase", version + ".zip"));
            }
            // The GUI pipe is a socket in the temporary folder: a folder of its own keeps this Ark's apart.
            pipes = Directory.CreateTempSubdirectory("swupdate-pipes").FullName;
            // pipes must already be set at this point, because Start copies it into TMPDIR for
            // each process.
            server = Start("dotnet", $"{Root}stubs/UpdateServer/bin/Debug/net10.0/UpdateServer.dll {zips} {key}");
            Ark = Start(Path.Combine(Root, "002_Ark/bin/Debug/net10.0/Ark"), "--skip-integrity-check");
            // The handler is attached before BeginOutputReadLine, so no early Ark line is missed.
            Ark.OutputDataReceived += (s, e) => { if (e.Data != null) arkLog.Add(e.Data); };
            Ark.BeginOutputReadLine();
            gui = Start(Path.Combine(Root, "stubs/GuiStandIn/bin/Debug/net10.0/GuiStandIn"), "");
            // A failed startup check disposes here before rethrowing, because a using declaration
            // never disposes an object whose constructor threw.
            try
            {
                Assert.StartsWith("Update server listening", Next(server));
                Assert.Equal("connected", Next(gui));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        Process Start(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { RedirectStandardInput = true, RedirectStandardOutput = true };
            // All three processes share this HOME, so whatever Ark writes under TelbeRen lands
            // where the tests look.
            info.Environment["HOME"] = Home;
            info.Environment["TMPDIR"] = pipes;
            return Process.Start(info);
        }

        static string Next(Process process)
        {
            var line = process.StandardOutput.ReadLineAsync();
            // Waits up to 15 s for one line; on time-out the assertion fails and the read stays
            // pending.
            Assert.True(line.Wait(15000), "no output");
            return line.Result;
        }

        /// <summary>Sends a command and returns the stand-in's lines up to the first that holds until.</summary>
        public string Send(string command, string until = "reply")
        {
            // Lines are gathered with their newline until one contains until. The default stops at
            // the reply line, and a caller can pass an event text to read past it.
            gui.StandardInput.WriteLine(command);
            string text = "", line;
            do
                text += (line = Next(gui)) + "\n";
            while (!line.Contains(until));
            return text;
        }

        /// <summary>Calls SetupUpdateAsync from the GUI and returns the result Ark logs.</summary>
        public string SetupUpdate()
        {
            // Asks for the sw_update service artifact first; the reply numbers it 1, and the call
            // command then uses that number.
            Assert.Equal("reply artifact 1 sw_update/sw_update_service param=\n", Send("get sw_update sw_update_service"));
            Assert.Equal("reply empty\n", Send("call 1 SetupUpdateAsync"));
            string line;
            // Each log line gets its own 15 s wait and lines before the result are dropped. 13 is
            // the length of "UpdateResult=", so "x UpdateResult=Completed" yields "Completed".
            do
                Assert.True(arkLog.TryTake(out line, 15000), "no result logged");
            while (!line.Contains("UpdateResult="));
            return line.Substring(line.IndexOf("UpdateResult=") + 13).Trim();
        }

        public void StopServer()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            // GUI first, then Ark, then the server; the null checks cover a process field that was
            // never set.
            foreach (var process in new[] { gui, Ark, server })
            {
                process?.Kill();
                process?.WaitForExit();
            }
            // Recursive deletes remove the unpacked updates and the pipe sockets along with the
            // zips.
            foreach (var folder in new[] { Home, zips, pipes })
                Directory.Delete(folder, true);
        }
    }

    public class SwUpdateTests
    {
        [Fact]
        public void SameVersionOnTheServerGivesNoUpdate()
        {
            using var s = new Session("local-update-key", "0.9.0", "1.0.0");
            // With 1.0.0 as the newest served version, nothing is unpacked under Home.
            Assert.Equal("NoUpdateAvailbale", s.SetupUpdate());
            Assert.False(Directory.Exists(Path.Combine(s.Home, "TelbeRen")));
        }

        [Fact]
        public void NewerVersionIsDownloadedUnpackedAndInstalled()
        {
            using var s = new Session("local-update-key", "1.0.0", "1.1.0");
            // The file holds 1.1.0 only if install.sh ran inside the unpacked folder, since it
            // writes beside itself.
            Assert.Equal("Completed", s.SetupUpdate());
            string unpacked = Path.Combine(s.Home, "TelbeRen", "phase", "1.1.0", "phase_1.1.0");
            Assert.Equal("1.1.0\n", File.ReadAllText(Path.Combine(unpacked, "installed.txt")));
        }

        [Fact]
        public void WrongKeyOrStoppedServerGivesErrorAndTheProgramGoesOn()
        {
            // This key differs from the one the other sessions use, so the first call fails. The
            // second fails with no server at all, and Ark keeps running through both.
            using var s = new Session("another-key", "2.0.0");
            Assert.Equal("Error", s.SetupUpdate());
            s.StopServer();
            Assert.Equal("Error", s.SetupUpdate());
            Assert.False(s.Ark.HasExited);
        }

        [Fact]
        public void SystemMenuUpdateButtonShowsTheStatusOnItsLabel()
        {
            using var s = new Session("local-update-key", "1.0.0");
            Assert.StartsWith("reply artifact 1 gui/main", s.Send("get gui main"));
            // The initGUI reply carries escaped JSON, hence the backslash before the quote in the
            // pattern. Singleline lets the lazy match cross lines to the first id after
            // systemmenuBtnId.
            string system = Regex.Match(s.Send("call 1 initGUI"), @"systemmenuBtnId.*?id\\"":(\d+)", RegexOptions.Singleline).Groups[1].Value;
            Assert.StartsWith("reply artifact 2 gui/system", s.Send("get gui system"));
            string page = s.Send($"call 1 UserInput {system} \"\"");
            string update = Regex.Match(page, @"""Identificator"": (\d+),\s*""Name"": ""ButtonCheck For Update""").Groups[1].Value;
            // Reading stops at the NoUpdateAvailbale event, not at the reply; the pattern below
            // accepts the reply line before or between the two label events.
            string status = s.Send($"call 2 UserInput {update} \"\"", "NoUpdateAvailbale");
            Assert.Matches(@"event 2 1 \(\d+,32768\) = 3:Check: Check For Update\.\.\.;\n(reply empty\n)?"
                + @"event 2 1 \(\d+,32768\) = 3:NoUpdateAvailbale: Currently No Updates Available\.;\n$", status);
        }
    }
}
