/*
 * Builds a whole sweep from a list of subsweeps and keeps the pixel geometry read back from the
 * block configurators. Init wires the span, analog and digital configurators into a chain and
 * subscribes the shared blocks configurator to their events, so blocksConfigurator must be
 * assigned first. CreateSweep waits for the created event, resets the sweep and sends a preamble
 * of host-event, event-mask and dummy-descriptor writes. It then handles each subsweep either as
 * an ordinary sweep, span by span, or as a frequency-counter point with a fixed sequence of analog
 * and digital writes. After the last subsweep it signals completed.
 */
using BelnoLin.BlocksConfigurator;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using NLog;
using System;
using SWMAbstractions;
using System.Collections.Generic;
using System.Threading;
using static BelnoLin.BlocksConfigurator.BlocksConfigurator;
using static BelnoLin.SchedulerDataTypes.DigitalPoint;
using static BelnoLin.SchedulerDataTypes.Span;

namespace BelnoLin.SchedulerAbstract
{
    /// <summary>
    /// Exposed as an artifact with fixed Type and ID strings; getInstance hands out one shared
    /// object, though the public constructor still allows others.
    /// </summary>
    public class SweepConfigurator: IArtifact
    {
        public SpanConfigurator _SpanConfigurator;
        private static SweepConfigurator instance;
        private NLog.Logger Log;
        static BlocksConfigurator.BlocksConfigurator _blocksConfigurator;

        /// <summary>
        /// tstSig is copied into the analog configurator at the start of each Sweep subsweep;
        /// DCRuntimeBypass is read by SpanConfigurator.DC_CorrConfig.
        /// </summary>
        public bool tstSig;
        public bool VBWRuntimeBypass;
        public bool DCRuntimeBypass;
        public bool FCRuntimeBypass;


        public SweepConfigurator()
        {
        }

        public event EventHandler OnArtifactEvent;
        public string Type
        {
            get { return "sw_scheduler"; }
        }
        public string ID
        {
            get { return "sweep_configurator"; }
        }
        public string Parameter
        {
            get { return ""; }
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static SweepConfigurator getInstance()
        {
            if (instance == null)
                instance = new SweepConfigurator();
            return instance;
        }

        public SchedulerDataTypes.SubSweep currentSweep;

        /// <summary>
        /// Cached copies of the segmentation, pixel-detector and window values, refreshed after
        /// each Sweep subsweep; with several Sweep subsweeps the last one's values remain.
        /// </summary>
        private ulong spanPixels;
        private ulong binsPerPixel;
        private double pixelStart;
        private double pixelStep;
        private uint shift;
        private double winCorr;

        public ulong SpanPixels { get { return spanPixels; } }
        public ulong BinsPerPixel { get { return binsPerPixel; } }
        public double PixelStart { get { return pixelStart; } }
        public double PixelStep { get { return pixelStep; } }
        public uint Shift { get { return shift; } }
        public double WinCorr { get { return winCorr; } }
        public BlocksConfigurator.BlocksConfigurator blocksConfigurator { get { return _blocksConfigurator; } set { _blocksConfigurator = value; } }

        /// <summary>
        /// blocksConfigurator must be set beforehand, since subscribing its handlers dereferences
        /// it; Log is assigned only at the end, and the frequency-counter branch of CreateSweep
        /// uses it.
        /// </summary>
        public void Init()
        {
            _SpanConfigurator = new SpanConfigurator(this);
            _SpanConfigurator._AnalogConfigurator = new AnalogConfigurator(this);
            _SpanConfigurator._AnalogConfigurator._DigitalConfigurator = new DigitalConfigurator(this);

            NewSubsweep += _blocksConfigurator.SpanConfigurator_NewSubsweep;

            _SpanConfigurator.NewSpan += _blocksConfigurator.SpanConfigurator_NewSpan;
            _SpanConfigurator._AnalogConfigurator.NewAnalogPoint += _blocksConfigurator.AnalogConfigurator_NewAnalogPoint;
            _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.NewDigitalPoint += _blocksConfigurator.DigitalConfigurator_NewDigitalPoint;

            Log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// created is an auto-reset gate, so each Set lets one CreateSweep call through. isTest is
        /// static and shared with SpanConfigurator; while it is set, the configurators skip waiting
        /// for configReady.
        /// </summary>
        public AutoResetEvent completed = new AutoResetEvent(false);
        public AutoResetEvent created = new AutoResetEvent(false);
        public static ManualResetEvent isTest = new ManualResetEvent(false);
        public void CreateSweep(List<SchedulerDataTypes.SubSweep> point_map)
        {
            // FFT and VBW bypass state from a previous sweep is cleared before waiting on created.
            _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.bypassed_fft = false;
            _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.bypassed_vbw = false;
            created.WaitOne();
            _blocksConfigurator.ResetSweep();
            // A fixed 10 ms pause follows ResetSweep before the first writes.
            Thread.Sleep(10);

            // Preamble order: the host event and the event mask are committed together by one
            // SingleConfig, then the dummy descriptor by a second one.
            List<Action> singleConfigActions = new List<Action>();
            singleConfigActions.Add(() => HOSTEventConfig());
            singleConfigActions.Add(() => _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.EventMaskWaitingConfig());
            singleConfigActions.Add(() => CommonMethods.SingleConfig());
            singleConfigActions.Add(() => _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.DummyDescConfig());
            singleConfigActions.Add(() => CommonMethods.SingleConfig());

            //package of singleConfig before subsweeps start
            foreach (var action in singleConfigActions)
            {
                action();
            }
            // Running span index across all subsweeps; for example, a Sweep subsweep with three
            // spans numbers them 0, 1 and 2, and a following frequency-counter subsweep takes 3.
            uint span_num = 0;
            for(int i = 0; i < point_map.Count; i++)
            {
                // NewSubsweep fires before currentSweep is updated, so handlers still see the
                // previous subsweep there.
                OnNewSubsweep();
                currentSweep = point_map[i];
                if(point_map[i].Purpose == SpanPurposeEnum.Sweep)
                {
                    _SpanConfigurator._AnalogConfigurator.tstSig = tstSig;
                    for (int j = 0; j < point_map[i].SweepList.Count; j++)
                    {
                        AnalogPointBlocks._AT_CONF.at_data.span_num.value = span_num;
                        span_num += 1;
                        _SpanConfigurator.ConfigureSpan(point_map[i].SweepList[j]);
                    }
                    spanPixels = BlocksConfigurator.BlocksConfigurator._SEGM_Configurator.M_coeff;
                    // binsPerPixel is D_coeff + 1; for example, D_coeff = 3 gives 4.
                    binsPerPixel = BlocksConfigurator.BlocksConfigurator._SEGM_Configurator.D_coeff + 1;
                    pixelStart = BlocksConfigurator.BlocksConfigurator._SEGM_Configurator.pixelStart;
                    pixelStep = BlocksConfigurator.BlocksConfigurator._SEGM_Configurator.pixelStep;
                    shift = BlocksConfigurator.BlocksConfigurator._PixDet_Configurator.Shift;
                    winCorr = BlocksConfigurator.BlocksConfigurator._GH_Configurator.norm_coeff;

                }
                else if(point_map[i].Purpose == SpanPurposeEnum.FreqCounterPoints)
                {
                    Log.Warn("Using FreqCouner!");
                    CommonMethods.Logger.Log($"======= Конфиг для подсчета частоты ======={Environment.NewLine}{Environment.NewLine}");
                    // Each notification is raised before its matching writes: first for the
                    // frequency counter, then for the analog blocks, then for the digital ones.
                    _SpanConfigurator.OnNewSpan(new HashSet<ICalculatableBlock>() { BlocksConfigurator.BlocksConfigurator._FreqCounter_Configurator });
                    // This first write configures the counter with start left at 0; the start
                    // pulse comes only after the digital blocks, event mask and dummy descriptor
                    // are committed.
                    _SpanConfigurator.FreqCounterCorrConfig(true);
                    // Only the first span of the subsweep is used, so SweepList must not be empty.
                    _SpanConfigurator._AnalogConfigurator.current_span = point_map[i].SweepList[0];
                    _SpanConfigurator._AnalogConfigurator.OnNewAnalogPoint(new HashSet<ICalculatableBlock>() { BlocksConfigurator.BlocksConfigurator._INPUT_SWITCH_Configurator,
                        BlocksConfigurator.BlocksConfigurator._FiltCorr_Configurator, BlocksConfigurator.BlocksConfigurator._AnalogNCO_Configurator});
                    

                    // Analog block index 0 with the running span number; the counter advances for
                    // this point too.
                    _SpanConfigurator._AnalogConfigurator.AnalogBlockConfig(0, span_num);
                    span_num += 1;
                    _SpanConfigurator._AnalogConfigurator.InputSwitchConfig();
                    _SpanConfigurator._AnalogConfigurator.FiltCorrConfig(false);
                    _SpanConfigurator._AnalogConfigurator.AnalogNCOConfig(false);


                    _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.OnNewDigitalPoint(DigitalPointType.FreqCounterPoint, 
                        new HashSet<ICalculatableBlock> { BlocksConfigurator.BlocksConfigurator._NCO_DIGITAL_Configurator, BlocksConfigurator.BlocksConfigurator._VBW_Configurator });
                    _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.DigitalNCOConfig();
                    CommonMethods.SingleConfig();
                    _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.EventMaskWaitingConfig();
                    CommonMethods.SingleConfig();
                    _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.DummyDescConfig();
                    CommonMethods.SingleConfig();
                    // Pulses the counter start without resending its configuration, then commits a
                    // time-delay write with the final SingleConfig.
                    _SpanConfigurator.FreqCounterCorrConfig(false, true);
                    _SpanConfigurator._AnalogConfigurator._DigitalConfigurator.TimeDelayConfig(true, false, false);
                    CommonMethods.SingleConfig();
                }
            }
            completed.Set();
        }

        private void HOSTEventConfig()
        {
            // Sends the host-event block through the L1 path, then clears the Host bit in the
            // shared event mask frame.
            CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._HOST_EVENT, false);
            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.Host_bit.value = 0;
            
        }

        public event EventHandler<HashSet<BlocksConfigurator.BlocksConfigurator.ICalculatableBlock>> NewSweep;
        public void OnNewSweep(HashSet<BlocksConfigurator.BlocksConfigurator.ICalculatableBlock> blocks)
        {
            NewSweep?.Invoke(this, blocks);
        }
        public event EventHandler NewSubsweep;
        /// <summary>
        /// Raises NewSubsweep with null as the event arguments.
        /// </summary>
        public void OnNewSubsweep()
        {
            NewSubsweep?.Invoke(this, null);
        }

    }
}
