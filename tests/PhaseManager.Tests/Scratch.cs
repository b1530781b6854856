using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.PhaseManager;
using Xunit;
using Xunit.Abstractions;

public class Scratch
{
    readonly ITestOutputHelper o;
    public Scratch(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Explore()
    {
        var m = new PhaseManager();
        var gui = (GUIBuilder)m.RequestArtifact("gui", "main", "");
        var sys = (SystemMenuBuilder)m.RequestArtifact("gui", "system", "");
        var fp = (FrontPanel)m.RequestArtifact("front_panel", "direction", "");
        var msg = m.RequestArtifact("main", "message_service", "");
        void H(object s, EventArgs e)
        {
            dynamic a = e;
            string line = $"{s.GetType().Name} {e.GetType().Name} type={a.eventType}";
            if (e is GUIBuilder.JSONEventArgs j) line += $" win={j.winID} json={j.json.Length}";
            if (e is GUIBuilder.GUIEventArgs g) line += " data=" + string.Join(";", g.eventData.Select(kv => kv.Key + ":" + string.Join(",", kv.Value.Select(v => string.Join("|", v)))));
            if (e is SystemMenuBuilder.JSONEventArgs sj) line += $" win={sj.winID} json={sj.json}";
            o.WriteLine(line);
        }
        gui.OnArtifactEvent += H; sys.OnArtifactEvent += H; fp.OnArtifactEvent += (s, e) => { var f = (FrontPanelEventArgs)e; o.WriteLine($"FP {f.Menu} {f.Pad} {f.LastProperty?.ID} {f.Clicks}"); };
        msg.OnArtifactEvent += H;
        gui.initGUI();
        o.WriteLine(gui.Content.Substring(0, 600));
        Thread.Sleep(5500);
        var json = Newtonsoft.Json.Linq.JObject.Parse(gui.Content);
        var ids = json.SelectTokens("$..Elements[?(@.Name=='SomeName_" + 0x8307 + "')].Identificator").Select(t => (int)t).ToList();
        o.WriteLine("ids " + string.Join(",", ids));
        gui.UserInput(ids[0], "2 GHz");
        var tabs = json.SelectTokens("$..Elements[?(@.Name=='scrollArea')].Identificator").Select(t => (int)t).ToList();
        fp.PressArrow(1, (ushort)tabs[0], (ushort)ids[0], 2, false);
        fp.Wheel(3, true, (ushort)tabs[1], 0);
        gui.UserInput(0, "FULL");
        gui.UserInput(0, "NORM");
        var bcfg = json.SelectToken("$..Properties[?(@.Name=='configBtnId')].Value").ToString();
        var bsys = json.SelectToken("$..Properties[?(@.Name=='systemmenuBtnId')].Value").ToString();
        o.WriteLine(bcfg + " " + bsys);
        int cfgId = (int)Newtonsoft.Json.Linq.JObject.Parse(bcfg)["id"], sysId = (int)Newtonsoft.Json.Linq.JObject.Parse(bsys)["id"];
        gui.UserInput(cfgId, "");
        gui.UserInput(cfgId, "");
        var comboId = (int)(long)typeof(PhaseManager).GetField("comboBoxConfigID", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(m);
        var okId = (int)(long)typeof(PhaseManager).GetField("buttonAcceptConfigID", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(m);
        gui.UserInput(comboId, "Zero Span");
        gui.UserInput(okId, "");
        o.WriteLine("after switch");
        var open = msg.GetType().GetMethod("OpenFormMessages"); var rel = msg.GetType().GetMethod("ReleaseMessage");
        open.Invoke(msg, new object[]{"Hello operator", DALVIRA.SoftwareManager.Abstractions.MessageType.Both, null});
        Thread.Sleep(300);
        rel.Invoke(msg, null);
        open.Invoke(msg, new object[]{null, DALVIRA.SoftwareManager.Abstractions.MessageType.async, null});
        Thread.Sleep(300);
        rel.Invoke(msg, null);
        gui.UserInput(sysId, "");
        var sw = sys.GetType();
        var swId = (int)Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.Exists("x")?"":"{}").Count;
    }
}
