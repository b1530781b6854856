/*
 * Turns one point of a sweep into an ordered series of register-frame writes for the scheduler's
 * digital blocks: NCO, window, FFT, ABS, VBW, FFT cut, segmentation, pixel detector, time path and
 * the demodulator blocks. Each PointConfig variant chooses a step sequence from the digital point
 * type, analog point type and span type. It queues the steps as actions, collects the
 * configurators those steps read, raises NewDigitalPoint with that set and then runs the queue in
 * order. The per-block methods copy values from a static configurator into a static frame object,
 * first waiting on the configurator's configReady unless isTest is signalled. They then pass the
 * frame to ConvertToSchedulerL2 and zero that block's bit in the shared EventMaskWaitingAXIS
 * frame, which EventMaskWaitingConfig sends later. Because every frame and configurator is shared
 * and static, the order of steps within a sequence decides what each sent frame contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelnoLin.SchedulerDataTypes;

using static BelnoLin.SchedulerAbstract.CommonMethods;
using static BelnoLin.BlocksConfigurator.BlocksConfigurator;
using static BelnoLin.SchedulerAbstract.SweepConfigurator;

namespace BelnoLin.SchedulerAbstract
{
    /// <summary>
    /// The only instance state is the sweep configurator reference and two bypass latches. The
    /// frames and configurators it writes are reached statically, through the static usings and the
    /// DigitalPointBlocks, DemodulatorBlocks and SchedulerBlocks classes, so two instances of this
    /// class write to the same frames.
    /// </summary>
    public class DigitalConfigurator
    {
        /// <summary>
        /// Carries the digital point type and the set of configurators that the queued steps will
        /// read. The set is complete when the event is raised, because PointConfig adds nothing to
        /// it afterwards. Handlers run synchronously on the calling thread, before any queued step
        /// runs.
        /// </summary>
        public event EventHandler<(DigitalPoint.DigitalPointType type, HashSet<ICalculatableBlock> block)> NewDigitalPoint; //цифровая точка готова
        /// <summary>
        /// This method is public, so code outside the class can raise the event as well. With no
        /// subscribers, the null-conditional invoke does nothing.
        /// </summary>
        public void OnNewDigitalPoint(DigitalPoint.DigitalPointType type, HashSet<ICalculatableBlock> block)
        {
            NewDigitalPoint?.Invoke(this, (type, block));
        }

        /// <summary>
        /// Read when each step runs, for VBWRuntimeBypass in PointConfig, VBWConfig and
        /// TimeDelayConfig, and for currentSweep.SweepType in VBWConfig. A change made to it
        /// between calls therefore takes effect on the next call.
        /// </summary>
        private SweepConfigurator sweepConfigurator;

        /// <summary>
        /// The reference is stored without a check. A null value surfaces only later, as a
        /// NullReferenceException at the first member access: in the DUMMY branch of PointConfig,
        /// in VBWConfig or in TimeDelayConfig.
        /// </summary>
        public DigitalConfigurator(SweepConfigurator sweepConfigurator)
        {
            this.sweepConfigurator = sweepConfigurator;
        }

        /// <summary>
        /// The digital point type chooses between the DUMMY sequence, the
        /// FORMULA_ONLY/SEGMENT_FORMULA sequence and the FFT_ONLY sequence, and the analog point
        /// type and span type choose variants of those. Steps are queued as lambdas rather than run
        /// at once, so the full configurator set can be announced through NewDigitalPoint before
        /// the first step waits on any configReady. A combination that matches no branch leaves
        /// both the queue and the set empty. The event is still raised in that case, and no frame
        /// is written. total_points is used only by the DUMMY sequence.
        /// </summary>
        public void PointConfig(DigitalPoint.DigitalPointType digitalPointType, AnalogPoint current_analogPoint, Span current_span, ulong total_points = 0)
        {
            Span.SpanType span_type = current_span.span_type;
            AnalogPoint.AnalogPointType analog_point_type = current_analogPoint.point_type;
            // This is a set, so a configurator added by more than one step is reported only once.
            HashSet<ICalculatableBlock> blocks = new HashSet<ICalculatableBlock>();

            List<Action> actions = new List<Action>();

            // DUMMY is tested first, so for a DUMMY point the analog point type and span type are
            // never consulted.
            if (digitalPointType == DigitalPoint.DigitalPointType.DUMMY)
            {
                // Counts the steps queued before RepetitiveConfig. Each Add in the DUMMY branch is
                // followed by one increment, seven in total.
                byte dummyCounter = 0;

                // When VBWRuntimeBypass is set at the moment the queue is built, the DUMMY
                // sequence is empty: nothing is queued, the event is raised with an empty set and
                // no frame is written. The flag is read here while building, and VBWConfig reads
                // it again when its step runs.
                if (!sweepConfigurator.VBWRuntimeBypass)
                {
                    // The DUMMY sequence adds nothing to the block set and queues no SingleConfig
                    // between steps. Its steps are grouped and followed by a single
                    // RepetitiveConfig. FFTConfig(false, true) is the reset form; the full FFT
                    // frame follows in the next step.
                    actions.Add(() => FFTConfig(false, true));
                    dummyCounter++;
                    actions.Add(() => FFTConfig(false, false));
                    dummyCounter++;
                    actions.Add(() => EventMaskWaitingConfig());
                    dummyCounter++;
                    actions.Add(() => DummyDescConfig());
                    dummyCounter++;
                    // With conf false, VBWConfig reads no configurator and only strobes start from
                    // the frame as it is held. If VBWRuntimeBypass is set when this step runs, the
                    // call becomes the one-time bypass write instead.
                    actions.Add(() => VBWConfig(false, true));
                    dummyCounter++;
                    // The delay waits only on VBW. TimeDelayConfig clears vbw_bit unless VBW is in
                    // runtime bypass, leaves fftcut_bit and pixdet_bit at 1, and writes 5 to the
                    // counter.
                    actions.Add(() => TimeDelayConfig(true, false, false, delay: 5));
                    dummyCounter++;
                    actions.Add(() => DummyDescConfig());
                    dummyCounter++;
                    // The lambda captures the variable, and it is read when this action runs. No
                    // increment follows this line, so RepetitiveConfig receives 7 together with
                    // total_points.
                    actions.Add(() => RepetitiveConfig(dummyCounter, total_points));
                }
            }
            else if ((analog_point_type == AnalogPoint.AnalogPointType.ANALOG_FORMULA)//если не вдпф анализ
                || (analog_point_type == AnalogPoint.AnalogPointType.ANALOG_SEGMENT))
            {
                // For formula and segment points, most steps come as a pair: a block method, then
                // SingleConfig. A configurator is added to the set only for steps whose method
                // reads it. Steps that only reset, bypass or strobe start, or that send the mask
                // or the dummy descriptor, add nothing to the set.
                if ((digitalPointType == DigitalPoint.DigitalPointType.FORMULA_ONLY) ||
                    (digitalPointType == DigitalPoint.DigitalPointType.SEGMENT_FORMULA))
                {                    
                    actions.Add(() => DigitalNCOConfig());
                    blocks.Add(_NCO_DIGITAL_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => WinConfig());
                    blocks.Add(_WIN_Configurator);
                    actions.Add(() => SingleConfig());

                    // The FFT is first reset: reset and stop are set, the conf byte is sent, and
                    // both flags are cleared. It is then fully configured. The FFT configurator is
                    // added to the set for the second step, which is the one that reads it.
                    actions.Add(() => FFTConfig(false, true));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => FFTConfig(false, false));
                    blocks.Add(_FFT_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => ABSConfig());
                    blocks.Add(_ABS_Configurator);
                    actions.Add(() => SingleConfig());

                    // Loads the VBW configurator values. In a OneSweep sweep, start is set to 1 in
                    // the same full frame; for every other sweep type, start is written as 0.
                    actions.Add(() => VBWConfig(true, true));
                    blocks.Add(_VBW_Configurator);
                    actions.Add(() => SingleConfig());

                    // Spans other than ZERO_SPAN and DEMOD, IQ for example, get the segmentation
                    // and pixel detector stage: their configure steps come before the mask and the
                    // pixel detector start comes after it. ZERO_SPAN and DEMOD skip that stage.
                    // For them, an FFT cut configure step and an FFT cut start step bracket the
                    // mask instead.
                    if ((span_type != Span.SpanType.ZERO_SPAN) && (span_type != Span.SpanType.DEMOD))
                    {
                        // FFTCutConfig(true, true) loads the FFT cut coefficients and sets start
                        // to 1 in the same full frame. No separate start step is needed on this
                        // path.
                        actions.Add(() => FFTCutConfig(true, true));
                        blocks.Add(_FFTCut_Configurator);
                        actions.Add(() => SingleConfig());

                        actions.Add(() => SegmConfig(true, false));
                        blocks.Add(_SEGM_Configurator);
                        actions.Add(() => SingleConfig());

                        actions.Add(() => PixDetConfig(true, false));
                        blocks.Add(_PixDet_Configurator);
                        actions.Add(() => SingleConfig());

                        // TimePathConfig(false, true) is the bypass form. Bypass is set to 1 for a
                        // single conf byte write and then cleared. The time path configurator is
                        // not read, is not added to the set, and TP_bit is left as it is.
                        actions.Add(() => TimePathConfig(false, true));
                        actions.Add(() => SingleConfig());

                        // The mask is sent after all the configure steps above, so the frame it
                        // sends carries the bits those steps set to 0. The pixel detector start
                        // strobe is sent only after the mask and the dummy descriptor.
                        actions.Add(() => EventMaskWaitingConfig());
                        actions.Add(() => SingleConfig());

                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());

                        actions.Add(() => PixDetConfig(false, true));
                        actions.Add(() => SingleConfig());
                    }
                    else
                    {
                        // FFTCutConfig(true, false) loads the coefficients with start at 0. The
                        // later FFTCutConfig(false, true) sends only a start strobe from the frame
                        // already loaded.
                        actions.Add(() => FFTCutConfig(true, false));
                        blocks.Add(_FFTCut_Configurator);
                        actions.Add(() => SingleConfig());

                        actions.Add(() => EventMaskWaitingConfig());
                        actions.Add(() => SingleConfig());

                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());

                        actions.Add(() => FFTCutConfig(false, true));
                        actions.Add(() => SingleConfig());
                    }

                    // A FORMULA_ONLY point always ends with a delay that waits on VBW. A
                    // SEGMENT_FORMULA point ends with exactly one of two delays, chosen below from
                    // the analog point type and the span type.
                    if (digitalPointType != DigitalPoint.DigitalPointType.SEGMENT_FORMULA)
                    {
                        actions.Add(() => TimeDelayConfig(true, false, false, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }
                    else
                    {
                        // Inside this branch the analog type is either FORMULA or SEGMENT, so this
                        // test selects ANALOG_SEGMENT. Example: ANALOG_SEGMENT with ZERO_SPAN or
                        // IQ queues the delay that waits on the pixel detector.
                        if (analog_point_type != AnalogPoint.AnalogPointType.ANALOG_FORMULA)
                        {
                            if ((span_type == Span.SpanType.ZERO_SPAN) || (span_type == Span.SpanType.IQ))
                            {
                                actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
                                actions.Add(() => SingleConfig());
                                actions.Add(() => DummyDescConfig());
                                actions.Add(() => SingleConfig());
                            }
                        }
                        // This condition is the exact complement of the pair of tests above, so
                        // exactly one delay is queued. ANALOG_FORMULA with IQ, or ANALOG_SEGMENT
                        // with NORMAL_SPAN, queues the delay that waits on the FFT cut.
                        if ((analog_point_type != AnalogPoint.AnalogPointType.ANALOG_SEGMENT) ||
                            ((span_type != Span.SpanType.ZERO_SPAN) && (span_type != Span.SpanType.IQ)))
                        {
                            actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                            actions.Add(() => SingleConfig());
                            actions.Add(() => DummyDescConfig());
                            actions.Add(() => SingleConfig());
                        }
                    }
                }
                else
                    if (digitalPointType == DigitalPoint.DigitalPointType.FFT_ONLY)
                {
                    actions.Add(() => FFTConfig(false, true));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => FFTConfig(false, false));
                    actions.Add(() => SingleConfig());

                    actions.Add(() => EventMaskWaitingConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => VBWConfig(false, true));
                    actions.Add(() => SingleConfig());

                    // For ANALOG_SEGMENT with ZERO_SPAN or IQ, the delay waits on the pixel
                    // detector. The next test, its complement, covers every other case with a
                    // delay on the FFT cut.
                    if (analog_point_type != AnalogPoint.AnalogPointType.ANALOG_FORMULA)
                    {
                        if ((span_type == Span.SpanType.ZERO_SPAN) || (span_type == Span.SpanType.IQ))
                        {
                            actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
                            actions.Add(() => SingleConfig());
                            actions.Add(() => DummyDescConfig());
                            actions.Add(() => SingleConfig());
                        }
                    }
                    if ((analog_point_type != AnalogPoint.AnalogPointType.ANALOG_SEGMENT) ||
                        ((span_type != Span.SpanType.ZERO_SPAN) && (span_type != Span.SpanType.IQ)))
                    {
                        actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }
                }
            }
            else
                if (analog_point_type == AnalogPoint.AnalogPointType.ANALOG_DEMOD) //если анализ демоды
            {
                if ((digitalPointType == DigitalPoint.DigitalPointType.FORMULA_ONLY) ||
                    (digitalPointType == DigitalPoint.DigitalPointType.SEGMENT_FORMULA))
                {
                    actions.Add(() => DigitalNCOConfig());
                    blocks.Add(_NCO_DIGITAL_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => VBWConfig(true, true));
                    blocks.Add(_VBW_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => FFTConfig(false, true));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => FFTConfig(false, false));
                    actions.Add(() => SingleConfig());

                    actions.Add(() => FFTCutConfig(true, false));
                    blocks.Add(_FFTCut_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => EventMaskWaitingConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => FFTCutConfig(false, true));
                    actions.Add(() => SingleConfig());

                    // The two tests that follow are complements. FORMULA_ONLY therefore waits on
                    // VBW, and SEGMENT_FORMULA waits on the FFT cut.
                    if (digitalPointType != DigitalPoint.DigitalPointType.SEGMENT_FORMULA)
                    {
                        actions.Add(() => TimeDelayConfig(true, false, false, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }

                    if (digitalPointType == DigitalPoint.DigitalPointType.SEGMENT_FORMULA)
                    {
                        actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }
                }
                else
                if (digitalPointType == DigitalPoint.DigitalPointType.FFT_ONLY)
                {
                    actions.Add(() => FFTConfig(false, true));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => FFTConfig(false, false));
                    actions.Add(() => SingleConfig());

                    actions.Add(() => EventMaskWaitingConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => VBWConfig(false, true));
                    actions.Add(() => SingleConfig());

                    actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());
                }
            }
            else
                if (analog_point_type == AnalogPoint.AnalogPointType.DIRECT_LINE)
            {
                if ((digitalPointType == DigitalPoint.DigitalPointType.FORMULA_ONLY) ||
                    (digitalPointType == DigitalPoint.DigitalPointType.SEGMENT_FORMULA))
                {
                    actions.Add(() => DigitalNCOConfig());
                    blocks.Add(_NCO_DIGITAL_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => VBWConfig(true, true));
                    blocks.Add(_VBW_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => FFTConfig(false, true));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => FFTConfig(false, false));
                    actions.Add(() => SingleConfig());

                    actions.Add(() => FFTCutConfig(true, false));
                    blocks.Add(_FFTCut_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => EventMaskWaitingConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => FFTCutConfig(false, true));
                    actions.Add(() => SingleConfig());

                    if (digitalPointType != DigitalPoint.DigitalPointType.SEGMENT_FORMULA)
                    {
                        actions.Add(() => TimeDelayConfig(true, false, false, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }

                    if (digitalPointType == DigitalPoint.DigitalPointType.SEGMENT_FORMULA)
                    {
                        if ((span_type != Span.SpanType.ZERO_SPAN) && (span_type != Span.SpanType.IQ))
                        {
                            actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                            actions.Add(() => SingleConfig());
                            actions.Add(() => DummyDescConfig());
                            actions.Add(() => SingleConfig());
                        }
                        else
                        {
                            actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
                            actions.Add(() => SingleConfig());
                            actions.Add(() => DummyDescConfig());
                            actions.Add(() => SingleConfig());
                        }
                    }
                }
                else
                    if (digitalPointType == DigitalPoint.DigitalPointType.FFT_ONLY)
                {
                    actions.Add(() => FFTConfig(false, true));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => FFTConfig(false, false));
                    actions.Add(() => SingleConfig());

                    actions.Add(() => EventMaskWaitingConfig());
                    actions.Add(() => SingleConfig());

                    actions.Add(() => VBWConfig(false, true));
                    actions.Add(() => SingleConfig());

                    if ((span_type != Span.SpanType.ZERO_SPAN) && (span_type != Span.SpanType.IQ))
                    {
                        actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }
                    else
                    {
                        actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
                        actions.Add(() => SingleConfig());
                        actions.Add(() => DummyDescConfig());
                        actions.Add(() => SingleConfig());
                    }
                }
            }

            // Raised before any queued step runs. Handlers therefore see the complete configurator
            // set while no configReady wait has started and no frame of this point has been
            // written.
            OnNewDigitalPoint(digitalPointType, blocks);
            // Steps run strictly in queue order, so every configure step runs before the mask send
            // and before its matching start strobe. An exception thrown by any step ends the loop,
            // the remaining steps do not run, and the frames keep whatever was written up to that
            // point.
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }
        /// <summary>
        /// Builds a sequence from the analog point and the span alone, and always reports it as
        /// SEGMENT_FORMULA. The window and the FFT go into bypass through a single conf byte write
        /// each, so their configurators are neither read nor added to the set. An analog type other
        /// than FORMULA, SEGMENT or DEMOD falls into the last branch, whose closing delay depends
        /// on the span.
        /// </summary>
        public void PointConfig(AnalogPoint current_analogPoint, Span current_span)
        {
            HashSet<ICalculatableBlock> blocks = new HashSet<ICalculatableBlock>();

            List<Action> actions = new List<Action>();

            // Formula and segment points take the longest sequence: NCO, bypassed window and FFT,
            // ABS, VBW configured without start, FFT cut, an optional segmentation and pixel
            // detector stage, the full time path, the mask, the dummy descriptor, a start strobe
            // and a closing delay.
            if ((current_analogPoint.point_type == AnalogPoint.AnalogPointType.ANALOG_FORMULA)//если не вдпф анализ
                              || (current_analogPoint.point_type == AnalogPoint.AnalogPointType.ANALOG_SEGMENT))
            {

                actions.Add(() => DigitalNCOConfig());
                blocks.Add(_NCO_DIGITAL_Configurator);
                actions.Add(() => SingleConfig());

                actions.Add(() => WinConfig(bypass: true));
                actions.Add(() => SingleConfig());

                actions.Add(() => FFTConfig(bypass: true));
                actions.Add(() => SingleConfig());

                actions.Add(() => ABSConfig());
                blocks.Add(_ABS_Configurator);
                actions.Add(() => SingleConfig());

                // With conf true and start false, VBW is loaded with start at 0 and the full frame
                // is sent. start_en still follows the sweep type: 1 for OneSweep, 0 otherwise.
                actions.Add(() => VBWConfig(true, false));
                blocks.Add(_VBW_Configurator);
                actions.Add(() => SingleConfig());

                // NORMAL_SPAN and IQ configure and start the FFT cut in one frame. Any other span,
                // such as ZERO_SPAN, loads the FFT cut with start at 0 and strobes it after the
                // mask instead.
                if ((current_span.span_type == Span.SpanType.NORMAL_SPAN) || (current_span.span_type == Span.SpanType.IQ))
                {
                    actions.Add(() => FFTCutConfig(true, true));
                    blocks.Add(_FFTCut_Configurator);
                    actions.Add(() => SingleConfig());
                }
                else
                {
                    actions.Add(() => FFTCutConfig(true, false));
                    blocks.Add(_FFTCut_Configurator);
                    actions.Add(() => SingleConfig());
                }

                // Segmentation and the pixel detector are configured only for NORMAL_SPAN and IQ,
                // which matches the pixel detector start strobe queued after the mask further
                // down.
                if ((current_span.span_type == Span.SpanType.NORMAL_SPAN) || (current_span.span_type == Span.SpanType.IQ))
                {
                    actions.Add(() => SegmConfig(true, false));
                    blocks.Add(_SEGM_Configurator);
                    actions.Add(() => SingleConfig());

                    actions.Add(() => PixDetConfig(true, false));
                    blocks.Add(_PixDet_Configurator);
                    actions.Add(() => SingleConfig());
                }

                // TimePathConfig(false, false) takes the full configure path. It waits on the time
                // path configurator, sends the coefficients and clears TP_bit, which is why this
                // configurator is added to the set here.
                actions.Add(() => TimePathConfig(false, false));
                blocks.Add(_TimePath_Configurator);
                actions.Add(() => SingleConfig());

                actions.Add(() => EventMaskWaitingConfig());
                actions.Add(() => SingleConfig());

                actions.Add(() => DummyDescConfig());
                actions.Add(() => SingleConfig());

                // Exactly one start strobe follows the mask: the pixel detector for NORMAL_SPAN
                // and IQ, and the FFT cut for every other span.
                if ((current_span.span_type == Span.SpanType.NORMAL_SPAN) || (current_span.span_type == Span.SpanType.IQ))
                {
                    actions.Add(() => PixDetConfig(false, true));
                    actions.Add(() => SingleConfig());
                }
                else
                {
                    actions.Add(() => FFTCutConfig(false, true));
                    // The FFT cut configurator is already in the set, so this Add leaves the set
                    // unchanged. The step itself only strobes start and reads no configurator.
                    blocks.Add(_FFTCut_Configurator);
                    actions.Add(() => SingleConfig());
                }

                // Example: ANALOG_SEGMENT with ZERO_SPAN or IQ queues the delay that waits on the
                // pixel detector. ANALOG_FORMULA with any span, or ANALOG_SEGMENT with
                // NORMAL_SPAN, queues the delay that waits on the FFT cut.
                if (((current_span.span_type == Span.SpanType.ZERO_SPAN) || (current_span.span_type == Span.SpanType.IQ)) &&
                    (current_analogPoint.point_type == AnalogPoint.AnalogPointType.ANALOG_SEGMENT))
                {
                    actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());
                }
                else
                {
                    actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());
                }
            }
            else
                if (current_analogPoint.point_type == AnalogPoint.AnalogPointType.ANALOG_DEMOD)
            {
                actions.Add(() => DigitalNCOConfig());
                blocks.Add(_NCO_DIGITAL_Configurator);
                actions.Add(() => SingleConfig());

                actions.Add(() => FFTCutConfig(true, false));
                blocks.Add(_FFTCut_Configurator);
                actions.Add(() => SingleConfig());

                actions.Add(() => EventMaskWaitingConfig());
                actions.Add(() => SingleConfig());

                actions.Add(() => DummyDescConfig());
                actions.Add(() => SingleConfig());

                actions.Add(() => FFTCutConfig(false, true));
                actions.Add(() => SingleConfig());

                actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                actions.Add(() => SingleConfig());

                actions.Add(() => DummyDescConfig());
                actions.Add(() => SingleConfig());
            }
            else
            {
                actions.Add(() => DigitalNCOConfig());
                blocks.Add(_NCO_DIGITAL_Configurator);
                actions.Add(() => SingleConfig());

                actions.Add(() => FFTCutConfig(true, false));
                blocks.Add(_FFTCut_Configurator);
                actions.Add(() => SingleConfig());

                actions.Add(() => EventMaskWaitingConfig());
                actions.Add(() => SingleConfig());

                actions.Add(() => DummyDescConfig());
                actions.Add(() => SingleConfig());

                actions.Add(() => FFTCutConfig(false, true));
                actions.Add(() => SingleConfig());

                // Example: NORMAL_SPAN queues the delay on the FFT cut; ZERO_SPAN or IQ queues the
                // delay on the pixel detector.
                if ((current_span.span_type != Span.SpanType.ZERO_SPAN) && (current_span.span_type != Span.SpanType.IQ))
                {
                    actions.Add(() => TimeDelayConfig(false, true, false, delay: 5));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());
                }
                else
                {
                    actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
                    actions.Add(() => SingleConfig());
                    actions.Add(() => DummyDescConfig());
                    actions.Add(() => SingleConfig());
                }
            }
            // The reported type is SEGMENT_FORMULA for every analog point type, including DEMOD
            // and DIRECT_LINE.
            OnNewDigitalPoint(DigitalPoint.DigitalPointType.SEGMENT_FORMULA, blocks);
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }
        /// <summary>
        /// Builds one fixed sequence. The NCO is configured, the window and FFT are bypassed, and
        /// ABS and VBW are configured without start. The FFT cut takes the one-time bypass, then
        /// segmentation, pixel detector and the full time path are configured. After the mask and
        /// the dummy descriptor, the pixel detector is strobed and a delay waiting on the pixel
        /// detector closes the sequence. Unlike the other sequences, that closing delay is not
        /// followed by a dummy descriptor.
        /// </summary>
        public void PointConfig(Span current_span)
        {
            HashSet<ICalculatableBlock> blocks = new HashSet<ICalculatableBlock>();

            List<Action> actions = new List<Action>();

            actions.Add(() => DigitalNCOConfig());
            blocks.Add(_NCO_DIGITAL_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => WinConfig(true));
            actions.Add(() => SingleConfig());

            actions.Add(() => FFTConfig(true));
            actions.Add(() => SingleConfig());

            actions.Add(() => ABSConfig());
            blocks.Add(_ABS_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => VBWConfig(true, false));
            blocks.Add(_VBW_Configurator);
            actions.Add(() => SingleConfig());

            // The third argument selects the FFT cut bypass. The bypass frame is written only
            // while bypassed_fft is false; after that, this step returns without sending anything.
            // On either outcome FFTCut_bit is left alone, and the FFT cut configurator is not
            // added to the set.
            actions.Add(() => FFTCutConfig(true, true, true));
            actions.Add(() => SingleConfig());

            actions.Add(() => SegmConfig(true, false));
            blocks.Add(_SEGM_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => PixDetConfig(true, false));
            blocks.Add(_PixDet_Configurator);
            actions.Add(() => SingleConfig());

            // The full time path configuration, so the time path configurator is read and added to
            // the set.
            actions.Add(() => TimePathConfig(false, false));
            blocks.Add(_TimePath_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => EventMaskWaitingConfig());
            actions.Add(() => SingleConfig());

            actions.Add(() => DummyDescConfig());
            actions.Add(() => SingleConfig());

            // A start-only strobe: start is set to 1 for one conf byte write and then put back to
            // 0.
            actions.Add(() => PixDetConfig(false, true));
            actions.Add(() => SingleConfig());

            actions.Add(() => TimeDelayConfig(false, false, true, delay: 5));
            actions.Add(() => SingleConfig());

            OnNewDigitalPoint(DigitalPoint.DigitalPointType.SEGMENT_FORMULA, blocks);
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }
        /// <summary>
        /// Builds and runs the FM demodulation sequence. It raises no NewDigitalPoint event,
        /// although its configure steps still wait on each configurator's configReady unless isTest
        /// is signalled. HB2 is loaded with start at 0 before the mask is sent, and is strobed
        /// afterwards by HB2Config(false, true).
        /// </summary>
        public void PointConfigDemod(Span current_span)
        {
            HashSet<ICalculatableBlock> blocks = new HashSet<ICalculatableBlock>();

            List<Action> actions = new List<Action>();

            actions.Add(() => DigitalNCOConfig());
            blocks.Add(_NCO_DIGITAL_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => WinConfig(true));
            actions.Add(() => SingleConfig());

            actions.Add(() => FFTConfig(true));
            actions.Add(() => SingleConfig());

            actions.Add(() => ABSConfig());
            blocks.Add(_ABS_Configurator);
            actions.Add(() => SingleConfig());

            // The time path is configured in full, and its bit in the mask frame is cleared before
            // the mask is sent later in this sequence.
            actions.Add(() => TimePathConfig(false, false));
            blocks.Add(_TimePath_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => FMDemodConfig());
            blocks.Add(_FMDemod_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => DemodSwitchConfig());
            blocks.Add(_DemodSwitch_Configurator);
            actions.Add(() => SingleConfig());

            // Loads hbf_num and sends the full HB2 frame with start at 0, so HB2 is not started
            // until the strobe that follows the mask.
            actions.Add(() => HB2Config(true, false));
            blocks.Add(_HB2_Configurator);
            actions.Add(() => SingleConfig());

            actions.Add(() => EventMaskWaitingConfig());
            actions.Add(() => SingleConfig());

            actions.Add(() => HB2Config(false, true));
            actions.Add(() => SingleConfig());

            actions.Add(() => DummyDescConfig());
            actions.Add(() => SingleConfig());

            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }

        /// <summary>
        /// One-time latches for the VBW and FFT cut bypass writes. Once a bypass frame has been
        /// sent, the flag is set and later bypass requests send nothing. No code in this class sets
        /// them back to false; as public fields, they can be cleared only from outside.
        /// </summary>
        public bool bypassed_vbw = false;
        public bool bypassed_fft = false;


        /// <summary>
        /// Copies normalized_coeff, cast to ulong, into the coefficient frame, sends the full frame
        /// and clears FMDemod_bit in the mask frame. When isTest is signalled, the frame goes out
        /// with the values it already held.
        /// </summary>
        private void FMDemodConfig()
        {
            // WaitOne(0) only polls isTest without waiting. configReady.WaitOne() has no timeout,
            // so outside test mode this call blocks until that configurator signals that it is
            // ready. The same pattern appears in every configure path below.
            if (!isTest.WaitOne(0))
            {
                //конфигурация FM_DEMOD
                _FMDemod_Configurator.configReady.WaitOne();
                DemodulatorBlocks._FM_DEMOD.coeff_frame.normalized_coeff.value = (ulong)_FMDemod_Configurator.normalized_coeff;
            }
            //преобразование кадра управляющего регистра FM_DEMOD из c# формата в формат Схемных решений
            CommonMethods.ConvertToSchedulerL2(DemodulatorBlocks._FM_DEMOD, DemodulatorBlocks._FM_DEMOD.GetBytes());

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.FMDemod_bit.value = 0;
        }
        /// <summary>
        /// Copies demod_sel, cast to ulong, into the position frame, sends the full frame and
        /// clears DemodSwitch_bit. In test mode, only the send and the bit clear happen.
        /// </summary>
        private void DemodSwitchConfig()
        {
            if (!isTest.WaitOne(0))
            {
                //конфигурация DEMOD_SWITCH
                _DemodSwitch_Configurator.configReady.WaitOne();
                DemodulatorBlocks._DEMOD_SWITCH.position_frame.demod_sel.value = (ulong)_DemodSwitch_Configurator.demod_sel;
            }
            //преобразование кадра управляющего регистра DEMOD_SWITCH из c# формата в формат Схемных решений
            CommonMethods.ConvertToSchedulerL2(DemodulatorBlocks._DEMOD_SWITCH, DemodulatorBlocks._DEMOD_SWITCH.GetBytes());

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.DemodSwitch_bit.value = 0;
        }
        /// <summary>
        /// With conf, the method loads hbf_num (outside test mode) and sends the whole frame with
        /// start taken from the start flag; that start value stays in the frame until the next
        /// HB2Config call. Without conf, start alone sends one conf byte with start at 1 and then
        /// returns it to 0, so a later full write does not carry it. If both conf and start are
        /// false, nothing is sent. HB2_bit is cleared only on the conf path.
        /// </summary>
        private void HB2Config(bool conf, bool start)
        {
            if (conf)
            {
                if (!isTest.WaitOne(0))
                {
                    //конфигурация HB2
                    _HB2_Configurator.configReady.WaitOne();
                    DemodulatorBlocks._HB2.coeff_frame.hbf_num.value = (ulong)_HB2_Configurator.hbf_num;
                }
                if (start)
                {
                    //start HB2
                    DemodulatorBlocks._HB2.start_frame.start.value = 0x01;
                }
                else
                {
                    DemodulatorBlocks._HB2.start_frame.start.value = 0x00;
                }
                //преобразование кадра управляющего регистра HB2 из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DemodulatorBlocks._HB2, DemodulatorBlocks._HB2.GetBytes());

                SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.HB2_bit.value = 0;
            }
            else
            {
                if (start)
                {             
                    //start HB2
                    DemodulatorBlocks._HB2.start_frame.start.value = 0x01;
                    //преобразование кадра управляющего регистра HB2 из c# формата в формат Схемных решений
                    CommonMethods.ConvertToSchedulerL2(DemodulatorBlocks._HB2, DemodulatorBlocks._HB2.GetConfByte());
                    DemodulatorBlocks._HB2.start_frame.start.value = 0x00;
                }
            }
        }
        /// <summary>
        /// This method is public, unlike most of the block methods. start_DP and pinc_DP are
        /// assigned as they are, step and tp_switch are cast to ulong, the frame is sent in full,
        /// and NCO_Digital_bit is cleared.
        /// </summary>
        public void DigitalNCOConfig()
        {
            if (!isTest.WaitOne(0))
            {
                //конфигурация NCO_DIGITAL
                _NCO_DIGITAL_Configurator.configReady.WaitOne();
                DigitalPointBlocks._NCO_HB_DIGITAL.start_dp.start_DP.value = _NCO_DIGITAL_Configurator.start_DP;
                DigitalPointBlocks._NCO_HB_DIGITAL.pinc_dp.pinc_dp.value = _NCO_DIGITAL_Configurator.pinc_DP;
                DigitalPointBlocks._NCO_HB_DIGITAL.step.step.value = (ulong)_NCO_DIGITAL_Configurator.step;
                DigitalPointBlocks._NCO_HB_DIGITAL.tp_switch.pos.value = (ulong)_NCO_DIGITAL_Configurator.tp_switch;
            }
            //преобразование кадра управляющего регистра NCO_DIGITAL из c# формата в формат Схемных решений
            CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._NCO_HB_DIGITAL, DigitalPointBlocks._NCO_HB_DIGITAL.GetBytes());

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.NCO_Digital_bit.value = 0;
        }
        /// <summary>
        /// Three mutually exclusive modes, checked in this order: reset, bypass, configure. Reset
        /// sets reset and stop, sends only the conf byte, clears both flags and returns without
        /// touching WIN_bit. Bypass sends a conf byte with bypass at 1 and then puts bypass back to
        /// 0, so the next full write does not go out in bypass. Configure sends the full frame.
        /// Both the bypass and configure paths clear WIN_bit.
        /// </summary>
        private void WinConfig(bool bypass = false, bool reset = false)
        {
            if (reset)
            {
                // Setting both flags for the single conf byte write, and clearing them straight
                // after, keeps reset and stop out of any later GetBytes write of this frame.
                DigitalPointBlocks._WIN.start_frame.reset.value = 1;
                DigitalPointBlocks._WIN.start_frame.stop.value = 1;
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._WIN, DigitalPointBlocks._WIN.GetConfByte());
                DigitalPointBlocks._WIN.start_frame.reset.value = 0;
                DigitalPointBlocks._WIN.start_frame.stop.value = 0;
                return;
            }
            else
            if (bypass)
            {
                DigitalPointBlocks._WIN.start_frame.bypass.value = 1;
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._WIN, DigitalPointBlocks._WIN.GetConfByte());
                DigitalPointBlocks._WIN.start_frame.bypass.value = 0;
            }
            else
            {
                if (!isTest.WaitOne(0))
                {
                    //конфигурация WIN
                    _WIN_Configurator.configReady.WaitOne();
                    DigitalPointBlocks._WIN.nfft_frame.nframes.value = (ulong)_WIN_Configurator.nframes;
                    DigitalPointBlocks._WIN.nfft_frame.nfft.value = (ulong)_WIN_Configurator.nfft;
                    // ToList copies the window values into a new list, so later changes to the
                    // configurator's Window collection do not alter the list held by the frame.
                    DigitalPointBlocks._WIN.coefficients = _WIN_Configurator.Window.ToList();
                }
                //преобразование кадра управляющего регистра WIN из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._WIN, DigitalPointBlocks._WIN.GetBytes());
            }

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.WIN_bit.value = 0;
        }
        /// <summary>
        /// Same three modes as WinConfig: reset returns without clearing FFT_bit, bypass is a
        /// one-write flag, and configure copies only nfft. FFT_bit is cleared after the bypass path
        /// and after the configure path.
        /// </summary>
        private void FFTConfig(bool bypass = false, bool reset = false)
        {
            if (reset)
            {
                DigitalPointBlocks._FFT.start_frame.reset.value = 1;
                DigitalPointBlocks._FFT.start_frame.stop.value = 1;
                //преобразование кадра управляющего регистра FFT из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFT, DigitalPointBlocks._FFT.GetConfByte());
                DigitalPointBlocks._FFT.start_frame.reset.value = 0;
                DigitalPointBlocks._FFT.start_frame.stop.value = 0;
                return;
            }
            else
            if (bypass)
            {
                DigitalPointBlocks._FFT.start_frame.bypass.value = 1;
                //преобразование кадра управляющего регистра FFT из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFT, DigitalPointBlocks._FFT.GetConfByte());
                DigitalPointBlocks._FFT.start_frame.bypass.value = 0;
            }
            else
            {
                if (!isTest.WaitOne(0))
                {
                    //конфигурация FFT
                    _FFT_Configurator.configReady.WaitOne();
                    DigitalPointBlocks._FFT.nfft_frame.nfft.value = (ulong)_FFT_Configurator.nfft;
                }
                //преобразование кадра управляющего регистра FFT из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFT, DigitalPointBlocks._FFT.GetBytes());
            }

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.FFT_bit.value = 0;
        }
        /// <summary>
        /// Sets start_frame.bypass to 0, loads cfg1 to cfg3 from the ABS configurator with the
        /// reserve field forced to 0, sends the full frame and clears ABS_bit. In test mode none of
        /// these assignments is made, including the bypass clear, and the frame goes out as it is
        /// held.
        /// </summary>
        private void ABSConfig()
        {
            if (!isTest.WaitOne(0))
            {
                //конфигурация ABS
                _ABS_Configurator.configReady.WaitOne();

                DigitalPointBlocks._ABS.start_frame.bypass.value = 0;
                DigitalPointBlocks._ABS.cfg1.abypass.value = (ulong)_ABS_Configurator.abypass;
                DigitalPointBlocks._ABS.cfg1.aready.value = (ulong)_ABS_Configurator.aready;
                DigitalPointBlocks._ABS.cfg1.reserve.value = 0;

                DigitalPointBlocks._ABS.cfg2.aresq.value = (ulong)_ABS_Configurator.aresq;
                DigitalPointBlocks._ABS.cfg2.aress.value = (ulong)_ABS_Configurator.aress;

                DigitalPointBlocks._ABS.cfg3.aresi.value = (ulong)_ABS_Configurator.aresi;
                DigitalPointBlocks._ABS.cfg3.ashift.value = (ulong)_ABS_Configurator.ashift;
            }
            //преобразование кадра управляющего регистра ABS из c# формата в формат Схемных решений
            CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._ABS, DigitalPointBlocks._ABS.GetBytes());

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.ABS_bit.value = 0;
        }
        /// <summary>
        /// A bypass argument, or VBWRuntimeBypass, selects the one-time bypass write. Otherwise
        /// start_en follows the sweep type: 1 for OneSweep, 0 for any other type. With conf, the
        /// configurator values are loaded and the full frame is sent, with start at 1 only when
        /// start is requested in a OneSweep sweep. Without conf, start alone sends a conf byte with
        /// start at 1 and then restores 0, whatever the sweep type. Only the conf path clears
        /// VBW_bit; with conf and start both false, nothing is sent.
        /// </summary>
        private void VBWConfig(bool conf, bool start, bool bypass = false)
        {

            // VBWRuntimeBypass is read again on every call, so the runtime setting overrides a
            // caller that asked for normal VBW operation.
            if (!bypass && sweepConfigurator.VBWRuntimeBypass)
            {
                bypass = true;
            }

            if (bypass)
            {
                // Once bypassed_vbw is set, later bypass calls return without sending. After the
                // write, bypass goes back to 0 and start_en to 1, so the next full frame does not
                // carry the bypass settings. VBW_bit is not cleared on this path.
                if (!bypassed_vbw)
                {
                    DigitalPointBlocks._VBW.start_frame.bypass.value = 1;
                    DigitalPointBlocks._VBW.start_frame.start_en.value = 0;
                    //преобразование кадра управляющего регистра VBW из c# формата в формат Схемных решений
                    CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._VBW, DigitalPointBlocks._VBW.GetConfByte());
                    DigitalPointBlocks._VBW.start_frame.bypass.value = 0;
                    DigitalPointBlocks._VBW.start_frame.start_en.value = 1;
                    bypassed_vbw = true;
                }
                return;
            }
            else
            {
                // start_en is set before the conf test, so it is also carried by the start-only
                // conf byte write on the path without conf.
                if (sweepConfigurator.currentSweep.SweepType == SweepTypeEnum.OneSweep)
                {
                    DigitalPointBlocks._VBW.start_frame.start_en.value = 1;
                }
                else
                {
                    DigitalPointBlocks._VBW.start_frame.start_en.value = 0;
                }

                if (conf)
                {
                    if (!isTest.WaitOne(0))
                    {
                        //конфигурация VBW
                        _VBW_Configurator.configReady.WaitOne();
                        DigitalPointBlocks._VBW.bitconfigs.r3.value = (ulong)_VBW_Configurator.r3;
                        DigitalPointBlocks._VBW.bitconfigs.r4.value = (ulong)_VBW_Configurator.r4;
                        DigitalPointBlocks._VBW.bitconfigs.vbw_ready.value = (ulong)_VBW_Configurator.vbwready;
                        DigitalPointBlocks._VBW.bitconfigs.vbw_ready.value = (ulong)_VBW_Configurator.vbwready;

                        DigitalPointBlocks._VBW.bitconfigs.qbypass.value = (ulong)_VBW_Configurator.qbypass;
                        DigitalPointBlocks._VBW.bitconfigs.tbypass.value = (ulong)_VBW_Configurator.tbypass;
                        DigitalPointBlocks._VBW.bitconfigs.fbypass.value = (ulong)_VBW_Configurator.fbypass;

                        DigitalPointBlocks._VBW.bitconfigs.dftps2.value = (ulong)_VBW_Configurator.dftps2;

                        DigitalPointBlocks._VBW.f1.ffftlen.value = (ulong)_VBW_Configurator.ffftlen;
                        DigitalPointBlocks._VBW.f1.fstep.value = (ulong)_VBW_Configurator.fstep;

                        // A negative fa1 is moved into unsigned 32-bit range by adding 2^32, which
                        // gives its two's-complement bit pattern. Example: fa1 = -1 gives -1 +
                        // 4294967296 = 4294967295, or 0xFFFFFFFF; fa1 = 100 is kept as 100.
                        // Math.Pow returns a double, so the sum is a double before the cast to
                        // uint.
                        uint fa1_uint = (uint)(_VBW_Configurator.fa1 >= 0 ? _VBW_Configurator.fa1 : (_VBW_Configurator.fa1 + Math.Pow(2, 32)));

                        DigitalPointBlocks._VBW.f2.fa1.value = (ulong)fa1_uint;
                        DigitalPointBlocks._VBW.f2.fb0.value = (ulong)_VBW_Configurator.fb0;

                        DigitalPointBlocks._VBW.q1.qstep.value = (ulong)_VBW_Configurator.qstep;
                        DigitalPointBlocks._VBW.q1.qhold.value = (ulong)_VBW_Configurator.qhold;

                        DigitalPointBlocks._VBW.q2.qkc.value = (ulong)_VBW_Configurator.qkc;
                        DigitalPointBlocks._VBW.q2.qkd.value = (ulong)_VBW_Configurator.qkd;
                    }
                    if (start)
                    {
                        // Even when the caller asks for start, the full frame carries start at 1
                        // only in a OneSweep sweep; every other sweep type writes 0.
                        if (sweepConfigurator.currentSweep.SweepType == SweepTypeEnum.OneSweep)
                        {
                            DigitalPointBlocks._VBW.start_frame.start.value = 0x01;
                        }
                        else
                        {
                            DigitalPointBlocks._VBW.start_frame.start.value = 0x00;
                        }
                        //преобразование кадра управляющего регистра VBW из c# формата в формат Схемных решений
                        CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._VBW, DigitalPointBlocks._VBW.GetBytes());
                    }
                    else
                    {
                        DigitalPointBlocks._VBW.start_frame.start.value = 0x00;
                        //преобразование кадра управляющего регистра VBW из c# формата в формат Схемных решений
                        CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._VBW, DigitalPointBlocks._VBW.GetBytes());
                    }

                    SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.VBW_bit.value = 0;
                }
                else
                {
                    // Strobe only: start is set to 1 for one conf byte write and then reset to 0.
                    // Neither the configurator values nor VBW_bit are touched.
                    if (start)
                    {
                        DigitalPointBlocks._VBW.start_frame.start.value = 0x01;
                        CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._VBW, DigitalPointBlocks._VBW.GetConfByte());
                        DigitalPointBlocks._VBW.start_frame.start.value = 0x00;
                    }
                }
            }

        }
        /// <summary>
        /// Follows the same layout as VBWConfig but without any sweep-type dependence. A bypass
        /// request sends the one-time bypass frame, guarded by bypassed_fft. conf loads the five
        /// coefficients (outside test mode) and sends the full frame with start taken from the
        /// start flag. Without conf, start sends a single strobe. FFTCut_bit is cleared only on the
        /// conf path.
        /// </summary>
        private void FFTCutConfig(bool conf, bool start, bool bypass = false)
        {
            if (bypass)
            {
                if (!bypassed_fft)
                {
                    DigitalPointBlocks._FFTCut.start_frame.bypass.value = 1;
                    DigitalPointBlocks._FFTCut.start_frame.start_en.value = 0;
                    //преобразование кадра управляющего регистра FFT_CUT из c# формата в формат Схемных решений
                    CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFTCut, DigitalPointBlocks._FFTCut.GetConfByte());
                    DigitalPointBlocks._FFTCut.start_frame.bypass.value = 0;
                    DigitalPointBlocks._FFTCut.start_frame.start_en.value = 1;
                    bypassed_fft = true;
                }
                return;
            }
            else
            {
                // The configure steps in the sequences use either conf true with start true, which
                // configures and starts in one frame, or conf true with start false, followed
                // later by conf false with start true for a separate strobe after the mask.
                if (conf)
                {
                    if (!isTest.WaitOne(0))
                    {
                        //конфигурация FFT_CUT
                        _FFTCut_Configurator.configReady.WaitOne();
                        DigitalPointBlocks._FFTCut.a_coeff_frame.a_coeff.value = _FFTCut_Configurator.A_coeff;
                        DigitalPointBlocks._FFTCut.b_coeff_frame.b_coeff.value = _FFTCut_Configurator.B_coeff;
                        DigitalPointBlocks._FFTCut.flb_coeff_frame.flb_coeff.value = _FFTCut_Configurator.FLB_coeff;
                        DigitalPointBlocks._FFTCut.flc_coeff_frame.flc_coeff.value = _FFTCut_Configurator.FLC_coeff;
                        DigitalPointBlocks._FFTCut.k_coeff_frame.k_coeff.value = _FFTCut_Configurator.K_coeff;
                    }
                    if (start)
                    {
                        DigitalPointBlocks._FFTCut.start_frame.start.value = 0x01;
                        //преобразование кадра управляющего регистра FFT_CUT из c# формата в формат Схемных решений
                        CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFTCut, DigitalPointBlocks._FFTCut.GetBytes());
                    }
                    else
                    {
                        DigitalPointBlocks._FFTCut.start_frame.start.value = 0x00;
                        //преобразование кадра управляющего регистра FFT_CUT из c# формата в формат Схемных решений
                        CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFTCut, DigitalPointBlocks._FFTCut.GetBytes());
                    }

                    SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.FFTCut_bit.value = 0;
                }
                else
                {
                    // With conf false and start false, nothing is sent and the frame is left
                    // unchanged.
                    if (start)
                    {
                        DigitalPointBlocks._FFTCut.start_frame.start.value = 0x01;
                        //преобразование кадра управляющего регистра FFT_CUT из c# формата в формат Схемных решений
                        CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._FFTCut, DigitalPointBlocks._FFTCut.GetConfByte());
                        DigitalPointBlocks._FFTCut.start_frame.start.value = 0x00;
                    }
                }
            }
            
        }
        /// <summary>
        /// With conf, the method loads D, Q and M (M cast to ulong) outside test mode and sends the
        /// full frame with start taken from the start flag; the start value stays in the frame
        /// until the next call. Without conf, start alone sends one conf byte with start at 1 and
        /// then restores 0. Segm_bit is cleared only on the conf path.
        /// </summary>
        private void SegmConfig(bool conf, bool start)
        {
            if (conf)
            {
                if (!isTest.WaitOne(0))
                {
                    //конфигурация SEGM
                    _SEGM_Configurator.configReady.WaitOne();
                    DigitalPointBlocks._SEGM.d_coeff_frame.d_coeff.value = _SEGM_Configurator.D_coeff;
                    DigitalPointBlocks._SEGM.q_coeff_frame.q_coeff.value = _SEGM_Configurator.Q_coeff;
                    DigitalPointBlocks._SEGM.m_coeff_frame.m_coeff.value = (ulong)_SEGM_Configurator.M_coeff;
                }
                if (start)
                {
                    DigitalPointBlocks._SEGM.start_frame.start.value = 0x01;
                }
                else
                {
                    DigitalPointBlocks._SEGM.start_frame.start.value = 0x00;
                }
                //преобразование кадра управляющего регистра SEGM из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._SEGM, DigitalPointBlocks._SEGM.GetBytes());

                SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.Segm_bit.value = 0;
            }
            else
            {
                if (start)
                {
                    DigitalPointBlocks._SEGM.start_frame.start.value = 0x01;
                    //преобразование кадра управляющего регистра SEGM из c# формата в формат Схемных решений
                    CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._SEGM, DigitalPointBlocks._SEGM.GetConfByte());
                    DigitalPointBlocks._SEGM.start_frame.start.value = 0x00;
                }
            }
            
        }
        /// <summary>
        /// Same layout as SegmConfig. The conf path loads limit, segment length, shift, usehalf and
        /// the LUT, and sends the full frame with start taken from the start flag. The start-only
        /// path sends one conf byte with start at 1 and then restores 0. PixDet_bit is cleared only
        /// on the conf path.
        /// </summary>
        private void PixDetConfig(bool conf, bool start)
        {
            if (conf)
            {
                if (!isTest.WaitOne(0))
                {
                    //конфигурация PIX_DET
                    _PixDet_Configurator.configReady.WaitOne();
                    DigitalPointBlocks._PIX_DET.config_frame.limit.value = (ulong)_PixDet_Configurator.Limit;
                    DigitalPointBlocks._PIX_DET.config_frame.seglength.value = _PixDet_Configurator.SegLength;
                    DigitalPointBlocks._PIX_DET.config_frame.shift.value = (ulong)_PixDet_Configurator.Shift;
                    DigitalPointBlocks._PIX_DET.config_frame.usehalf.value = (ulong)_PixDet_Configurator.UseHalf;
                    DigitalPointBlocks._PIX_DET.LUT_Coefficients = _PixDet_Configurator.LUT;
                }
                if (start)
                {
                    DigitalPointBlocks._PIX_DET.start_frame.start.value = 0x01;
                }
                else
                {
                    DigitalPointBlocks._PIX_DET.start_frame.start.value = 0x00;
                }
                //преобразование кадра управляющего регистра PIX_DET из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._PIX_DET, DigitalPointBlocks._PIX_DET.GetBytes());

                SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.PixDet_bit.value = 0;
            }
            else
            {
                if (start)
                {                  
                    DigitalPointBlocks._PIX_DET.start_frame.start.value = 1;
                    CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._PIX_DET, DigitalPointBlocks._PIX_DET.GetConfByte());
                    DigitalPointBlocks._PIX_DET.start_frame.start.value = 0;
                }
            }
            
        }
        /// <summary>
        /// The reset and bypass paths mirror WinConfig: each is a one-write flag on a conf byte,
        /// cleared straight afterwards. Unlike WinConfig, TP_bit is cleared only on the configure
        /// path, so a bypass write leaves that bit in the mask frame as it was.
        /// </summary>
        private void TimePathConfig(bool reset, bool bypass = false)
        {
            if (reset)
            {
                DigitalPointBlocks._TimePath.start_frame.reset.value = 1;
                DigitalPointBlocks._TimePath.start_frame.stop.value = 1;
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._TimePath, DigitalPointBlocks._TimePath.GetConfByte());
                DigitalPointBlocks._TimePath.start_frame.reset.value = 0;
                DigitalPointBlocks._TimePath.start_frame.stop.value = 0;
                return;
            }
            else
            if (bypass)
            {
                DigitalPointBlocks._TimePath.start_frame.bypass.value = 1;
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._TimePath, DigitalPointBlocks._TimePath.GetConfByte());
                DigitalPointBlocks._TimePath.start_frame.bypass.value = 0;
            }
            else
            {
                if (!isTest.WaitOne(0))
                {
                    //конфигурация TimePath
                    _TimePath_Configurator.configReady.WaitOne();
                    // The configure path copies the coefficient collection and step_resp (cast to
                    // ulong) into the frame before sending it in full.
                    DigitalPointBlocks._TimePath.coefficients = _TimePath_Configurator.coeffs;
                    DigitalPointBlocks._TimePath.conf_frame.step_resp.value = (ulong)_TimePath_Configurator.step_resp;
                }
                //преобразование кадра управляющего регистра TimePath из c# формата в формат Схемных решений
                CommonMethods.ConvertToSchedulerL2(DigitalPointBlocks._TimePath, DigitalPointBlocks._TimePath.GetBytes());

                SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.TP_bit.value = 0;
            }
        }

        /// <summary>
        /// The mask frame is sent first and passed to ClearMask only afterwards, so the frame that
        /// goes out carries the bits that this point's block methods set to 0 before it. The
        /// sequences therefore queue this step after their configure steps.
        /// </summary>
        public void EventMaskWaitingConfig()
        {
            //преобразование кадра управляющего регистра EventMaskWaitingAXIS из c# формата в формат Схемных решений
            CommonMethods.ConvertToSchedulerL2(SchedulerBlocks._EventMaskWaitingAXIS, SchedulerBlocks._EventMaskWaitingAXIS.GetBytes());
            // ClearMask runs on the shared static frame, after the send, before the next point's
            // block methods start setting bits again.
            SchedulerBlocks._EventMaskWaitingAXIS.ClearMask();
        }
        /// <summary>
        /// All three wait bits are set to 1 first, and then only the requested ones are cleared.
        /// Example: TimeDelayConfig(false, true, false, 5) leaves pixdet_bit at 1, fftcut_bit at 0
        /// and vbw_bit at 1, with counter 5, and sends the full frame. Every call in this class
        /// passes 5, which is also the default.
        /// </summary>
        public void TimeDelayConfig(bool VBW, bool FFTCut, bool PixDet, uint delay=5)
        {
            //преобразование кадра управляющего регистра TimeDelayAXIS из c# формата в формат Схемных решений

            SchedulerBlocks._TimeDelayAXIS.axis_data_frame.pixdet_bit.value = 1;
            SchedulerBlocks._TimeDelayAXIS.axis_data_frame.fftcut_bit.value = 1;
            SchedulerBlocks._TimeDelayAXIS.axis_data_frame.vbw_bit.value = 1;


            // While VBW runs in runtime bypass, a request to wait on VBW is dropped and vbw_bit
            // stays at 1. Example: TimeDelayConfig(true, false, false) with the bypass on sends
            // all three bits at 1.
            if (VBW && !sweepConfigurator.VBWRuntimeBypass)
            {
                SchedulerBlocks._TimeDelayAXIS.axis_data_frame.vbw_bit.value = 0;
            }

            if(FFTCut)
            {
                SchedulerBlocks._TimeDelayAXIS.axis_data_frame.fftcut_bit.value = 0;
            }

            if (PixDet)
            {
                SchedulerBlocks._TimeDelayAXIS.axis_data_frame.pixdet_bit.value = 0;
            }

            // delay is written as given, with no range check, into the counter field of the frame.
            SchedulerBlocks._TimeDelayAXIS.axis_data_frame.counter.value = delay;
            CommonMethods.ConvertToSchedulerL2(SchedulerBlocks._TimeDelayAXIS, SchedulerBlocks._TimeDelayAXIS.GetBytes());
        }

        /// <summary>
        /// Sends the DUMMY frame as it stands. No field is set here, so every call sends the same
        /// bytes unless other code changes the frame. The sequences place it after the mask send
        /// and after each closing delay.
        /// </summary>
        public void DummyDescConfig()
        {
            //преобразование кадра управляющего регистра DUMMY из c# формата в формат Схемных решений
            CommonMethods.ConvertToSchedulerL2(SchedulerBlocks._DUMMY, SchedulerBlocks._DUMMY.GetBytes());
        }
    }
}
