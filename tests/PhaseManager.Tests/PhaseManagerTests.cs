/*
 * Tests the phase manager's screens through a running Ark. Session starts Ark and GuiStandIn with
 * TMPDIR pointed at a private temporary folder and keeps Ark's console in a log for failure
 * messages. It reads GuiStandIn's output up to a line with a given prefix, following a JSON body
 * across lines. Static helpers pick elements out of a layout or window JSON by name or Caption and
 * read their properties and identifiers. The tests send those identifiers back as UserInput calls
 * on artifact 1 (gui/main) and check the events that come back. Two tests skip the processes and
 * use the value classes and the front panel in-process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DALVIRA.SoftwareManager.Abstractions;
using DALVIRA.SoftwareManager.PhaseManager;
using DALVIRA.SoftwareManager.SWMPrimitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhaseManager.Tests
{
    /// <summary>The real Ark from 002_Ark/bin with the GUI stand-in as the user.</summary>
    public sealed class Session : IDisposable
    {
        /// <summary>
        /// Five folders above the test binaries is the repository root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../"));
        readonly Process ark, gui;
        /// <summary>
        /// Written by the output-event thread and read in MainScreen's failure message, so both
        /// places lock it.
        /// </summary>
        readonly StringBuilder log = new StringBuilder();

        /// <summary>
        /// The temp field initializer runs before this body, so the folder already exists when
        /// Start sets TMPDIR.
        /// </summary>
        public Session()
        {
            ark = Start(Path.Combine(Root, "002_Ark/bin/Debug/net10.0/Ark"), "--skip-integrity-check");
            ark.OutputDataReceived += (sender, e) => { lock (log) log.AppendLine(e.Data); };
            ark.BeginOutputReadLine();
            gui = Start(Path.Combine(Root, "stubs/GuiStandIn/bin/Debug/net10.0/GuiStandIn"), "");
            Read("connected");
        }

        // The pipe's socket lives in the temp folder: a folder of its own keeps other runs off it.
        readonly string temp = Directory.CreateTempSubdirectory("phase").FullName;

        Process Start(string file, string args)
        {
            var start = new ProcessStartInfo(file, args) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            // Both processes must get the same TMPDIR, or they would look for the socket in
            // different folders.
            start.Environment["TMPDIR"] = temp;
            return Process.Start(start);
        }

        /// <summary>Reads the stand-in's output up to the first line that starts with start.</summary>
        public string Read(string start)
        {
            // Lines before the matching one, such as events that come ahead of a reply, are kept
            // in the returned text.
            var text = new StringBuilder();
            while (true)
            {
                var line = gui.StandardOutput.ReadLineAsync();
                // Each line gets up to 15 s, and the failure message shows what had arrived so
                // far.
                Assert.True(line.Wait(15000), "no output after:\n" + text);
                text.AppendLine(line.Result);
                // An event's JSON runs on to its closing line.
                if (line.Result.StartsWith(start))
                    return line.Result.EndsWith("json={") ? text + Read("}") : text.ToString();
            }
        }

        /// <summary>Sends a command; returns what came up to its reply and, if named, to the event
        /// that starts with evt (the call may raise it after its reply).</summary>
        public string Send(string command, string evt = null)
        {
            gui.StandardInput.WriteLine(command);
            var text = Read("reply");
            // If the named event is already in the text, either at the start or right after a
            // newline, nothing more is read. Otherwise reading goes on to the first line that
            // starts with it.
            return evt == null || text.Contains("\n" + evt) || text.StartsWith(evt) ? text : text + Read(evt);
        }

        /// <summary>The JSON of the first event that starts with start in text.</summary>
        public static JObject Json(string text, string start)
        {
            var at = text.IndexOf(start);
            Assert.True(at >= 0, start + " not in:\n" + text);
            // Searches for json= from the event's own position, so an earlier event's JSON is not
            // picked up. The 5 skips the marker itself.
            var reader = new StringReader(text.Substring(text.IndexOf("json=", at) + 5));
            // ReadFrom parses one complete JSON value and ignores whatever follows it.
            return (JObject)JToken.ReadFrom(new JsonTextReader(reader));
        }

        /// <summary>The elements of a layout (main screen) or of a window.</summary>
        public static JEnumerable<JToken> Elements(JObject json) => (json["Examinations"] ?? json["Windows"])[0]["Elements"].Children();

        /// <summary>The value of a property of an element.</summary>
        public static JToken Prop(JToken element, string name) => element["Properties"].First(p => (string)p["Name"] == name)["Value"];

        /// <summary>The element with the given name or caption.</summary>
        public static JToken Element(JObject json, string nameOrCaption) => Elements(json)
            .First(e => (string)e["Name"] == nameOrCaption || e["Properties"].Any(p => (string)p["Name"] == "Caption" && (string)p["Value"] == nameOrCaption));

        /// <summary>
        /// The element's Identificator is what UserInput calls name as their target.
        /// </summary>
        public static long Id(JObject json, string nameOrCaption) => (long)Element(json, nameOrCaption)["Identificator"];

        /// <summary>Fetches gui/main (artifact 1) and its layout.</summary>
        public JObject MainScreen()
        {
            var reply = Send("get gui main");
            // The reply must name artifact 1 as gui/main, so MainScreen has to be the first get in
            // a session. Ark's log is attached to the failure message.
            lock (log) Assert.True(reply.StartsWith("reply artifact 1 gui/main"), reply + log);
            return Json(Send("call 1 initGUI"), "event 1 4 json=");
        }

        /// <summary>
        /// The lcswMenu property holds a JSON string of its own, and the button's id is read from
        /// inside it.
        /// </summary>
        public static long Button(JObject layout, string name) => (long)JObject.Parse((string)Prop(Element(layout, "lcswMenu"), name))["id"];

        public void Dispose()
        {
            gui.StandardInput.Close();
            gui.WaitForExit(5000);
            ark.WaitForExit(5000);
            gui.Kill();
            ark.Kill();
            // The folder and the socket in it are removed only after both processes have ended or
            // been killed.
            Directory.Delete(temp, true);
        }
    }

    public class PhaseManagerTests
    {
        // OutputToGUI sends nothing until 5 s after the GUI read the layout.
        const int GuiRequested = 5500;

        [Fact]
        public void MainScreenIsTheLayoutOfTheActiveConfiguration()
        {
            using var s = new Session();
            var layout = s.MainScreen();
            Assert.Equal(new[] { "Swept Span" }, Session.Prop(Session.Element(layout, "lcswMenu"), "BoxListCaptions").Select(t => (string)t));
            // Elements of type 0x8307 are taken in layout order. Their values come back as text.
            var settings = Session.Elements(layout).Where(e => (int)e["Type"] == 0x8307).ToList();
            Assert.Equal(new[] { "Center Frequency", "Span", "RBW", "VBW" }, settings.Select(e => (string)Session.Prop(e, "Caption")));
            Assert.Equal(new[] { "1", "100", "100", "100" }, settings.Select(e => (string)Session.Prop(e, "LineEditText")));
        }

        [Fact]
        public void UserInputSetsTheSettingAndFullTogglesTheSidebar()
        {
            using var s = new Session();
            var layout = s.MainScreen();
            // Without this wait, the UserInput events below would not arrive with their replies.
            Thread.Sleep(GuiRequested);
            var span = Session.Id(layout, "Span");
            Assert.Contains($"event 1 1 ({span},33543) = 28:2.5;", s.Send($"call 1 UserInput {span} \"2.5 GHz\""));
            // A number without a unit is in Hz, with or without a space after it.
            Assert.Equal(s.Send($"call 1 UserInput {span} 7"), s.Send($"call 1 UserInput {span} \"7 \""));
            var menu = Session.Id(layout, "lcswMenu");
            // FULL and NORM go to id 0 rather than to an element. The menu's entry reads False
            // after FULL and True after NORM.
            Assert.Contains($"event 1 1 ({menu},11) = 24:False; (", s.Send("call 1 UserInput 0 FULL"));
            Assert.Contains($"event 1 1 ({menu},11) = 24:True; (", s.Send("call 1 UserInput 0 NORM"));
        }

        [Fact]
        public void ConfigurationChooserSwitchesTheConfigurationOrCancels()
        {
            using var s = new Session();
            var config = Session.Button(s.MainScreen(), "configBtnId");
            // The chooser opens as window 250 through an event line, and its JSON describes that
            // window.
            var chooser = Session.Json(s.Send($"call 1 UserInput {config} \"\""), "event 1 2 win=250 json=");
            Assert.Equal(new[] { "Swept Span", "Zero Span" }, Session.Prop(Session.Element(chooser, "comboBoxConfig"), "BoxListCaptions").Select(t => (string)t));
            s.Send($"call 1 UserInput {Session.Id(chooser, "comboBoxConfig")} \"Zero Span\"");
            // Accepting closes window 250, and the same output carries the new main layout.
            var ok = s.Send($"call 1 UserInput {Session.Id(chooser, "buttonAccept")} \"\"");
            Assert.Contains("event 1 3 win=250", ok);
            var layout = Session.Json(ok, "event 1 4 json=");
            Assert.Equal("Zero Span", (string)Session.Prop(Session.Element(layout, "lcswMenu"), "BoxListCaptions")[0]);
            // Zero Span brings three settings of that type, against four for Swept Span.
            Assert.Equal(3, Session.Elements(layout).Count(e => (int)e["Type"] == 0x8307));

            s.Send($"call 1 UserInput {Session.Button(layout, "configBtnId")} \"\"");
            // Cancel is taken from the first chooser's JSON, so the reopened chooser must keep the
            // same element ids.
            Assert.Contains("event 1 3 win=250", s.Send($"call 1 UserInput {Session.Id(chooser, "buttonCancel")} \"\""));
        }

        [Fact]
        public void OperatorMessagePopsUpLandsInTheFooterAndTheHistoryOpensAndCloses()
        {
            using var s = new Session();
            s.MainScreen();
            // Removing \r lets the comparison hold whichever line ending AppendLine uses.
            Assert.Equal("reply artifact 2 main/message_service param=\n", s.Send("get main message_service").Replace("\r", ""));
            Thread.Sleep(GuiRequested);
            // The popup event may follow the reply, so Send waits for it. The popup is window 251.
            var popup = Session.Json(s.Send("call 2 OpenFormMessages \"Input overload\" 2 60000", "event 1 2"), "event 1 2 win=251 json=");
            Assert.Equal("Input overload", (string)Session.Prop(Session.Element(popup, "configLabel"), "Caption"));
            var footer = s.Send("call 2 ReleaseMessage", "event 1 1");
            // The footer cell id is the first argument of setNewValue, for example
            // "60:setNewValue(123, ..." gives 123.
            var cell = footer.Split("60:setNewValue(")[1].Split(',')[0];
            Assert.Contains($"60:setNewValue({cell}, \"Input overload\");", footer);

            // Clicking the footer cell opens the history in the same window number 251.
            var history = Session.Json(s.Send($"call 1 UserInput {cell} \"\"", "event 1 2"), "event 1 2 win=251 json=");
            // The history has several configLabel elements, and one of them must hold the message.
            Assert.Contains("Input overload", Session.Elements(history).Where(e => (string)e["Name"] == "configLabel").Select(e => (string)Session.Prop(e, "Caption")));
            Assert.Contains("event 1 3 win=251", s.Send($"call 1 UserInput {Session.Id(history, "buttonConfig")} \"\"", "event 1 3"));
        }

        [Fact]
        public void SettingValuesKeepTheirDimensionOnAnUnknownNameAndCompareBySign()
        {
            // Each Dimension converts a value to the neutral unit and back; for example, 1 GHz is
            // 1e9 and 100 MHz is 1e8.
            var unit = new Unit(1, new IDimension[] { new Dimension("GHz", v => v * 1e9, v => v / 1e9), new Dimension("MHz", v => v * 1e6, v => v / 1e6) });
            var span = new NeutralizablePhysicalValue(unit, "MHz", 100);
            // An unknown dimension is refused by all three setters, and value and dimension stay
            // at 100 MHz.
            Assert.False(span.SetDimension(this, "dB"));
            Assert.False(span.SetValue(this, 5, "dB"));
            Assert.False(span.SetUnit(this, unit, "dB"));
            Assert.Equal((100.0, "MHz"), (span.Value, span.Dimension.Name));
            var center = new NeutralizablePhysicalValue(unit, "GHz", 1);
            // Comparison goes through neutral values: 1e8 against 1e9 gives -1, the reverse gives
            // 1, and a value against itself gives 0.
            Assert.Equal((-1, 1, 0), (span.CompareTo(center), center.CompareTo(span), span.CompareTo(span)));

            // A value without neutral conversion keeps a number without a unit as it is.
            var level = new UnNeutralizablePhysicalValue(unit, new double[2], "MHz");
            Assert.True(level.SetValue(this, "3"));
            Assert.Equal(3, level.Value);
        }

        [Fact]
        public void FrontPanelArrowAndWheelRaiseTheirEventWithPadAndProperty()
        {
            // The IPCManager keeps front-panel events from the GUI; the managers in-process get them.
            var manager = new DALVIRA.SoftwareManager.PhaseManager.PhaseManager();
            var panel = (FrontPanel)manager.RequestArtifact("front_panel", "direction", "");
            var layout = JObject.Parse(((GUIBuilder)manager.RequestArtifact("gui", "main", "")).Content);
            // The identifiers of the scrollArea tabs, in layout order.
            var tabs = Session.Elements(layout).Where(e => (string)e["Name"] == "scrollArea").Select(e => (ushort)e["Identificator"]).ToList();
            FrontPanelEventArgs raised = null;
            panel.OnArtifactEvent += (sender, args) => raised = (FrontPanelEventArgs)args;

            // An arrow press on the second tab naming the RBW element reports the Swept Span menu,
            // the BW pad and that property, with arrow number 2.
            panel.PressArrow(2, tabs[1], (ushort)Session.Id(layout, "RBW"), 1, false);
            Assert.Equal(("Swept Span", "BW", "SweptSpan.RBW", true, (byte)2), (raised.Menu, raised.Pad, raised.LastProperty.ID, raised.IsArrow, raised.ArrowNum));
            // Turning the wheel on the first tab reports the Frequency pad, no property and the
            // click count.
            panel.Wheel(3, true, tabs[0], 0);
            Assert.Equal(("Frequency", null, false, (short)3), (raised.Pad, raised.LastProperty, raised.IsArrow, raised.Clicks));
            // Cleared first so that a stale event cannot satisfy the check below.
            raised = null;
            // Tab 0 is no tab in the layout, and no event is raised.
            panel.Wheel(1, true, 0, 0);
            Assert.Null(raised);
        }

        [Fact]
        public void SystemMenuBuildsOpensAndSetsTheSound()
        {
            using var s = new Session();
            var system = Session.Button(s.MainScreen(), "systemmenuBtnId");
            Assert.Equal("reply artifact 2 gui/system param=\n", s.Send("get gui system").Replace("\r", ""));
            // The click goes to artifact 1, but the system page events come from artifact 2.
            var open = s.Send($"call 1 UserInput {system} \"\"");
            var page = Session.Json(open, "event 2 8 win=");
            Assert.Contains("event 2 9 win=", open);
            var sound = Session.Id(page, "On/OffContentSwitch");
            // Sound starts switched on.
            Assert.True((bool)Session.Prop(Session.Element(page, "On/OffContentSwitch"), "PressedCheckedSelected"));
            // Sending Off to artifact 2 rebuilds the page with the switch unchecked.
            page = Session.Json(s.Send($"call 2 UserInput {sound} Off"), "event 2 8 win=");
            Assert.False((bool)Session.Prop(Session.Element(page, "On/OffContentSwitch"), "PressedCheckedSelected"));
        }
    }
}
