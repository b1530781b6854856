using System;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager
{
    /// <summary>
    /// Класс параметров контекста для первого ядра
    /// </summary>
    public class MeasurementDemodCycleData : MeasurementCycleSync
    {
        //Флаг смены конфигурации ядра - влияет на переконфигурацию всего COFER
        public Boolean bDspConfigurationChanged { get; set; }
        
        // Sources
        /// <summary>
        /// Выбор источника тестового сигнала генератора ЛП
        /// </summary>
        public UInt32 dwSourceSelector { get; set; }
        /// <summary>
        /// Выбор источника тестового сигнала генератора ВЧ ВЧ
        /// </summary>
        public UInt32 dwEndPointSelector { get; set; }

        //DDS
        /// <summary>
        /// Команды перестройки DDS генератора ЛП (0)
        /// </summary>
        public UInt32 dwDDS_ftw { get; set; }

        //Filter
        /// <summary>
        /// Децимация (фильтры FIR) (5)
        /// </summary>
        public UInt32 dwFilterDecimation { get; set; }
        /// <summary>
        /// Перестройка частоты дискретизации (FARROW) (0x55555555)
        /// </summary>
        public UInt32 dwReSamplingRate { get; set; }
        /// <summary>
        /// Настройка длины окна для БПФ (1024) (Главный дисплей, декомпозиция)
        /// </summary>
        public UInt32 dwFFTsize { get; set; }

        /// <summary>
        /// Текущее значение режима работы ДСП
        /// </summary>
        public UInt32 dwDPMode { get; set; }
        //NCO
        /// <summary>
        /// Регистр управления NCO (0)
        /// </summary>
        public UInt32 NCO_ftw { get; set; }
        //ДСП
        /// <summary>
        /// 0 - General, 1 - TwoStage for BPF
        /// </summary>
        public UInt32 dwTwoStageProcessing { get; set; }
        /// <summary>
        /// Тип оконной функции для БПФ. (0 - Прямоугольное окно, 8 - Хэмминга, 4 - Ханна, 5 - Берлетта, 11 - Флаттоп, 6 - Блэкмана-Херриса) (0 - Rectangular, 8 - Hamming, 4 - Hann, 5 - Bartlett, 11 - Flattop, 6 - Blackman-Harris).
        /// </summary>
        public UInt32 dwFFTwindowType { get; set; }
        /// <summary>
        /// Number of skipped BPF input blocks
        /// </summary>
        public UInt32 dwSkipBlocks { get; set; }
        /// <summary>
        /// Измеренное смещение оси для автофокуса
        /// </summary>
        public UInt32 dwMeaningShift { get; set; }
        /// <summary>
        /// Скорректированный сдвиг
        /// </summary>
        public UInt32 dwRoundedMeaningShift { get; set; }
        /// <summary>
        /// Уровень детектирования зерна
        /// </summary>
        public UInt32 dwThresholdDetectorLevel { get; set; }
        /// <summary>
        /// Размер памяти детектора
        /// </summary>
        public UInt32 dwThresholdDetectorMemoryCounter { get; set; }
        /// <summary>
        /// Number of points the DSP delivers per step; this class never writes it to a register.
        /// </summary>
        public UInt32 dwPointsFromDSP { get; set; }
        /// <summary>
        /// Points to skip to meet GB curves.
        /// </summary>
        public UInt32 dwDspPointsToSkip { get; set; }
        
        // Test ADC path LX185 board
        public UInt32 dwTestSelData { get; set; }
        public UInt32 dwTestEnaData { get; set; }
        public UInt32 dwAdcSelData { get; set; }
        public UInt32 dwAdc16Ort0Data { get; set; }
        public UInt32 dwAdc16Ort1Data { get; set; }
        
        // Axi BRAM control core
        public UInt32 dwAxisbramctrlData { get; set; }
        
        /// <summary>
        /// FIR коэффициенты
        /// </summary>
        public UInt64[] dwFiltercoeff { get; set; }

        // ФИЛЬТР КОРРЕКТОР
        /// <summary>
        ///  <para> Фильтр коэффициенты RE</para>
        ///  <para> Число коэффциентов должно быть равно 128</para>
        /// </summary>
        public UInt32[] dwLFiltercorrectorcoeffre { get; set; } = new UInt32[128];
        /// <summary>
        /// <para> Фильтр коэффициенты IM</para>
        /// <para> Число коэффциентов должно быть равно 128</para>
        /// </summary>
        public UInt32[] dwLFiltercorrectorcoeffim { get; set; } = new UInt32[128];
        /// <summary>
        /// <para> Фильтр коэффициенты SUM</para>
        /// <para> Число коэффциентов должно быть равно 128</para>
        /// </summary>
        public UInt32[] dwLFiltercorrectorcoeffsum { get; set; } = new UInt32[128];
        /// <summary>
        /// <para> Фильтр коэффициенты RELOAD</para>
        /// <para> Число коэффциентов должно быть равно 128</para>
        /// </summary>
        public UInt32[] dwLDemodlpfreload { get; set; } = new UInt32[128];

        /// <summary>
        /// BYPASS для фильтра Коррекции 
        /// </summary>
        public UInt32 dwBypassCorrectorData { get; set; }
        /// <summary>
        /// BYPASS БПФ
        /// </summary>
        public UInt32 dwBypassFftData { get; set; }
        /// <summary>
        /// BYPASS Оконой функции
        /// </summary>
        public UInt32 dwBypassWindData { get; set; }
        /// <summary>
        /// BYPASS Down8 after ABS
        /// </summary>
        public UInt32 dwBypassDown8Data { get; set; }
        /// <summary>
        /// BYPASS ABS block (FFT)
        /// </summary>
        public UInt32 dwBypassAbsData { get; set; }
        /// <summary>
        /// BYPASS Down8
        /// </summary>
        public UInt32 dwBypassF2Data { get; set; }
        /// <summary>
        /// BYPASS NF
        /// </summary>
        public UInt32 dwBypassFshiftData { get; set; }
        /// <summary>
        /// Never read by this class; the corrector, NCO, Up8 and Tp bypasses come from the other
        /// dwBypass* fields.
        /// </summary>
        public UInt32 dwBypassWidwBypassNcoPlusHbDatandData { get; set; }
        /// <summary>
        /// BYPASS Up8
        /// </summary>
        public UInt32 dwBypassUp8Data { get; set; }
        /// <summary>
        /// BYPASS Tracking BLOCK
        /// </summary>
        public UInt32 dwBypassTpData { get; set; }

        /// <summary>
        /// BYPASS NCO_PLUS_HB DEMOD
        /// </summary>
        public UInt32 dwBypassNcoPlusHbData { get; set; }

        /// <summary>
        /// Настройка длительности импульсa сброса TP в отсчётах
        /// </summary>
        public UInt32 dwTpStepResp { get; set; }

        /// <summary>
        /// Loaded into LDemodResetData during a full configuration and in ReconfigureDemod, after
        /// the reset pulse that first writes zero.
        /// </summary>
        public UInt32 dwDemodResetData { get; set; }
        public UInt32 dwDemodFMNormCoefData { get; set; }
        public UInt32 dwDemodHbf1NumData { get; set; }
        public UInt32 dwDemodHbf2NumData { get; set; }
        /// <summary>
        /// Boolean flags become all-ones (0xFFFFFFFF) or zero when written to the 32-bit demod
        /// registers.
        /// </summary>
        public bool dwDemodInvTrueData { get; set; }
        public bool dwDemodMuxFmTrueData { get; set; }
        public uint dwDemodNcoPincData { get; set; }
    }
    
    /// <summary>
    /// Структура регистров ПДП ядра 
    /// </summary>
    public class DspDemodBlocks : DSPIntrProcessing<DspRegistersDemod>
    {
        /// <summary>
        /// Compile-time constant; code guarded by it is never compiled in while it stays false.
        /// </summary>
        public const bool m_DebugTimeInfo = false;

        /// <summary>
        /// Cached NCO tuning word; it only reaches the hardware in ExecuteStep, so
        /// SetNextDigitalFreq costs no bus transaction.
        /// </summary>
        private uint m_NCO_ftw;

        /// <summary>
        /// Stored from the context but not read anywhere in this class.
        /// </summary>
        private uint m_dwTwoStageProcessing;

        private bool m_bInverse;
        /// <summary>
        /// Флаг работы в инверсионном режиме
        /// </summary>
        public bool IsInversed
        {
            get => m_bInverse;
            set => m_bInverse = value;
        }


        /// <summary>
        /// ID, Bus and CoreName identify this core on the AXI-Lite bus; CoreName ends in a wildcard
        /// so variant names also match.
        /// </summary>
        public override string ID => "dsp_demod_confer";

        public override string Bus => "m_axi_lite";

        public override string CoreName => "veldelio_confer_demod*";

        private readonly object m_SyncRoot = new object();

        /// <summary>
        /// Последний валидный контекст ядра
        /// </summary>
        private MeasurementDemodCycleData lastData = new MeasurementDemodCycleData();

        public override event EventHandler OnArtifactEvent;

        /// <summary>
        /// Была ли выполнена инициализация ядра
        /// </summary>
        private Task<bool> taskGetArtifacts;
        /// <summary>
        /// Blocks on taskGetArtifacts; this class never assigns it, so it reports false while it
        /// is null.
        /// </summary>
        public bool IsInitialized => taskGetArtifacts != null && taskGetArtifacts.GetAwaiter().GetResult();

        public DspDemodBlocks(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            Log = LogManager.GetCurrentClassLogger();
            Log.Trace("ctor complete");
        }

        /// <summary>
        /// Only clears the initialized flag, which makes later configure, step and stop calls
        /// return early without touching registers.
        /// </summary>
        public void Finalizer(bool bForced)
        {
            m_bInitialized = false;
        }
        /// <summary>
        /// Последний конфигурационный контекст
        /// </summary>
        public MeasurementDemodCycleData LastConfiguredData => lastData;
        /// <summary>
        /// Сброс COFER
        /// </summary>
        public void ResetDemod()
        {
            // Writing zero to the reset register and then the start state pulses the demodulator
            // reset.
            m_pDspRegisters.LDemodResetData = 0;
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodResetData));
            WriteDSPApStartState();
        }

        /// <summary>
        /// Конфигурация ядра в начале измерений
        /// </summary>
        /// <param name="inData"></param>
        public override bool ConfigureDspBlocks(MeasurementCycleSync inData)
        {
            // An uninitialized core reports success, so callers do not treat a missing board as a
            // configuration error.
            if (!m_bInitialized)
                return true;

            // Any other context type is rejected without taking the lock or writing registers.
            if (inData is not MeasurementDemodCycleData lc)
            {
                return false;
            }
            // Locks the context so its change flag and fields are not modified while they are
            // copied into the register image.
            lock (lc.SyncRoot)
            {
                // The return value reports whether the hardware was actually reprogrammed,
                // captured before the flag is cleared.
                Boolean res = lc.bDspConfigurationChanged;

                if (lc.bDspConfigurationChanged)
                {
                    // Cleared first, so the same context is not reloaded on the next cycle unless
                    // the flag is set again.
                    lc.bDspConfigurationChanged = false;
                    // *** Сброс ПЧ
                    m_pDspRegisters.LDemodResetData = 0;
                    // The reset pulse comes before the new values so the core starts from a
                    // cleared state with the new settings.
                    WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodResetData));
                    WriteDSPApStartState();
                    //DDS
                    m_pDspRegisters.LTestNcopincData = lc.dwDDS_ftw;
                    //sources
                    m_pDspRegisters.LTestSelData = lc.dwTestSelData;
                    m_pDspRegisters.LTestEnaData = lc.dwTestEnaData;
                    m_pDspRegisters.LAdcSelData = lc.dwAdcSelData;
                    m_pDspRegisters.LAdc16Ort0Data = lc.dwAdc16Ort0Data;
                    m_pDspRegisters.LAdc16Ort1Data = lc.dwAdc16Ort1Data;
                    // Axierqbase
                    m_pDspRegisters.LAxisbramctrlData = lc.dwAxisbramctrlData;
                    //Filter
                    m_pDspRegisters.LFilterdecimationData = lc.dwFilterDecimation;
                    m_pDspRegisters.LFilterfarrowData = lc.dwReSamplingRate;
                    m_pDspRegisters.LWindowlenghtData = lc.dwFFTsize;
                    //dsp
                    m_pDspRegisters.LWindowwtypeData = lc.dwFFTwindowType;
                    // Copies coefficient arrays into fixed-size buffers in the register image. The
                    // FIR copy stops at the 58 registers, and a null dwFiltercoeff copies none.
                    unsafe
                    {
                        fixed (ulong* addr = m_pDspRegisters.LFiltercoeff)
                        {
                            for (int i = 0; i < Math.Min(lc.dwFiltercoeff?.Length ?? 0, 58); i++)
                            {
                                addr[i] = lc.dwFiltercoeff[i];
                            }
                        }

                        fixed (uint* addr = m_pDspRegisters.LFiltercorrectorcoeffre)
                        {
                            for (int i = 0; i < lc.dwLFiltercorrectorcoeffre.Length; i++)
                            {
                                addr[i] = lc.dwLFiltercorrectorcoeffre[i];
                            }
                        }

                        fixed (uint* addr = m_pDspRegisters.LFiltercorrectorcoeffim)
                        {
                            for (int i = 0; i < lc.dwLFiltercorrectorcoeffim.Length; i++)
                            {
                                addr[i] = lc.dwLFiltercorrectorcoeffim[i];
                            }
                        }
                    }

                    m_pDspRegisters.LBypassCorrectorData = lc.dwBypassCorrectorData;

                    m_pDspRegisters.LBypassFftData = lc.dwBypassFftData;
                    m_pDspRegisters.LBypassWindData = lc.dwBypassWindData;
                    m_pDspRegisters.LBypassAbsData = lc.dwBypassAbsData;
                    m_pDspRegisters.LBypassDown8Data = lc.dwBypassDown8Data;
                    m_pDspRegisters.LBypassF2Data = lc.dwBypassF2Data;
                    m_pDspRegisters.LBypassFshiftData = lc.dwBypassFshiftData;

                    // BYPASS 
                    m_pDspRegisters.LBypassNcoPlusHbData = lc.dwBypassNcoPlusHbData;
                    m_pDspRegisters.LBypassTpData = lc.dwBypassTpData;
                    m_pDspRegisters.LBypassUp8Data = lc.dwBypassUp8Data;
                    m_dwTwoStageProcessing = lc.dwTwoStageProcessing;
                    m_NCO_ftw = lc.NCO_ftw;
                    m_pDspRegisters.LTpStepRespData = lc.dwTpStepResp;
                    m_pDspRegisters.LDemodResetData = lc.dwDemodResetData;
                    m_pDspRegisters.LDemodFmNormcoeffData = lc.dwDemodFMNormCoefData;
                    m_pDspRegisters.LDemodHbf1NumData = lc.dwDemodHbf1NumData;
                    m_pDspRegisters.LDemodHbf2NumData = lc.dwDemodHbf2NumData;
                    // True becomes 0xFFFFFFFF, so every bit of the register is set, not just bit
                    // 0.
                    m_pDspRegisters.LDemodInvTrueData = (uint) (lc.dwDemodInvTrueData ? 0xFFFFFFFF : 0x0);
                    unsafe
                    {
                        fixed (uint* addr = m_pDspRegisters.LDemodlpfreload)
                        {
                            for (int i = 0; i < lc.dwLDemodlpfreload.Length; i++)
                            {
                                addr[i] = lc.dwLDemodlpfreload[i];
                            }
                        }
                    }
                    m_pDspRegisters.LDemodMuxFmTrueData = (uint) (lc.dwDemodMuxFmTrueData ? 0xFFFFFFFF : 0x0);
                    m_pDspRegisters.LDemodNcoPincData = lc.dwDemodNcoPincData;

                    // Forces an undefined mode before the bulk write so the mode set after it
                    // counts as a real change.
                    SwitchInternalDspMode(DspWorkMode.DspUndefinedMode);
                    m_CurrentMode = DspWorkMode.DspUndefinedMode;
                    // Транзакция 2 на запись данных в регистры
                    WriteDSPRegisters();
                    WriteDSPApStartState();

                    // dwDPMode 0 selects decomposition mode; every other value selects processing
                    // mode.
                    CurrentDspMode = lc.dwDPMode == 0 ? DspWorkMode.DspDecompositionMode : DspWorkMode.DspProcessingMode;
                }
                
                // Stored even when nothing changed, so LastConfiguredData always returns the most
                // recent context passed in.
                lastData = lc;
                return res;
            }

            
        }

        /// <summary>
        /// Устанавливает новое значение смещения от ЛЦП для экономии DMA Transaction
        /// </summary>
        /// <param name="_NCOFTW">Новое значение смещения ЛЦП</param>
        public void SetNextDigitalFreq(UInt32 _NCOFTW)
        {
            // Takes effect on the next ExecuteStep, which writes it together with the reset bits.
            m_NCO_ftw = _NCOFTW;
        }
        /// <summary>
        /// Настраивает BYPASS для FCORR для экономии DMA Transaction
        /// </summary>
        /// <param name="_FCBypass"></param>
        public void SetFCBypas(UInt32 _FCBypass)
        {
            // Written straight away as a single register, without a full configuration pass.
            m_pDspRegisters.LBypassCorrectorData = _FCBypass;
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LBypassCorrectorData));
        }

        public void ReconfigureDemod(MeasurementCycleSync inData)
        {
            // Uses a cast with as, so a context of another type gives null and throws on the first
            // field access. Unlike ConfigureDspBlocks, it takes no lock and skips the initialized
            // check.
            MeasurementDemodCycleData lc = inData as MeasurementDemodCycleData;
            // *** Сброс FINE PHASE
            m_pDspRegisters.LDemodResetData = lc.dwDemodResetData;
            m_pDspRegisters.LDemodFmNormcoeffData = lc.dwDemodFMNormCoefData;
            m_pDspRegisters.LDemodHbf1NumData = lc.dwDemodHbf1NumData;
            m_pDspRegisters.LDemodHbf2NumData = lc.dwDemodHbf2NumData;
            m_pDspRegisters.LDemodInvTrueData = (uint) (lc.dwDemodInvTrueData ? 0xFFFFFFFF : 0x0);
            unsafe
            {
                fixed (uint* addr = m_pDspRegisters.LDemodlpfreload)
                {
                    for (int i = 0; i < lc.dwLDemodlpfreload.Length; i++)
                    {
                        addr[i] = lc.dwLDemodlpfreload[i];
                    }
                }
            }
            m_pDspRegisters.LDemodMuxFmTrueData = (uint) (lc.dwDemodMuxFmTrueData ? 0xFFFFFFFF : 0x0);
            m_pDspRegisters.LDemodNcoPincData = lc.dwDemodNcoPincData;


            // Each register is written on its own, so only these demod fields change and the rest
            // of the core keeps its configuration.
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodResetData));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodFmNormcoeffData));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodHbf1NumData));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodHbf2NumData));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodInvTrueData));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodlpfreload));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodMuxFmTrueData));
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDemodNcoPincData));


        }
        public override bool IsInited
        {
            get
            {
                // Blocks the caller until initTask finishes, and reports false if initialization
                // never started.
                if (this.initTask != null) return this.initTask.GetAwaiter().GetResult();
                return false;
            }
        }

        [MethodMark]
        public override Boolean IsDspBlocksReady()
        {
            // Wait for DSP done signal
            if (!m_bInitialized) return false;
            ReadDSPRegisters();
            // Bit 2 (0x4) of ApCtrl is taken as the done flag of the processing step.
            return ((m_pDspRegisters.ApCtrl & 0x4) != 0);
        }

        [MethodMark]
        public override Boolean StopDsp()
        {
            if (!m_bInitialized) return false;
            // stop processing
            m_pDspRegisters.LDspResetAllData = 0;
            // Zero in the reset-all register, followed by the start state, halts processing.
            WriteNamedDSPRegister(nameof(m_pDspRegisters.LDspResetAllData));
            WriteDSPApStartState();
            return true;
        }


        /// <summary>
        /// Шаг ЛЦП
        /// </summary>
        /// <returns></returns>
        [MethodMark]
        public override int ExecuteStep()
        {
            if (!m_bInitialized)
                return -1;

            // Both branches currently write the same values, so IsInversed has no effect on the
            // step.
            if (IsInversed)
            {
                // Выставляем значение сдвига ЛЦП
                m_pDspRegisters.LNcoftwData = m_NCO_ftw;
                // выставляем Reset в True
                m_pDspRegisters.LDspResetAllData = 0x20;
                // Записываем в регистры
                WriteNamedDSPRegister(nameof(m_pDspRegisters.LDspResetAllData));
                WriteNamedDSPRegister(nameof(m_pDspRegisters.LNcoftwData));
            }
            else
            {
                // Выставляем значение сдвига ЛЦП
                m_pDspRegisters.LNcoftwData = m_NCO_ftw;
                // выставляем Reset в True
                m_pDspRegisters.LDspResetAllData = 0x20;
                // Записываем в регистры
                WriteNamedDSPRegister(nameof(m_pDspRegisters.LDspResetAllData));
                WriteNamedDSPRegister(nameof(m_pDspRegisters.LNcoftwData));
            }
            // Сброс вытсавления Done бита из ДСП
            coreIntrAck.SetIntr(0, 0);
            // RUN
            StartDsp();
            WriteDSPApStartState();
            // Дождались готовности
            int inarg =  WaitForHardwareState(() =>
            {
               
                coreIntRead.GetIntr(out uint f, out uint x);

                return (f != 0) ;
            },50000)? 0 : -3;
            // Writing all ones acknowledges the interrupt and lets the flag drop again.
            coreIntrAck.SetIntr(0xFFFFFFFF, 0);

            // Stage two waits for the flag to clear after the acknowledge, -102 on timeout; it
            // runs only if stage one succeeded.
            if(inarg == 0)
            {
                inarg = WaitForHardwareState(() =>
               {
                   coreIntRead.GetIntr(out uint f, out uint x);

                   return (f == 0);
               }, 50000)? 0 : -102;
            }

            return inarg;
        }

    }
}
