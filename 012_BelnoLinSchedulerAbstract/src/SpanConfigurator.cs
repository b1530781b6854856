/*
 * Turns one scheduler span into DC-correction and frequency-counter register writes. ConfigureSpan
 * queues a DC-correction write plus a SingleConfig for Start and Trace spans. It then raises
 * NewSpan with the set of changed blocks, runs the queue, and always hands the span to the analog
 * configurator's PointConf. DC_CorrConfig and FreqCounterCorrConfig copy values from the shared
 * configurator objects into the static block frames, then pass the block bytes to CommonMethods.
 * Before copying, they wait on each configurator's configReady unless the static isTest event is
 * set. The owning SweepConfigurator supplies the DCRuntimeBypass flag and must assign
 * _AnalogConfigurator before ConfigureSpan is called.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelnoLin.SchedulerAbstract
{
    public class SpanConfigurator
    {
        /// <summary>
        /// Owner whose DCRuntimeBypass flag DC_CorrConfig reads on every call.
        /// </summary>
        private SweepConfigurator sweepConfigurator;
        /// <summary>
        /// Assigned from outside after construction (SweepConfigurator.Init does it); ConfigureSpan
        /// dereferences it as its last step.
        /// </summary>
        public AnalogConfigurator _AnalogConfigurator;
        public SpanConfigurator(SweepConfigurator sweepConfigurator)
        {
            this.sweepConfigurator = sweepConfigurator;
        }

        /// <summary>
        /// Конфигурирует общие для сабсвипа блоки
        /// </summary>
        /// <param name="span"></param>
        public void ConfigureSpan(SchedulerDataTypes.Span span)
        {
            // Добавляем эти блоки в перечень тех, что были изменены в этом тике
            HashSet<BlocksConfigurator.BlocksConfigurator.ICalculatableBlock> blocks = new HashSet<BlocksConfigurator.BlocksConfigurator.ICalculatableBlock>();
            // Writes are queued here and run only after NewSpan has been raised below, so
            // subscribers get the block set before any DC-correction frame is sent.
            List<Action> configActions = new List<Action>();
            if (span.span_type == SchedulerDataTypes.Span.SpanType.Start || span.span_type == SchedulerDataTypes.Span.SpanType.Trace)
            {
                // Only the straight path marks the DC-correction configurator as changed; any
                // other path sends the block in bypass and leaves the block set empty.
                if (span.span_path == SchedulerDataTypes.SpanPath.Straight)
                {
                    configActions.Add(() => DC_CorrConfig(false));
                    configActions.Add(() => CommonMethods.SingleConfig());
                    blocks.Add(BlocksConfigurator.BlocksConfigurator._DC_Corr_Configurator);
                }
                else
                {
                    configActions.Add(() => DC_CorrConfig(true));
                    configActions.Add(() => CommonMethods.SingleConfig());
                }
            }
            OnNewSpan(blocks);

            foreach (var action in configActions)
            {
                action();
            }

            // Runs for every span type, including spans that queued nothing above.
            _AnalogConfigurator.PointConf(span);
        }

        /// <summary>
        /// Конфигурирует блок DC-коррекции
        /// </summary>
        /// <param name="bypass">Пропустить коррекцию</param>
        private void DC_CorrConfig(bool bypass = false)
        {
            // In bypass the bit is raised only for this one GetConfByte write and cleared again,
            // so later full writes go out with bypass 0.
            if (bypass || sweepConfigurator.DCRuntimeBypass)
            {
                SpanBlocks._DC_CORR.start_frame.bypass.value = 1;
                CommonMethods.ConvertToSchedulerL2(SpanBlocks._DC_CORR, SpanBlocks._DC_CORR.GetConfByte());
                SpanBlocks._DC_CORR.start_frame.bypass.value = 0;
                return;
            }
            // WaitOne(0) only polls the event; in test mode the wait for configReady is skipped
            // and whatever values the frames already hold are sent.
            if (!SweepConfigurator.isTest.WaitOne(0))
            {
                // Blocks until the DC-correction configurator signals configReady.
                BlocksConfigurator.BlocksConfigurator._DC_Corr_Configurator.configReady.WaitOne();
                SpanBlocks._DC_CORR.cfg1_frame.Correction_points.value = BlocksConfigurator.BlocksConfigurator._DC_Corr_Configurator.Correction_points;
                SpanBlocks._DC_CORR.cfg2_frame.Pinc_start.value = BlocksConfigurator.BlocksConfigurator._DC_Corr_Configurator.pinc_start;
                SpanBlocks._DC_CORR.cfg3_frame.Pinc_offset.value = BlocksConfigurator.BlocksConfigurator._DC_Corr_Configurator.pinc_offset;
                SpanBlocks._DC_CORR.conf_bytes = BlocksConfigurator.BlocksConfigurator._DC_Corr_Configurator.coeffs;
            }
            CommonMethods.ConvertToSchedulerL2(SpanBlocks._DC_CORR, SpanBlocks._DC_CORR.GetBytes());
            // Only a non-bypassed write clears the DCCorr bit in the event mask frame; the early
            // return above leaves that bit untouched.
            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.DCCorr_bit.value = 0;
        }

        /// <summary>
        /// Конфигуратор для подсчета частоты
        /// </summary>
        /// <param name="conf">Выставить или нет FreqCouner Cfg</param>
        /// <param name="start">Запустить или нет FreqCouner без конфигурации</param>
        public void FreqCounterCorrConfig(bool conf = false, bool start = false)
        {
            // start_en is set to 1 on every call, even when nothing is sent afterwards.
            SpanBlocks._FreqCounter.start_frame.start_en.value = 1;
            if (conf)
            {
                if (!SweepConfigurator.isTest.WaitOne(0))
                {
                    BlocksConfigurator.BlocksConfigurator._FreqCounter_Configurator.configReady.WaitOne();
                    SpanBlocks._FreqCounter.Cfg_frame.AveragePoints.value = (ulong)BlocksConfigurator.BlocksConfigurator._FreqCounter_Configurator.AveragePoints;
                    SpanBlocks._FreqCounter.Cfg_frame.Shift.value = (ulong)BlocksConfigurator.BlocksConfigurator._FreqCounter_Configurator.Shift;
                    SpanBlocks._FreqCounter.Cfg_frame.NSeg.value = (ulong)BlocksConfigurator.BlocksConfigurator._FreqCounter_Configurator.NSeg;
                }
                // With conf the start bit follows the start argument and goes out inside the full
                // GetBytes write.
                if (start)
                    SpanBlocks._FreqCounter.start_frame.start.value = 1;
                else
                    SpanBlocks._FreqCounter.start_frame.start.value = 0;
                CommonMethods.ConvertToSchedulerL1(SpanBlocks._FreqCounter, SpanBlocks._FreqCounter.GetBytes());
            }
            else
            {
                // Without conf, start = true pulses the start bit through a GetConfByte write and
                // resets it to 0; start = false sends nothing.
                if (start)
                {
                    SpanBlocks._FreqCounter.start_frame.start.value = 1;
                    CommonMethods.ConvertToSchedulerL1(SpanBlocks._FreqCounter, SpanBlocks._FreqCounter.GetConfByte());
                    SpanBlocks._FreqCounter.start_frame.start.value = 0;
                }
            }
        }
        /// <summary>
        /// Raised once per ConfigureSpan, and also directly by SweepConfigurator for
        /// frequency-counter subsweeps.
        /// </summary>
        public event EventHandler<HashSet<BlocksConfigurator.BlocksConfigurator.ICalculatableBlock>> NewSpan;
        public void OnNewSpan(HashSet<BlocksConfigurator.BlocksConfigurator.ICalculatableBlock> blocks)
        {
            NewSpan?.Invoke(this, blocks);
        }
    }
}
