/*
 * Runs Ark and the GuiStandIn program as two operating-system processes connected over a pipe.
 * GuiStandIn turns one-line text commands on its standard input (get, methods, call, frame) into
 * requests and prints each reply or event as one line. Session starts Ark with the integrity check
 * skipped, starts GuiStandIn and waits for its "connected" line; tests then pair each command with
 * the lines that follow. One test drives TypeBasedWindow in-process. The last starts both programs
 * under ArkLauncher after writing a matching .correctness hash, and checks that closing the
 * launcher's input ends it and both children.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DALVIRA.ArkGUIManager;
using DALVIRA.ArkGUIManager.SubWindows;
using DALVIRA.SoftwareManager.Abstractions;
using MELTABEX.HashLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuiLink.Tests
{
    /// <summary>The real Ark from 002_Ark/bin and the GUI stand-in, talking over arkguisocket.Pipe.</summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Five folders above the test binaries is the repository root, and the other paths are
        /// built from it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../"));
        /// <summary>
        /// These Debug builds must already exist when the tests run.
        /// </summary>
        public static readonly string ArkFolder = Path.Combine(Root, "002_Ark/bin/Debug/net10.0");
        public static readonly string StandIn = Path.Combine(Root, "stubs/GuiStandIn/bin/Debug/net10.0/GuiStandIn");
        readonly Process ark, gui;

        public Session()
        {
            ark = Start(Path.Combine(ArkFolder, "Ark"), "--skip-integrity-check");
            // Ark's redirected output is drained asynchronously so a full pipe cannot block it.
            // With no handler attached, its lines are dropped.
            ark.BeginOutputReadLine();
            gui = Start(StandIn, "");
            try
            {
                // If the connected line never comes, the constructor throws before any using can
                // dispose it, so it ends both processes itself first.
                Assert.Equal("connected", Next());
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// UseShellExecute must be false for standard input and output to be redirected.
        /// </summary>
        public static Process Start(string file, string args) => Process.Start(new ProcessStartInfo(file, args)
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });

        public static string Next(Process process)
        {
            // Waiting at most 15 s makes a silent process fail the test rather than hang it. At
            // end of stream the result is null.
            var line = process.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(15000), "no output");
            return line.Result;
        }

        public string Next() => Next(gui);

        /// <summary>
        /// Returns only the first line after the command. When a call raises an event before its
        /// reply, the reply must be read with Next.
        /// </summary>
        public string Send(string command)
        {
            gui.StandardInput.WriteLine(command);
            return Next();
        }

        public void Dispose()
        {
            // Closing standard input lets GuiStandIn end on its own. Each process gets up to 5 s
            // before being killed.
            gui.StandardInput.Close();
            gui.WaitForExit(5000);
            ark.WaitForExit(5000);
            gui.Kill();
            ark.Kill();
        }
    }

    public class GuiLinkTests
    {
        [Fact]
        public void ClientGetsArtifactListsAndCallsMethodsAndSurvivesErrors()
        {
            using var s = new Session();
            // Artifacts are numbered in the order they are fetched, starting at 1.
            Assert.Equal("reply artifact 1 dialog/typebasedwindow param=", s.Send("get dialog typebasedwindow"));
            // Each method is listed with its index, name and typed parameters.
            Assert.Equal("reply methods 3 | 0 createGuiControl(type int, unique_id int) | 1 DialogClosed(id int, value string)"
                + " | 2 ShowDialog(save bool, filter int)", s.Send("methods 1"));
            // Call arguments are sent as plain text and converted to the parameter types.
            Assert.Equal("reply empty", s.Send("call 1 createGuiControl 1 7"));
            // An unknown window, an unknown artifact number and a bad frame each get an empty or
            // error reply, and the session keeps working after them.
            Assert.Equal("reply empty", s.Send("get dialog nowindow"));
            Assert.Equal("reply empty", s.Send("methods 99"));
            Assert.Equal("reply error 1", s.Send("frame 99 00"));
            // The second artifact fetched gets number 2.
            Assert.Equal("reply artifact 2 ark/exit_token param=", s.Send("get ark exit_token"));
            Assert.Equal("reply methods 1 | 0 GetTokenSource()", s.Send("methods 2"));
        }

        [Fact]
        public void ShowDialogReachesTheGuiAndDialogClosedAnswersIt()
        {
            using var s = new Session();
            s.Send("get dialog typebasedwindow");
            Assert.Equal("reply empty", s.Send("call 1 createGuiControl 0 5"));
            // ShowDialog raises its event before its reply, so Send returns the event line and the
            // next line read is the reply. The type field follows the first argument of the last
            // createGuiControl; the filter argument 2 gives the XML filter.
            Assert.Equal("event 1 5 win=2 style=13 type=0 save=False filter=XML Files|(*.xml) name=XMLFile.xml", s.Send("call 1 ShowDialog false 2"));
            Assert.Equal("reply empty", s.Next());
            // DialogClosed answers the dialog that is still open.
            Assert.Equal("reply empty", s.Send("call 1 DialogClosed 5 /tmp/a.xml"));
            s.Send("call 1 createGuiControl 1 7");
            // "1" is read as true for save. After createGuiControl 1 7, the type field reads 1,
            // and filter 0 gives the CSV filter.
            Assert.Equal("event 1 5 win=2 style=13 type=1 save=True filter=Cursor Files|(*.csv) name=Trace.csv", s.Send("call 1 ShowDialog 1 0"));
        }

        [Fact]
        public async Task DialogClosedCompletesShowDialogWithItsValue()
        {
            // The manager is created directly, with no Ark and no pipe.
            var window = (TypeBasedWindow)new ArkGUIManager().RequestArtifact("dialog", "typebasedwindow", "");
            EventArgs shown = null;
            window.OnArtifactEvent += (sender, args) => shown = args;
            // The task stays pending while the dialog is open and completes only when DialogClosed
            // is called.
            var path = window.ShowDialog(true, UIFileFilter.CSV);
            // Event type 5 is the same second number that the pipe tests see as "event 1 5".
            Assert.Equal(5, ((TypeBasedWindow.DataEventArgs)shown).eventType);
            Assert.False(path.IsCompleted);
            window.DialogClosed(7, "/tmp/trace.csv");
            // The string passed to DialogClosed becomes the task's result. The control id 7 does
            // not have to match anything created earlier.
            Assert.Equal("/tmp/trace.csv", await path.WaitAsync(TimeSpan.FromSeconds(5)));
            window.createGuiControl((int)DialogType.SystemMenu, 5);
            // Data holds the unique id first and then the dialog type, both as short.
            Assert.Equal(new object[] { (short)5, (short)DialogType.SystemMenu }, window.Data);
        }

        [Fact]
        public void GuiClosingEndsArkAndTheLauncher()
        {
            string correctness = Path.Combine(Session.ArkFolder, ".correctness");
            var dlls = Directory.GetFiles(Session.ArkFolder, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            // Same hash as the Ark tests, written into Ark's own folder so Ark runs its real
            // integrity check here, with no skip flag.
            File.WriteAllText(correctness, HashCalculator.CalculateStreebog(string.Concat(dlls.Select(File.ReadAllText)), HashLenght.bit512));
            var launcher = Session.Start(Path.Combine(Session.Root, "005_ArkLauncher/bin/Debug/net10.0/ArkLauncher"),
                Path.Combine(Session.ArkFolder, "Ark") + " " + Session.StandIn);
            var children = Array.Empty<Process>();
            try
            {
                string output = "";
                // The launcher's output carries its children's lines too. Once connected shows up,
                // the request goes into the launcher's standard input and reaches GuiStandIn, and
                // the loop ends at its reply.
                while (!output.Contains("reply artifact"))
                {
                    output += Session.Next(launcher) + "\n";
                    if (output.EndsWith("connected\n"))
                        launcher.StandardInput.WriteLine("get ark exit_token");
                }
                // On Linux each thread's /proc task entry lists its direct child PIDs, so joining
                // them over all threads gives the launcher's children.
                children = Directory.GetDirectories($"/proc/{launcher.Id}/task")
                    .SelectMany(task => File.ReadAllText(task + "/children").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    .Select(id => Process.GetProcessById(int.Parse(id))).ToArray();
                Assert.Equal(2, children.Length);
                Assert.Contains("INFO Ark.Ark Проверка целостности ПО пройдена успешно.", output);

                // Closing the launcher's standard input must end the launcher within 10 s, and
                // both children as well.
                launcher.StandardInput.Close();
                Assert.True(launcher.WaitForExit(10000));
                Assert.All(children, child => Assert.True(child.WaitForExit(10000)));
            }
            finally
            {
                File.Delete(correctness);
                // Every process is killed whether or not the test passed.
                foreach (var process in children.Append(launcher))
                    process.Kill();
            }
        }
    }
}
