using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DALVIRA.SoftwareManager.PhaseManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhaseManager.Tests
{
    /// <summary>The real Ark from 002_Ark/bin with the GUI stand-in as the user.</summary>
    public sealed class Session : IDisposable
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../"));
        readonly Process ark, gui;

        public Session()
        {
            ark = Start(Path.Combine(Root, "002_Ark/bin/Debug/net10.0/Ark"), "--skip-integrity-check");
            ark.BeginOutputReadLine();
            gui = Start(Path.Combine(Root, "stubs/GuiStandIn/bin/Debug/net10.0/GuiStandIn"), "");
            Read("connected");
        }

        static Process Start(string file, string args) => Process.Start(new ProcessStartInfo(file, args)
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });

        /// <summary>Reads the stand-in's output up to the first line that starts with start.</summary>
        public string Read(string start)
        {
            var text = new StringBuilder();
            while (true)
            {
                var line = gui.StandardOutput.ReadLineAsync();
                Assert.True(line.Wait(15000), "no output after:\n" + text);
                text.AppendLine(line.Result);
                if (line.Result.StartsWith(start))
                    return text.ToString();
            }
        }

        /// <summary>Sends a command; returns what came up to its reply.</summary>
        public string Send(string command)
        {
            gui.StandardInput.WriteLine(command);
            return Read("reply");
        }

        /// <summary>The JSON of the first event that starts with start in text.</summary>
        public static JObject Json(string text, string start)
        {
            var at = text.IndexOf(start);
            Assert.True(at >= 0, start + " not in:\n" + text);
            var reader = new StringReader(text.Substring(text.IndexOf("json=", at) + 5));
            return (JObject)JToken.ReadFrom(new JsonTextReader(reader));
        }

        /// <summary>The ID of the element of a layout that has the given name or caption.</summary>
        public static long Id(JObject json, string nameOrCaption) => (long)json.SelectTokens("$..Elements[*]")
            .First(e => (string)e["Name"] == nameOrCaption || e["Properties"].Any(p => (string)p["Name"] == "Caption" && (string)p["Value"] == nameOrCaption))["Identificator"];

        /// <summary>Fetches gui/main (artifact 1) and its layout.</summary>
        public JObject MainScreen()
        {
            Assert.Equal("reply artifact 1 gui/main param=\n", Send("get gui main").Replace("\r", ""));
            return Json(Send("call 1 initGUI"), "event 1 4 json=");
        }

        public static long Button(JObject layout, string name) => (long)JObject.Parse((string)layout.SelectToken($"$..Properties[?(@.Name=='{name}')].Value"))["id"];

        public void Dispose()
        {
            gui.StandardInput.Close();
            gui.WaitForExit(5000);
            ark.WaitForExit(5000);
            gui.Kill();
            ark.Kill();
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
            Assert.Equal(new[] { "Swept Span" }, layout.SelectTokens("$..Elements[?(@.Name=='lcswMenu')].Properties[?(@.Name=='BoxListCaptions')].Value[*]").Select(t => (string)t));
            Assert.Equal(new[] { "Center Frequency", "Span", "RBW", "VBW" }, layout.SelectTokens("$..Elements[?(@.Type==33543)].Properties[?(@.Name=='Caption')].Value").Select(t => (string)t));
            Assert.Equal("1", (string)layout.SelectToken("$..Elements[?(@.Type==33543)].Properties[?(@.Name=='LineEditText')].Value"));
        }

        [Fact]
        public void UserInputSetsTheSettingAndFullTogglesTheSidebar()
        {
            using var s = new Session();
            var layout = s.MainScreen();
            Thread.Sleep(GuiRequested);
            var span = Session.Id(layout, "Span");
            Assert.Contains($"event 1 1 ({span},33543) = 28:2500;", s.Send($"call 1 UserInput {span} \"2.5 GHz\""));
            var menu = (long)layout.SelectToken("$..Elements[?(@.Name=='lcswMenu')].Identificator");
            Assert.Contains($"event 1 1 ({menu},11) = 24:False; (", s.Send("call 1 UserInput 0 FULL"));
            Assert.Contains($"event 1 1 ({menu},11) = 24:True; (", s.Send("call 1 UserInput 0 NORM"));
        }

        [Fact]
        public void ConfigurationChooserSwitchesTheConfigurationOrCancels()
        {
            using var s = new Session();
            var config = Session.Button(s.MainScreen(), "configBtnId");
            var chooser = Session.Json(s.Send($"call 1 UserInput {config} \"\""), "event 1 2 win=250 json=");
            Assert.Equal(new[] { "Swept Span", "Zero Span" }, chooser.SelectTokens("$..Properties[?(@.Name=='BoxListCaptions')].Value[*]").Select(t => (string)t));
            s.Send($"call 1 UserInput {Session.Id(chooser, "comboBoxConfig")} \"Zero Span\"");
            var ok = s.Send($"call 1 UserInput {Session.Id(chooser, "buttonAccept")} \"\"");
            Assert.Contains("event 1 3 win=250", ok);
            var layout = Session.Json(ok, "event 1 4 json=");
            Assert.Equal("Zero Span", (string)layout.SelectToken("$..Elements[?(@.Name=='lcswMenu')].Properties[?(@.Name=='BoxListCaptions')].Value[0]"));
            Assert.Equal(3, layout.SelectTokens("$..Elements[?(@.Type==33543)]").Count());

            s.Send($"call 1 UserInput {Session.Button(layout, "configBtnId")} \"\"");
            Assert.Contains("event 1 3 win=250", s.Send($"call 1 UserInput {Session.Id(chooser, "buttonCancel")} \"\""));
        }

        [Fact]
        public void OperatorMessagePopsUpLandsInTheFooterAndTheHistoryOpensAndCloses()
        {
            using var s = new Session();
            s.MainScreen();
            Assert.Equal("reply artifact 2 main/message_service param=\n", s.Send("get main message_service").Replace("\r", ""));
            Thread.Sleep(GuiRequested);
            var popup = Session.Json(s.Send("call 2 OpenFormMessages \"Input overload\" 2 60000"), "event 1 2 win=251 json=");
            Assert.Equal("Input overload", (string)popup.SelectToken("$..Properties[?(@.Name=='Caption')].Value"));
            var footer = s.Send("call 2 ReleaseMessage");
            var cell = footer.Split("60:setNewValue(")[1].Split(',')[0];
            Assert.Contains($"60:setNewValue({cell}, \"Input overload\");", footer);

            var history = Session.Json(s.Send($"call 1 UserInput {cell} \"\""), "event 1 2 win=251 json=");
            Assert.Contains("Input overload", history.SelectTokens("$..Elements[?(@.Name=='configLabel')].Properties[0].Value").Select(t => (string)t));
            s.Send($"call 1 UserInput {Session.Id(history, "buttonConfig")} \"\"");
            Assert.Contains("event 1 3 win=251", s.Read("event 1 3"));
        }

        [Fact]
        public void FrontPanelArrowAndWheelRaiseTheirEventWithPadAndProperty()
        {
            // The IPCManager keeps front-panel events from the GUI; the managers in-process get them.
            var manager = new DALVIRA.SoftwareManager.PhaseManager.PhaseManager();
            var panel = (FrontPanel)manager.RequestArtifact("front_panel", "direction", "");
            var layout = JObject.Parse(((GUIBuilder)manager.RequestArtifact("gui", "main", "")).Content);
            var tabs = layout.SelectTokens("$..Elements[?(@.Name=='scrollArea')].Identificator").Select(t => (ushort)t).ToList();
            FrontPanelEventArgs raised = null;
            panel.OnArtifactEvent += (sender, args) => raised = (FrontPanelEventArgs)args;

            panel.PressArrow(2, tabs[1], (ushort)Session.Id(layout, "RBW"), 1, false);
            Assert.Equal(("Swept Span", "BW", "SweptSpan.RBW", true, (byte)2), (raised.Menu, raised.Pad, raised.LastProperty.ID, raised.IsArrow, raised.ArrowNum));
            panel.Wheel(3, true, tabs[0], 0);
            Assert.Equal(("Frequency", null, false, (short)3), (raised.Pad, raised.LastProperty, raised.IsArrow, raised.Clicks));
            raised = null;
            panel.Wheel(1, true, 0, 0);
            Assert.Null(raised);
        }

        [Fact]
        public void SystemMenuBuildsOpensAndSetsTheSound()
        {
            using var s = new Session();
            var system = Session.Button(s.MainScreen(), "systemmenuBtnId");
            Assert.Equal("reply artifact 2 gui/system param=\n", s.Send("get gui system").Replace("\r", ""));
            var open = s.Send($"call 1 UserInput {system} \"\"");
            var page = Session.Json(open, "event 2 8 win=");
            Assert.Contains("event 2 9 win=", open);
            var sound = Session.Id(page, "On/OffContentSwitch");
            Assert.Equal("True", (string)page.SelectToken("$..Properties[?(@.Name=='PressedCheckedSelected')].Value"));
            page = Session.Json(s.Send($"call 2 UserInput {sound} Off"), "event 2 8 win=");
            Assert.Equal("False", (string)page.SelectToken("$..Properties[?(@.Name=='PressedCheckedSelected')].Value"));
        }
    }
}
