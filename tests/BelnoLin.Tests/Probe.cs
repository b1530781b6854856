using System;
using System.IO;
using BelnoLin.SystemState;
using BelnoLin.TopLevelSetupScript;
using Xunit;
using Xunit.Abstractions;

public class Probe
{
    readonly ITestOutputHelper o;
    public Probe(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Run()
    {
        var state = new SystemState();
        state.SyncStates("BuildResources/system_state.json");
        state.LoadFreqPlan("BuildResources/freqplan.json");
        state.UpdateInternalValues();
        o.WriteLine($"CF {state.GUI_o.CF} RBW60 {state.RBW_60dB} inv(1e9) {state.CheckInversion(1e9)} inv(5e9) {state.CheckInversion(5e9)}");
        var pp = new PathProcessor { state = state };
        pp.Init();
        var ok = pp.Calculate();
        o.WriteLine($"valid {ok} path {pp.current_path_result}");
        var sw = pp.GetSweep();
        foreach (var s in sw.subSweeps)
        {
            o.WriteLine($"sub {s.SweepType} {s.Purpose} spans {s.SweepList.Count}");
            foreach (var sp in s.SweepList) o.WriteLine($"  span {sp.span_type} {sp.span_path} {sp.spanStartFreq}..{sp.spanStoptFreq} aps {sp.analogPoints.Count} {string.Join(",", sp.analogPoints.ConvertAll(a => a.point_type + ":" + a.digitalPointsCount))}");
        }
    }
}
