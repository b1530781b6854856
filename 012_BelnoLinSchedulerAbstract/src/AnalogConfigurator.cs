/*
 * Writes per-analog-point block settings to the scheduler. For each analog point of a span, it
 * runs a fixed sequence of block configuration methods, then passes the point to the digital
 * configurator according to the current sweep type. Unless the isTest handle is signaled, each
 * configuration method first waits for its block configurator's configReady handle. It then fills
 * a shared register frame, mostly from that configurator, usually clears the block's bit in the
 * waiting event mask, and sends the frame with CommonMethods.ConvertToSchedulerL1. NewAnalogPoint
 * subscribers learn which block configurators a point will use before any of its writes start.
 */
namespace BelnoLin.SchedulerAbstract
{
    using BelnoLin.BlocksConfigurator;
    using BelnoLin.SchedulerDataTypes;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Конфигуратор блоков аналоговых точек
    /// </summary>
    public class AnalogConfigurator
    {
        /// <summary>
        /// Supplies the current sweep type for the digital step and the FCRuntimeBypass flag read
        /// by FiltCorrConfig.
        /// </summary>
        private readonly SweepConfigurator sweepConfigurator;

        public AnalogConfigurator(SweepConfigurator sweepConfigurator)
        {
            this.sweepConfigurator = sweepConfigurator;
        }
        #region Настройки
        /// <summary>
        /// Not set by the constructor; it must be assigned before PointConf reaches a time,
        /// frequency or dot2dot sweep, or the digital step throws NullReferenceException.
        /// </summary>
        public DigitalConfigurator _DigitalConfigurator;
        #endregion

        /// <summary>
        /// Configures every analog point of the span in list order; with an empty analogPoints list
        /// nothing is sent, but current_span is still replaced.
        /// </summary>
        public void PointConf(Span span)
        {
            var aps = span.analogPoints;
            var configuredBlocks = new HashSet<BlocksConfigurator.ICalculatableBlock>();
            var blocksConfig = new List<Action>();

            // Stored before any block method runs, because FiltCorrConfig reads the span path from
            // this field rather than taking it as a parameter.
            this.current_span = span;
            for (var apnum = 0; apnum < aps.Count; apnum++)
            {
                // Index inside span.analogPoints, read by the parameterless AnalogBlockConfig.
                this.at_num = apnum;
                blocksConfig.Clear();
                // The same list and set instances are reused for every point, so a NewAnalogPoint
                // handler that keeps the set will see it emptied and refilled for the next point.
                configuredBlocks.Clear();

                // With tstSig set, the test signal block is configured first, ahead of the analog
                // point block.
                if (tstSig)
                {
                    blocksConfig.Add(this.TSTSigConfig);
                    configuredBlocks.Add(BlocksConfigurator._TSTSig_Configurator);
                }

                blocksConfig.Add(this.AnalogBlockConfig);
                configuredBlocks.Add(BlocksConfigurator._AT_Configurator);

                // Only the first point of a span configures the input switch; later points keep
                // whatever selection it wrote.
                if (apnum == 0)
                {
                    blocksConfig.Add(this.InputSwitchConfig);
                    configuredBlocks.Add(BlocksConfigurator._INPUT_SWITCH_Configurator);
                }

                // Lambdas bind the reset and bypass arguments to false, so these steps always take
                // the normal path, never the reset path.
                blocksConfig.Add(() => this.AnalogNCOConfig(false));
                configuredBlocks.Add(BlocksConfigurator._AnalogNCO_Configurator);

                blocksConfig.Add(() => this.FiltCorrConfig(false));
                configuredBlocks.Add(BlocksConfigurator._FiltCorr_Configurator);

                blocksConfig.Add(this.InvBlockConfig);
                configuredBlocks.Add(BlocksConfigurator._Inv_Configurator);

                blocksConfig.Add(() => this.GHConfig(false));
                configuredBlocks.Add(BlocksConfigurator._GH_Configurator);

                // Raised before any block is written, so subscribers see the full set of
                // configurators for this point in advance.
                this.OnNewAnalogPoint(configuredBlocks);

                // Runs the steps strictly in the order added, e.g. with tstSig off and apnum 0:
                // AT, input switch, NCO, filter/corrector, inverse, gain.
                for (var i = 0; i < blocksConfig.Count; i++)
                    blocksConfig[i]();

                // Sweep types other than these three configure no digital points for the analog
                // point.
                switch (this.sweepConfigurator.currentSweep.SweepType)
                {
                    case SweepTypeEnum.time:
                        // For 1 point, only EmptyFirst is written. For 2, CurrentFirst and
                        // LastFirst are written. For 3 or more, e.g. 5, CurrentFirst,
                        // CurrentMiddle (given the count 5) and LastFirst are written, in that
                        // order.
                        switch (aps[apnum].digitalPointsCount)
                        {
                            case 0:
                                // The exception aborts the rest of the span; block registers
                                // already sent for this point stay written.
                                throw new Exception(
                                    $"Число цифровых точек в аналоговой точек номер {apnum} равно 0! Конфигурация некорректна!");
                            case 1:
                                this._DigitalConfigurator.PointConfig(DigitalPoint.DigitalPointType.EmptyFirst, aps[apnum],
                                    span);
                                break;
                            case 2:
                                this._DigitalConfigurator.PointConfig(DigitalPoint.DigitalPointType.CurrentFirst,
                                    aps[apnum], span);
                                this._DigitalConfigurator.PointConfig(DigitalPoint.DigitalPointType.LastFirst, aps[apnum],
                                    span);
                                break;
                            default:
                                this._DigitalConfigurator.PointConfig(DigitalPoint.DigitalPointType.CurrentFirst,
                                    aps[apnum], span);
                                this._DigitalConfigurator.PointConfig(DigitalPoint.DigitalPointType.CurrentMiddle,
                                    aps[apnum],
                                    span, aps[apnum].digitalPointsCount);
                                this._DigitalConfigurator.PointConfig(DigitalPoint.DigitalPointType.LastFirst, aps[apnum],
                                    span);
                                break;
                        }

                        break;
                    case SweepTypeEnum.frequency:
                        this._DigitalConfigurator.PointConfig(aps[apnum], span);
                        break;
                    case SweepTypeEnum.dot2dot:
                        this._DigitalConfigurator.PointConfig(span);
                        break;
                }
            }
        }

        /// <summary>
        /// The argument is the set of block configurators about to be used for the current analog
        /// point.
        /// </summary>
        public event EventHandler<HashSet<BlocksConfigurator.ICalculatableBlock>> NewAnalogPoint;

        public void OnNewAnalogPoint(HashSet<BlocksConfigurator.ICalculatableBlock> blocks)
        {
            NewAnalogPoint?.Invoke(this, blocks);
        }

        #region Методы конфигурации блоков

        /// <summary>
        /// Outside test mode, waits until the test signal configurator is ready; in both modes it
        /// copies M, N, Pinc and SigMode into the frame.
        /// </summary>
        private void TSTSigConfig()
        {
            byte Dest = 8;      //TST_SIG

            if (!SweepConfigurator.isTest.WaitOne(0))
                BlocksConfigurator._TSTSig_Configurator.configReady.WaitOne();
            SchedulerBlocks._TST_SIG.DEST = Dest;
            SchedulerBlocks._TST_SIG.axi_data_frame.m.value = (ulong)BlocksConfigurator._TSTSig_Configurator.M;
            SchedulerBlocks._TST_SIG.axi_data_frame.n.value = (ulong)BlocksConfigurator._TSTSig_Configurator.N;
            SchedulerBlocks._TST_SIG.axi_data_frame.pinc.value = BlocksConfigurator._TSTSig_Configurator.Pinc;
            SchedulerBlocks._TST_SIG.axi_data_frame.select_data.value = (ulong)BlocksConfigurator._TSTSig_Configurator.SigMode;

            CommonMethods.ConvertToSchedulerL1(SchedulerBlocks._TST_SIG, false);
        }

        /// <summary>
        /// Конфигурация мультиплексора между источниками данных для аналоговой точки
        /// </summary>
        public void AnalogBlockConfig()
        {
            // at_num comes from this class, not from the configurator, so PointConf must set it
            // before this runs. span_num is not touched here and keeps the last value written,
            // e.g. by the overload below.
            if (!SweepConfigurator.isTest.WaitOne(0))
                BlocksConfigurator._AT_Configurator.configReady.WaitOne();
            AnalogPointBlocks._AT_CONF.at_data.at_num.value = (ulong)this.at_num;
            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.ATConf_bit.value = 0;

            CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._AT_CONF, false); //отправка в регистры ПЛИС данных
        }

        /// <summary>
        /// Overload that sets both point and span numbers explicitly instead of using at_num.
        /// </summary>
        public void AnalogBlockConfig(uint ap_num, uint span_num)
        {
            if (!SweepConfigurator.isTest.WaitOne(0))
                BlocksConfigurator._AT_Configurator.configReady.WaitOne();
            AnalogPointBlocks._AT_CONF.at_data.at_num.value = ap_num;
            AnalogPointBlocks._AT_CONF.at_data.span_num.value = span_num;

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.ATConf_bit.value = 0;

            CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._AT_CONF, false); //отправка в регистры ПЛИС данных
        }

        /// <summary>
        /// Конфигурация входного коммутатора
        /// </summary>
        public void InputSwitchConfig()
        {
            // In test mode the wait and the adc_sel copy are skipped, and the frame is sent with
            // its previous adc_sel.
            if (!SweepConfigurator.isTest.WaitOne(0))
            {
                BlocksConfigurator._INPUT_SWITCH_Configurator
                    .configReady.WaitOne();
                AnalogPointBlocks._INPUT_SWITCH.position_frame.adc_sel.value =
                    (ulong)BlocksConfigurator._INPUT_SWITCH_Configurator.adc_sel;
            }

            CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._INPUT_SWITCH, false); //отправка данных в регистры
        }

        /// <summary>
        /// Конфигурация блока гетеродина
        /// </summary>
        public void AnalogNCOConfig(bool reset)
        {
            // The reset branch sends the frame with GetConfByte() as the second argument, and it
            // leaves the NCO_Analog mask bit alone.
            if (reset)
            {
                AnalogPointBlocks._NCO_HB_ANALOG.start_frame.reset.value = 1;
                AnalogPointBlocks._NCO_HB_ANALOG.start_frame.stop.value = 1;
                CommonMethods.ConvertToSchedulerL1(
                    AnalogPointBlocks._NCO_HB_ANALOG,
                    AnalogPointBlocks._NCO_HB_ANALOG.GetConfByte()
                ); //сбросить значения
                // Lowered after the send because the frame is shared, so the next normal
                // configuration does not carry reset and stop again.
                AnalogPointBlocks._NCO_HB_ANALOG.start_frame.reset.value = 0;
                AnalogPointBlocks._NCO_HB_ANALOG.start_frame.stop.value = 0;
            }
            else
            {
                if (!SweepConfigurator.isTest.WaitOne(0))
                {
                    BlocksConfigurator._AnalogNCO_Configurator
                        .configReady.WaitOne();
                    AnalogPointBlocks._NCO_HB_ANALOG.cfg1_frame.control.value =
                        (ulong)BlocksConfigurator._AnalogNCO_Configurator.control;
                    AnalogPointBlocks._NCO_HB_ANALOG.cfg1_frame.p_startAP.value =
                        (ulong)BlocksConfigurator._AnalogNCO_Configurator.p_startAP;
                }

                SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.NCO_Analog_bit.value = 0;

                CommonMethods.ConvertToSchedulerL1(
                    AnalogPointBlocks._NCO_HB_ANALOG,
                    false
                ); //отправка данных в регистры
            }
        }

        /// <summary>
        /// Конфигурация полосового фильтра и корректора
        /// </summary>
        public void FiltCorrConfig(bool reset, bool bypass = false)
        {
            // The reset path works as in AnalogNCOConfig: it raises reset and stop for one send
            // only, then lowers them.
            if (reset)
            {
                AnalogPointBlocks._FILT_CORR.start_frame.reset.value = 1;
                AnalogPointBlocks._FILT_CORR.start_frame.stop.value = 1;
                CommonMethods.ConvertToSchedulerL1(
                    AnalogPointBlocks._FILT_CORR,
                    AnalogPointBlocks._FILT_CORR.GetConfByte()
                ); //сбросить значения
                AnalogPointBlocks._FILT_CORR.start_frame.reset.value = 0;
                AnalogPointBlocks._FILT_CORR.start_frame.stop.value = 0;
            }
            else
            {
                // Short-circuit order matters: current_span is read only when both flags are
                // false, so a direct call then needs current_span already assigned.
                if (bypass || this.sweepConfigurator.FCRuntimeBypass || this.current_span.span_path == SpanPath.Bypass1)
                {
                    AnalogPointBlocks._FILT_CORR.start_frame.bypass.value = 1;
                    CommonMethods.ConvertToSchedulerL1(
                        AnalogPointBlocks._FILT_CORR,
                        AnalogPointBlocks._FILT_CORR.GetConfByte()
                    ); //отправка данных в регистры
                    // The bypass bit is cleared after the send so that a later non-bypass call
                    // sends coefficients without it. This path does not touch Corrector_bit.
                    AnalogPointBlocks._FILT_CORR.start_frame.bypass.value = 0;
                }
                else
                {
                    if (!SweepConfigurator.isTest.WaitOne(0))
                    {
                        BlocksConfigurator._FiltCorr_Configurator
                            .configReady.WaitOne();
                        // The whole configuration byte array is replaced with the configurator's
                        // coefficients; in test mode the previous array is sent again.
                        AnalogPointBlocks._FILT_CORR.conf_bytes = BlocksConfigurator._FiltCorr_Configurator.coeffs;
                    }

                    SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.Corrector_bit.value = 0;
                    CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._FILT_CORR, false); //отправка данных в регистры
                }
            }
        }

        /// <summary>
        /// Конфигурация блока ИСП
        /// </summary>
        public void InvBlockConfig()
        {
            if (!SweepConfigurator.isTest.WaitOne(0))
            {
                BlocksConfigurator._Inv_Configurator.configReady.WaitOne();
                // The configurator's bypass value is copied into the frame, so the inverse block
                // can be bypassed here too, not only through a separate path.
                AnalogPointBlocks._INVERSE.start_frame.bypass.value = (ulong)BlocksConfigurator._Inv_Configurator.bypass;
            }

            SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.Inv_bit.value = 0;
            CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._INVERSE, false); //отправка данных в регистры PL
        }

        /// <summary>
        /// Конфигурация блока усиления и смещения
        /// </summary>
        public void GHConfig(bool bypass = false)
        {
            // As in FiltCorrConfig, the bypass bit is raised for a single send with GetConfByte()
            // and then lowered, and the Gain mask bit is left unchanged.
            if (bypass)
            {
                AnalogPointBlocks._GAIN_HOST.start_frame.bypass.value = 1;
                CommonMethods.ConvertToSchedulerL1(
                    AnalogPointBlocks._GAIN_HOST,
                    AnalogPointBlocks._GAIN_HOST.GetConfByte()
                ); //отправка данных в регистры
                AnalogPointBlocks._GAIN_HOST.start_frame.bypass.value = 0;
            }
            else
            {
                if (!SweepConfigurator.isTest.WaitOne(0))
                {
                    BlocksConfigurator._GH_Configurator.configReady.WaitOne();
                    AnalogPointBlocks._GAIN_HOST.gain_frame.gain.value = BlocksConfigurator._GH_Configurator.gain;
                    AnalogPointBlocks._GAIN_HOST.gain_frame.bitshift.value =
                        (ulong)BlocksConfigurator._GH_Configurator.bitshift;
                }

                SchedulerBlocks._EventMaskWaitingAXIS.axis_data_frame.Gain_bit.value = 0;

                CommonMethods.ConvertToSchedulerL1(AnalogPointBlocks._GAIN_HOST, false); //отправка данных в регистры PL
            }
        }
        #endregion

        /// <summary>
        /// Read anew for every point inside PointConf, so changing it takes effect from the next
        /// point.
        /// </summary>
        public bool tstSig = false;
        /// <summary>
        /// Текущий отрезок
        /// </summary>
        public Span current_span;
        /// <summary>
        /// Текущая аналоговая точка
        /// </summary>
        private int at_num;
    }
}
