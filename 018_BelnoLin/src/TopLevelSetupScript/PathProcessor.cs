/*
 * Turns the GUI settings into a measurement plan. It chooses which receive path (DC, ADC12, ADC16,
 * or DC joined to one ADC path) covers the requested span in FFT mode and in swept mode, computes
 * decimation, FFT-bin and sweep-filter parameters, estimates sweep time and builds the span and
 * analog-point lists for the scheduler. The three path objects are rebuilt on every calculation
 * and reach the processor through a static reference set in Init, so Init must run after state is
 * assigned. DC is always calculated before the ADC paths, because their mixed-span values read its
 * results. Change events fire only for non-silent calculations.
 */
using DALVIRA.Abstraction;
using BelnoLin.SchedulerDataTypes;
using BelnoLin.SystemState;
using static BelnoLin.SchedulerDataTypes.SPAN_setup_enum;
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Linq;
using NLog;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace BelnoLin.TopLevelSetupScript
{
    /// <summary>
    /// The public entry points are the Calculate overloads, the GetCase searches and GetSweep. All
    /// of them share the mutable fields below, so each call overwrites the path objects, validity
    /// flags and selected paths left by the previous one. getInstance hands out one shared object,
    /// but the constructor is public, so other instances can also be made.
    /// </summary>
    public class PathProcessor : IArtifact
    {
        private Logger Log;
        public PathProcessor()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        //PUBLIC INTERFACE

        public event EventHandler OnArtifactEvent;

        public string Type => "sw_scheduler";
        public string ID => "path_processor";
        public string Parameter => "";

        private static PathProcessor instance;

        /// <summary>
        /// Creates the shared instance on the first call and returns the same object afterwards. It
        /// does not call Init, so callers still have to assign state and call Init before any
        /// calculation.
        /// </summary>
        public static PathProcessor getInstance()
        {
            if (instance == null)
            {
                instance = new PathProcessor();
            }
            return instance;
        }

        public event EventHandler PrecalcualtionsComplete;
        public event EventHandler<double> SweepTimeChanged;
        public event EventHandler<double> RBWChanged;
        public event EventHandler<Path_enum> SweepModeChanged;
        public event EventHandler<(string, bool)> GuiElementStateChanged;

        /// <summary>
        /// These wrappers drop the notification while silentCalculation is set, so the silent
        /// calculations used by the searches and by GetSweep leave listeners untouched.
        /// PrecalcualtionsComplete is the only event raised without that check, and it is sent with
        /// a null sender.
        /// </summary>
        void OnSweepTimeChanged(double ST)
        {
            if (!silentCalculation)
                SweepTimeChanged?.Invoke(this, ST);
        }

        void OnRBWChanged(double RBW)
        {
            if (!silentCalculation)
                RBWChanged?.Invoke(this, RBW);
        }

        void OnSweepModeChanged(Path_enum path)
        {
            if (!silentCalculation)
                SweepModeChanged?.Invoke(this, path);
        }

        void OnGuiElementStateChanged((string, bool) state)
        {
            if (!silentCalculation)
                GuiElementStateChanged?.Invoke(this, state);
        }

        void OnPrecalcualtionsComplete()
        {
            PrecalcualtionsComplete?.Invoke(null, null);
        }

        /// <summary>
        /// Order matters here: the static back-reference must be set before RefreshPath, because
        /// every path constructor reads pathProcessor.state, and state must already be assigned.
        /// After this, every SomeDataWasUpdated notification triggers a full non-silent
        /// recalculation.
        /// </summary>
        public void Init()
        {
            // Соотносим static с объектом для обратных ссылок
            PathState.pathProcessor = this;
            state.SomeDataWasUpdated += State_SomeDataWasUpdated;

            RefreshPath();
        }

        /// <summary>
        /// Replaces all three path objects with fresh ones whose base frequencies, sampling rates
        /// and capability flags come from the current state. Everything from the previous
        /// calculation is discarded, including isSubspan flags and DTOs, so reading DC, ADC12 or
        /// ADC16 right after this gives constructor defaults until RenewParameters and the
        /// calculation passes have run.
        /// </summary>
        private void RefreshPath()
        {
            DC = new DC_Path();
            ADC12 = new ADC12_Path();
            ADC16 = new ADC16_Path();
        }

        //PRIVATE PROPERTIES
        private bool silentCalculation;

        /// <summary>
        /// calculationValid becomes true only after a pass gets through path selection, mode choice
        /// and sweep-time estimation without an exception, and it is reset at the start of each
        /// pass. silentCalculation above is set by every Calculate call and stays in place until
        /// the next one.
        /// </summary>
        public bool calculationValid = false;
        public SystemState.SystemState state;
        /// <summary>
        /// These are the settings the whole calculation reads. Normally they are a copy of
        /// state.GUI_o, and the calculation writes back into them: a corrected RBW and the chosen
        /// FFT or sweep mode.
        /// </summary>
        public SystemState.SystemState.GUI currentSettings;

        // VALUES TYPES
        private bool WideBW_span = false;
        /// <summary>
        /// Together with WideBW_span above and HiGain_span below, this holds requirements of the
        /// current settings that every path's RenewParameters recomputes. Wide bandwidth is needed
        /// when RBW exceeds state.WideBW_freq, wide dynamic range when WideDynON is set, and high
        /// gain when REF_level is below HiGain_RefLevel. The first two feed each path's isPossible;
        /// HiGain_span only changes the DC-versus-ADC16 preference in CalculatePath.
        /// </summary>
        private bool WideDynamic_span = false;
        private bool HiGain_span = false;

        // FREQUENCY VALUES
        public bool INV = false;

        // SPAN CHARACTERISTICS
        internal SPAN_setup_enum current_path_fft = SPAN_setup_enum.NULL;
        /// <summary>
        /// Path chosen for swept measurement by CalculatePath; current_path_fft above holds the FFT
        /// choice. current_path_result copies whichever of the two the selected mode uses. NULL
        /// means no path can do that mode.
        /// </summary>
        internal SPAN_setup_enum current_path_sweep = SPAN_setup_enum.NULL;
        public SPAN_setup_enum current_path_result = SPAN_setup_enum.NULL;

        /// <summary>
        /// Set by CheckSubspans. SinglePathSpan is set when one possible path covers the whole
        /// span. MixSpan is set when no path does and DC takes the start, so the span is split
        /// between DC and an ADC path.
        /// </summary>
        private bool SinglePathSpan = false;
        private bool MixSpan = false;
        private bool spanParamsValid = false;
        private bool sweepTimeParamsValid = false;
        /// <summary>
        /// The nullable flags are filled by CheckPossibleErrors, where null means the check does
        /// not apply to the current span mode. CalculatePath compares them with == true, so null
        /// counts the same as invalid.
        /// </summary>
        private bool? sweepADC12ParamsValid = false;
        private bool? sweepADC16ParamsValid = false;
        private bool? fFTADC12ParamsValid = false;
        private bool? fFTADC16ParamsValid = false;
        private bool? zeroSpanParamsValid = false;

        internal DC_Path DC;
        internal ADC12_Path ADC12;
        internal ADC16_Path ADC16;

        /// <summary>
        /// Decides which paths take part. If any possible path contains the whole span, a path is a
        /// subspan only when it alone contains it. Otherwise the span is split: DC takes part when
        /// its range contains the lower bound, and an ADC path when its range contains the upper
        /// bound. A path that is not possible never takes part.
        /// </summary>
        private void CheckSubspans()
        {
            SinglePathSpan = DC.SpanInclude && DC.isPossible || ADC12.SpanInclude && ADC12.isPossible || ADC16.SpanInclude && ADC16.isPossible;
            DC.isSubspan = SinglePathSpan ? DC.SpanInclude && DC.isPossible : DC.StartSpanInclude && DC.isPossible;
            ADC16.isSubspan = SinglePathSpan ? ADC16.SpanInclude && ADC16.isPossible : ADC16.StopSpanInclude && ADC16.isPossible;
            ADC12.isSubspan = SinglePathSpan ? ADC12.SpanInclude && ADC12.isPossible : ADC12.StopSpanInclude && ADC12.isPossible;
        }

        /// <summary>
        /// Runs a calculation on caller-supplied settings without disturbing currentSettings: a
        /// copy of them is kept, tmpGUI is used for the pass, and then the copy is put back. tmpGUI
        /// itself is modified by the pass (RBW correction, mode choice). The path objects, DTOs and
        /// selected paths keep the results for tmpGUI, and FreqCounterSweeplist relies on this when
        /// it builds spans right afterwards.
        /// </summary>
        public bool Calculate(SystemState.SystemState.GUI tmpGUI, bool silent = false)
        {
            var tempGUI = currentSettings with { };
            currentSettings = tmpGUI;
            silentCalculation = silent;
            var res = AnotherRecalculateMethod();
            currentSettings = tempGUI;
            return res;
        }

        /// <summary>
        /// With separate false, the settings are first re-copied from state.GUI_o. With separate
        /// true, currentSettings is used as it stands, which the GetCase searches depend on because
        /// they write candidate values straight into it.
        /// </summary>
        public bool Calculate(bool separate = false, bool silent = false)
        {
            if (!separate)
            {
                currentSettings = state.GUI_o with { };
            }

            silentCalculation = silent;
            return AnotherRecalculateMethod();
        }

        /// <summary>
        /// Set by CalculatePath when a zero-span setup on ADC16 hits a decimation error and RBW is
        /// raised. RBW_Error makes AnotherRecalculateMethod repeat the whole pass; RBW_Corrected
        /// makes it report the new RBW.
        /// </summary>
        bool RBW_Error = false;
        bool RBW_Corrected = false;

        /// <summary>
        /// Runs one full pass, repeated for as long as CalculatePath asks for an RBW retry. It
        /// returns calculationValid, so a pass that threw inside the guarded block yields false
        /// after its message is logged.
        /// </summary>
        private bool AnotherRecalculateMethod()
        {
            // Each repetition starts from fresh path objects, so values from a pass abandoned for
            // an RBW retry do not carry into the next one.
            do
            {
                RBW_Error = false;
                RBW_Corrected = false;
                calculationValid = false;
                // ### Reload path parameters
                RefreshPath();

                // Specify Span Parameters
                WideBW_span = currentSettings.RBW > state.WideBW_freq;
                WideDynamic_span = currentSettings.WideDynON;

                // Преобразуем параметры из GUI
                DC.RenewParameters();
                ADC12.RenewParameters();
                ADC16.RenewParameters();
                // Needs the include and isPossible flags that RenewParameters just set. The
                // MixSpan line below in turn needs the subspan flags set here.
                CheckSubspans();
                MixSpan = DC.isSubspan && !SinglePathSpan;

                // ### Calculate path parameters
                DC.Recalculate();
                // Each path runs four steps in this order. Recalculate (just above for DC) gives
                // the FFT parameters. GF_Base gives the sweep-filter values. AdditionalCalc gives
                // the FFT layout and reads the rate and step from GF_Base. GF_Additional then lays
                // out the swept analog points. DC must finish first, because with MixSpan set the
                // ADC paths start right after DC's last FFT bin and sweep point.
                DC.timepath.GF_Base();
                DC.AdditionalCalc();
                DC.timepath.GF_Additional();

                // ### Calculate AD12 parameters
                ADC12.Recalculate();
                ADC12.timepath.GF_Base();
                ADC12.AdditionalCalc();
                ADC12.timepath.GF_Additional();

                // ### Calculate AD16 parameters
                ADC16.Recalculate();
                ADC16.timepath.GF_Base();
                ADC16.AdditionalCalc();
                ADC16.timepath.GF_Additional();

                // Only these steps are guarded. An exception from the per-path passes above, such
                // as the NaN check in GF_Additional, leaves this method.
                try
                {
                    // The validity flags must exist before CalculatePath reads them, and
                    // SweepModeCalc needs the selected paths. CheckPossibleErrors sees
                    // current_path_sweep as left by the previous pass, because CalculatePath only
                    // sets it afterwards.
                    CheckPossibleErrors();
                    CalculatePath();

                    SweepModeCalc();

                    double tmpST;
                    // The estimated time and the reported path follow Selected_path. Any other
                    // value gives a time of 0 and leaves current_path_result unchanged.
                    switch (currentSettings.Selected_path)
                    {
                        case Path_enum.FFT:
                            tmpST = CalcST_FFT();
                            current_path_result = current_path_fft;
                            break;
                        case Path_enum.Sweep:
                            tmpST = CalcST_Sweep();
                            current_path_result = current_path_sweep;
                            break;
                        default:
                            tmpST = 0;
                            break;
                    }

                    calculationValid = true;

                    // Listeners hear about sweep time only when the estimate differs from the
                    // setting. The mode is announced on every pass that gets this far.
                    if (tmpST != currentSettings.SweepTime)
                    {
                        OnSweepTimeChanged(tmpST);
                    }

                    OnSweepModeChanged(currentSettings.FFT_Sweep_sel);
                }
                catch (Exception e)
                {
                    Log.Warn(e.Message);
                }

                // The new RBW is reported even when the pass failed, because it has already been
                // written into currentSettings.
                if (RBW_Corrected)
                {
                    OnRBWChanged(currentSettings.RBW);
                }

                // state.lastCalcSucceed mirrors every pass, including passes that are then
                // repeated for an RBW retry.
                state.lastCalcSucceed = calculationValid;
            } while (RBW_Error);

            return calculationValid;
        }

        /// <summary>
        /// Handles the state's update notification. It recalculates from state.GUI_o with events
        /// enabled and then signals scriptCompleted, so a waiter is released even when the
        /// calculation returned false.
        /// </summary>
        private void State_SomeDataWasUpdated(object sender, EventArgs e)
        {
            Calculate();
            state.scriptCompleted.Set();
        }

        /// <summary>
        /// Fills the per-path validity flags used by CalculatePath; in zero span the sweep and FFT
        /// flags are null. Otherwise, a sweep setup is valid when its filter has no decimation
        /// error, needs fewer analog points than state.max_N_AP and has at least one sample per
        /// analog point. An FFT setup is valid when its window zoom lies between
        /// min_len_WinFFT/NFFT and 1 and its IF analog points stay below max_N_AP.
        /// </summary>
        private void CheckPossibleErrors()
        {
            // CHECK SWEEP PARAMETERS
            sweepADC12ParamsValid = currentSettings.SpanMode != SpanModeEnum.Zero ?
                !ADC12.timepath.DTO.DecErr_Setup && ADC12.timepath.DTO.N_AP_GF < state.max_N_AP && ADC12.timepath.DTO.N_samp_Sweep >= 1 : null;

            sweepADC16ParamsValid = currentSettings.SpanMode != SpanModeEnum.Zero ?
                !ADC16.timepath.DTO.DecErr_Setup && ADC16.timepath.DTO.N_AP_GF < state.max_N_AP && ADC16.timepath.DTO.N_samp_Sweep >= 1 : null;

            // CHECK FFT PARAMETERS
            fFTADC12ParamsValid = currentSettings.SpanMode != SpanModeEnum.Zero ?
                ADC12.DTO.WIN_zoom_need >= state.min_len_WinFFT / currentSettings.NFFT &&
                    ADC12.DTO.WIN_zoom_need <= 1 && ADC12.DTO.N_AP_IFpath < state.max_N_AP : null;

            fFTADC16ParamsValid = currentSettings.SpanMode != SpanModeEnum.Zero ?
                ADC16.DTO.WIN_zoom_need >= state.min_len_WinFFT / currentSettings.NFFT &&
                    ADC16.DTO.WIN_zoom_need <= 1 && ADC16.DTO.N_AP_IFpath < state.max_N_AP : null;

            // Only zero span gets a value here: whether the sweep filter is free of decimation
            // errors. It checks ADC12's filter when the last chosen sweep path was ADC12, and
            // ADC16's filter otherwise.
            zeroSpanParamsValid = currentSettings.SpanMode != SpanModeEnum.Zero
                ? null
                : current_path_sweep == SPAN_setup_enum.ADC12 ? !ADC12.timepath.DTO.DecErr_Setup : !ADC16.timepath.DTO.DecErr_Setup;

            // Compares the requested sweep time with ADC16's minimum, whatever path is chosen.
            sweepTimeParamsValid = currentSettings.SweepTime >= ADC16.timepath.DTO.minST_Setup;
        }

        // Функции расчетов времени свипа для каждого режима
        private double CalcST_FFT()
        {
            // FFT-mode time for each path: digital points (full analog points times points each,
            // plus the tail points), times NFFT samples at the decimated rate, scaled by window
            // zoom and RBW/VBW. Example: 2 full points of 3 plus 1 tail is 7. Then 7 × 1024 /
            // 1.024 MHz = 7 ms, × zoom 0.5 = 3.5 ms, × RBW/VBW 3 = 10.5 ms.
            double st_ADC12 = (ADC12.DTO.NFullAP_IFpath * ADC12.DTO.N_DP_FullAP_IFpath + ADC12.DTO.N_DP_TailAP_IFpath) * currentSettings.NFFT /
                       ADC12.DTO.Dec_FS * ADC12.DTO.WIN_zoom_need * currentSettings.RBW / currentSettings.VBW;
            double st_ADC16 = (ADC16.DTO.NFullAP_IFpath * ADC16.DTO.N_DP_FullAP_IFpath + ADC16.DTO.N_DP_TailAP_IFpath) * currentSettings.NFFT /
                       ADC16.DTO.Dec_FS * ADC16.DTO.WIN_zoom_need * currentSettings.RBW / currentSettings.VBW;
            // DC uses ADC16's decimated rate and zoom. DC and ADC16 share the sampling frequency
            // and minimum decimation, so Recalculate gives both the same values. DC's digital
            // point count is N_DP, the number of FFTs across its bins.
            double st_DC = DC.DTO.N_DP * currentSettings.NFFT /
                           ADC16.DTO.Dec_FS * ADC16.DTO.WIN_zoom_need * currentSettings.RBW / currentSettings.VBW;

            double TMP;
            // Combined selections add the times of both parts.
            switch (current_path_fft)
            {
                case SPAN_setup_enum.ADC12:
                    TMP = st_ADC12;
                    break;
                case SPAN_setup_enum.ADC16:
                    TMP = st_ADC16;
                    break;
                case DC_ADC12:
                    TMP = st_DC + st_ADC12;
                    break;
                case DC_ADC16:
                    TMP = st_DC + st_ADC16;
                    break;
                case SPAN_setup_enum.DC:
                    TMP = st_DC;
                    break;
                default:
                    TMP = 123456;
                    break;
            }

            return TMP;
        }

        /// <summary>
        /// Swept-mode time taken from the chosen path's setST_Setup. For DC_ADC12, each part is
        /// weighted by the share of the span on its side of DC.UpperBaseFrequency: a span from 0 to
        /// 100 MHz with the DC edge at 40 MHz gives 0.4 × DC time + 0.6 × ADC12 time. Every other
        /// selection, including DC, DC_ADC16 and NULL, falls through to ADC16's time.
        /// </summary>
        private double CalcST_Sweep()
        {
            double TMP;
            switch (current_path_sweep)
            {
                case SPAN_setup_enum.ADC12:
                    TMP = ADC12.timepath.DTO.setST_Setup;
                    break;
                case DC_ADC12:
                    TMP = DC.timepath.DTO.setST_Setup * (DC.UpperBaseFrequency - currentSettings.SpanLowerBound) / currentSettings.SPAN +
                           ADC12.timepath.DTO.setST_Setup * (currentSettings.SpanUpperBound - DC.UpperBaseFrequency) / currentSettings.SPAN;
                    break;
                case SPAN_setup_enum.ADC16:
                default:
                    TMP = ADC16.timepath.DTO.setST_Setup;
                    break;
            }
            return TMP;
        }

        /// <summary>
        /// Fixes FFT or sweep mode and which GUI controls are enabled; zero span always forces
        /// sweep. Otherwise, an impossible combination throws, and AnotherRecalculateMethod logs
        /// that as a failed pass. If only one mode has a path, it is forced in Auto and the mode
        /// controls are disabled. If both exist, the controls are enabled and, in Auto, the faster
        /// mode wins, with ties going to sweep. During Calculate(GUI) these writes land in the
        /// object passed in.
        /// </summary>
        private void SweepModeCalc()
        {
            if (currentSettings.SpanMode == SpanModeEnum.Zero)
            {
                if (current_path_sweep == SPAN_setup_enum.NULL)
                    throw new Exception("По логике Петра заданный свип невозможен");

                currentSettings.FFT_Sweep_auto = AutoManual.Auto;
                currentSettings.FFT_Sweep_sel = Path_enum.Sweep;
                OnGuiElementStateChanged((".AutoDSPPath", false));
                OnGuiElementStateChanged((".DSPPath", false));
            }
            else
            {
                if ((current_path_sweep == SPAN_setup_enum.NULL && current_path_fft == SPAN_setup_enum.NULL))
                    throw new Exception("По логике Петра заданный свип невозможен");
                if (current_path_fft == SPAN_setup_enum.NULL)
                {
                    currentSettings.FFT_Sweep_auto = AutoManual.Auto;
                    currentSettings.FFT_Sweep_sel = Path_enum.Sweep;
                    OnGuiElementStateChanged((".AutoDSPPath", false));
                    OnGuiElementStateChanged((".DSPPath", false));
                }
                else if (current_path_sweep == SPAN_setup_enum.NULL)
                {
                    currentSettings.FFT_Sweep_auto = AutoManual.Auto;
                    currentSettings.FFT_Sweep_sel = Path_enum.FFT;
                    OnGuiElementStateChanged((".AutoDSPPath", false));
                    OnGuiElementStateChanged((".DSPPath", false));
                }
                else
                {
                    OnGuiElementStateChanged((".AutoDSPPath", true));
                    OnGuiElementStateChanged((".DSPPath", true));
                    // Both estimates use the paths just selected. With FFT at 5 ms and sweep at 20
                    // ms, FFT is chosen.
                    if (currentSettings.FFT_Sweep_auto == AutoManual.Auto)
                    {
                        double FFTsweeptime = CalcST_FFT();
                        double Sweeptime = CalcST_Sweep();
                        if (FFTsweeptime < Sweeptime)
                        {
                            currentSettings.FFT_Sweep_sel = Path_enum.FFT;
                        }
                        else
                        {
                            currentSettings.FFT_Sweep_sel = Path_enum.Sweep;
                        }
                    }
                }
            }

            // The frequency-counter detector overrides the choices above: the mode and VBW
            // controls are disabled whatever the span mode.
            if (currentSettings.DetectorType == DetectorType.FreqCounter)
            {
                OnGuiElementStateChanged((".AutoDSPPath", false));
                OnGuiElementStateChanged((".DSPPath", false));
                OnGuiElementStateChanged((".VBW", false));
                OnGuiElementStateChanged((".VBWMode", false));
                OnGuiElementStateChanged((".RBWVBWRatioMode", false));
                OnGuiElementStateChanged((".RBWVBWRatio", false));
            }
            else
            {
                OnGuiElementStateChanged((".VBW", true));
                OnGuiElementStateChanged((".VBWMode", true));
                OnGuiElementStateChanged((".RBWVBWRatioMode", true));
                OnGuiElementStateChanged((".RBWVBWRatio", true));
            }

            // Sweep time stays editable only for swept measurement without the frequency counter.
            if (currentSettings.FFT_Sweep_sel == Path_enum.FFT || currentSettings.DetectorType == DetectorType.FreqCounter)
            {
                OnGuiElementStateChanged((".AutoSweepTime", false));
                OnGuiElementStateChanged((".SweepTime", false));
            }
            else
            {
                OnGuiElementStateChanged((".AutoSweepTime", true));
                OnGuiElementStateChanged((".SweepTime", true));
            }
        }

        // ### SWEEP TIME PARAMETERS

        public (double freq, double span, double rbw) GetCaseDC(double est_freq)
        {
            // Searches for a CF, span and RBW that put est_freq inside a span the DC path fully
            // covers and that calculate successfully. It returns a NaN triple when est_freq is
            // above DC_RFmax or nothing fits. Candidates are written into currentSettings and
            // checked with Calculate(true, true), so the search stays silent. Before returning,
            // state.GUI_o is restored from the snapshot taken here and recalculated, which also
            // rebuilds currentSettings.
            SystemState.SystemState.GUI curr_cfg = state.GUI_o with { };

            // Search grid: CF starts at est_freq/2 and takes 100 steps of 1 MHz, span runs from 1
            // to 30 MHz, and RBW starts at 100 kHz in 1 kHz steps. The first hit in loop order
            // wins, so a smaller CF is preferred first, then a smaller span, then a smaller RBW.
            var SF = est_freq / 2;
            var SF_Step = 1000000.0;
            var SF_Step_Count = 100;
            var SP_Start = 1000000.0;
            var SP_Step = 1000000.0;
            var SP_Step_Count = 30;
            var RB_Start = 100000.0;
            var RB_Step = 1000.0;
            var RB_Step_Count = 6000;

            if (est_freq <= state.HW_Constants_o.DC_RFmax)
            {
                for (int i = 0; i < SF_Step_Count; i++)
                {
                    double sf_temp = SF + i * SF_Step;
                    for (int j = 0; j < SP_Step_Count; j++)
                    {
                        double sp_temp = SP_Start + j * SP_Step;
                        for (int k = 0; k < RB_Step_Count; k++)
                        {
                            double rb_temp = RB_Start + k * RB_Step;

                            // RBW must stay below span/3.5. For a 1 MHz span the loop stops before
                            // 285.7 kHz, so k runs from 0 to 185; larger spans allow more RBW
                            // steps.
                            if (rb_temp * 3.5 >= sp_temp)
                                break;

                            // est_freq must lie strictly inside the candidate span. Example: with
                            // est_freq 2 MHz and CF 1 MHz, a 2 MHz span (0 to 2 MHz) fails, and
                            // the 3 MHz span (−0.5 to 2.5 MHz) is the first to pass.
                            if ((est_freq > sf_temp - sp_temp / 2) && (est_freq < sf_temp + sp_temp / 2))
                            {
                                currentSettings.CF = sf_temp;
                                currentSettings.SPAN = sp_temp;
                                currentSettings.SpanLowerBound = sf_temp - sp_temp / 2;
                                currentSettings.SpanUpperBound = sf_temp + sp_temp / 2;
                                currentSettings.RBW = rb_temp;
                                // The state's internal values are updated for the candidate before
                                // the paths are rebuilt and renewed. That way the range test below
                                // is made against this candidate.
                                state.UpdateInternalValues();

                                RefreshPath();
                                DC.RenewParameters();
                                ADC12.RenewParameters();
                                ADC16.RenewParameters();

                                // DC.SpanInclude is tested on the paths renewed just above.
                                // Calculate then rebuilds them and runs the full pass, which must
                                // return true.
                                bool valid = DC.SpanInclude && Calculate(true, true);

                                if (valid)
                                {
                                    state.GUI_o = curr_cfg;
                                    state.UpdateInternalValues();
                                    Calculate(false, true);

                                    return (sf_temp, sp_temp, rb_temp);
                                }
                            }
                        }
                    }
                }

                state.GUI_o = curr_cfg;
                state.UpdateInternalValues();
                Calculate(false, true);
            }
            return (double.NaN, double.NaN, double.NaN);
        }

        public (double freq, double span, double rbw) GetCaseADC16(double est_freq)
        {
            // Same search for ADC16, applicable only when est_freq is at least IF3_RFmin. est_freq
            // must sit within span/4 of CF; for example, CF 10 MHz with a 4 MHz span accepts
            // est_freq strictly between 9 and 11 MHz. The ADC16 range must contain the whole span,
            // and after calculation the ADC16 IF path must need exactly one analog point.
            SystemState.SystemState.GUI curr_cfg = state.GUI_o with { };

            var CF_base = est_freq / 2;
            var CF_step = 1000000;
            var CF_step_count = 100;
            var Span_base = 1000000;
            var Span_step = 1000000;
            var Span_step_count = 30;
            var RBW_base = 100000;
            var RBW_step = 1000;
            var RBW_step_count = 6000;

            if (est_freq >= state.HW_Constants_o.IF3_RFmin)
            {
                for (int i = 0; i < CF_step_count; i++)
                {
                    double cf_temp = CF_base + i * CF_step;
                    for (int j = 0; j < Span_step_count; j++)
                    {
                        double span_temp = Span_base + j * Span_step;
                        for (int k = 0; k < RBW_step_count; k++)
                        {
                            double rbw_temp = RBW_base + k * RBW_step;

                            if (rbw_temp * 3.5 >= span_temp)
                                break;

                            if ((est_freq > cf_temp - span_temp / 4) && (est_freq < cf_temp + span_temp / 4))
                            {
                                currentSettings.CF = cf_temp;
                                currentSettings.SPAN = span_temp;
                                currentSettings.SpanLowerBound = cf_temp - span_temp / 2;
                                currentSettings.SpanUpperBound = cf_temp + span_temp / 2;
                                currentSettings.RBW = rbw_temp;
                                state.UpdateInternalValues();

                                RefreshPath();
                                DC.RenewParameters();
                                ADC12.RenewParameters();
                                ADC16.RenewParameters();

                                bool valid = !DC.isSubspan && ADC16.SpanInclude && Calculate(true, true);

                                // Checked on the ADC16 object that the calculation just built.
                                // Anything other than one analog point rejects the candidate.
                                if (ADC16.DTO.N_AP_IFpath != 1)
                                {
                                    valid = false;
                                }

                                if (valid)
                                {
                                    state.GUI_o = curr_cfg;
                                    state.UpdateInternalValues();
                                    Calculate(false, true);

                                    return (cf_temp, span_temp, rbw_temp);
                                }
                            }
                        }
                    }
                }

                state.GUI_o = curr_cfg;
                state.UpdateInternalValues();
                Calculate(false, true);
            }
            return (double.NaN, double.NaN, double.NaN);
        }

        /// <summary>
        /// Static, so it serialises GetCaseADC12 workers across all instances. Every worker writes
        /// the shared currentSettings and path objects, which is why each candidate check runs
        /// under this lock.
        /// </summary>
        private static object locker = new();

        /// <summary>
        /// Parallel search for an ADC12-only setup, applicable when est_freq is at least IF3_RFmin.
        /// Parallel.For's upper bound is exclusive, so the CF index runs 1 to 49 and the span index
        /// 1 to 29: CF starts 1 MHz above est_freq/2 and spans start at 2 MHz. A candidate passes
        /// when ADC12 alone contains the span, neither DC nor ADC16 takes part, the calculation
        /// succeeds and ADC12 needs one IF analog point. Which passing candidate is returned
        /// depends on thread timing.
        /// </summary>
        public (double freq, double span, double rbw) GetCaseADC12(double est_freq)
        {
            SystemState.SystemState.GUI curr_cfg = state.GUI_o with { };

            var CF_base = est_freq / 2;
            var CF_step = 1000000;
            var CF_step_count = 50;
            var Span_base = 1000000;
            var Span_step = 1000000;
            var Span_step_count = 30;
            var RBW_base = 100000;
            var RBW_step = 1000;
            var RBW_step_count = 6000;


            // Starts signalled. The first worker to find a valid candidate resets it, and every
            // later worker then skips its checks because WaitOne(0) returns false at once.
            var myevent = new ManualResetEvent(true);
            (double freq, double span, double rbw) result = (double.NaN, double.NaN, double.NaN);

            if (est_freq >= state.HW_Constants_o.IF3_RFmin)
            {
                Parallel.For(1, CF_step_count, (i, loopState) =>
                {
                    double cf_temp = CF_base + i * CF_step;
                    Parallel.For(1, Span_step_count, (j) =>
                    {
                        double span_temp = Span_base + j * Span_step;
                        for (int k = 0; k < RBW_step_count; k++)
                        {
                            double rbw_temp = RBW_base + k * RBW_step;

                            if (rbw_temp * 3.5 >= span_temp)
                                break;

                            if ((est_freq > cf_temp - span_temp / 2) && (est_freq < cf_temp + span_temp / 2))
                            {
                                lock (locker)
                                {
                                    // continue moves on to the next RBW; the loops keep running
                                    // until their ranges end.
                                    if (!myevent.WaitOne(0))
                                        continue;
                                    currentSettings.CF = cf_temp;
                                    currentSettings.SPAN = span_temp;
                                    currentSettings.SpanLowerBound = cf_temp - span_temp / 2;
                                    currentSettings.SpanUpperBound = cf_temp + span_temp / 2;
                                    currentSettings.RBW = rbw_temp;
                                    state.UpdateInternalValues();

                                    RefreshPath();
                                    DC.RenewParameters();
                                    ADC12.RenewParameters();
                                    ADC16.RenewParameters();
                                    // Unlike the DC and ADC16 searches, the subspan flags are
                                    // recomputed here, so the isSubspan tests below reflect this
                                    // candidate.
                                    CheckSubspans();
                                    bool valid = !DC.isSubspan && !ADC16.isSubspan && ADC12.SpanInclude && ADC12.isSubspan && Calculate(true, true);

                                    if (ADC12.DTO.N_AP_IFpath != 1)
                                    {
                                        valid = false;
                                    }

                                    if (valid)
                                    {
                                        myevent.Reset();
                                        result = (cf_temp, span_temp, rbw_temp);
                                    }
                                }
                            }
                        }
                    });
                });

                // Restored whether or not a candidate was found, as long as est_freq passed the
                // range check.
                state.GUI_o = curr_cfg;
                state.UpdateInternalValues();
                Calculate(false, true);
            }
            return result;
        }

        // ### CALCS PARAMETERS START

        private (SPAN_setup_enum, SPAN_setup_enum) CalculatePath(SystemState.SystemState.GUI listGUI = null)
        {
            // Chooses the FFT path and the sweep path from the subspan flags and validity flags,
            // stores them in current_path_fft and current_path_sweep, and returns them. A mode
            // with no qualifying path stays NULL. The RBW-retry exit returns early without
            // touching the stored fields.
            listGUI ??= currentSettings;

            // The readiness events are created signalled, so these waits return at once unless the
            // events have been reset.
            DC.isReady.WaitOne();
            ADC12.isReady.WaitOne();
            ADC16.isReady.WaitOne();

            // Режим для FFT и Sweep
            SPAN_setup_enum fft_pathSelection = NULL;
            SPAN_setup_enum sweep_pathSelection = NULL;

            // Различие режимов для PureFFT и SA
            bool normalCheck = SinglePathSpan ?
                (!DC.isSubspan && !ADC16.isSubspan && !ADC12.isSubspan) :
                (!DC.isSubspan || (!ADC16.isSubspan && !ADC12.isSubspan));
            // Selection proceeds only when the span lies above DC's lower base frequency, below
            // ADC12's upper base frequency, and normalCheck is false. In single-path mode
            // normalCheck is true when no path takes part. In a split span it is true when DC is
            // not taking the start or neither ADC path is taking the stop.
            bool fftBoundCheck = (listGUI.SpanLowerBound > DC.LowerBaseFrequency);
            bool sweepBoundCheck = (listGUI.SpanUpperBound < ADC12.UpperBaseFrequency);

            if (fftBoundCheck && sweepBoundCheck && !normalCheck)
            {
                if (listGUI.SpanMode == SpanModeEnum.Zero) // В режиме ZeroSpan
                {
                    //Основной свип можно сделать без ADC12 если контур спана очень мал и находится в интервале спана ADC16
                    if (ADC16.timepath.DTO.DecErr_Setup == false)
                    {
                        // DC wins unless ADC16 also covers the span while high gain is requested;
                        // ADC16 is the next choice.
                        if (DC.isSubspan && !(ADC16.isSubspan && HiGain_span))
                            sweep_pathSelection = SPAN_setup_enum.DC;
                        else if (ADC16.isSubspan)
                            sweep_pathSelection = SPAN_setup_enum.ADC16;
                    }
                    // Если происходит Dec_min_Err, то меняется RBW и все пересчитывается заново
                    else if (ADC16.timepath.DTO.minRBW > listGUI.RBW)
                    {
                        // An ADC16 decimation error whose minRBW exceeds the set RBW raises RBW to
                        // minRBW rounded up to a whole number, for example 1234.2 becomes 1235.
                        // The new RBW is written into the settings, and the pass is restarted.
                        listGUI.RBW = Math.Ceiling(ADC16.timepath.DTO.minRBW);
                        RBW_Error = true;
                        RBW_Corrected = true;

                        return (NULL, NULL);
                    }

                    // Also reached when ADC16 had a decimation error but RBW was already at or
                    // above minRBW; ADC12 is then the only candidate left.
                    if (sweep_pathSelection == NULL)
                    {
                        if (ADC12.timepath.DTO.DecErr_Setup == false && ADC12.isSubspan)
                            sweep_pathSelection = SPAN_setup_enum.ADC12;
                    }
                }
                else // не в Zero Span - в PureFFT
                {
                    // When the span fits one path, DC (which samples at ADC16's rate) is gated on
                    // ADC16's validity flags. ADC12 fills only a mode that is still NULL.
                    if (SinglePathSpan)
                    {
                        if (DC.isSubspan && !(ADC16.isSubspan && HiGain_span))
                        {
                            if (fFTADC16ParamsValid == true)
                                fft_pathSelection = SPAN_setup_enum.DC;
                            if (sweepADC16ParamsValid == true)
                                sweep_pathSelection = SPAN_setup_enum.DC;
                        }
                        else if (ADC16.isSubspan)
                        {
                            if (fFTADC16ParamsValid == true)
                                fft_pathSelection = SPAN_setup_enum.ADC16;
                            if (sweepADC16ParamsValid == true)
                                sweep_pathSelection = SPAN_setup_enum.ADC16;
                        }
                        if (ADC12.isSubspan)
                        {
                            if (fFTADC12ParamsValid == true && fft_pathSelection == NULL)
                                fft_pathSelection = SPAN_setup_enum.ADC12;
                            if (sweepADC12ParamsValid == true && sweep_pathSelection == NULL)
                                sweep_pathSelection = SPAN_setup_enum.ADC12;
                        }
                    }
                    else // Обычный режим спана
                    {
                        // In a split span, DC paired with ADC16 is tried first. DC with ADC12
                        // fills only a mode that is still NULL, and needs ADC16's flags, which are
                        // used for the DC part, as well as ADC12's.
                        if (DC.isSubspan && ADC16.isSubspan)
                        {
                            if (fFTADC16ParamsValid == true)
                                fft_pathSelection = DC_ADC16;
                            if (sweepADC16ParamsValid == true)
                                sweep_pathSelection = DC_ADC16;
                        }
                        if (DC.isSubspan && ADC12.isSubspan)
                        {
                            if (fFTADC16ParamsValid == true && fFTADC12ParamsValid == true && fft_pathSelection == NULL)
                                fft_pathSelection = DC_ADC12;
                            if (sweepADC16ParamsValid == true && sweepADC12ParamsValid == true && sweep_pathSelection == NULL)
                                sweep_pathSelection = DC_ADC12;
                        }
                    }
                }
            }

            current_path_fft = fft_pathSelection;
            current_path_sweep = sweep_pathSelection;

            return (fft_pathSelection, sweep_pathSelection);
        }
        // ### CALCS PARAMETERS END    /

        // ### CREATE SWEEP
        private List<Span> CreateSweepList(SystemState.SystemState.GUI listGUI = null)
        {
            // Builds the span list for the mode in listGUI, which defaults to currentSettings: a
            // DC span first when the DC path takes part, then an ADC span split into analog
            // points. It reruns CalculatePath with listGUI, so it relies on path objects already
            // calculated for those settings. It throws when the needed path is NULL.
            listGUI ??= currentSettings;

            List<Span> resultSpans = new List<Span>();

            (SPAN_setup_enum fft_pathSelection, SPAN_setup_enum sweep_pathSelection) = CalculatePath(listGUI);

            if (listGUI.FFT_Sweep_sel == Path_enum.FFT)
            {
                if (fft_pathSelection == NULL)
                {
                    Log.Fatal("Попытка получить невозможный спан!");
                    throw new Exception("Попытка получить невозможный спан!");
                }

                // DC part of an FFT measurement. On its own it spans the lower to the upper bound
                // as one analog point centred on the span; combined with an ADC path it ends at
                // DC.UpperBound. Example: a span from 0 to 30 MHz gives one point at 15 MHz with
                // 30 MHz bandwidth.
                if (fft_pathSelection == SPAN_setup_enum.DC || fft_pathSelection == DC_ADC12 || fft_pathSelection == DC_ADC16)
                {
                    Span dcSpan = new Span();
                    dcSpan.span_path = SpanPath.DC;
                    dcSpan.BinBW = DC.DTO.FFTbin_BW;
                    AnalogPoint ZoneAP = new AnalogPoint();

                    if (fft_pathSelection == SPAN_setup_enum.DC)
                    {
                        dcSpan.span_type = Span.SpanType.StartAndStop;
                        dcSpan.spanStoptFreq = listGUI.SpanUpperBound;
                        ZoneAP.analogPointBW = listGUI.SpanUpperBound - listGUI.SpanLowerBound;
                        ZoneAP.analogPointFrequency = listGUI.SpanLowerBound + ZoneAP.analogPointBW / 2;
                    }
                    else
                    {
                        dcSpan.span_type = Span.SpanType.OnlyStart;
                        dcSpan.spanStoptFreq = DC.UpperBound;
                        ZoneAP.analogPointBW = DC.UpperBound - listGUI.SpanLowerBound;
                        ZoneAP.analogPointFrequency = listGUI.SpanLowerBound + ZoneAP.analogPointBW / 2;
                    }

                    ZoneAP.isInverted = state.CheckInversion(ZoneAP.analogPointFrequency);
                    dcSpan.spanStartFreq = listGUI.SpanLowerBound;
                    ZoneAP.point_type = AnalogPoint.AnalogPointType.Single;
                    // The digital-point fields come from DC's FFT values when the current settings
                    // select FFT, and otherwise from DC's sweep values with fixed coefficients.
                    if (currentSettings.Selected_path == Path_enum.FFT)
                    {
                        ZoneAP.digitalPointsCount = (ulong)DC.DTO.N_DP;
                        ZoneAP.digitalPointsStep = DC.DTO.NCO_step;
                        ZoneAP.digitalPointsStart = DC.DTO.F_NCO;
                        ZoneAP.a_coeff = (ulong)DC.DTO.Idx_FFTstart;
                        ZoneAP.b_coeff = (ulong)DC.DTO.Idx_FFTstart;
                        ZoneAP.flb_coeff = (ulong)DC.DTO.Idx_FFTend;
                        ZoneAP.flc_coeff = (ulong)DC.DTO.LIdx_LFFT;
                    }
                    else
                    {
                        ZoneAP.digitalPointsCount = (ulong)DC.DTO.NBins;
                        ZoneAP.digitalPointsStep = DC.timepath.DTO.Sweep_step;
                        ZoneAP.digitalPointsStart = DC.timepath.DTO.F_NCO_FullAP_GF;
                        ZoneAP.a_coeff = 0;
                        ZoneAP.b_coeff = 0;
                        ZoneAP.flb_coeff = 1;
                        ZoneAP.flc_coeff = 1;
                    }

                    ZoneAP.subspan = dcSpan.span_path;
                    dcSpan.analogPoints.Add(ZoneAP);
                    resultSpans.Add(dcSpan);
                }

                // ADC part. After a DC span it is OnlyStop and starts half a bin below its first
                // IF bin; on its own it is StartAndStop over the whole span.
                if (fft_pathSelection != SPAN_setup_enum.DC)
                {
                    var subSpan = new Span();
                    if (resultSpans.Count > 0)
                        subSpan.span_type = Span.SpanType.OnlyStop;
                    else
                        subSpan.span_type = Span.SpanType.StartAndStop;

                    ADC_Base path;
                    if (fft_pathSelection == DC_ADC12 || fft_pathSelection == SPAN_setup_enum.ADC12)
                    {
                        path = ADC12;
                        subSpan.span_path = SpanPath.ADC12;
                        subSpan.BinBW = ADC12.DTO.FFTbin_BW;
                    }
                    else
                    {
                        path = ADC16;
                        subSpan.span_path = SpanPath.ADC16;
                        subSpan.BinBW = ADC16.DTO.FFTbin_BW;
                    }

                    if (subSpan.span_type == Span.SpanType.OnlyStop)
                    {
                        subSpan.spanStartFreq = path.DTO.F_StartBin_IFpath - path.DTO.FFTbin_BW / 2;
                        subSpan.spanStoptFreq = listGUI.SpanUpperBound;
                    }
                    else
                    {
                        subSpan.spanStartFreq = listGUI.SpanLowerBound;
                        subSpan.spanStoptFreq = listGUI.SpanUpperBound;
                    }

                    // One analog point per full IF block, spaced AP_Step_IFpath apart, starting
                    // from the first block's centre.
                    for (int k = 0; k < path.DTO.NFullAP_IFpath; k++)
                    {
                        var FullAP = new AnalogPoint();
                        FullAP.digitalPointsCount = (ulong)path.DTO.N_DP_FullAP_IFpath;
                        FullAP.analogPointFrequency = path.DTO.F_StartFullAP_IFpath + k * path.DTO.AP_Step_IFpath;
                        FullAP.isInverted = state.CheckInversion(FullAP.analogPointFrequency);
                        FullAP.digitalPointsStep = path.DTO.NCO_step;
                        FullAP.analogPointBW = path.DTO.AP_Step_IFpath;
                        FullAP.binsPointsCount = (ulong)path.DTO.NBins_on_IF_FullAP;
                        FullAP.a_coeff = (ulong)path.DTO.Idx_FFTstart;
                        FullAP.b_coeff = (ulong)path.DTO.Idx_FFTstart;
                        FullAP.flb_coeff = (ulong)path.DTO.Idx_FFTend;
                        FullAP.flc_coeff = (ulong)path.DTO.LIdx_LFFT_FullAP;

                        // Point roles without a tail: the first point is Start when there are
                        // several, a lone point is Single, then come Middle points and the last is
                        // Stop. With a tail, the full points are Start and then Middle, and the
                        // tail closes as Stop, or as Single when there are no full points.
                        // Example: 2 full points plus a tail give Start, Middle, Stop.
                        if (path.DTO.N_AP_IFpath - path.DTO.NFullAP_IFpath == 0)
                        {
                            if (k == 0 && path.DTO.N_AP_IFpath > 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Start;
                            else if (k == 0 && k == path.DTO.NFullAP_IFpath - 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Single;
                            else if (k > 0 && k < path.DTO.NFullAP_IFpath - 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Middle;
                            else if (k > 0 && k == path.DTO.NFullAP_IFpath - 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Stop;
                        }
                        else
                        {
                            if (k == 0)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Start;
                            else
                                FullAP.point_type = AnalogPoint.AnalogPointType.Middle;
                        }

                        FullAP.subspan = subSpan.span_path;
                        subSpan.analogPoints.Add(FullAP);
                    }

                    if (path.DTO.N_AP_IFpath - path.DTO.NFullAP_IFpath != 0)
                    {
                        var FullAP = new AnalogPoint();
                        FullAP.digitalPointsCount = (ulong)path.DTO.N_DP_TailAP_IFpath;
                        FullAP.analogPointFrequency = path.DTO.F_TailAP_IFpath;
                        FullAP.isInverted = state.CheckInversion(FullAP.analogPointFrequency);
                        FullAP.point_type = path.DTO.NFullAP_IFpath == 0 ?
                                            AnalogPoint.AnalogPointType.Single : AnalogPoint.AnalogPointType.Stop;
                        FullAP.digitalPointsStep = path.DTO.NCO_step;
                        FullAP.binsPointsCount = (ulong)path.DTO.NBins_on_IF_TailAP;
                        // The tail's bandwidth covers only its remaining bins: 50 bins at 12.5 kHz
                        // give 625 kHz.
                        FullAP.analogPointBW = (ulong)path.DTO.NBins_on_IF_TailAP * path.DTO.FFTbin_BW;
                        FullAP.a_coeff = (ulong)path.DTO.Idx_FFTstart;
                        FullAP.b_coeff = (ulong)path.DTO.Idx_FFTstart;
                        FullAP.flb_coeff = (ulong)path.DTO.Idx_FFTend;
                        FullAP.flc_coeff = (ulong)path.DTO.LIdx_LFFT_TailAP;
                        FullAP.subspan = subSpan.span_path;
                        subSpan.analogPoints.Add(FullAP);
                    }

                    resultSpans.Add(subSpan);
                }
            }
            else if (listGUI.SpanMode == SpanModeEnum.Zero)
            {
                // Zero span: one analog point fixed at CF with zero bandwidth on the chosen sweep
                // path. The DC variant sets no digital-point fields; the ADC variant sets one
                // digital point.
                if (sweep_pathSelection == NULL)
                {
                    Log.Fatal("Попытка получить невозможный спан!");
                    throw new Exception("Попытка получить невозможный спан!");
                }

                if (sweep_pathSelection == SPAN_setup_enum.DC)
                {
                    Span dcSpan = new Span();
                    dcSpan.span_path = SpanPath.DC;
                    dcSpan.BinBW = 0;
                    AnalogPoint ZoneAP = new AnalogPoint();

                    dcSpan.span_type = Span.SpanType.StartAndStop;
                    dcSpan.spanStartFreq = listGUI.CF;
                    dcSpan.spanStoptFreq = listGUI.CF;
                    ZoneAP.analogPointBW = 0;
                    ZoneAP.analogPointFrequency = listGUI.CF;

                    ZoneAP.point_type = AnalogPoint.AnalogPointType.Single;
                    ZoneAP.subspan = dcSpan.span_path;
                    dcSpan.analogPoints.Add(ZoneAP);
                    resultSpans.Add(dcSpan);
                }
                else
                {
                    var subSpan = new Span();
                    subSpan.span_type = Span.SpanType.StartAndStop;
                    if (sweep_pathSelection == SPAN_setup_enum.ADC12)
                    {
                        subSpan.span_path = SpanPath.ADC12;
                        subSpan.BinBW = 0;
                    }
                    else if (sweep_pathSelection == SPAN_setup_enum.ADC16)
                    {
                        subSpan.span_path = SpanPath.ADC16;
                        subSpan.BinBW = 0;
                    }

                    subSpan.spanStartFreq = listGUI.CF;
                    subSpan.spanStoptFreq = listGUI.CF;

                    var ZeroAP = new AnalogPoint();
                    ZeroAP.digitalPointsCount = 1;
                    ZeroAP.analogPointFrequency = listGUI.CF;
                    ZeroAP.analogPointBW = 0;
                    ZeroAP.point_type = AnalogPoint.AnalogPointType.Single;
                    ZeroAP.subspan = subSpan.span_path;
                    subSpan.analogPoints.Add(ZeroAP);
                    resultSpans.Add(subSpan);
                }
            }
            else
            {
                // Swept measurement over a span. It uses the same DC-then-ADC layout as FFT, but
                // with the sweep-filter results from each path's timepath.
                if (sweep_pathSelection == NULL)
                {
                    Log.Fatal("Попытка получить невозможный спан!");
                    throw new Exception("Попытка получить невозможный спан!");
                }

                if (sweep_pathSelection == SPAN_setup_enum.DC || sweep_pathSelection == DC_ADC12 || sweep_pathSelection == DC_ADC16)
                {
                    var dcSpan = new Span();
                    dcSpan.span_path = SpanPath.DC;
                    dcSpan.BinBW = DC.timepath.DTO.Sweep_step;
                    AnalogPoint ZoneAP = new AnalogPoint();

                    if (sweep_pathSelection == SPAN_setup_enum.DC)
                    {
                        dcSpan.span_type = Span.SpanType.StartAndStop;
                        dcSpan.spanStoptFreq = listGUI.SpanUpperBound;
                        ZoneAP.analogPointBW = listGUI.SpanUpperBound - listGUI.SpanLowerBound;
                        ZoneAP.analogPointFrequency = listGUI.SpanLowerBound + ZoneAP.analogPointBW / 2;
                    }
                    else
                    {
                        dcSpan.span_type = Span.SpanType.OnlyStart;
                        dcSpan.spanStoptFreq = DC.UpperBound;
                        ZoneAP.analogPointBW = DC.UpperBound - listGUI.SpanLowerBound;
                        ZoneAP.analogPointFrequency = listGUI.SpanLowerBound + ZoneAP.analogPointBW / 2;
                    }

                    ZoneAP.isInverted = state.CheckInversion(ZoneAP.analogPointFrequency);
                    dcSpan.spanStartFreq = listGUI.SpanLowerBound;
                    ZoneAP.point_type = AnalogPoint.AnalogPointType.Single;
                    // The DC point count is DC's sweep count: NPoints_Setup when DC holds the
                    // whole span, or the points up to DC's upper bound when it is combined with an
                    // ADC path.
                    ZoneAP.digitalPointsCount = (ulong)DC.DTO.NBins_Sweep;
                    ZoneAP.digitalPointsStep = DC.timepath.DTO.Sweep_step;
                    ZoneAP.digitalPointsStart = DC.timepath.DTO.F_NCO_FullAP_GF;
                    ZoneAP.a_coeff = 0;
                    ZoneAP.b_coeff = 0;
                    ZoneAP.flb_coeff = 0;
                    ZoneAP.flc_coeff = 0;

                    ZoneAP.subspan = dcSpan.span_path;
                    dcSpan.analogPoints.Add(ZoneAP);
                    resultSpans.Add(dcSpan);
                }

                if (sweep_pathSelection != SPAN_setup_enum.DC)
                {
                    var subSpan = new Span();
                    if (resultSpans.Count > 0)
                        subSpan.span_type = Span.SpanType.OnlyStop;
                    else
                        subSpan.span_type = Span.SpanType.StartAndStop;

                    ADC_Base path;
                    if (sweep_pathSelection == DC_ADC12 || sweep_pathSelection == SPAN_setup_enum.ADC12)
                    {
                        path = ADC12;
                        subSpan.span_path = SpanPath.ADC12;
                        subSpan.BinBW = ADC12.timepath.DTO.Sweep_step;
                    }
                    else
                    {
                        path = ADC16;
                        subSpan.span_path = SpanPath.ADC16;
                        subSpan.BinBW = ADC16.timepath.DTO.Sweep_step;
                    }

                    // The ADC sweep span starts at the first analog point's frequency from
                    // GF_Additional: the first full point's centre, or the tail's centre when
                    // there are no full points.
                    subSpan.spanStartFreq = path.timepath.DTO.F_StartAP_GF;
                    subSpan.spanStoptFreq = listGUI.SpanUpperBound;

                    for (int k = 0; k < path.timepath.DTO.NFullAP_GF; k++)
                    {
                        var FullAP = new AnalogPoint();
                        FullAP.analogPointFrequency = path.timepath.DTO.F_StartFullAP_GF + k * path.timepath.DTO.AP_Step_GF;
                        FullAP.analogPointBW = path.timepath.DTO.AP_Step_GF;
                        FullAP.isInverted = state.CheckInversion(FullAP.analogPointFrequency);
                        FullAP.digitalPointsCount = (ulong)path.timepath.DTO.N_samp_Sweep;
                        FullAP.digitalPointsStep = path.timepath.DTO.Sweep_step;
                        FullAP.digitalPointsStart = path.timepath.DTO.F_NCO_FullAP_GF;
                        FullAP.a_coeff = 0;
                        FullAP.b_coeff = 0;
                        FullAP.flb_coeff = 0;
                        FullAP.flc_coeff = 0;

                        // Same role rules as the FFT layout. Because the tail count is zero here,
                        // the first test reduces to more than one full point.
                        if (path.timepath.DTO.NBins_TailAP_GF == 0)
                        {
                            if (k == 0 && path.timepath.DTO.NFullAP_GF + path.timepath.DTO.NBins_TailAP_GF > 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Start;
                            else if (k == 0 && k == path.timepath.DTO.NFullAP_GF - 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Single;
                            else if (k > 0 && k < path.timepath.DTO.NFullAP_GF - 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Middle;
                            else if (k > 0 && k == path.timepath.DTO.NFullAP_GF - 1)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Stop;
                        }
                        else
                        {
                            if (k == 0)
                                FullAP.point_type = AnalogPoint.AnalogPointType.Start;
                            else
                                FullAP.point_type = AnalogPoint.AnalogPointType.Middle;
                        }

                        FullAP.subspan = subSpan.span_path;
                        subSpan.analogPoints.Add(FullAP);
                    }

                    if (path.timepath.DTO.NBins_TailAP_GF != 0)
                    {
                        var FullAP = new AnalogPoint();
                        FullAP.digitalPointsCount = (ulong)path.timepath.DTO.NBins_TailAP_GF;
                        FullAP.analogPointFrequency = path.timepath.DTO.F_TailAP_GF;
                        FullAP.analogPointBW = path.timepath.DTO.Sweep_step * path.timepath.DTO.NBins_TailAP_GF;
                        FullAP.isInverted = state.CheckInversion(FullAP.analogPointFrequency);
                        // The tail is Single when it holds every non-DC sweep point, that is, when
                        // there are no full points.
                        FullAP.point_type = (ulong)path.timepath.DTO.N_samp_noDC_SPAN_Sweep - (ulong)path.timepath.DTO.NBins_TailAP_GF == 0 ?
                                            AnalogPoint.AnalogPointType.Single : AnalogPoint.AnalogPointType.Stop;
                        FullAP.digitalPointsStep = path.timepath.DTO.Sweep_step;
                        FullAP.digitalPointsStart = path.timepath.DTO.F_NCO_TailAP_GF;
                        FullAP.a_coeff = 0;
                        FullAP.b_coeff = 0;
                        FullAP.flb_coeff = 0;
                        FullAP.flc_coeff = 0;
                        FullAP.subspan = subSpan.span_path;
                        subSpan.analogPoints.Add(FullAP);
                    }

                    resultSpans.Add(subSpan);
                }
            }

            return resultSpans;
        }

        /// <summary>
        /// Builds a zero-span sweep at Freq for the frequency counter. It copies the settings with
        /// CF and both bounds at Freq, span 0 and sweep mode, and calculates them silently with the
        /// static TimePath.isFreqCounter set, which switches GF_Base's decimation rule. The flag is
        /// cleared before the spans are built from the path objects that calculation left. It
        /// returns the spans, with the first tagged FreqCounter, and the settings as the
        /// calculation left them.
        /// </summary>
        private (List<Span> spans, SystemState.SystemState.GUI Settings) FreqCounterSweeplist(double Freq)
        {
            var FreqCounterGUI = currentSettings with { CF = Freq, SPAN = 0, SpanLowerBound = Freq, SpanUpperBound = Freq, SpanMode = SpanModeEnum.Zero, FFT_Sweep_sel = Path_enum.Sweep };
            TimePath.isFreqCounter = true;
            Calculate(FreqCounterGUI, true);
            TimePath.isFreqCounter = false;
            var res = CreateSweepList(FreqCounterGUI);
            res[0].spanPurpose = SpanPurposeEnum.FreqCounter;

            return (res, FreqCounterGUI);
        }

        private List<Span> GetSweepList()
        {
            return CreateSweepList(null);
        }

        /// <summary>
        /// Packages the last calculation without recalculating: the selected paths, each path's DTO
        /// and timepath DTO as with-copies (shallow), the current settings object itself, and one
        /// standard sub-sweep. The sub-sweep's type is FFT, Sweep or Zero, taken from Selected_path
        /// and the span mode.
        /// </summary>
        public SweepObject GetSweep()
        {
            SweepObject result = new SweepObject();
            var dto = new PathProcessorDTO();
            dto.current_path_fft = current_path_fft;
            dto.current_path_sweep = current_path_sweep;
            dto.current_path_result = current_path_result;
            // Each snapshot gets its own copy of the timepath DTO in its timepath property.
            // SetInversion on the snapshot therefore changes these copies only.
            dto.DC = DC.DTO with { };
            dto.DC.timepath = DC.timepath.DTO with { };
            dto.ADC16 = ADC16.DTO with { };
            dto.ADC16.timepath = ADC16.timepath.DTO with { };
            dto.ADC12 = ADC12.DTO with { };
            dto.ADC12.timepath = ADC12.timepath.DTO with { };
            result.DTO = new List<PathProcessorDTO> { dto };

            result.state = new List<SystemState.SystemState.GUI> { currentSettings };
            result.subSweeps = new List<SubSweep>() {
                new SubSweep
                        {
                            SweepList = CreateSweepList(),
                            Purpose = SpanPurposeEnum.Standart,
                            SweepType = result.state[0].Selected_path == Path_enum.FFT ? SweepTypeEnum.FFT :
                                        result.state[0].SpanMode != SpanModeEnum.Zero ? SweepTypeEnum.Sweep : SweepTypeEnum.Zero
                        },
                };

            return result;
        }

        /// <summary>
        /// Like GetSweep, plus a second sub-sweep for the frequency counter at MarkerFreq. The
        /// second DTO snapshot is taken after FreqCounterSweeplist, so it describes the counter
        /// calculation; index 1 of DTO, state and subSweeps belong together. The final silent
        /// Calculate rebuilds currentSettings and the paths from state.GUI_o, because the counter
        /// pass left its results in the path objects.
        /// </summary>
        public SweepObject GetSweep(double MarkerFreq)
        {
            SweepObject result = new SweepObject();
            var dto = new PathProcessorDTO();
            dto.current_path_fft = current_path_fft;
            dto.current_path_sweep = current_path_sweep;
            dto.current_path_result = current_path_result;
            dto.DC = DC.DTO with { };
            dto.DC.timepath = DC.timepath.DTO with { };
            dto.ADC16 = ADC16.DTO with { };
            dto.ADC16.timepath = ADC16.timepath.DTO with { };
            dto.ADC12 = ADC12.DTO with { };
            dto.ADC12.timepath = ADC12.timepath.DTO with { };
            result.DTO = new List<PathProcessorDTO>() { dto };
            result.state = new List<SystemState.SystemState.GUI> { currentSettings };

            result.subSweeps = new List<SubSweep>() {
                new SubSweep
                {
                    SweepList = CreateSweepList(),
                    Purpose = SpanPurposeEnum.Standart,
                    SweepType = currentSettings.Selected_path == Path_enum.FFT ? SweepTypeEnum.FFT :
                                currentSettings.SpanMode != SpanModeEnum.Zero ? SweepTypeEnum.Sweep : SweepTypeEnum.Zero
                },
            };

            var FreqCounterData = FreqCounterSweeplist(MarkerFreq);
            var FreqCounterSpans = FreqCounterData.spans;
            var FreqCounterSettings = FreqCounterData.Settings;

            var dto2 = new PathProcessorDTO();
            dto2.current_path_fft = current_path_fft;
            dto2.current_path_sweep = current_path_sweep;
            dto2.current_path_result = current_path_result;
            dto2.DC = DC.DTO with { };
            dto2.DC.timepath = DC.timepath.DTO with { };
            dto2.ADC16 = ADC16.DTO with { };
            dto2.ADC16.timepath = ADC16.timepath.DTO with { };
            dto2.ADC12 = ADC12.DTO with { };
            dto2.ADC12.timepath = ADC12.timepath.DTO with { };
            result.DTO.Add(dto2);
            result.state.Add(FreqCounterSettings);
            result.subSweeps.Add(new SubSweep
            {
                SweepList = FreqCounterSpans,
                Purpose = SpanPurposeEnum.FreqCounter,
                SweepType = FreqCounterSettings.Selected_path == Path_enum.FFT ? SweepTypeEnum.FFT :
                            FreqCounterSettings.SpanMode != SpanModeEnum.Zero ? SweepTypeEnum.Sweep : SweepTypeEnum.Zero
            });
            Calculate(false, true);

            return result;
        }

        /// <summary>
        /// Shared base of the three receive paths. It holds fixed range and capability values set
        /// by each constructor, span-inclusion flags from RenewParameters, FFT parameters from
        /// Recalculate, and a TimePath for the swept case. All members read settings and state
        /// through the static pathProcessor, so every path object uses whichever processor last ran
        /// Init.
        /// </summary>
        internal abstract class PathState
        {
            public delegate void CalculationDelegate();

            public static PathProcessor pathProcessor;
            public double minDec { get; set; }
            public double SamplingFrequency { get; set; }
            public double SamplingBW { get; set; }
            public TimePath timepath;
            public double UpperBaseFrequency { get; set; }
            public double LowerBaseFrequency { get; set; }
            public double LowerBound { get; set; }
            public double UpperBound { get; set; }
            public bool StartSpanInclude { get; set; }
            public bool StopSpanInclude { get; set; }
            public bool SpanInclude { get; set; }
            public bool isWideDynamic { get; set; }
            public bool isWideBW { get; set; }
            public bool isHiGain { get; set; }
            public bool isLowNoise { get; set; }
            public bool isFilters { get; set; }
            public bool isPossible { get; set; }
            public bool isSubspan { get; set; }
            public bool inUse { get; set; }

            public System.Threading.ManualResetEvent isReady = new System.Threading.ManualResetEvent(true);
            private PathStateDTO _DTO;

            public PathStateDTO DTO
            {
                get => _DTO;
                set => _DTO = value;
            }

            /// <summary>
            /// The derived classes hide DTO with a typed one, and their constructors pass that same
            /// object here. Base methods such as Recalculate see only this base property, so
            /// without this call they would find DTO null.
            /// </summary>
            protected void SetDTO(PathStateDTO DTO)
            {
                this.DTO = DTO;
            }

            /// <summary>
            /// Refreshes the processor-wide requirement flags and this path's coverage. The usable
            /// range is the base range narrowed at each end by half the 60 dB RBW width. The start
            /// and stop tests are strict, and SpanInclude needs both. Example: a base of 0 to 100
            /// MHz with RBW_60dB 2 MHz gives 1 to 99 MHz, so a span starting at exactly 1 MHz fails
            /// its start test.
            /// </summary>
            internal void RenewParameters()
            {
                pathProcessor.WideBW_span = pathProcessor.currentSettings.RBW > pathProcessor.state.WideBW_freq;
                pathProcessor.WideDynamic_span = pathProcessor.currentSettings.WideDynON;
                pathProcessor.HiGain_span = pathProcessor.state.HW_Constants_o.HiGain_RefLevel > pathProcessor.currentSettings.REF_level;
                this.LowerBound = this.LowerBaseFrequency + pathProcessor.state.RBW_60dB / 2;
                this.UpperBound = this.UpperBaseFrequency - pathProcessor.state.RBW_60dB / 2;
                this.StartSpanInclude = pathProcessor.currentSettings.SpanLowerBound > this.LowerBound &&
                               pathProcessor.currentSettings.SpanLowerBound < this.UpperBound;
                this.StopSpanInclude = pathProcessor.currentSettings.SpanUpperBound > this.LowerBound &&
                              pathProcessor.currentSettings.SpanUpperBound < this.UpperBound;
                this.SpanInclude = this.StartSpanInclude && this.StopSpanInclude;
                this.isPossible = ((this.isWideBW || !pathProcessor.WideBW_span) &&
                                   ((this.isWideDynamic || !pathProcessor.WideDynamic_span)));
            }

            /// <summary>
            /// FFT parameters. The decimation exponent is the ceiling of log2 of the ratio needed
            /// to reach FFT_FS/ZoomInterpCheck, clamped to minDec..Dec_max, and the window zoom is
            /// what remains of the rate ratio after that decimation. Example: FS 102.4 MHz, FFT_FS
            /// 12.8 MHz and ZoomInterpCheck 1 give ratio 8, exponent 3, zoom 1 and Dec_FS 12.8 MHz;
            /// with NFFT 1024 that is a 12.5 kHz bin.
            /// </summary>
            internal void Recalculate()
            {
                this.DTO.Dec_need = this.SamplingFrequency / (pathProcessor.state.FFT_FS / pathProcessor.state.ZoomInterpCheck);
                this.DTO.Dec_power2 = Math.Ceiling(Math.Log(this.DTO.Dec_need, 2));
                if (this.DTO.Dec_power2 < this.minDec)
                    this.DTO.Dec_sat = this.minDec;
                else if (this.DTO.Dec_power2 > pathProcessor.state.Dec_max)
                    this.DTO.Dec_sat = pathProcessor.state.Dec_max;
                else
                    this.DTO.Dec_sat = this.DTO.Dec_power2;

                this.DTO.WIN_zoom_need = (this.SamplingFrequency / pathProcessor.state.FFT_FS) / Math.Pow(2, this.DTO.Dec_sat);

                this.DTO.Dec_FS = (this.SamplingFrequency / Math.Pow(2, this.DTO.Dec_sat));
                this.DTO.FFTbin_BW = (this.DTO.Dec_FS / pathProcessor.currentSettings.NFFT);
                // Guard bins at each FFT edge: half the 60 dB bin width in bins plus the half-band
                // filter margin NFFT/2·(1−Fcut_HBF), rounded with halves going down. Example: NFFT
                // 1024 with a total of 100 gives valid bins 101 to 923, 823 in all.
                this.DTO.Real_FFTbin_BW60 = this.DTO.FFTbin_BW * pathProcessor.state.Bin_Ratio_60dB / this.DTO.WIN_zoom_need;
                this.DTO.Reserve_bins = (this.DTO.Real_FFTbin_BW60) / 2 / this.DTO.FFTbin_BW;
                this.DTO.HBreserve_bins = (pathProcessor.currentSettings.NFFT) / 2.0 * (1 - pathProcessor.state.Fcut_HBF);
                this.DTO.Reserve_bins_ALL = Math.Ceiling(this.DTO.HBreserve_bins + this.DTO.Reserve_bins - 0.5);
                this.DTO.Idx_FFTstart = this.DTO.Reserve_bins_ALL + 1;
                this.DTO.Idx_FFTend = pathProcessor.currentSettings.NFFT - 1 - this.DTO.Reserve_bins_ALL;
                this.DTO.FFT_valid_bins = this.DTO.Idx_FFTend - this.DTO.Idx_FFTstart + 1;
                // Offsets of the first and last valid bins from the FFT centre. With the example
                // above, the first is (−512 + 101) × 12.5 kHz = −5.1375 MHz. The NCO step is the
                // width of all valid bins, 823 × 12.5 kHz.
                this.DTO.Freq_startbin2DC = ((-(long)pathProcessor.currentSettings.NFFT / 2.0) + this.DTO.Idx_FFTstart) * this.DTO.FFTbin_BW;
                this.DTO.Freq_stopbin2DC = ((-(long)pathProcessor.currentSettings.NFFT / 2.0) + this.DTO.Idx_FFTend) * this.DTO.FFTbin_BW;
                this.DTO._NCO_step = this.DTO.FFT_valid_bins * this.DTO.FFTbin_BW;


                this.DTO.ADC_bin_max_count = (uint)(this.SamplingBW / this.DTO.FFTbin_BW);

                // Distance of the FFT centre bin from the first valid bin; the ADC paths use it to
                // place their NCO offsets.
                this.DTO.Idx_FFTDC = pathProcessor.currentSettings.NFFT / 2.0 - this.DTO.Idx_FFTstart;

                // Rounds the LastFFT_BW the DTO already holds down to whole bins, and records the
                // last bin index that width reaches.
                this.DTO.LastFFTActualBinCount = Math.Floor(this.DTO.LastFFT_BW / this.DTO.FFTbin_BW);
                this.DTO.LastFFT_BW = this.DTO.LastFFTActualBinCount * this.DTO.FFTbin_BW;
                this.DTO.LastFFTBinNumber = this.DTO.Idx_FFTstart + this.DTO.LastFFTActualBinCount - 1;
            }   
        }

        /// <summary>
        /// Record of one path's FFT results, snapshotted with with-expressions by GetSweep. INV
        /// flips NCO_step's sign; the stored magnitude is _NCO_step, which Recalculate writes.
        /// </summary>
        public abstract record PathStateDTO : IPathStateDTO
        {
            internal bool INV;
            public BelnoLin.SchedulerDataTypes.ADC_enum ADC { get; set; }
            public TimepathDTO timepath { get; set; }

            public double Dec_need { get; set; }
            public double Dec_power2 { get; set; }

            public double Dec_sat { get; set; }

            public double Dec_min { get; set; }

            public double WIN_zoom_need { get; set; }

            public double Dec_FS { get; set; }

            public double FFTbin_BW { get; set; }

            public uint ADC_bin_max_count { get; set; }

            public double Real_FFTbin_BW60 { get; set; }

            public double Reserve_bins { get; set; }

            public double HBreserve_bins { get; set; }

            public double Reserve_bins_ALL { get; set; }

            public double Idx_FFTstart { get; set; }

            public double Idx_FFTend { get; set; }

            public double Idx_FFTDC { get; set; }

            public double FFT_valid_bins { get; set; }

            public double Freq_startbin2DC { get; set; }

            public double Freq_stopbin2DC { get; set; }

            public double NCO_step { get => INV ? -_NCO_step : _NCO_step; }

            internal double _NCO_step { get; set; }

            public double LastFFT_BW { get; set; }

            public double LastFFTActualBinCount { get; set; }

            public double LastFFTBinNumber { get; set; }
        }

        // DC PATH

        internal abstract class DC_Base : PathState
        {
            private DCDTO _DTO;
            /// <summary>
            /// Hides PathState.DTO with the DC-specific type. DC_Path's constructor also passes the
            /// object to SetDTO, so both properties refer to the same object.
            /// </summary>
            public new DCDTO DTO
            {
                get => _DTO;
                set => _DTO = value;
            }
        }

        internal class DC_Path : DC_Base
        {
            /// <summary>
            /// DC path: a symmetric range of ±DC_RFmax, sampled at ADC16's rate and bandwidth with
            /// minimum decimation 1. It is capable of wide dynamic range and wide bandwidth but not
            /// high gain. Its timepath gets IF 0.
            /// </summary>
            public DC_Path()
            {
                this.DTO = new DCDTO();
                this.SetDTO(this.DTO);

                this.UpperBaseFrequency = pathProcessor.state.HW_Constants_o.DC_RFmax;
                this.LowerBaseFrequency = -(pathProcessor.state.HW_Constants_o.DC_RFmax);
                this.SamplingFrequency = pathProcessor.state.ADC16_o.FS;
                this.SamplingBW = pathProcessor.state.ADC16_o.BW;
                this.minDec = 1;

                this.isWideDynamic = true;
                this.isWideBW = true;
                this.isHiGain = false;
                this.isLowNoise = true;
                this.isFilters = false;

                this.DTO.ADC = BelnoLin.SchedulerDataTypes.ADC_enum.ADC16;
                this.DTO.Dec_min = pathProcessor.state.Dec_min_ADC16;
                this.timepath = new TimePath(pathProcessor, this.DTO, this.SamplingFrequency, this.SamplingBW, 0);
            }

            /// <summary>
            /// FFT and sweep bin counts for DC's part of the span. When DC holds the whole span it
            /// uses NBins_One (span/bin rounded up, plus one) and NPoints_Setup; otherwise it uses
            /// the Mix counts, from the span start to DC's UpperBound. Example: a 1 MHz span at
            /// 12.5 kHz gives 81 bins, one FFT (N_DP 1) with 823 valid bins, last index
            /// Idx_FFTstart + 80. It must run after GF_Base.
            /// </summary>
            internal void AdditionalCalc()
            {
                DTO.NBins_One = Math.Ceiling(pathProcessor.currentSettings.SPAN / DTO.FFTbin_BW) + 1;
                // Zero span has no swept bins, so both sweep counts are 0.
                DTO.NBins_One_Sweep = pathProcessor.currentSettings.SpanMode == SpanModeEnum.Zero ?
                    0 : Math.Ceiling(pathProcessor.currentSettings.SPAN * timepath.DTO.FSGF_Setup / timepath.DTO.SR_Setup) + 1;
                DTO.NBins_Mix = Math.Floor((UpperBound - pathProcessor.currentSettings.SpanLowerBound) / DTO.FFTbin_BW) + 1;
                DTO.NBins_Mix_Sweep = pathProcessor.currentSettings.SpanMode == SpanModeEnum.Zero ?
                    0 : Math.Floor((UpperBound - pathProcessor.currentSettings.SpanLowerBound) * timepath.DTO.FSGF_Setup / timepath.DTO.SR_Setup) + 1;

                if (SpanInclude)
                {
                    DTO.NBins = DTO.NBins_One;
                    DTO.NBins_Sweep = timepath.DTO.NPoints_Setup;
                }
                else
                {
                    DTO.NBins = DTO.NBins_Mix;
                    DTO.NBins_Sweep = DTO.NBins_Mix_Sweep;
                }

                DTO.F_EndBin = (DTO.NBins - 1) * DTO.FFTbin_BW + pathProcessor.currentSettings.SpanLowerBound;
                DTO.F_EndBin_Sweep = (DTO.NBins_Sweep - 1) * timepath.DTO.Sweep_step + pathProcessor.currentSettings.SpanLowerBound;
                DTO.N_FullFFT = Math.Floor(DTO.NBins / DTO.FFT_valid_bins);
                DTO.Nbins_LFFT = DTO.NBins % DTO.FFT_valid_bins;
                if (DTO.Nbins_LFFT == 0)
                    DTO.LIdx_LFFT = DTO.Idx_FFTend;
                else
                    DTO.LIdx_LFFT = DTO.Idx_FFTstart + DTO.Nbins_LFFT - 1;
                DTO.N_DP = Math.Ceiling(DTO.NBins / DTO.FFT_valid_bins);
                // The NCO is set so the first valid FFT bin lands on the span's lower bound: F_NCO
                // + Freq_startbin2DC = SpanLowerBound.
                DTO.F_NCO = pathProcessor.currentSettings.SpanLowerBound - DTO.Freq_startbin2DC;
            }
        }

        public record DCDTO : PathStateDTO, IDCDTO
        {
            // DC PATH PARAMETERS
            public double NBins_One { get; set; }
            public double NBins_One_Sweep { get; set; }
            public double NBins_Mix { get; set; }
            public double NBins_Mix_Sweep { get; set; }
            public double NBins { get; set; }
            public double NBins_Sweep { get; set; }
            public double F_EndBin { get; set; }
            public double F_EndBin_Sweep { get; set; }
            public double N_FullFFT { get; set; }
            public double Nbins_LFFT { get; set; }
            public double LIdx_LFFT { get; set; }
            public double N_DP { get; set; }
            public double F_NCO { get; set; }
        }

        // ADC12 & ADC16 Paths
        internal abstract class ADC_Base : PathState
        {
            private ADCDTO _DTO;
            /// <summary>
            /// Same typed hiding as DC_Base; the ADC constructors register the object through
            /// SetDTO.
            /// </summary>
            public new ADCDTO DTO
            {
                get => _DTO;
                set => _DTO = value;
            }

            /// <summary>
            /// Splits the ADC part of the span into analog points, each as wide as the whole bins
            /// that fit in the ADC bandwidth. In a mixed span the part starts one bin after DC's
            /// last FFT bin, so DC must be calculated first. Example: 250 bins at 100 per point
            /// give 2 full points, a 50-bin tail and 3 points; the tail centre is 24.5 bins into
            /// it. A bandwidth narrower than one bin gives zero points.
            /// </summary>
            internal void AdditionalCalc()
            {
                DTO.NBins_on_IF_FullAP = Math.Floor(SamplingBW / DTO.FFTbin_BW);
                DTO.AP_Step_IFpath = DTO.NBins_on_IF_FullAP * DTO.FFTbin_BW;
                DTO.DCidx_FullAP_IFpath = (DTO.NBins_on_IF_FullAP - 1) / 2;

                if (pathProcessor.MixSpan)
                    DTO.F_StartBin_IFpath = pathProcessor.DC.DTO.F_EndBin + DTO.FFTbin_BW;
                else
                    DTO.F_StartBin_IFpath = pathProcessor.currentSettings.SpanLowerBound;

                DTO.NBins_IFpath = Math.Ceiling((pathProcessor.currentSettings.SpanUpperBound - DTO.F_StartBin_IFpath) / DTO.FFTbin_BW) + 1;
                DTO.F_StartFullAP_IFpath = DTO.DCidx_FullAP_IFpath * DTO.FFTbin_BW + DTO.F_StartBin_IFpath;

                DTO.N_FullFFT_IF_FullAP = (uint)Math.Floor(DTO.NBins_on_IF_FullAP / DTO.FFT_valid_bins);
                DTO.Nbins_LFFT_FullAP = DTO.NBins_on_IF_FullAP % DTO.FFT_valid_bins;
                DTO.NFullAP_IFpath = DTO.NBins_on_IF_FullAP >= 1 ? Math.Floor(DTO.NBins_IFpath / DTO.NBins_on_IF_FullAP) : 0;
                DTO.NBins_TailAP_IFpath = DTO.NBins_on_IF_FullAP >= 1 ? DTO.NBins_IFpath % DTO.NBins_on_IF_FullAP : 0;
                DTO.N_DP_FullAP_IFpath = Math.Ceiling(DTO.NBins_on_IF_FullAP / DTO.FFT_valid_bins);
                DTO.N_AP_IFpath = DTO.NBins_on_IF_FullAP >= 1 ? Math.Ceiling(DTO.NBins_IFpath / DTO.NBins_on_IF_FullAP) : 0;

                if (DTO.Nbins_LFFT_FullAP == 0)
                    DTO.LIdx_LFFT_FullAP = DTO.Idx_FFTend;
                else
                    DTO.LIdx_LFFT_FullAP = DTO.Idx_FFTstart + DTO.Nbins_LFFT_FullAP - 1;

                DTO.NBins_on_IF_TailAP = DTO.NBins_TailAP_IFpath;

                // NCO offsets are NaN when there is no full point or no tail, so reading the
                // matching F_NCO getter then yields NaN.
                if (DTO.NFullAP_IFpath == 0)
                    DTO._F_NCO_FullAP_IFpath_rel = double.NaN;
                else
                    DTO._F_NCO_FullAP_IFpath_rel = (DTO.DCidx_FullAP_IFpath - DTO.Idx_FFTDC) * DTO.FFTbin_BW;
                DTO.DCidx_TailAP_IFpath = (DTO.NBins_TailAP_IFpath - 1) / 2;
                DTO.N_FullFFT_IF_TailAP = Math.Floor(DTO.NBins_on_IF_TailAP / DTO.FFT_valid_bins);
                DTO.Nbins_LFFT_TailAP = DTO.NBins_on_IF_TailAP % DTO.FFT_valid_bins;
                if (DTO.NBins_TailAP_IFpath != 0)
                    DTO.F_TailAP_IFpath = DTO.F_StartBin_IFpath + (DTO.NBins_IFpath - DTO.NBins_TailAP_IFpath + DTO.DCidx_TailAP_IFpath) * DTO.FFTbin_BW;
                if (DTO.NBins_TailAP_IFpath == 0)
                    DTO._F_NCO_TailAP_IFpath_rel = double.NaN;
                else
                    DTO._F_NCO_TailAP_IFpath_rel = (DTO.DCidx_TailAP_IFpath - DTO.Idx_FFTDC) * DTO.FFTbin_BW;
                DTO.N_DP_TailAP_IFpath = Math.Ceiling(DTO.NBins_on_IF_TailAP / DTO.FFT_valid_bins);

                if (DTO.Nbins_LFFT_TailAP == 0)
                    DTO.LIdx_LFFT_TailAP = DTO.Idx_FFTend;
                else
                    DTO.LIdx_LFFT_TailAP = DTO.Idx_FFTstart + DTO.Nbins_LFFT_TailAP - 1;

                // Centre of the first analog point: the first full point, or the tail when there
                // are no full points.
                if (DTO.NFullAP_IFpath == 0)
                    DTO.F_StartAP_IFpath = DTO.F_TailAP_IFpath;
                else
                    DTO.F_StartAP_IFpath = DTO.F_StartFullAP_IFpath;
            }
        }


        public record ADCDTO : PathStateDTO, IADCDTO
        {
            //ADC PATH PARAMETERS
            public double ADC_IF { get; set; }
            public double NBins_on_IF_FullAP { get; set; }
            public uint N_FullFFT_IF_FullAP { get; set; }
            public double Nbins_LFFT_FullAP { get; set; }
            public double LIdx_LFFT_FullAP { get; set; }
            public double NBins_on_IF_TailAP { get; set; }
            public double N_FullFFT_IF_TailAP { get; set; }
            public double Nbins_LFFT_TailAP { get; set; }
            public double LIdx_LFFT_TailAP { get; set; }
            public double F_StartBin_IFpath { get; set; }
            public double NBins_IFpath { get; set; }
            public double AP_Step_IFpath { get; set; }
            public double NFullAP_IFpath { get; set; }
            public double NBins_TailAP_IFpath { get; set; }
            public double DCidx_FullAP_IFpath { get; set; }
            public double F_StartFullAP_IFpath { get; set; }
            /// <summary>
            /// Turns the relative offset into an absolute NCO frequency: negated unless INV is set,
            /// then shifted by the ADC's IF.
            /// </summary>
            public double F_NCO_FullAP_IFpath { get => (INV ? _F_NCO_FullAP_IFpath_rel : -(_F_NCO_FullAP_IFpath_rel)) + ADC_IF; }
            public double N_DP_FullAP_IFpath { get; set; }
            public double DCidx_TailAP_IFpath { get; set; }
            public double F_TailAP_IFpath { get; set; }
            public double F_NCO_TailAP_IFpath { get => (INV ? _F_NCO_TailAP_IFpath_rel : -(_F_NCO_TailAP_IFpath_rel)) + ADC_IF; }
            public double N_DP_TailAP_IFpath { get; set; }
            public double F_StartAP_IFpath { get; set; }
            public double N_AP_IFpath { get; set; }
            internal double _F_NCO_FullAP_IFpath_rel;
            internal double _F_NCO_TailAP_IFpath_rel;

        }
        internal class ADC12_Path : ADC_Base
        {
            /// <summary>
            /// ADC12 path: covers IF2_RFmin to RFmax with no minimum decimation. It has wide
            /// bandwidth and filters but neither wide dynamic range nor high gain, so isPossible
            /// fails while WideDynON is set. FreqOffset serves as its IF.
            /// </summary>
            public ADC12_Path()
            {
                this.DTO = new ADCDTO();
                this.SetDTO(this.DTO);

                this.UpperBaseFrequency = (pathProcessor.state.HW_Constants_o.RFmax);
                this.LowerBaseFrequency = (pathProcessor.state.HW_Constants_o.IF2_RFmin);
                this.SamplingFrequency = pathProcessor.state.ADC12_o.FS;
                this.SamplingBW = pathProcessor.state.ADC12_o.BW;
                this.DTO.ADC_IF = pathProcessor.state.ADC12_o.FreqOffset;
                this.minDec = 0;

                this.isWideDynamic = false;
                this.isWideBW = true;
                this.isHiGain = false;
                this.isLowNoise = false;
                this.isFilters = true;

                this.DTO.ADC = BelnoLin.SchedulerDataTypes.ADC_enum.ADC12;
                this.DTO.Dec_min = pathProcessor.state.Dec_min_ADC12;
                this.timepath = new TimePath(pathProcessor, this.DTO, this.SamplingFrequency, this.SamplingBW, pathProcessor.state.ADC12_o.FreqOffset);
            }
        }

        internal class ADC16_Path : ADC_Base
        {
            /// <summary>
            /// ADC16 IF path: covers IF3_RFmin to RFmax with minimum decimation 1. It has wide
            /// dynamic range and high gain but not wide bandwidth, so isPossible fails when RBW
            /// exceeds WideBW_freq. Freq_IF is its IF.
            /// </summary>
            public ADC16_Path()
            {
                this.DTO = new ADCDTO();
                this.SetDTO(this.DTO);

                this.UpperBaseFrequency = (pathProcessor.state.HW_Constants_o.RFmax);
                this.LowerBaseFrequency = (pathProcessor.state.HW_Constants_o.IF3_RFmin);
                this.SamplingFrequency = pathProcessor.state.ADC16_o.FS;
                this.SamplingBW = pathProcessor.state.ADC16_o.BW;
                this.DTO.ADC_IF = pathProcessor.state.ADC16_o.Freq_IF;
                this.minDec = 1;

                this.isWideDynamic = true;
                this.isWideBW = false;
                this.isHiGain = true;
                this.isLowNoise = false;
                this.isFilters = true;

                this.DTO.ADC = BelnoLin.SchedulerDataTypes.ADC_enum.ADC16;
                this.DTO.Dec_min = pathProcessor.state.Dec_min_ADC16;
                this.timepath = new TimePath(pathProcessor, this.DTO, this.SamplingFrequency, this.SamplingBW, pathProcessor.state.ADC16_o.Freq_IF);
            }
        }


        /// <summary>
        /// Sweep-filter side of a path. GF_Base derives decimation, filter width, point count and
        /// sweep time from the RBW, VBW and sweep-time settings, and GF_Additional splits the swept
        /// span into analog points. Results go into its own TimepathDTO; the path's DTO is read
        /// only for Dec_min. isFreqCounter is static, so it affects every path while
        /// FreqCounterSweeplist has it set.
        /// </summary>
        internal class TimePath
        {
            private PathProcessor pathProcessor;
            internal TimepathDTO DTO;
            private PathStateDTO pathStateDTO;
            private double SamplingFrequency;
            private double SamplingBW;
            internal static bool isFreqCounter = false;

            public TimePath(PathProcessor parent, PathStateDTO DTO, double SF, double BW, double pathIF)
            {
                this.pathProcessor = parent;
                this.pathStateDTO = DTO;
                this.SamplingFrequency = SF;
                this.SamplingBW = BW;
                this.DTO = new TimepathDTO(DTO.ADC, pathIF);
            }

            /// <summary>
            /// Filter width from RBW and the level RBW_level at which it is measured: sigma =
            /// (rbw/2)/√ln(10^(−level/10)), and T_mu = 1/(2π·sigma). Example: level −3 and rbw 100
            /// kHz give ln(1.995) ≈ 0.69 and sigma ≈ 60 kHz. The level must be negative: at 0 sigma
            /// is infinite, and above 0 it is NaN.
            /// </summary>
            private (double sigma, double T_mu) calc_sigma(double rbw, double rbw_level)
            {
                var C = Math.Pow(10, -rbw_level / 10);
                var sigma = (rbw / 2) / Math.Sqrt(Math.Log(C));
                var T = 1 / (2 * Math.PI * sigma);

                return (sigma, T);
            }

            /// <summary>
            /// Two decimations bound the filter. Dec_sl is the largest that keeps the rate at or
            /// above the needed bandwidth: 2·NSigma·sigma/Fcut_HBF, or 2·SPAN/Detector_len for the
            /// counter. Dec_sl_1 is the smallest that brings the rate to T_detector or below.
            /// Clamping Dec_sl up to Dec_min, or Dec_sl_1 down to Dec_max, flags an error. Example:
            /// FS 100 MHz and a 3 MHz need give log2(33.3) = 5.06, so Dec_sl 5 and 3.125 MHz.
            /// </summary>
            internal void GF_Base()
            {
                bool increase_rbw = pathProcessor.currentSettings.RBW > pathProcessor.currentSettings.VBW;
                this.DTO.DecErr_Setup = false;
                double Dec_need = 0;

                bool Dec_min_err = false;

                var sigmatp = calc_sigma(pathProcessor.currentSettings.RBW, pathProcessor.currentSettings.RBW_level);
                var SigmaF_Setup = sigmatp.sigma;
                var T_mu = sigmatp.T_mu;

                double FSGF = 0;
                double Dec_sl = 0;
                double T_detector = 0;

                if (!TimePath.isFreqCounter)
                    Dec_need = 2 * pathProcessor.state.NSigma * SigmaF_Setup / pathProcessor.state.Fcut_HBF;
                else
                    Dec_need = 2 * pathProcessor.currentSettings.SPAN / pathProcessor.state.Detector_len;

                Dec_sl = (Math.Floor(Math.Log2(SamplingFrequency / Dec_need)));

                if (Dec_sl < this.pathStateDTO.Dec_min)
                {
                    Dec_sl = this.pathStateDTO.Dec_min;
                    Dec_min_err = true;
                }

                if (Dec_sl > pathProcessor.state.Dec_max)
                    Dec_sl = pathProcessor.state.Dec_max;

                FSGF = SamplingFrequency / Math.Pow(2, Dec_sl);

                T_detector = pathProcessor.state.maxLen_SF / (2 * pathProcessor.state.NSigma * T_mu);

                var Dec_sl_1 = Math.Ceiling(Math.Log2(SamplingFrequency / T_detector));

                if (Dec_sl_1 < this.pathStateDTO.Dec_min)
                    Dec_sl_1 = this.pathStateDTO.Dec_min;

                if (Dec_sl_1 > pathProcessor.state.Dec_max)
                {
                    Dec_sl_1 = pathProcessor.state.Dec_max;
                    this.DTO.DecErr_Setup = true;
                }

                var FSGF_1 = SamplingFrequency / Math.Pow(2, Dec_sl_1);

                // RBW floor computed from the Dec_sl_1 rate, NSigma, RBW_level and maxLen_SF.
                // CalculatePath raises RBW to it after an ADC16 zero-span decimation error.
                this.DTO.minRBW = 2 * FSGF_1 * pathProcessor.state.NSigma * Math.Sqrt(Math.Log(10) * -pathProcessor.currentSettings.RBW_level / 10) / (Math.PI * pathProcessor.state.maxLen_SF);

                // Zero span uses Dec_sl directly and keeps errors from both decimations. The point
                // count is Detector_len, or with manual sweep time the sweep time times the rate,
                // rounded up. Example: a 1 MHz rate and 1000 detector points give a 1 ms minimum
                // sweep.
                if (pathProcessor.currentSettings.SpanMode == SpanModeEnum.Zero)
                {
                    this.DTO.DecErr_Setup = Dec_min_err || this.DTO.DecErr_Setup;
                    this.DTO.FSGF_Setup = FSGF;
                    this.DTO.Dec_Setup = Dec_sl;

                    this.DTO.NPoints_Setup = pathProcessor.state.Detector_len;

                    if (pathProcessor.currentSettings.SweepTimeAuto != AutoManual.Auto)
                        this.DTO.NPoints_Setup = Math.Ceiling(this.DTO.FSGF_Setup * pathProcessor.currentSettings.SweepTime);

                    this.DTO.minST_Setup = pathProcessor.state.Detector_len / this.DTO.FSGF_Setup;
                    this.DTO.setST_Setup = this.DTO.NPoints_Setup / this.DTO.FSGF_Setup;
                    this.DTO.SR_Setup = 0;
                    this.DTO.Magic_Setup = 1;
                }
                else
                {
                    // Ratio of the Dec_sl_1 rate's usable band to the filter width. At or below 1
                    // the setup is flagged as an error and every output is set to 1.
                    var reserve_temp = FSGF_1 * pathProcessor.state.Fcut_HBF / (2 * pathProcessor.state.NSigma * SigmaF_Setup);
                    double SweepPoints;
                    double Res_BW;
                    double spanreal;
                    double ST_mintemp;

                    if (reserve_temp <= 1)
                    {
                        this.DTO.DecErr_Setup = true;
                        this.DTO.FSGF_Setup = 1;
                        this.DTO.NPoints_Setup = 1;
                        this.DTO.SR_Setup = 1;
                        this.DTO.minST_Setup = 1;
                        this.DTO.setST_Setup = 1;
                        this.DTO.Magic_Setup = 1;
                    }
                    else
                    {
                        // The point count at the Dec_sl_1 rate is FSGF_1 × SPAN/spanreal rounded
                        // up, and never less than Detector_len. Res_BW is SPAN × FSGF_1 / points,
                        // so SR = SPAN/Res_BW equals points/FSGF_1: 2000 points at 1 MHz give 2
                        // ms.
                        spanreal = Math.Sqrt((Math.Pow(reserve_temp, 2) - 1) / (4 * Math.Pow(Math.PI, 2) * Math.Pow(T_mu, 4)));
                        SweepPoints = pathProcessor.currentSettings.SPAN / spanreal;
                        this.DTO.NPoints_Setup = Math.Ceiling(FSGF_1 * SweepPoints);

                        if (this.DTO.NPoints_Setup < pathProcessor.state.Detector_len)
                        {
                            Res_BW = pathProcessor.currentSettings.SPAN * FSGF_1 / pathProcessor.state.Detector_len;
                            this.DTO.NPoints_Setup = pathProcessor.state.Detector_len;
                        }
                        else
                        {
                            Res_BW = pathProcessor.currentSettings.SPAN * FSGF_1 / this.DTO.NPoints_Setup;
                        }

                        var SR = pathProcessor.currentSettings.SPAN / Res_BW;
                        ST_mintemp = pathProcessor.state.SweepTime_K1 * pathProcessor.currentSettings.SPAN / (pathProcessor.currentSettings.VBW * SigmaF_Setup);

                        // When RBW exceeds VBW, the time is also kept at least at
                        // SweepTime_K1·SPAN/(VBW·sigma).
                        if (increase_rbw)
                            if (ST_mintemp > SR)
                                SR = ST_mintemp;

                        // With RBW above VBW or manual sweep time, SR is kept as the time, or the
                        // requested time when manual mode or the counter detector asks for more.
                        // Extra decimation then slows the rate to fit: Dec_sl_1 plus the floor of
                        // log2(time·rate/Detector_len), clamped between Dec_sl_1 and Dec_sl.
                        // Example: a ratio of 5 adds 2. After rounding the point count,
                        // setST_Setup is recomputed as points/FSGF_Setup.
                        if (increase_rbw || pathProcessor.currentSettings.SweepTimeAuto == AutoManual.Man)
                        {
                            this.DTO.setST_Setup = SR;

                            if (pathProcessor.currentSettings.SweepTimeAuto == AutoManual.Man || (pathProcessor.currentSettings.DetectorType == DetectorType.FreqCounter))
                            {
                                if (pathProcessor.currentSettings.SweepTime < SR)
                                    this.DTO.setST_Setup = SR;
                                else
                                    this.DTO.setST_Setup = pathProcessor.currentSettings.SweepTime;
                            }

                            this.DTO.Dec_Setup = Dec_sl_1 + Math.Floor(Math.Log2(this.DTO.setST_Setup * FSGF_1 / pathProcessor.state.Detector_len));
                            if (this.DTO.Dec_Setup < Dec_sl_1)
                                this.DTO.Dec_Setup = Dec_sl_1;
                            if (this.DTO.Dec_Setup > Dec_sl)
                                this.DTO.Dec_Setup = Dec_sl;
                            this.DTO.DecErr_Setup = Dec_min_err || this.DTO.DecErr_Setup;
                            this.DTO.FSGF_Setup = (SamplingFrequency / Math.Pow(2, this.DTO.Dec_Setup));
                            this.DTO.NPoints_Setup = Math.Ceiling(this.DTO.FSGF_Setup * this.DTO.setST_Setup);
                            this.DTO.SR_Setup = pathProcessor.currentSettings.SPAN * this.DTO.FSGF_Setup / this.DTO.NPoints_Setup;
                            this.DTO.minST_Setup = SR;
                            this.DTO.setST_Setup = pathProcessor.currentSettings.SPAN / this.DTO.SR_Setup;
                            this.DTO.Magic_Setup = this.DTO.FSGF_Setup * pathProcessor.state.Fcut_HBF / (2 * pathProcessor.state.NSigma * SigmaF_Setup);
                        }
                        else
                        {
                            // Auto sweep time without RBW above VBW keeps the Dec_sl_1 rate and
                            // its minimum time.
                            this.DTO.minST_Setup = SR;
                            this.DTO.SR_Setup = Res_BW;
                            this.DTO.Dec_Setup = Dec_sl_1;
                            this.DTO.FSGF_Setup = FSGF_1;
                            this.DTO.setST_Setup = pathProcessor.currentSettings.SPAN / this.DTO.SR_Setup;
                            this.DTO.Magic_Setup = this.DTO.FSGF_Setup * pathProcessor.state.Fcut_HBF / (2 * pathProcessor.state.NSigma * SigmaF_Setup);
                        }
                    }
                }

                // Sweep_step is the frequency moved per decimated sample. N_samp_Sweep is how many
                // such steps fit in the path bandwidth after removing 2·sigma·GLPF_60_3_Ratio.
                // Example: BW 40 MHz, guard 2 MHz and a 1 kHz step give 38000. In zero span
                // SR_Setup is 0, so Sweep_step is 0.
                this.DTO.SigmaF_Setup = SigmaF_Setup;
                this.DTO._NCO_step_Sweep = this.DTO.SR_Setup / this.SamplingFrequency;
                this.DTO.Sweep_step = this.DTO.SR_Setup / this.DTO.FSGF_Setup;
                this.DTO._N_samp_Sweep = Math.Floor((this.SamplingBW - 2 * this.DTO.SigmaF_Setup * pathProcessor.state.GLPF_60_3_Ratio) / this.DTO.Sweep_step);
            }

            /// <summary>
            /// Remainder with the quotient rounded towards negative infinity, so the result takes
            /// b's sign. Examples: (250, 100) gives 50 and (−7, 3) gives 2.
            /// </summary>
            double ostat_excel(double a, double b)
            {
                return a - b * Math.Round(a / b, MidpointRounding.ToNegativeInfinity);
            }

            /// <summary>
            /// Sweep counterpart of the ADC AdditionalCalc, run only in non-zero span. The points
            /// not taken by DC (all of NPoints_Setup unless MixSpan is set) are split into analog
            /// points of N_samp_Sweep samples, starting one sweep step after DC's last point when
            /// mixed. Example: 250 points at 100 per point give 2 full points, a 50-point tail and
            /// N_AP_GF 3. Fewer than one sample per point counts as zero points.
            /// </summary>
            internal void GF_Additional()
            {
                if (pathProcessor.currentSettings.SpanMode != SpanModeEnum.Zero)
                {
                    DTO.AP_Step_GF = DTO.N_samp_Sweep * DTO.Sweep_step;
                    DTO.N_samp_noDC_SPAN_Sweep = pathProcessor.MixSpan ? DTO.NPoints_Setup - pathProcessor.DC.DTO.NBins_Sweep : DTO.NPoints_Setup;
                    DTO.F_StartBin_GF = pathProcessor.MixSpan ? pathProcessor.DC.DTO.F_EndBin_Sweep + DTO.Sweep_step : pathProcessor.currentSettings.SpanLowerBound;
                    DTO.NFullAP_GF = DTO.N_samp_Sweep >= 1 ? Math.Floor(DTO.N_samp_noDC_SPAN_Sweep / DTO.N_samp_Sweep) : 0;
                    DTO.NBins_TailAP_GF = DTO.N_samp_Sweep >= 1 ? ostat_excel(DTO.N_samp_noDC_SPAN_Sweep, DTO.N_samp_Sweep) : 0;
                    DTO.OneGFtoCF_IF_FullAP = (DTO.N_samp_Sweep - 1) / 2;
                    DTO.OneGFtoCF_IF_TailAP = (DTO.NBins_TailAP_GF - 1) / 2;
                    DTO.F_StartFullAP_GF = DTO.OneGFtoCF_IF_FullAP * DTO.Sweep_step + DTO.F_StartBin_GF;

                    if (DTO.NBins_TailAP_GF > 0)
                    {
                        DTO.F_TailAP_GF = DTO.F_StartBin_GF + (DTO.N_samp_noDC_SPAN_Sweep - DTO.NBins_TailAP_GF + DTO.OneGFtoCF_IF_TailAP) * DTO.Sweep_step;
                        DTO._F_NCO_TailAP_GF = DTO.OneGFtoCF_IF_TailAP * DTO.Sweep_step;
                        if (double.IsNaN(DTO.F_TailAP_GF))
                            throw new Exception("Дичь с расчетом!");
                    }
                    else
                    {
                        DTO.F_TailAP_GF = double.NaN;
                        DTO._F_NCO_TailAP_GF = double.NaN;
                    }

                    if (DTO.NFullAP_GF > 0)
                    {
                        DTO._F_NCO_FullAP_GF = DTO.OneGFtoCF_IF_FullAP * DTO.Sweep_step;
                        DTO.F_StartAP_GF = DTO.F_StartFullAP_GF;
                    }
                    else
                    {
                        DTO._F_NCO_FullAP_GF = double.NaN;
                        DTO.F_StartAP_GF = DTO.F_TailAP_GF;
                    }

                    if (DTO.NFullAP_GF == 0)
                        DTO.F_StartAP_GF = DTO.F_TailAP_GF;

                    DTO.N_AP_GF = DTO.N_samp_Sweep >= 1 ? Math.Ceiling(DTO.N_samp_noDC_SPAN_Sweep / DTO.N_samp_Sweep) : 0;
                }
            }
        }

        /// <summary>
        /// Sweep-filter results of one path. The NCO getters negate the stored offset unless INV is
        /// set, and add the path IF only when the ADC type is ADC16. The DC path's timepath has
        /// ADC16 type with IF 0, and ADC12's IF is stored but not added.
        /// </summary>
        public record TimepathDTO : ITimepathDTO
        {
            private BelnoLin.SchedulerDataTypes.ADC_enum ADC;
            private double PathIF;

            public TimepathDTO(BelnoLin.SchedulerDataTypes.ADC_enum ADC, double PathIF) =>
                (this.ADC, this.PathIF) = (ADC, PathIF);
            public double NFullAP_GF { get; set; }
            public double NBins_TailAP_GF { get => _NBins_TailAP_GF; set => _NBins_TailAP_GF = value; }
            public double OneGFtoCF_IF_FullAP { get; set; }
            public double F_StartFullAP_GF { get; set; }
            internal bool INV;
            public double F_NCO_FullAP_GF
            {
                get
                {
                    var a = 0.0;
                    if (ADC == BelnoLin.SchedulerDataTypes.ADC_enum.ADC16)
                        a = PathIF;
                    return (INV ? _F_NCO_FullAP_GF : -_F_NCO_FullAP_GF) + a;
                }
            }

            public double OneGFtoCF_IF_TailAP { get; set; }
            public double F_TailAP_GF { get; set; }
            public double F_NCO_TailAP_GF
            {
                get
                {
                    var a = 0.0;
                    if (ADC == BelnoLin.SchedulerDataTypes.ADC_enum.ADC16)
                        a = PathIF;
                    return (INV ? _F_NCO_TailAP_GF : -_F_NCO_TailAP_GF) + a;
                }
            }
            public double F_StartAP_GF { get; set; }

            public double N_AP_GF { get; set; }

            //ST PARAMETERS
            public double minST_Setup { get; set; }

            public double setST_Setup { get; set; }

            public double SR_Setup { get; set; }

            public double Dec_Setup { get; set; }

            public bool DecErr_Setup { get; set; }
            public double FSGF_Setup { get; set; }
            public double Magic_Setup { get; set; }
            public double SigmaF_Setup { get; set; }

            public double NPoints_Setup { get; set; }
            public double NCO_step_Sweep { get => INV ? -_NCO_step_Sweep : _NCO_step_Sweep; }
            public double Sweep_step { get; set; }
            public double N_samp_Sweep { get => _N_samp_Sweep; }
            public double AP_Step_GF { get; set; }
            public double N_samp_noDC_SPAN_Sweep { get; set; }

            public double F_StartBin_GF { get; set; }
            public double minRBW { get; set; } 

            internal double _NBins_TailAP_GF;
            internal double _F_NCO_FullAP_GF;
            internal double _F_NCO_TailAP_GF;
            internal double _NCO_step_Sweep;
            internal double _N_samp_Sweep;
        }

        /// <summary>
        /// Result of GetSweep: parallel lists indexed by sub-sweep, holding the settings, the DTO
        /// snapshot and the spans.
        /// </summary>
        public record SweepObject
        {
            public List<SubSweep> subSweeps;
            public List<PathProcessorDTO> DTO;
            public List<SystemState.SystemState.GUI> state;

            /// <summary>
            /// Concatenates all sub-sweep span lists in order; for GetSweep(MarkerFreq) the
            /// standard spans come first.
            /// </summary>
            public List<Span> GetFullSweeplist()
            {
                return subSweeps.SelectMany(x => x.SweepList).ToList();
            }
        }

        public record PathProcessorDTO
        {
            public SPAN_setup_enum current_path_fft;
            public SPAN_setup_enum current_path_sweep;
            public SPAN_setup_enum current_path_result;
            public DCDTO DC;
            public ADCDTO ADC16;
            public ADCDTO ADC12;

            /// <summary>
            /// Sets the inversion flag on both ADC snapshots and their timepath copies. The DC
            /// snapshot is left as it is.
            /// </summary>
            public void SetInversion(bool Inversion)
            {
                this.ADC16.INV = Inversion;
                this.ADC16.timepath.INV = Inversion;
                this.ADC12.INV = Inversion;
                this.ADC12.timepath.INV = Inversion;
            }
        }

        /// <summary>
        /// Public view of ADCDTO; the NCO frequencies are read-only because their getters derive
        /// them.
        /// </summary>
        public interface IADCDTO : IPathStateDTO
        {
            double ADC_IF { get; set; }
            double NBins_on_IF_FullAP { get; set; }
            uint N_FullFFT_IF_FullAP { get; set; }
            double Nbins_LFFT_FullAP { get; set; }
            double LIdx_LFFT_FullAP { get; set; }
            double NBins_on_IF_TailAP { get; set; }
            double N_FullFFT_IF_TailAP { get; set; }
            double Nbins_LFFT_TailAP { get; set; }
            double LIdx_LFFT_TailAP { get; set; }
            double F_StartBin_IFpath { get; set; }
            double NBins_IFpath { get; set; }
            double AP_Step_IFpath { get; set; }
            double NFullAP_IFpath { get; set; }
            double NBins_TailAP_IFpath { get; set; }
            double DCidx_FullAP_IFpath { get; set; }
            double F_StartFullAP_IFpath { get; set; }
            double F_NCO_FullAP_IFpath { get; }
            double N_DP_FullAP_IFpath { get; set; }
            double DCidx_TailAP_IFpath { get; set; }
            double F_TailAP_IFpath { get; set; }
            double F_NCO_TailAP_IFpath { get; }
            double N_DP_TailAP_IFpath { get; set; }
            double F_StartAP_IFpath { get; set; }
            double N_AP_IFpath { get; set; }
        }

        /// <summary>
        /// Public view of the DC layout values written by DC_Path.AdditionalCalc.
        /// </summary>
        public interface IDCDTO : IPathStateDTO
        {
            double NBins_One { get; set; }
            double NBins_One_Sweep { get; set; }
            double NBins_Mix { get; set; }
            double NBins_Mix_Sweep { get; set; }
            double NBins { get; set; }
            double NBins_Sweep { get; set; }
            double F_EndBin { get; set; }
            double F_EndBin_Sweep { get; set; }
            double N_FullFFT { get; set; }
            double Nbins_LFFT { get; set; }
            double LIdx_LFFT { get; set; }
            double N_DP { get; set; }
            double F_NCO { get; set; }
        }

        /// <summary>
        /// Common FFT values shared by the DC and ADC DTOs; NCO_step is read-only because INV
        /// decides its sign.
        /// </summary>
        public interface IPathStateDTO
        {
            BelnoLin.SchedulerDataTypes.ADC_enum ADC { get; set; }
            TimepathDTO timepath { get; set; }
            double Dec_need { get; set; }
            double Dec_power2 { get; set; }
            double Dec_sat { get; set; }
            double Dec_min { get; set; }
            double WIN_zoom_need { get; set; }
            double Dec_FS { get; set; }
            double FFTbin_BW { get; set; }
            uint ADC_bin_max_count { get; set; }
            double Real_FFTbin_BW60 { get; set; }
            double Reserve_bins { get; set; }
            double HBreserve_bins { get; set; }
            double Reserve_bins_ALL { get; set; }
            double Idx_FFTstart { get; set; }
            double Idx_FFTend { get; set; }
            double Idx_FFTDC { get; set; }
            double FFT_valid_bins { get; set; }
            double Freq_startbin2DC { get; set; }
            double Freq_stopbin2DC { get; set; }
            double NCO_step { get; }
            double LastFFT_BW { get; set; }
            double LastFFTActualBinCount { get; set; }
            double LastFFTBinNumber { get; set; }
        }

        /// <summary>
        /// Public view of TimepathDTO; the NCO values and N_samp_Sweep are read-only, backed by
        /// internal fields written by TimePath.
        /// </summary>
        public interface ITimepathDTO
        {
            double NFullAP_GF { get; set; }
            double NBins_TailAP_GF { get; set; }
            double OneGFtoCF_IF_FullAP { get; set; }
            double F_StartFullAP_GF { get; set; }
            double F_NCO_FullAP_GF { get; }
            double OneGFtoCF_IF_TailAP { get; set; }
            double F_TailAP_GF { get; set; }
            double F_NCO_TailAP_GF { get; }
            double F_StartAP_GF { get; set; }
            double N_AP_GF { get; set; }
            double minST_Setup { get; set; }
            double setST_Setup { get; set; }
            double SR_Setup { get; set; }
            double Dec_Setup { get; set; }
            bool DecErr_Setup { get; set; }
            double FSGF_Setup { get; set; }
            double Magic_Setup { get; set; }
            double SigmaF_Setup { get; set; }
            double NPoints_Setup { get; set; }
            double NCO_step_Sweep { get; }
            double Sweep_step { get; set; }
            double N_samp_Sweep { get; }
            double AP_Step_GF { get; set; }
            double N_samp_noDC_SPAN_Sweep { get; set; }
            double F_StartBin_GF { get; set; }
            double minRBW { get; set; }
        }
    }
}
