/*
 * Turns a system-state JSON into a hardware configuration image. It builds the state, then the
 * sweep plan, then the blocks and sweep configurators from at_profile.xml, then the block mapping,
 * and finally calls GetHWConfig, whose bytes are written to imagePath and returned. Only the state
 * path is a parameter; the plan, profile and mapping come from fixed BuildResources paths.
 */
using System.IO;
using System.Linq;
using System.Xml;
using BelnoLin.BlocksConfigurator;
using BelnoLin.SchedulerAbstract;
using BelnoLin.SystemState;
using BelnoLin.TopLevelSetupScript;
using DALVIRA.SoftwareManager.Abstractions;

// The README's example, as a caller of the library writes it.
public static class ReadmeExample
{
    public static byte[] WriteImage(string statePath, string imagePath)
    {
        var state = new SystemState();
        state.SyncStates(statePath);
        state.LoadFreqPlan("BuildResources/freqplan.json");
        state.UpdateInternalValues();

        var pathProcessor = new PathProcessor { state = state };
        pathProcessor.Init();
        // Throws before any configurator is built when the settings give no valid sweep.
        if (!pathProcessor.Calculate())
            throw new InvalidDataException("the settings have no valid sweep");
        var sweep = pathProcessor.GetSweep();

        var profile = new XmlDocument();
        profile.Load("BuildResources/at_profile.xml");
        var blocks = new BlocksConfigurator { at_profile = profile.DocumentElement };
        blocks.Init(state);
        var sweepConfigurator = new SweepConfigurator { blocksConfigurator = blocks };
        sweepConfigurator.Init();
        CommonMethods.HostRepresentative_Get_HW_Mapping(null, File.ReadAllText("BuildResources/block_mapping.json"));

        // Both gain arrays are all 1.0, sized to the largest analog-point count of any span.
        double[] gains = Enumerable.Repeat(1.0, sweep.GetFullSweeplist().Max(span => span.analogPoints.Count)).ToArray(); // one per analog point of a span
        byte[] image = CommonMethods.GetHWConfig(1, gains, gains, new BelnoLin.HostRepresentative.HostRepresentative(),
            state, sweep, SignalSourceEnum.ADC, blocks, sweepConfigurator, NLog.LogManager.GetLogger("example"), false);
        File.WriteAllBytes(imagePath, image);
        return image;
    }
}
