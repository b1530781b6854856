/*
 * Runs the BelnoLin library directly, without Ark. The tests load a system state and a frequency
 * plan from BuildResources, plan sweeps with PathProcessor, check the window tables and the
 * hardware block mapping, and check the configuration image written by ReadmeExample against
 * PredictConfigSize and DDR_Configurator. Files are opened by relative paths, so the working
 * directory has to hold BuildResources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelnoLin.BlocksConfigurator;
using BelnoLin.SchedulerAbstract;
using BelnoLin.SchedulerDataTypes;
using BelnoLin.SystemState;
using BelnoLin.TopLevelSetupScript;
using DALVIRA.SoftwareManager.Abstractions;
using Xunit;

// One class: the library keeps its blocks and DDR image in statics, so the jobs run one at a time.
public class BelnoLinTests
{
    /// <summary>
    /// These are the same three steps, in the same order, as in ReadmeExample.WriteImage, so both
    /// start from the same state built from the same files.
    /// </summary>
    static SystemState State()
    {
        var state = new SystemState();
        state.SyncStates("BuildResources/system_state.json");
        state.LoadFreqPlan("BuildResources/freqplan.json");
        state.UpdateInternalValues();
        return state;
    }

    [Fact]
    public void StateSyncsFromJsonAndAnswersInversionPerBand()
    {
        var state = State();
        Assert.Equal(1e9, state.GUI_o.CF);
        Assert.Equal(1024u, state.GUI_o.NFFT);
        Assert.Equal(200e6, state.ADC16_o.FS);
        Assert.Equal(5, state.freqplanlist.Count);
        Assert.True(state.CheckInversion(0));        // DC band
        Assert.False(state.CheckInversion(1e9));     // LO1 above the input
        Assert.True(state.CheckInversion(5e9));
        Assert.False(state.CheckInversion(20e9));
        // 45 GHz has no band in the plan and throws; Assert.Throws requires the exact type
        // Exception, not a subclass.
        Assert.Throws<Exception>(() => state.CheckInversion(45e9));
    }

    [Fact]
    public void PathProcessorPlansSweptAndZeroSpansAndRejectsImpossibleOnes()
    {
        var state = State();
        // Init runs before any Calculate. The same processor is recalculated below after GUI_o
        // changes and picks up the new settings.
        var pp = new PathProcessor { state = state };
        pp.Init();
        var times = new List<double>();
        pp.SweepTimeChanged += (_, st) => times.Add(st);

        Assert.True(pp.Calculate());
        Assert.Equal(SPAN_setup_enum.ADC16, pp.current_path_result);
        // Single shows that the first calculation raised SweepTimeChanged exactly once.
        Assert.True(times.Single() > 0);
        var fft = pp.GetSweep().subSweeps.Single();
        Assert.Equal(SweepTypeEnum.FFT, fft.SweepType);
        Assert.Equal(SpanPurposeEnum.RegularSweep, fft.Purpose);
        var span = fft.SweepList.Single();
        Assert.Equal((Span.SpanType.Single, SpanPath.ADC16), (span.span_type, span.span_path));
        // The one ADC16 span has exactly two analog points, First and Last.
        Assert.Equal(new[] { AnalogPoint.AnalogPointType.First, AnalogPoint.AnalogPointType.Last }, span.analogPoints.Select(a => a.point_type));
        Assert.All(span.analogPoints, a => Assert.True(a.digitalPointsCount > 0));

        state.GUI_o.SpanMode = SpanModeEnum.ZeroSpan;
        Assert.True(pp.Calculate());
        var zero = pp.GetSweep().subSweeps.Single();
        Assert.Equal(SweepTypeEnum.ZeroSpan, zero.SweepType);
        Assert.Equal(AnalogPoint.AnalogPointType.Single, zero.SweepList.Single().analogPoints.Single().point_type);

        state.GUI_o.SpanMode = SpanModeEnum.SweptSpan;
        state.GUI_o.SpanUpperBound = 45e9; // beyond RFmax
        // An upper bound past the plan fails the calculation and leaves calculationValid false.
        Assert.False(pp.Calculate());
        Assert.False(pp.calculationValid);
    }

    [Fact]
    public void WindowsAreNormalisedAndSymmetric()
    {
        // M and r are statics, so every other user sees these values; M is set back to 1024 at the
        // end.
        WindowCalculator.M = 64;
        WindowCalculator.r = 1;
        foreach (var w in new[] { WindowCalculator.GetRectWindow(), WindowCalculator.GetGaussWindow(3), WindowCalculator.GetHannWindow(),
            WindowCalculator.GetHammingWindow(), WindowCalculator.GetWelchWindow(), WindowCalculator.GetBartlettWindow(), WindowCalculator.GetHFT169DWindow() })
        {
            // Each window's largest magnitude is 1, to 12 decimal places.
            Assert.Equal(1, w.Max(Math.Abs), 12);
            // w[i] pairs with w[64 − i] for i from 1 to 63, so index 32 pairs with itself and w[0]
            // is left unpaired.
            for (int i = 1; i < 64; i++)
                Assert.Equal(Math.Abs(w[i]), Math.Abs(w[64 - i]), 12);
        }
        WindowCalculator.M = 1024;
    }

    [Fact]
    public void BlockMappingSetsDestinationsAndMaskBits()
    {
        // Fills the static block objects' DEST fields and mask bit positions from the mapping
        // file; the first argument is null.
        CommonMethods.HostRepresentative_Get_HW_Mapping(null, File.ReadAllText("BuildResources/block_mapping.json"));
        Assert.Equal(1, AnalogPointBlocks._INPUT_SWITCH.DEST);
        Assert.Equal(11, DigitalPointBlocks._VBW.DEST);
        Assert.Equal(23, SpanBlocks._FreqCounter.DEST);

        var mask = SchedulerBlocks._EventMaskWaitingAXIS;
        mask.ClearMask();
        mask.axis_data_frame.VBW_bit.value = 0;   // bit 10 in the mapping
        mask.axis_data_frame.Host_bit.value = 0;  // bit 15
        // ClearMask leaves all 18 bits set; clearing bits 10 and 15 gives 0x3FFFF − 0x400 − 0x8000
        // = 0x37BFF.
        Assert.Equal(0x3FFFF & ~(1 << 10) & ~(1 << 15), (int)mask.axis_data_frame.GetValue());
        // Restores the shared static mask for later users.
        mask.ClearMask();

        var delay = SchedulerBlocks._TimeDelayAXIS.axis_data_frame;
        delay.vbw_bit.value = 1; delay.fftcut_bit.value = 0; delay.pixdet_bit.value = 1; // bits 0, 1, 2
        // Only the low 32 bits are compared; the values 1, 0, 1 in bits 0, 1 and 2 give 0b101.
        Assert.Equal(0b101UL, delay.GetValue() & 0xFFFFFFFF);
    }

    [Fact]
    public void ReadmeExampleWritesTheHwConfigImageWithHeaderAndPredictedRegions()
    {
        var image = ReadmeExample.WriteImage("BuildResources/system_state.json", "image.bin");

        // The same sweep is computed again here, so the region sizes are predicted without using
        // the image.
        var state = State();
        var pp = new PathProcessor { state = state };
        pp.Init();
        pp.Calculate();
        var sweep = pp.GetSweep();
        var (descBytes, analogBytes, digitalBytes) = AssistantStuff.PredictConfigSize(sweep.GetFullSweeplist(), state.GUI_o.NFFT, sweep.subSweeps[0].SweepType, false);
        var layout = new BelnoLin.HostRepresentative.HostRepresentative().DDR_Configurator(descBytes, analogBytes, digitalBytes);

        var descriptors = DDR_Emulator._AXI_DMA_Descriptors;
        // The first analog point's first digital point sends the window: NFFT 4-byte coefficients.
        Assert.True(DDR_Emulator._Digital_Point_Data.Count > 4 * 1024);
        Assert.True((ulong)descriptors.Count <= descBytes && (ulong)DDR_Emulator._Analog_Point_Data.Count <= analogBytes
            && (ulong)DDR_Emulator._Digital_Point_Data.Count <= digitalBytes);
        // The image length is a 64-byte header plus layout[1] plus layout[3] plus the digital
        // point bytes.
        Assert.Equal((int)(64 + layout[1] + layout[3]) + DDR_Emulator._Digital_Point_Data.Count, image.Length);

        // Header: bytes 0 to 7 are zero, bytes 8 to 15 hold the first descriptor's address and
        // bytes 16 to 23 the last one's.
        ulong first = BitConverter.ToUInt64(image, 8), last = BitConverter.ToUInt64(image, 16);
        Assert.Equal(0UL, BitConverter.ToUInt64(image, 0));
        Assert.Equal(DDR_Emulator.BASE_ADDRESS + layout[0], first);
        // The last descriptor starts one descriptor length before the end of the descriptor bytes.
        Assert.Equal(first + (ulong)descriptors.Count - SchedulerBlocks._AXI_DMA.length, last);
        // The first descriptor points to the next one and to the start of the analog region.
        Assert.Equal(first + 64, BitConverter.ToUInt64(image, 64));
        Assert.Equal(DDR_Emulator.BASE_ADDRESS + layout[2], BitConverter.ToUInt64(image, 72));
        Assert.Equal(image, File.ReadAllBytes("image.bin"));
    }
}
