/*
 * Turns a sweep description into register values for a chain of signal-processing blocks. Init
 * loads the filter-correction tables and builds the DC correction table. Handlers for a new
 * subsweep, span, analog point and digital point then select the current item in a shared
 * DataContainer, advance the counters and start a background recalculation of the block set
 * registered for that level. Reset events chain these recalculations, so each level waits until
 * its parent level is ready and only one handler per level runs at a time. Every block is a static
 * Base subclass that reads the container and system state, stores its outputs behind getters and
 * signals configReady, which other blocks wait on when they need its results.
 */
using BelnoLin.SchedulerDataTypes;
using BelnoLin.SchedulerAbstract;
using BelnoLin.SystemState;
using static BelnoLin.TopLevelSetupScript.PathProcessor;
using DALVIRA.SoftwareManager.Abstractions;
using MathNet.Numerics.LinearAlgebra;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace BelnoLin.BlocksConfigurator
{
    /// <summary>
    /// Класс-конфигуратор блоков ЦОС
    /// </summary>
    public class BlocksConfigurator
    {
        /// <summary>
        /// Created by getInstance on its first call. The constructor stays public, so
        /// Base.configurator refers to whichever instance last ran Init, not necessarily this one.
        /// </summary>
        private static BlocksConfigurator instance = null;

        /// <summary>
        /// Флаг необходимости дополнительного вывода в консоль
        /// </summary>
        public bool consoleOutput = false;

        /// <summary>
        /// Для тестового сигнала
        /// </summary>
        public bool testSig = false;

        /// <summary>
        /// Для демодуляции
        /// </summary>
        public bool demod = false;

        /// <summary>
        /// Nested block classes log through configurator.Log, so every block failure ends up in
        /// this class's logger.
        /// </summary>
        private NLog.Logger Log;
        /// <summary>
        /// Copied from the system state in Init. SetCurrentAP calls it with the analog point
        /// frequency, so Init has to run before the first analog point is configured.
        /// </summary>
        private Func<double, bool> CheckInversion;

        /// <summary>
        /// Синглтон конфигуратора блоков
        /// </summary>
        /// <returns></returns>
        public static BlocksConfigurator getInstance()
        {
            if(instance == null)
            {
                instance = new BlocksConfigurator();
            }
            return instance;
        }

        /// <summary>
        /// Объект где хранится АТ-профайл
        /// </summary>
        public XmlNode at_profile;

        /// <summary>
        /// Only fetches the logger. at_profile must be assigned before Init for the profile's DC
        /// coefficients to be used; otherwise Init falls back to the file defaults.
        /// </summary>
        public BlocksConfigurator()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Инициализация всех элементов цепи ЦОС
        /// </summary>
        /// <param name="systemState"></param>
        public void Init(SystemState.SystemState systemState)
        {
            // Any failure anywhere in Init, including a missing file or a malformed number, is
            // logged with its message. The caller then gets a plain Exception with the original
            // one not attached.
            try
            {
                /*инициализация цепи ЦОС*/
                Base.configurator = this;
                // Every block instance reaches the configurator and system state through these
                // statics, so a second Init rebinds all of them at once.
                Base.systemState = systemState;
                CheckInversion = systemState.CheckInversion;
                /*Инициализация коэффициентов коррекции частотной характеристики*/
                string[] fc16_lines = System.IO.File.ReadAllLines(@"BuildResources/fir16_n.txt");
                // The Re and Im tables take the file's line count as their length. FiltCorr later
                // reads indices 60 down to 0, so the file needs at least 61 lines.
                _FiltCorr_Configurator.Reload_Re16 = new int[fc16_lines.Length];
                _FiltCorr_Configurator.Reload_Im16 = new int[fc16_lines.Length];

                for (int i = 0; i < fc16_lines.Length; i++)
                {
                    // Each line holds at least three tab-separated unsigned decimal numbers: real
                    // part, imaginary part and sum.
                    string[] arr = fc16_lines[i].Split("\t");
                    // Parsing as uint and then reading the same four bytes as int lets the file
                    // store negative values in two's-complement form: "4294967295" becomes -1 and
                    // "4294967294" becomes -2. A value outside the uint range throws and aborts
                    // Init.
                    _FiltCorr_Configurator.Reload_Re16[i] = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(arr[0])));
                    _FiltCorr_Configurator.Reload_Im16[i] = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(arr[1])));
                    _FiltCorr_Configurator.Reload_Sum16[i] = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(arr[2])));
                }

                // Same format as the first table. These values feed FiltCorr when the span uses
                // the ADC12 path.
                string[] fc12_lines = System.IO.File.ReadAllLines(@"BuildResources/fir12_n.txt");
                _FiltCorr_Configurator.Reload_Re12 = new int[fc12_lines.Length];
                _FiltCorr_Configurator.Reload_Im12 = new int[fc12_lines.Length];
                for (int i = 0; i < fc12_lines.Length; i++)
                {
                    string[] arr = fc12_lines[i].Split("\t");
                    _FiltCorr_Configurator.Reload_Re12[i] = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(arr[0])));
                    _FiltCorr_Configurator.Reload_Im12[i] = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(arr[1])));
                    _FiltCorr_Configurator.Reload_Sum12[i] = BitConverter.ToInt32(BitConverter.GetBytes(uint.Parse(arr[2])));
                }

                // dc_coeffs gathers the profile's DC_Coeff nodes and dc_points maps frequency to
                // amplitude. RefIn stays NaN until a reference value is found, which is how the
                // check below detects a missing Ref_In.
                List<XmlNode> dc_coeffs = new List<XmlNode>();
                Dictionary<double, double> dc_points = new Dictionary<double, double>();
                double RefIn = double.NaN;

                // Fallback source for the DC table: the first line of dc_measurement.txt is the
                // reference level, and every later line is frequency, tab, amplitude. It appends
                // to dc_points, so callers empty the dictionary first. A repeated frequency makes
                // Dictionary.Add throw, which reaches the outer catch and aborts Init.
                Action _genDefaultDCCoeffs = () =>
                {
                    string[] dc_measurement = System.IO.File.ReadAllLines(@"BuildResources/dc_measurement.txt");
                    RefIn = double.Parse(dc_measurement[0], System.Globalization.CultureInfo.InvariantCulture);
                    dc_measurement = dc_measurement.Skip(1).ToArray();
                    foreach (var line in dc_measurement)
                    {
                        var arr = line.Split('\t');
                        // The frequency is parsed with the thread's current culture, the amplitude
                        // with the invariant culture.
                        dc_points.Add(double.Parse(arr[0]), double.Parse(arr[1], System.Globalization.CultureInfo.InvariantCulture));
                    }
                };
                /*Инициализация коэффициентов коррекции АЧХ DC*/
                XmlNode DC_CorrectionCoeffs = at_profile?["DC_CorrectionCoeffs"];
                // A null at_profile also lands here because of the null-conditional indexer, so a
                // missing profile and a missing section both use the file defaults.
                if (DC_CorrectionCoeffs == null)
                {
                    Log.Fatal("Не найдена секция коэффициентов DC! Применение дефолтных коэффициентов...");
                    _genDefaultDCCoeffs();
                }
                else
                {
                    try
                    {
                        // Children other than DC_Coeff and Ref_In are ignored, and a later Ref_In
                        // overrides an earlier one.
                        foreach (XmlNode temp in DC_CorrectionCoeffs)
                        {
                            // Commas are turned into points before invariant parsing, so both
                            // "-12,5" and "-12.5" read as -12.5.
                            if (temp.Name == "DC_Coeff") dc_coeffs.Add(temp);
                            else if (temp.Name == "Ref_In") RefIn = double.Parse(
                                temp.Attributes.GetNamedItem("Value").Value.Replace(',', '.'), 
                                System.Globalization.CultureInfo.InvariantCulture);
                        }
                        foreach (var item in dc_coeffs)
                        {
                            double frequency = double.Parse(
                                item.Attributes.GetNamedItem("Frequency").Value.Replace(',', '.'),
                                System.Globalization.CultureInfo.InvariantCulture);
                            double amplitude = double.Parse(
                                item.Attributes.GetNamedItem("Amplitude").Value.Replace(',', '.'),
                                System.Globalization.CultureInfo.InvariantCulture);

                            // Two DC_Coeff nodes with the same frequency make Add throw. The catch
                            // below then discards everything and loads the defaults.
                            dc_points.Add(frequency, amplitude);
                        }
                        // The profile table is accepted only with a Ref_In and at least five
                        // points. Otherwise the partial data is dropped before the defaults are
                        // loaded, because the fallback appends instead of replacing.
                        if(double.IsNaN(RefIn) || dc_points.Count < 5)
                        {
                            Log.Fatal("Ошибка парсинга коэффициентов DC из профайла! Применение дефолтных коэффициентов...");
                            dc_points = new Dictionary<double, double>();
                            _genDefaultDCCoeffs();
                        }
                    }
                    catch
                    {
                        // Any parse failure, missing attribute or duplicate frequency ends here.
                        // RefIn is then overwritten from the first line of the defaults file.
                        Log.Fatal("Ошибка парсинга коэффициентов DC из профайла! Применение дефолтных коэффициентов...");
                        dc_points = new Dictionary<double, double>();
                        _genDefaultDCCoeffs();
                    }
                }
                // The highest-frequency point is replaced by one at 67108864 (2^26), extrapolated
                // on the straight line from the point at 33554432 (2^25) through the removed
                // point. Example: -1.0 at 2^25 and -2.0 at 5e7 give -1 + 33554432 × (-1/16445568)
                // ≈ -3.04. A last point already at 2^26 is put back unchanged. The table needs a
                // point at 33554432 below its highest one.
                double last_freq = dc_points.Keys.Max();
                if (dc_points.ContainsKey(last_freq))
                {
                    var ampl = dc_points[last_freq];
                    dc_points.Remove(last_freq);
                    dc_points.Add(67108864, dc_points[33554432] + (+33554432) * (ampl - dc_points[33554432]) / (last_freq - 33554432));
                }
                // ref_in is the largest amplitude after extrapolation. Frequencies 0, 1, 2 and 4
                // are pinned to it, so the lowest entries of the hardware table get full scale.
                // Removing before adding avoids duplicate-key errors for 1, 2 and 4. A measured
                // point at frequency 0 would make the Add of 0 throw.
                double ref_in = dc_points.Values.Max();
                dc_points.Add(0, ref_in);
                dc_points.Remove(1);
                dc_points.Remove(2);
                dc_points.Remove(4);
                dc_points.Add(1, ref_in);
                dc_points.Add(2, ref_in);
                dc_points.Add(4, ref_in);

                /*подсчет нормировочного коэффициента*/
                double dc_corr_db = RefIn - ref_in;
                // dc_corr is the power ratio between the reference level and the table maximum:
                // RefIn -10 with ref_in -12 gives 2 dB and 10^0.2 ≈ 1.585.
                _GH_Configurator.dc_corr = Math.Pow(10, dc_corr_db / 10);

                StringBuilder s = new StringBuilder();
                List<byte> o = new List<byte>();
                int nco = 0;
                // Walks 28 frequencies: 0 for i = -1, then 1, 2, 4 up to 2^26 = 67108864. Each
                // must be a key of dc_points, or the lookup throws. The code above ensures 0, 1,
                // 2, 4 and 2^26, so the powers from 8 through 2^25 have to come from the data.
                for (int i = -1; i < 27; i++)
                {
                    if (i == -1) nco = 0;
                    else nco = 1 << i;
                    // The dB level relative to the maximum becomes a voltage ratio on a full scale
                    // of 2^25-1 = 33554431. 0 dB gives 33554431, and -6 dB gives about 0.501 ×
                    // 33554431 ≈ 16.82 million. Because ref_in is the maximum, the ratio never
                    // exceeds 1 and the value fits in uint.
                    uint dec = (uint)(Math.Pow(10, (dc_points[nco] - ref_in) / 20) * (Math.Pow(2, 25) - 1));
                    s.Append(dec + Environment.NewLine);
                    var arr = BitConverter.GetBytes(dec);
                    // Each word's bytes are reversed, so on a little-endian host every coefficient
                    // is stored most significant byte first; 28 words give 112 bytes.
                    o.AddRange(arr.Reverse());
                }
                // The packed table goes straight into the DC corrector block, which exposes it as
                // is; that block's own privateCalculate never rewrites it.
                _DC_Corr_Configurator._coeffs = o.ToArray();
            }
            catch (Exception e)
            {
                Log.Fatal(e.Message);
                throw new Exception();
            }
        }
        #region Расчет оконной функции
        /// <summary>
        /// Рассчитывает массив коэффициентов оконной функции
        /// </summary>
        public void SetWindow()
        {
            // Computes the coefficients on a thread-pool task and returns at once; consumers such
            // as GH and WIN block on windowReady instead. WindowCalculator.M and r must already
            // hold the FFT length and zoom, which the span reconfiguration sets just before
            // calling this.
            Task.Factory.StartNew(() => {
                switch (currentContainer.currentState.FFT_WIN)
                {
                    case WIN_Type.Rectangle:
                        currentContainer.windowCoeffs = WindowCalculator.GetRectWindow();
                        break;

                    case WIN_Type.Gaussian:
                        // The Gaussian window is requested with parameter 3. For this window type
                        // GH uses WindowCalculator.alpha instead of summing coefficients.
                        currentContainer.windowCoeffs = WindowCalculator.GetGaussWindow(3);
                        break;

                    case WIN_Type.Hann:
                        currentContainer.windowCoeffs = WindowCalculator.GetHannWindow();
                        break;

                    case WIN_Type.Hamming:
                        currentContainer.windowCoeffs = WindowCalculator.GetHammingWindow();
                        break;

                    case WIN_Type.Welch:
                        currentContainer.windowCoeffs = WindowCalculator.GetWelchWindow();
                        break;

                    case WIN_Type.Bartlett:
                        currentContainer.windowCoeffs = WindowCalculator.GetBartlettWindow();
                        break;

                    case WIN_Type.HFT169D:
                        currentContainer.windowCoeffs = WindowCalculator.GetHFT169DWindow();
                        break;

                    default:
                        // An unlisted window type throws inside the task, so windowReady stays
                        // unset and any block waiting on it keeps waiting.
                        throw new NotImplementedException();
                }

                // Set only after windowCoeffs is assigned, so a waiter never reads an array that
                // is being replaced. Being manual-reset, it stays signalled for every reader until
                // the next span resets it.
                currentContainer.windowReady.Set();
            });
        }
        #endregion

        #region Настройка тестового сигнала
        /// <summary>
        /// Only stores the values. TSTSig_Configurator reads them the next time it is calculated,
        /// so this call must come before the recalculation that should use them.
        /// </summary>
        public void SetTSTSig(int Freq, uint Ampl, ValidCases validity, SigModes sigMode)
        {
            currentContainer.tSTSigDTO.Freq = Freq;
            currentContainer.tSTSigDTO.Ampl = Ampl;
            currentContainer.tSTSigDTO.validity = validity;
            currentContainer.tSTSigDTO.sigMode = sigMode;
        }
        #endregion

        #region Установка значений в currentContainer

        #region Установка SweepObject
        public void SetSweepObject(SweepObject sweepObject)
        {
            // The with-expression on the record makes a shallow copy. The caller may later
            // reassign members of its own record without affecting this one, but lists reached
            // through it, such as DTO and subSweeps, are still shared.
            currentContainer.sweepObject = sweepObject with { } ;
        }
        #endregion

        #region Установка коэффициентов коррекции усиления
        /// <summary>
        /// The arrays are kept by reference. GH_Configurator indexes adc16_gain and adc12_gain by
        /// the analog point counter, so each needs an entry for every analog point of the spans
        /// that use that path.
        /// </summary>
        public void SetGain(double dc_gain, double[] adc16_gain, double[] adc12_gain)
        {
            currentContainer.adc12_gain = adc12_gain;
            currentContainer.adc16_gain = adc16_gain;
            currentContainer.dc_gain = dc_gain;
        }
        #endregion

        #region Реконфигурация блоков
        #region FOR DIGITAL POINT
        /// <summary>
        /// Replaces the whole digital block set with the given blocks. The caller's set itself is
        /// not kept, so later changes to it have no effect here.
        /// </summary>
        public void DigitalUpdate(HashSet<ICalculatableBlock> blocks)
        {
            currentContainer.digitalBlocksForActualize.Clear();
            for (int i = 0; i < blocks.Count; i++)
            {
                currentContainer.digitalBlocksForActualize.Add(blocks.ElementAt(i));
            }
        }

        /// <summary>
        /// Clears every block's readiness before recalculation. A block that waits on another's
        /// configReady then waits for this round's result instead of reading the values left by the
        /// previous point.
        /// </summary>
        public void DigitalReset()
        {
            for (int i = 0; i < currentContainer.digitalBlocksForActualize.Count; i++)
            {
                currentContainer.digitalBlocksForActualize.ElementAt(i).configReady.Reset();
            }
        }
        #endregion

        #region FOR ANALOG POINT
        /// <summary>
        /// Analog-point counterpart of DigitalUpdate; fills the set that is recalculated for every
        /// new analog point.
        /// </summary>
        public void AnalogUpdate(HashSet<ICalculatableBlock> blocks)
        {
            currentContainer.analogBlocksForActualize.Clear();
            for (int i = 0; i < blocks.Count; i++)
            {
                currentContainer.analogBlocksForActualize.Add(blocks.ElementAt(i));
            }
        }

        /// <summary>
        /// Counterpart of DigitalReset for the analog set.
        /// </summary>
        public void AnalogReset()
        {
            for (int i = 0; i < currentContainer.analogBlocksForActualize.Count; i++)
            {
                currentContainer.analogBlocksForActualize.ElementAt(i).configReady.Reset();
            }
        }
        #endregion

        #region FOR SPAN
        /// <summary>
        /// Span-level counterpart of DigitalUpdate.
        /// </summary>
        public void SpanUpdate(HashSet<ICalculatableBlock> blocks)
        {
            currentContainer.spanBlocksForActualize.Clear();
            for (int i = 0; i < blocks.Count; i++)
            {
                currentContainer.spanBlocksForActualize.Add(blocks.ElementAt(i));
            }
        }

        /// <summary>
        /// Counterpart of DigitalReset for the span set.
        /// </summary>
        public void SpanReset()
        {
            for (int i = 0; i < currentContainer.spanBlocksForActualize.Count; i++)
            {
                currentContainer.spanBlocksForActualize.ElementAt(i).configReady.Reset();
            }
        }
        #endregion
        #endregion

        #region Установка текущего значения MB_state и AP
        
        /// <summary>
        /// Selects the analog point at analog_point_counter in the current span; the analog handler
        /// has already incremented the counter to 0 or more. The INV setter also pushes the flag
        /// into currentDTO, so a subsweep must have been selected first.
        /// </summary>
        public void SetCurrentAP()
        {
            currentContainer.currentAP = currentContainer.current_span.analogPoints[analog_point_counter];
            switch (currentContainer.current_span.span_path)
            {
                case SpanPath.DC:
                    // The DC path is never inverted.
                    currentContainer.INV = false;
                    break;

                case SpanPath.ADC16:
                    // ADC16 is inverted where CheckInversion is true for the analog point
                    // frequency and ADC12 where it is false, so at any one frequency the two paths
                    // get opposite inversion.
                    currentContainer.INV = CheckInversion(Base.configurator.currentContainer.currentAP.analogPointFrequency);
                    break;

                case SpanPath.ADC12:
                    currentContainer.INV = !CheckInversion(Base.configurator.currentContainer.currentAP.analogPointFrequency);
                    break;

                default:
                    break;
            }
            
        }
        #endregion

        #region Установка текущего значения span
        public void SetCurrentSPAN()
        {
            // Indexes the subsweep's span list by span_counter, which the span handler has already
            // moved to 0 or more.
            currentContainer.current_span = currentContainer.currentSweeplist[span_counter];
        }
        #endregion

        #endregion

        #region Расчет всех блоков
        #region Расчет реконфигурации
        /// <summary>
        /// Runs on a background task. Each level first waits on the Updated event of the level
        /// above (DP on AP, AP on span, span on subsweep), so a point is never computed against a
        /// parent that is not ready. After its blocks finish, it sets its own Updated event for the
        /// level below and its Free event, so the next handler of the same level may proceed. If an
        /// exception escapes, neither event is set.
        /// </summary>
        private void RenewCurrentConfig(ReconfigTypeEnum type)
        {
            try
            {
                switch (type)
                {
                    case ReconfigTypeEnum.DP:
                        APUpdated.WaitOne();
                        if (currentContainer.digitalBlocksForActualize.Count > 0)
                        {
                            // Blocks of one set run concurrently. The only ordering between them
                            // comes from blocks waiting on each other's configReady; for example,
                            // NCO_DIGITAL waits for VBW and AnalogNCO. Base.Calculate catches
                            // block exceptions, so a failed block does not stop the others.
                            Parallel.ForEach(currentContainer.digitalBlocksForActualize,
                                (block) =>
                                {
                                    block.Calculate();
                                });
                        }
                        DPUpdated.Set();
                        DPFree.Set();
                        break;

                    case ReconfigTypeEnum.AP:
                        spanUpdated.WaitOne();
                        // Done here, after spanUpdated, so current_span already is the span this
                        // analog point belongs to.
                        SetCurrentAP();
                        if (currentContainer.analogBlocksForActualize.Count > 0)
                        {
                            Parallel.ForEach(currentContainer.analogBlocksForActualize,
                                (block) =>
                                {
                                    block.Calculate();
                                });
                        }
                        APUpdated.Set();
                        APFree.Set();
                        break;

                    case ReconfigTypeEnum.Span:
                        subsweepUpdated.WaitOne();
                        // Reset before SetWindow, so blocks waiting on windowReady cannot pick up
                        // the previous span's coefficients.
                        currentContainer.windowReady.Reset();
                        SetCurrentSPAN();
                        // Window coefficients are produced only for the FFT path. On the sweep
                        // path windowReady stays reset after the line above, so any block waiting
                        // on it does not return.
                        if(currentContainer.currentState.FFT_Sweep_sel ==  Path_enum.FFT_sel)
                        {
                            DigitalPointBlocks._WIN.WIN_Type = currentContainer.currentState.FFT_WIN;
                            // WindowCalculator keeps its length and zoom in static fields that the
                            // window functions read, so both are updated before SetWindow starts.
                            if (WindowCalculator.M != currentContainer.currentState.NFFT)
                            {
                                WindowCalculator.M = currentContainer.currentState.NFFT;
                            }
                            if (currentContainer.current_span.span_path == SpanPath.ADC12)
                            {
                                // r takes the window zoom of the span's path; any path other than
                                // ADC12 or ADC16 uses the DC value.
                                WindowCalculator.r = currentContainer.currentDTO.ADC12.WIN_zoom_need;
                            }
                            else if (currentContainer.current_span.span_path == SpanPath.ADC16)
                            {
                                WindowCalculator.r = currentContainer.currentDTO.ADC16.WIN_zoom_need;
                            }
                            else
                            {
                                WindowCalculator.r = currentContainer.currentDTO.DC.WIN_zoom_need;
                            }
                            // Asynchronous, so the span blocks start while the window is still
                            // being computed.
                            SetWindow();
                        }
                        
                        if (currentContainer.spanBlocksForActualize.Count > 0)
                        {
                            Parallel.ForEach(currentContainer.spanBlocksForActualize,
                                (block) =>
                                {
                                    block.Calculate();
                                });
                        }
                        // spanUpdated releases the waiting analog-point calculation, and spanFree
                        // lets the next span handler past its WaitOne.
                        spanUpdated.Set();
                        spanFree.Set();
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Fatal(e.Message);
                throw new Exception();
            }
        }
        #endregion

        #region Расчет блоков
        /// <summary>
        /// Set by SetToken before the handlers run; a default token never cancels.
        /// </summary>
        private CancellationToken token; 
        public void SetToken(CancellationToken externalToken)
        {
            token = externalToken;
        }

        /// <summary>
        /// The token only stops a task that has not started yet. A cancelled task skips
        /// RenewCurrentConfig and leaves that level's Updated and Free events unset. A task that is
        /// already running is not interrupted.
        /// </summary>
        private void Calculate(ReconfigTypeEnum type)
        {
            Task.Factory.StartNew(() =>
            {
                RenewCurrentConfig(type);
            }, token);
        }
        #endregion
        #endregion

        #region Реакция на события от Реконфигов

        #region SPAN_configurator
        /// <summary>
        /// Returns every counter to -1, so the next handler at each level increments it to 0 and
        /// picks the first subsweep, span or point.
        /// </summary>
        public void ResetSweep()
        {
            digital_point_counter = -1;
            analog_point_counter = -1;
            span_counter = -1;
            subsweep_counter = -1;
        }

        /// <summary>
        /// Also installs empty span and analog point objects, so blocks read fresh objects instead
        /// of values left from the previous sweep.
        /// </summary>
        public void BeginConfig()
        {
            currentContainer.current_span = new SchedulerDataTypes.Span();
            currentContainer.currentAP = new AnalogPoint();
            span_counter = -1;
            analog_point_counter = -1;
            digital_point_counter = -1;
            subsweep_counter = -1;
        }
        #endregion
        #region DigitalConfigurator
        /// <summary>
        /// DPFree is auto-reset and starts signalled: the first call passes and closes it, and a
        /// second call waits until RenewCurrentConfig finishes the previous point and sets it
        /// again. The block set is swapped only after that wait, so a running calculation never
        /// sees its set change. The point type in e.Item1 is not read here.
        /// </summary>
        public void DigitalConfigurator_NewDigitalPoint(object sender,
            (DigitalPoint.DigitalPointType, HashSet<ICalculatableBlock>) e)
        {
            DPFree.WaitOne();
            DPUpdated.Reset();
            DigitalUpdate(e.Item2);
            DigitalReset();
            digital_point_counter++;
            Calculate(ReconfigTypeEnum.DP);
        }
        #endregion

        #region AnalogConfigurator
        /// <summary>
        /// Same gating as the digital handler, using APFree. The digital counter returns to -1
        /// because digital points are counted within their analog point.
        /// </summary>
        public void AnalogConfigurator_NewAnalogPoint(object sender, HashSet<ICalculatableBlock> e)
        {
            APFree.WaitOne();
            APUpdated.Reset();
            AnalogUpdate(e);
            AnalogReset();
            analog_point_counter++;
            digital_point_counter = -1;
            Calculate(ReconfigTypeEnum.AP);
        }
        #endregion

        #region SpanConfigurator
        /// <summary>
        /// Same gating, using spanFree. The analog counter restarts because analog points index
        /// into the new span's list.
        /// </summary>
        public void SpanConfigurator_NewSpan(object sender, HashSet<ICalculatableBlock> e)
        {
            spanFree.WaitOne();
            spanUpdated.Reset();
            SpanUpdate(e);
            SpanReset();
            span_counter++;
            analog_point_counter = -1;
            Calculate(ReconfigTypeEnum.Span);
        }
        #endregion

        #region SweepConfigurator
        /// <summary>
        /// Runs synchronously and does not wait for a span calculation to finish. subsweepUpdated
        /// is reset first, so a span task started meanwhile waits. DTO, state and span list are
        /// then taken from entry subsweep_counter of the sweep object, which must have that many
        /// entries.
        /// </summary>
        public void SpanConfigurator_NewSubsweep(object sender, EventArgs e)
        {
            subsweepUpdated.Reset();
            digital_point_counter = -1;
            analog_point_counter = -1;
            span_counter = -1;
            subsweep_counter++;

            currentContainer.currentDTO = currentContainer.sweepObject.DTO[subsweep_counter];
            currentContainer.currentState = currentContainer.sweepObject.state[subsweep_counter];
            currentContainer.currentSweeplist = currentContainer.sweepObject.subSweeps[subsweep_counter].SweepList;
            // Releases the span calculation waiting in RenewCurrentConfig.
            subsweepUpdated.Set();
        }
        #endregion

        #endregion

        #region Контейнер данных
        /// <summary>
        /// A single shared holder, read by every block and written by the handlers without a lock.
        /// Correctness depends on the Updated and Free events ordering those writes before the
        /// reads.
        /// </summary>
        private DataContainer currentContainer = new DataContainer();

        /// <summary>
        /// Plain holder filled by SetTSTSig and read by TSTSig_Configurator during its calculation.
        /// </summary>
        private class TSTSigDTO
        {
            public int Freq;
            public uint Ampl;
            public ValidCases validity;
            public SigModes sigMode;
        }

        /// <summary>
        /// Per-sweep state: the selected subsweep's DTO and GUI state, the current span and analog
        /// point, the gain tables, the window and the three block sets.
        /// </summary>
        private class DataContainer
        {
            internal SweepObject sweepObject;

            private bool _INV;

            /// <summary>
            /// Текущая дто подсвипа
            /// </summary>
            public PathProcessorDTO currentDTO;

            /// <summary>
            /// Текущее состояние подсвипа
            /// </summary>
            public SystemState.SystemState.GUI currentState;

            /// <summary>
            /// Текущий список спанов
            /// </summary>
            public List<SchedulerDataTypes.Span> currentSweeplist;

            public double dc_gain;
            public double[] adc16_gain;
            public double[] adc12_gain;
            /// <summary>
            /// Written by the SetWindow task; readers must wait on windowReady first.
            /// </summary>
            public double[] windowCoeffs;
            /// <summary>
            /// ДТО для тестового сигнала
            /// </summary>
            internal TSTSigDTO tSTSigDTO = new TSTSigDTO();

            /// <summary>
            /// Setting INV also forwards the value to currentDTO.SetInversion, so currentDTO must
            /// be non-null whenever SetCurrentAP runs.
            /// </summary>
            public bool INV
            {
                get
                {
                    return _INV;
                }
                set
                {
                    _INV = value;
                    currentDTO.SetInversion(value);
                }
            }

            /// <summary>
            /// Текущий спан
            /// </summary>
            public SchedulerDataTypes.Span current_span;

            /// <summary>
            /// Текущая аналоговая точка
            /// </summary>
            public AnalogPoint currentAP;

            /// <summary>
            /// Текущая дискретная точка
            /// </summary>
            public DigitalPoint currentDP;

            /// <summary>
            /// HashSet для обновления спановых блоков
            /// </summary>
            public HashSet<ICalculatableBlock> spanBlocksForActualize = new HashSet<ICalculatableBlock>();

            /// <summary>
            /// HashSet для обновления аналоговых блоков
            /// </summary>
            public HashSet<ICalculatableBlock> analogBlocksForActualize = new HashSet<ICalculatableBlock>();

            /// <summary>
            /// HashSet для обновления блоков дискретной точки
            /// </summary>
            public HashSet<ICalculatableBlock> digitalBlocksForActualize = new HashSet<ICalculatableBlock>();

            /// <summary>
            /// Останавливает поток до готовности оконной функции
            /// </summary>
            public ManualResetEvent windowReady = new ManualResetEvent(false);
        }
        #endregion

        #region Интерфейс для блоков реконфигуратора
        /// <summary>
        /// Contract for anything the reconfiguration loop calculates: Calculate does the work, and
        /// configReady is signalled once the outputs can be read.
        /// </summary>
        public interface ICalculatableBlock
        {
            ManualResetEvent configReady { get; set; }

            void Calculate();
        }
        #endregion

        #region Подпрочные события
        /// <summary>
        /// Manual-reset and initially unset, so span calculations wait until the first subsweep
        /// handler has selected its data.
        /// </summary>
        private ManualResetEvent subsweepUpdated = new ManualResetEvent(false);
        #endregion

        #region Объекты для синхронизации потоков реконфигуратора
        /// <summary>
        /// Each Updated event is manual-reset, so all waiting tasks of the next level are released
        /// together. Each Free event is auto-reset and starts signalled, admitting exactly one
        /// handler per completed calculation of that level.
        /// </summary>
        private readonly ManualResetEvent spanUpdated = new ManualResetEvent(false);
        private readonly AutoResetEvent spanFree = new AutoResetEvent(true);
        private readonly ManualResetEvent APUpdated = new ManualResetEvent(false);
        private readonly AutoResetEvent APFree = new AutoResetEvent(true);
        private readonly ManualResetEvent DPUpdated = new ManualResetEvent(false);
        private readonly AutoResetEvent DPFree = new AutoResetEvent(true);
        #endregion

        #region Счетчики
        /// <summary>
        /// All four start at -1, meaning nothing is selected. Handlers increment before use, so the
        /// first item is index 0.
        /// </summary>
        private int digital_point_counter = -1;
        private int analog_point_counter = -1;
        private int span_counter = -1;
        private int subsweep_counter = -1;
        #endregion

        #region Enums
        /// <summary>
        /// Choices for the pixel detector table; PixDet_Configurator.privateCalculate only ever
        /// picks one of the three GAMMA values.
        /// </summary>
        public enum PixDetLUTType { GAMMA, GAMMA12, GAMMA23, NewKeysight, OldKeysight };
        /// <summary>
        /// Selects which level RenewCurrentConfig recalculates.
        /// </summary>
        private enum ReconfigTypeEnum { DP, AP, Span };
        #endregion

        #region Global configurator
        /// <summary>
        /// Base for every block. systemState and configurator are static, so all blocks share
        /// whatever Init last set.
        /// </summary>
        public abstract class Base : ICalculatableBlock
        {
            public static SystemState.SystemState systemState;
            public static BlocksConfigurator configurator;
            public ManualResetEvent configReady { get; set; }

            protected Base()
            {
                // Unsignalled at the start, so a block waiting on another blocks until that other
                // one's first calculation.
                configReady = new ManualResetEvent(false);
            }

            /// <summary>
            /// Each override has to end with configReady.Set(); every override here does, and
            /// Calculate covers the failure path.
            /// </summary>
            abstract internal void privateCalculate();

            /// <summary>
            /// A failing block only logs its error. configReady is still set, so blocks
            /// waiting on it do not wait forever.
            /// </summary>
            public void Calculate()
            {
                try
                {
                    privateCalculate();
                }
                catch (Exception e)
                {
                    configurator.Log.Fatal($"Ошибка в процессе расчета ЦОС! {e.Message}");
                    configReady.Set();
                }                
            }
        }
        #endregion
        /// <summary>
        /// Static block instances are created with the type, before Init runs. They touch
        /// configurator and systemState only inside privateCalculate, so construction does not need
        /// either.
        /// </summary>
        public static TSTSig_Configurator _TSTSig_Configurator = new TSTSig_Configurator();

        #region Test_Signal_Configurator
        public class TSTSig_Configurator : Base
        {
            private UInt64 _pinc;
            public UInt64 Pinc { get { return _pinc; } }

            private uint _amplitude;
            public uint Amplitude { get { return _amplitude; } }

            private uint _sigmode;
            public uint SigMode { get { return _sigmode; } }

            private uint _m;
            public uint M { get { return _m; } }

            private uint _n;
            public uint N { get { return _n; } }

            /// <summary>
            /// Reads ValidityProportion from the validity value through Tools.GetAttribute, which
            /// gives M, N and Proportion. fd is the offset of the test frequency from the analog
            /// point. The NCO frequency is the path's IF moved by fd (subtracted when inverted,
            /// added otherwise), then clamped to ±FS/2.
            /// </summary>
            internal override void privateCalculate()
            {
                int frequency = configurator.currentContainer.tSTSigDTO.Freq;
                Tools.GetAttribute(configurator.currentContainer.tSTSigDTO.validity, out ValidityProportion item);
                _m = item.M;
                _n = item.N;

                ADC_enum deviceNo;
                if (configurator.currentContainer.current_span.span_path == SpanPath.ADC12)
                {
                    deviceNo = ADC_enum.ADC12;
                }
                else
                {
                    deviceNo = ADC_enum.ADC16;
                }
                // The cast to int drops any fractional hertz of the difference.
                int fd = (int)(frequency - configurator.currentContainer.currentAP.analogPointFrequency);
                int nco;
                if (configurator.currentContainer.INV)
                {
                    if (deviceNo == ADC_enum.ADC16)
                    {
                        // With inversion the offset is subtracted: Freq_IF 30e6 and fd 1e6 give
                        // 29e6 before clamping.
                        nco = Math.Max(Math.Min((int)systemState.ADC16_o.Freq_IF - fd, (int)systemState.ADC16_o.FS / 2), -(int)systemState.ADC16_o.FS / 2);
                    }
                    else
                    {
                        nco = Math.Max(Math.Min((int)systemState.ADC12_o.FreqOffset - fd, (int)systemState.ADC12_o.FS / 2), -(int)systemState.ADC12_o.FS / 2);
                    }
                }
                else
                {
                    if (deviceNo == ADC_enum.ADC16)
                    {
                        // Without inversion the offset is added: Freq_IF 30e6, fd 1e6 and FS 100e6
                        // give 31e6, inside ±50e6. With fd 25e6 the sum 55e6 is clamped to 50e6.
                        nco = Math.Min(Math.Max((int)systemState.ADC16_o.Freq_IF + fd, -(int)systemState.ADC16_o.FS / 2), (int)systemState.ADC16_o.FS / 2);
                    }
                    else
                    {
                        nco = Math.Min(Math.Max((int)systemState.ADC12_o.FreqOffset + fd, -(int)systemState.ADC12_o.FS / 2), (int)systemState.ADC12_o.FS / 2);
                    }
                }
                // Normalised by half of 2.5e8 × Proportion and scaled to a 48-bit phase; 2^48 is
                // added to negative values for two's complement. With Proportion 1, nco 31.25e6
                // gives 0.25 × 2^47 = 2^45 = 35184372088832, and -31.25e6 gives 7 × 2^45 =
                // 246290604621824.
                _pinc = nco >= 0 ? (ulong)(nco / (2.5e8 * item.Proportion / 2) * Math.Pow(2, 47)) : (ulong)(nco / (2.5e8 * item.Proportion / 2) * Math.Pow(2, 47) + Math.Pow(2, 48));
                _amplitude = configurator.currentContainer.tSTSigDTO.Ampl;
                _sigmode = (uint)configurator.currentContainer.tSTSigDTO.sigMode;

                configReady.Set();
            }
        }
        #endregion

        public static AT_Configurator _AT_Configurator = new AT_Configurator();

        #region AT_Configurator
        public class AT_Configurator : Base
        {
            internal override void privateCalculate()
            {
                // Has no outputs; it only signals readiness so that anything waiting on it
                // proceeds.
                configReady.Set();
            }
        }
        #endregion

        public static INPUT_SWITCH_Configurator _INPUT_SWITCH_Configurator = new INPUT_SWITCH_Configurator();

        #region INPUT_SWITCH_Configurator
        public class INPUT_SWITCH_Configurator : Base
        {
            private uint _adc_sel;
            public uint adc_sel { get { return _adc_sel; } }

            private uint _type_sel;
            public uint type_sel { get { return _type_sel; } }

            /// <summary>
            /// adc_sel picks the input: 2 whenever testSig is on, whatever the path; 0 for ADC12; 1
            /// for every other path, DC included.
            /// </summary>
            internal override void privateCalculate()
            {
                if (configurator.testSig)
                {
                    _adc_sel = 2;
                }
                else if (configurator.currentContainer.current_span.span_path == SpanPath.ADC12)
                {
                    _adc_sel = 0;
                }
                else
                {
                    _adc_sel = 1;
                }
                configReady.Set();
            }
        }
        #endregion

        public static FiltCorr_Configurator _FiltCorr_Configurator = new FiltCorr_Configurator();

        #region FiltCorr_Configurator
        public class FiltCorr_Configurator : Base
        {
            /// <summary>
            /// Emits taps from index FCLength (60) down to 0, each as its real and then its
            /// imaginary 32-bit word with the bytes reversed. On a little-endian host each word
            /// goes most significant byte first: 61 taps × 8 bytes = 488 bytes. DC and ADC16 share
            /// the first table, and any other path yields an empty array. The Sum tables are not
            /// sent.
            /// </summary>
            internal override void privateCalculate()
            {
                List<byte> data = new List<byte>();
                switch (configurator.currentContainer.current_span.span_path)
                {
                    case SpanPath.DC:
                    case SpanPath.ADC16:
                        _coeffs = new byte[Reload_Re16.Length * 2 * 4];
                        for (int i = FCLength; i >= 0; i--)
                        {
                            data.AddRange(BitConverter.GetBytes(Reload_Re16[i]).Reverse().ToList());
                            data.AddRange(BitConverter.GetBytes(Reload_Im16[i]).Reverse().ToList());
                        }
                        break;
                    case SpanPath.ADC12:
                        _coeffs = new byte[Reload_Re12.Length * 2 * 4];
                        for (int i = FCLength; i >= 0; i--)
                        {
                            data.AddRange(BitConverter.GetBytes(Reload_Re12[i]).Reverse().ToList());
                            data.AddRange(BitConverter.GetBytes(Reload_Im12[i]).Reverse().ToList());
                        }
                        break;
                    default:
                        break;
                }
                _coeffs = data.ToArray();
                configReady.Set();
            }

            /// <summary>
            /// Highest tap index sent, so only table entries 0 to 60 are used.
            /// </summary>
            private int FCLength = 60;
            /// <summary>
            /// Replaced in Init by arrays sized to the coefficient files; the initial 128 entries
            /// matter only if Init has not run.
            /// </summary>
            public int[] Reload_Re16 = new int[128];
            public int[] Reload_Im16 = new int[128];
            public int[] Reload_Sum16 = new int[128];
            public int[] Reload_Re12 = new int[128];
            public int[] Reload_Im12 = new int[128];
            public int[] Reload_Sum12 = new int[128];

            /// <summary>
            /// Rebuilt on every calculation. The getter hands out the array itself, not a copy.
            /// </summary>
            private byte[] _coeffs;
            public byte[] coeffs { get => _coeffs; }
        }
        #endregion

        public static AnalogNCO_Configurator _AnalogNCO_Configurator = new AnalogNCO_Configurator();

        #region AnalogNCO_Configurator
        public class AnalogNCO_Configurator : Base
        {
            private uint _p_startAP;
            public uint p_startAP { get { return _p_startAP; } }

            private uint _control;
            public uint control { get { return _control; } }

            /// <summary>
            /// Computes the decimation control that TimePath, NCO_DIGITAL, FMDemod and HB2 read;
            /// all of them wait on this block's configReady first.
            /// </summary>
            internal override void privateCalculate()
            {
                if (!configurator.demod)
                {
                    _p_startAP = 0;
                    // Relies on the numeric order of SpanPath: every value up to ADC16 takes the
                    // ADC16 settings, and the rest take ADC12. The FFT path uses Dec_sat, the
                    // sweep path timepath.Dec_Setup.
                    if (configurator.currentContainer.current_span.span_path <= SpanPath.ADC16)
                    {
                        _control = configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel ? (uint)configurator.currentContainer.currentDTO.ADC16.Dec_sat : (uint)configurator.currentContainer.currentDTO.ADC16.timepath.Dec_Setup;
                    }
                    else
                    {
                        _control = configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel ? (uint)configurator.currentContainer.currentDTO.ADC12.Dec_sat : (uint)configurator.currentContainer.currentDTO.ADC12.timepath.Dec_Setup;
                    }
                }
                else
                {
                    // In demodulation the control is floor(log2(BW / DemodBW / 8)), clamped to
                    // 6..12. With BW 1e8: DemodBW 1e4 gives log2(1250) ≈ 10.29, so 10; DemodBW 2e5
                    // gives log2(62.5) ≈ 5.97, so 5, raised to 6. p_startAP keeps its previous
                    // value here.
                    double control = Math.Floor(Math.Log2(systemState.ADC16_o.BW / configurator.currentContainer.currentState.DemodBW / 8));

                    if (control < 6)
                    {
                        control = 6;
                    }

                    if (control > 12)
                    {
                        control = 12;
                    }
                    
                    // AM overrides the result with 12 after clamping.
                    if(configurator.currentContainer.currentState.ModulationType == ModulationEnum.AM)
                    {
                        control = 12;
                    }

                    _control = Convert.ToUInt32(control);

                }
                configReady.Set();
            }
        }
        #endregion

        public static Inv_Configurator _Inv_Configurator = new Inv_Configurator();

        #region Inv_Configurator
        public class Inv_Configurator : Base
        {
            private uint _bypass;
            public uint bypass { get { return _bypass; } }

            /// <summary>
            /// bypass 1 leaves the signal as is. 0 enables inversion, chosen only when INV is set
            /// on an ADC path. Unlisted paths keep the previous bypass.
            /// </summary>
            internal override void privateCalculate()
            {
                switch (configurator.currentContainer.current_span.span_path)
                {
                    case SpanPath.DC:
                        _bypass = 1;
                        break;

                    case SpanPath.ADC16:
                    case SpanPath.ADC12:
                        _bypass = configurator.currentContainer.INV ? (uint)0 : (uint)1;

                        break;
                }
                configReady.Set();
            }
        }
        #endregion

        public static GH_Configurator _GH_Configurator = new GH_Configurator();

        #region GH_Configurator
        public class GH_Configurator : Base
        {
            private UInt64 _gain;
            public UInt64 gain { get { return _gain; } }

            private uint _bitshift;
            public uint bitshift { get { return _bitshift; } }

            public double norm_coeff;
            public double dc_corr;

            /// <summary>
            /// Produces a fixed-point gain with 15 fractional bits plus a shift, and norm_coeff for
            /// scaling the results back.
            /// </summary>
            internal override void privateCalculate()
            {
                double Gain = 0.0;
                double win_zoom = 0.0;
                switch (configurator.currentContainer.current_span.span_path)
                {
                    case SpanPath.ADC16:
                        // Indexed by the analog point counter, so the gain arrays passed to
                        // SetGain must cover every analog point of the span.
                        Gain = configurator.currentContainer.adc16_gain[configurator.analog_point_counter];
                        win_zoom = configurator.currentContainer.currentDTO.ADC16.WIN_zoom_need;
                        break;

                    case SpanPath.ADC12:
                        Gain = configurator.currentContainer.adc12_gain[configurator.analog_point_counter];
                        win_zoom = configurator.currentContainer.currentDTO.ADC12.WIN_zoom_need;
                        break;

                    case SpanPath.DC:
                        Gain = configurator.currentContainer.dc_gain;
                        win_zoom = configurator.currentContainer.currentDTO.DC.WIN_zoom_need;
                        break;
                }
                if (configurator.testSig)
                {
                    // With the test signal, the calibration gain is replaced by unity.
                    Gain = 1;
                }

                // When the correction filter block's bypass value is not 1 on ADC16, the gain is
                // raised by e^0.4 ≈ 1.4918.
                if(AnalogPointBlocks._FILT_CORR.start_frame.bypass.value != 1 && configurator.currentContainer.current_span.span_path == SpanPath.ADC16)
                {
                    Gain = Gain * Math.Exp(0.2+0.2);
                }

                if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel)
                {
                    if (WindowCalculator.M != configurator.currentContainer.currentState.NFFT)
                    {
                        WindowCalculator.M = configurator.currentContainer.currentState.NFFT;
                    }
                    // Blocks until SetWindow's task has stored the coefficients for this span.
                    configurator.currentContainer.windowReady.WaitOne();
                    var data = configurator.currentContainer.windowCoeffs;
                    double windowGain = 0;
                    if (configurator.currentContainer.currentState.FFT_WIN == WIN_Type.Gaussian)
                    {
                        // Gaussian windows use a closed form built from WindowCalculator.alpha and
                        // the zoom instead of the coefficients.
                        windowGain = Math.Sqrt(Math.PI / 2) / WindowCalculator.alpha * win_zoom;
                        Gain /= windowGain; // для расчета коэффициента нормировки
                    }
                    else
                    {
                        // Sums the coefficients with alternating sign (+w0 - w1 + w2 ...) and
                        // divides by their count. [1, 0.5, 1, 0.5] gives (1 - 0.5 + 1 - 0.5) / 4 =
                        // 0.25.
                        for (int i = 0; i < data.Length; i++)
                        {
                            if (i % 2 != 0)
                            {
                                windowGain += -data[i];
                            }
                            else
                            {
                                windowGain += data[i];
                            }
                        }
                        windowGain /= data.Length;
                        Gain /= windowGain; // для расчета коэффициента нормировки
                    }
                    // Gain has already been divided by windowGain, so windowGain × Gain is the
                    // gain before that division. Gain 2 with windowGain 0.5 becomes 4, and
                    // norm_coeff = 1 / (0.5 × 4) = 0.5. On the sweep path it is simply 1/Gain.
                    norm_coeff = 1 / (windowGain * Gain);
                }
                else
                {
                    norm_coeff = 1 / Gain;
                }


                // Scales by 2^15 = 32768. Gain 1.5 gives 49152 with bitshift 0. Gain 0.5 gives
                // 16384, and bitshift becomes ceil(log2 16384) = 14.
                _gain = (UInt64)(Gain * (1 << 15));
                if (Gain >= 1)
                {
                    _bitshift = 0;
                }
                else
                {
                    _bitshift = (uint)Math.Abs(Math.Ceiling(Math.Log2(_gain)));
                }

                // Keeps the register value within 40 bits. Gain 2^26 gives 2^41, so bitshift
                // becomes ceil(41 - 40) = 1 and the value is shifted down to 2^40.
                if (_gain >= Math.Pow(2, 40))
                {
                    _bitshift = (uint)Math.Ceiling(Math.Log2(_gain) - 40);
                    _gain >>= (int)bitshift;
                }
                configReady.Set();
            }
        }
        #endregion


        public static FreqCounter_Configurator _FreqCounter_Configurator = new FreqCounter_Configurator();

        #region FreqCounter_Configurator
        public class FreqCounter_Configurator : Base
        {
            private uint _AveragePoints;
            /// <summary>
            /// Gating time, set through Gating before calculation; AveragePoints grows in
            /// proportion to it.
            /// </summary>
            public double _gating;
            public uint AveragePoints { get { return _AveragePoints; } }

            public double Gating { set { _gating = value; } }

            private uint _Shift;
            public uint Shift { get { return _Shift; } }

            private uint _NSeg;
            public uint NSeg { get { return _NSeg; } }

            /// <summary>
            /// Sample rate picked at the last calculation. InterpretResult uses it, so a result has
            /// to be read back with the configuration that produced it.
            /// </summary>
            private double NCOFS;

            /// <summary>
            /// Picks the rate for the span's path: the sweep path's FSGF_Setup or the FFT path's
            /// Dec_FS. Any other path or selection throws NotImplementedException; Base.Calculate
            /// logs it and still signals readiness.
            /// </summary>
            private void recalculateNCOFS()
            {
                double FS;
                switch (configurator.currentContainer.current_span.span_path)
                {
                    case SpanPath.ADC12:
                        switch (configurator.currentContainer.currentState.FFT_Sweep_sel)
                        {
                            case Path_enum.Sweep_sel:
                                FS = configurator.currentContainer.currentDTO.ADC12.timepath.FSGF_Setup;
                                break;

                            case Path_enum.FFT_sel:
                                FS = configurator.currentContainer.currentDTO.ADC12.Dec_FS;
                                break;

                            default:
                                throw new NotImplementedException();
                        }
                        break;

                    case SpanPath.ADC16:
                        switch (configurator.currentContainer.currentState.FFT_Sweep_sel)
                        {
                            case Path_enum.Sweep_sel:
                                FS = configurator.currentContainer.currentDTO.ADC16.timepath.FSGF_Setup;
                                break;

                            case Path_enum.FFT_sel:
                                FS = configurator.currentContainer.currentDTO.ADC16.Dec_FS;
                                break;

                            default:
                                throw new NotImplementedException();
                        }
                        break;

                    case SpanPath.DC:
                        switch (configurator.currentContainer.currentState.FFT_Sweep_sel)
                        {
                            case Path_enum.Sweep_sel:
                                FS = configurator.currentContainer.currentDTO.DC.timepath.FSGF_Setup;
                                break;

                            case Path_enum.FFT_sel:
                                FS = configurator.currentContainer.currentDTO.DC.Dec_FS;
                                break;

                            default:
                                throw new NotImplementedException();
                        }
                        break;

                    default:
                        throw new NotImplementedException();
                }
                NCOFS = FS;
            }

            internal override void privateCalculate()
            {
                recalculateNCOFS();

                // Points averaged over the gate and the shift that matches them: gating 0.01 s at
                // 1e6 gives 10000 points and floor(log2 10000) = 13.
                _AveragePoints = (uint)Math.Ceiling(_gating * NCOFS);
                _Shift = (uint)Math.Floor(Math.Log2(_AveragePoints));
                // Taken from SEGM without waiting on its configReady, so this is whatever SEGM
                // last calculated.
                _NSeg = _SEGM_Configurator.M_coeff;
                configReady.Set();
            }

            /// <summary>
            /// Converts a counter frame into an absolute frequency: the signed 48-bit count at
            /// bytes 4..9 is scaled to a fraction of NCOFS and added to the analog point frequency.
            /// </summary>
            public double InterpretResult(byte[] OBFrame)
            {
                // A range over an array yields a new array, so the edits below leave the caller's
                // frame untouched.
                var measure_result = OBFrame[4..12];
                // Bit 7 of byte 5 is bit 47 of the little-endian value. When it is set, bytes 6
                // and 7 are filled with ones, which sign-extends the 48-bit count to 64 bits.
                if (measure_result[5] >> 7 != 0) // Если старший бит не ноль
                {
                    measure_result[6] = 255;
                    measure_result[7] = 255;
                }
                // Divides by 2^47 and rescales by 2^Shift / AveragePoints. A count of 2^44 with
                // Shift 13 and 10000 points gives 0.125 × 8192 / 10000 = 0.1024; with NCOFS 1e6
                // this adds 102400 Hz to the analog point frequency.
                double result = ((Int64)BitConverter.ToInt64(measure_result)) / Math.Pow(2, 46) / 2 * Math.Pow(2, Shift) / _AveragePoints; // на двойку делим, так как на 2.5ГГц частота в 2 раза выше, чем для истинной выборки
                // An inverted path flips the measured offset before it is converted to hertz.
                if (configurator.currentContainer.INV)
                    result = -result;
                return result * NCOFS + configurator.currentContainer.currentAP.analogPointFrequency;
            }
        }
        #endregion

        public static NCO_DIGITAL_Configurator _NCO_DIGITAL_Configurator = new NCO_DIGITAL_Configurator();

        #region NCO_DIGITAL_Configurator
        public class NCO_DIGITAL_Configurator : Base
        {
            private UInt64 start_dp;
            public UInt64 start_DP { get { return start_dp; } }

            private UInt64 pinc_dp;
            public UInt64 pinc_DP { get { return pinc_dp; } }

            private uint _step;
            public uint step { get { return _step; } }

            private uint _tp_switch;
            public uint tp_switch { get { return _tp_switch; } }

            /// <summary>
            /// Chooses the start phase and increment of the digital NCO in one of four modes:
            /// demodulation, FFT, single frequency and sweep. Frequencies are normalised to the
            /// path's FS, with ADC16's FS used for DC. It waits on VBW and AnalogNCO first because
            /// the sweep branch uses their fstep, GD, qstep and control.
            /// </summary>
            internal override void privateCalculate()
            {
                double fc = 0;
                double fs = 0;

                _VBW_Configurator.configReady.WaitOne();
                _AnalogNCO_Configurator.configReady.WaitOne();

                var aptype = configurator.currentContainer.currentAP.point_type;

                if (configurator.demod)
                {
                    switch (configurator.currentContainer.current_span.span_path)
                    {
                        case SpanPath.DC:
                            fc = configurator.currentContainer.currentDTO.DC.F_NCO / systemState.ADC16_o.FS;
                            fs = configurator.currentContainer.currentDTO.DC.NCO_step / systemState.ADC16_o.FS;
                            break;

                        case SpanPath.ADC16:

                            // Full and NotInterp points use the full-point IF frequency, or the
                            // tail one when there are no full points. Interp points always use the
                            // full one. Any other type uses the tail one unless every point is
                            // full.
                            if (aptype == AnalogPoint.AnalogPointType.Full || aptype == AnalogPoint.AnalogPointType.NotInterp)
                            {
                                fc = (configurator.currentContainer.currentDTO.ADC16.NFullAP_IFpath == 0 ? configurator.currentContainer.currentDTO.ADC16.F_NCO_TailAP_IFpath : configurator.currentContainer.currentDTO.ADC16.F_NCO_FullAP_IFpath) / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.NCO_step / systemState.ADC16_o.FS;
                            }
                            else if (aptype == AnalogPoint.AnalogPointType.Interp)
                            {
                                fc = configurator.currentContainer.currentDTO.ADC16.F_NCO_FullAP_IFpath / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.NCO_step / systemState.ADC16_o.FS;
                            }
                            else
                            {
                                fc = ((configurator.currentContainer.currentDTO.ADC16.N_AP_IFpath - configurator.currentContainer.currentDTO.ADC16.NFullAP_IFpath) == 0 ? configurator.currentContainer.currentDTO.ADC16.F_NCO_FullAP_IFpath : configurator.currentContainer.currentDTO.ADC16.F_NCO_TailAP_IFpath) / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.NCO_step / systemState.ADC16_o.FS;
                            }
                            break;

                        case SpanPath.ADC12:
                            if (aptype == AnalogPoint.AnalogPointType.Full || aptype == AnalogPoint.AnalogPointType.NotInterp)
                            {
                                fc = (configurator.currentContainer.currentDTO.ADC12.NFullAP_IFpath == 0 ? configurator.currentContainer.currentDTO.ADC12.F_NCO_TailAP_IFpath : configurator.currentContainer.currentDTO.ADC12.F_NCO_FullAP_IFpath) / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.NCO_step / systemState.ADC12_o.FS;
                            }
                            else if (aptype == AnalogPoint.AnalogPointType.Interp)
                            {
                                fc = configurator.currentContainer.currentDTO.ADC12.F_NCO_FullAP_IFpath / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.NCO_step / systemState.ADC12_o.FS;
                            }
                            else
                            {
                                fc = ((configurator.currentContainer.currentDTO.ADC12.N_AP_IFpath - configurator.currentContainer.currentDTO.ADC12.NFullAP_IFpath) == 0 ? configurator.currentContainer.currentDTO.ADC12.F_NCO_FullAP_IFpath : configurator.currentContainer.currentDTO.ADC12.F_NCO_TailAP_IFpath) / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.NCO_step / systemState.ADC12_o.FS;
                            }
                            break;
                    }
                    // fc in [-0.5, 0.5) maps onto a 48-bit phase as fc × 2^48, with 2^48 added to
                    // negative values: 0.125 gives 2^45 and -0.125 gives 7 × 2^45. Demodulation
                    // holds the frequency fixed, so the increment and step are 0.
                    start_dp = fc >= 0 ? (ulong)(fc * 2 * Math.Pow(2, 47)) : (ulong)(fc * 2 * Math.Pow(2, 47) + Math.Pow(2, 48));
                    pinc_dp = 0;
                    _step = 0;
                    _tp_switch = 0;
                }
                else if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel)
                {
                    switch (configurator.currentContainer.current_span.span_path)
                    {
                        case SpanPath.DC:
                            fc = configurator.currentContainer.currentDTO.DC.F_NCO / systemState.ADC16_o.FS;
                            fs = configurator.currentContainer.currentDTO.DC.NCO_step / systemState.ADC16_o.FS;
                            break;

                        case SpanPath.ADC16:

                            if (aptype == AnalogPoint.AnalogPointType.Full || aptype == AnalogPoint.AnalogPointType.NotInterp)
                            {
                                fc = (configurator.currentContainer.currentDTO.ADC16.NFullAP_IFpath == 0 ? configurator.currentContainer.currentDTO.ADC16.F_NCO_TailAP_IFpath : configurator.currentContainer.currentDTO.ADC16.F_NCO_FullAP_IFpath) / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.NCO_step / systemState.ADC16_o.FS;
                            }
                            else if (aptype == AnalogPoint.AnalogPointType.Interp)
                            {
                                fc = configurator.currentContainer.currentDTO.ADC16.F_NCO_FullAP_IFpath / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.NCO_step / systemState.ADC16_o.FS;
                            }
                            else
                            {
                                fc = ((configurator.currentContainer.currentDTO.ADC16.N_AP_IFpath - configurator.currentContainer.currentDTO.ADC16.NFullAP_IFpath) == 0 ? configurator.currentContainer.currentDTO.ADC16.F_NCO_FullAP_IFpath : configurator.currentContainer.currentDTO.ADC16.F_NCO_TailAP_IFpath) / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.NCO_step / systemState.ADC16_o.FS;
                            }
                            break;

                        case SpanPath.ADC12:
                            if (aptype == AnalogPoint.AnalogPointType.Full || aptype == AnalogPoint.AnalogPointType.NotInterp)
                            {
                                fc = (configurator.currentContainer.currentDTO.ADC12.NFullAP_IFpath == 0 ? configurator.currentContainer.currentDTO.ADC12.F_NCO_TailAP_IFpath : configurator.currentContainer.currentDTO.ADC12.F_NCO_FullAP_IFpath) / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.NCO_step / systemState.ADC12_o.FS;
                            }
                            else if (aptype == AnalogPoint.AnalogPointType.Interp)
                            {
                                fc = configurator.currentContainer.currentDTO.ADC12.F_NCO_FullAP_IFpath / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.NCO_step / systemState.ADC12_o.FS;
                            }
                            else
                            {
                                fc = ((configurator.currentContainer.currentDTO.ADC12.N_AP_IFpath - configurator.currentContainer.currentDTO.ADC12.NFullAP_IFpath) == 0 ? configurator.currentContainer.currentDTO.ADC12.F_NCO_FullAP_IFpath : configurator.currentContainer.currentDTO.ADC12.F_NCO_TailAP_IFpath) / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.NCO_step / systemState.ADC12_o.FS;
                            }
                            break;
                    }
                    start_dp = fc >= 0 ? (ulong)(fc * 2 * Math.Pow(2, 47)) : (ulong)(fc * 2 * Math.Pow(2, 47) + Math.Pow(2, 48));
                    // The increment uses a 64-bit scale, fs × 2^64, with 2^64 added to negatives;
                    // fs = 1e-6 gives about 1.845e13.
                    pinc_dp = fs >= 0 ? (ulong)(fs * 2 * Math.Pow(2, 63)) : (ulong)(fs * 2 * Math.Pow(2, 63) + Math.Pow(2, 64));
                    _step = 0;
                    _tp_switch = 0;
                }
                else if (configurator.currentContainer.currentState.SpanMode == DALVIRA.SoftwareManager.Abstractions.SpanModeEnum.SingleFrequency)
                {
                    switch (configurator.currentContainer.current_span.span_path)
                    {
                        case SpanPath.DC:
                            // For DC the start is the span's lower bound, normalised to the ADC16
                            // rate.
                            fc = configurator.currentContainer.currentState.SpanLowerBound;
                            fs = fc / systemState.ADC16_o.FS;
                            break;

                        case SpanPath.ADC16:
                            fc = systemState.ADC16_o.Freq_IF;
                            fs = fc / systemState.ADC16_o.FS;
                            break;

                        case SpanPath.ADC12:
                            fc = systemState.ADC12_o.FreqOffset;
                            fs = fc / systemState.ADC12_o.FS;
                            break;
                    }
                    // Single-frequency mode uses the normalised value held in fs as the start
                    // phase and has no increment.
                    start_dp = fs >= 0 ? (ulong)(fs * 2 * Math.Pow(2, 47)) : (ulong)(fs * 2 * Math.Pow(2, 47) + Math.Pow(2, 48));
                    pinc_dp = 0;
                    _step = 0;
                    _tp_switch = 0;

                }
                else
                {
                    switch (configurator.currentContainer.current_span.span_path)
                    {
                        case SpanPath.DC:
                            // Sweep mode: the DC path starts at the span lower bound, and the ADC
                            // paths at the timepath's full or tail frequency chosen as in the FFT
                            // branch.
                            fc = configurator.currentContainer.currentState.SpanLowerBound / systemState.ADC16_o.FS;
                            fs = configurator.currentContainer.currentDTO.DC.timepath.NCO_step_Sweep / systemState.ADC16_o.FS;
                            break;

                        case SpanPath.ADC16:
                            if (aptype == AnalogPoint.AnalogPointType.Full || aptype == AnalogPoint.AnalogPointType.NotInterp)
                            {
                                fc = (configurator.currentContainer.currentDTO.ADC16.timepath.NFullAP_GF == 0 ? configurator.currentContainer.currentDTO.ADC16.timepath.F_NCO_TailAP_GF : configurator.currentContainer.currentDTO.ADC16.timepath.F_NCO_FullAP_GF) / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.timepath.NCO_step_Sweep / systemState.ADC16_o.FS;
                            }
                            else if (aptype == AnalogPoint.AnalogPointType.Interp)
                            {
                                fc = configurator.currentContainer.currentDTO.ADC16.timepath.F_NCO_FullAP_GF / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.timepath.NCO_step_Sweep / systemState.ADC16_o.FS;
                            }
                            else
                            {
                                fc = ((configurator.currentContainer.currentDTO.ADC16.timepath.N_AP_GF - configurator.currentContainer.currentDTO.ADC16.timepath.NFullAP_GF) == 0 ? configurator.currentContainer.currentDTO.ADC16.timepath.F_NCO_FullAP_GF : configurator.currentContainer.currentDTO.ADC16.timepath.F_NCO_TailAP_GF) / systemState.ADC16_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC16.timepath.NCO_step_Sweep / systemState.ADC16_o.FS;
                            }
                            break;

                        case SpanPath.ADC12:
                            if (aptype == AnalogPoint.AnalogPointType.Full || aptype == AnalogPoint.AnalogPointType.NotInterp)
                            {
                                fc = (configurator.currentContainer.currentDTO.ADC12.timepath.NFullAP_GF == 0 ? configurator.currentContainer.currentDTO.ADC12.timepath.F_NCO_TailAP_GF : configurator.currentContainer.currentDTO.ADC12.timepath.F_NCO_FullAP_GF) / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.timepath.NCO_step_Sweep / systemState.ADC12_o.FS;
                            }
                            else if (aptype == AnalogPoint.AnalogPointType.Interp)
                            {
                                fc = configurator.currentContainer.currentDTO.ADC12.timepath.F_NCO_FullAP_GF / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.timepath.NCO_step_Sweep / systemState.ADC12_o.FS;
                            }
                            else
                            {
                                fc = ((configurator.currentContainer.currentDTO.ADC12.timepath.N_AP_GF - configurator.currentContainer.currentDTO.ADC12.timepath.NFullAP_GF) == 0 ? configurator.currentContainer.currentDTO.ADC12.timepath.F_NCO_FullAP_GF : configurator.currentContainer.currentDTO.ADC12.timepath.F_NCO_TailAP_GF) / systemState.ADC12_o.FS;
                                fs = configurator.currentContainer.currentDTO.ADC12.timepath.NCO_step_Sweep / systemState.ADC12_o.FS;
                            }
                            break;
                    }
                    // step counts pipeline samples: 46 × (2^control - 1) + 1, plus fir_length/2 ×
                    // 2^control, plus the VBW terms below. With control 6, fir_length 120 and no
                    // VBW terms this is 2899 + 3840 = 6739.
                    _step = 0;
                    _step += (46 * ((uint)(Math.Pow(2, _AnalogNCO_Configurator.control)) - 1) + 1);
                    _step += ((uint)_TimePath_Configurator.fir_length / 2 * (uint)Math.Pow(2, (double)_AnalogNCO_Configurator.control));
                    // GD starts at -1, which casts to 4294967295, so this term is skipped until
                    // VBW has computed a group delay.
                    if (_VBW_Configurator.fstep > (uint)_VBW_Configurator.GD)
                    {
                        _step += ((uint)_VBW_Configurator.fstep - (uint)_VBW_Configurator.GD) * (uint)Math.Pow(2, (double)_AnalogNCO_Configurator.control);
                    }
                    if (configurator.currentContainer.currentState.DetectorType == DetectorType.VideoBW)
                    {
                        _step += _VBW_Configurator.qstep * (uint)Math.Pow(2, (double)_AnalogNCO_Configurator.control);
                    }
                    // Moves the start frequency back by step increments of fs.
                    fc -= fs * step;
                    // For VideoBW, a start beyond ±0.5 is wrapped back into range: 2.7 loses its
                    // integer part to become 0.7, then drops by 1 to -0.3; -2.7 becomes 0.3.
                    if (configurator.currentContainer.currentState.DetectorType == DetectorType.VideoBW && Math.Abs(fc) > 0.5)
                    {
                        fc -= Math.Sign(fc) * (int)Math.Abs(fc);
                        if (fc < -0.5) fc++;
                        else if (fc > 0.5) fc--;

                    }
                    start_dp = fc >= 0 ? (ulong)(fc * 2 * Math.Pow(2, 47)) : (ulong)(fc * 2 * Math.Pow(2, 47) + Math.Pow(2, 48));
                    pinc_dp = fs >= 0 ? (ulong)(fs * 2 * Math.Pow(2, 63)) : (ulong)(fs * 2 * Math.Pow(2, 63) + Math.Pow(2, 64));
                    // step was needed only to shift fc, so the exported step is 0, and tp_switch 1
                    // marks sweep mode.
                    _step = 0;
                    _tp_switch = 1;
                }
                configReady.Set();
            }
        }
        #endregion

        #region WIN_Configurator

        public static WIN_Configurator _WIN_Configurator = new WIN_Configurator();

        public class WIN_Configurator : Base
        {
            private byte[] _window;
            public byte[] Window { get { return _window; } }

            private double[] _window_double;
            public double[] Window_double { get { return _window_double; } }

            private uint _nfft;
            public uint nfft { get { return _nfft; } }

            private uint _nframes;
            public uint nframes { get { return _nframes; } }

            /// <summary>
            /// Waits for VBW to get fstep: nframes is fstep + 1, or 0 once that reaches 1024. nfft
            /// is log2 of NFFT truncated toward zero. It then waits for the window task and
            /// converts the coefficients to fixed point.
            /// </summary>
            internal override void privateCalculate()
            {
                _VBW_Configurator.configReady.WaitOne();
                _nframes = (uint)_VBW_Configurator.fstep + 1;
                if (_nframes >= 1024) _nframes = 0;
                _nfft = (uint)Math.Log(configurator.currentContainer.currentState.NFFT, 2);
                configurator.currentContainer.windowReady.WaitOne();
                

                _window_double = configurator.currentContainer.windowCoeffs;
                _window = ConvertToFixed(_window_double);
                configReady.Set();
            }

            /// <summary>
            /// Scales each coefficient by 2^24 - 1 and truncates. For negatives 2^25 is added, so
            /// the low 25 bits hold two's complement: -0.5 gives -8388607, stored as 25165825. Each
            /// value becomes four reversed bytes, most significant first on a little-endian host.
            /// </summary>
            internal byte[] ConvertToFixed(double[] data)
            {
                List<byte> result = new List<byte>();
                for (int i = 0; i < data.Length; i++)
                {
                    Int32 fxp = (Int32)(data[i] * (Math.Pow(2, 24) - 1));
                    if (data[i] < 0)
                        fxp += (int)Math.Pow(2, 25);
                    byte[] arrFinal = BitConverter.GetBytes(fxp).Reverse().ToArray() ;
                    result.AddRange(arrFinal.ToList());
                }
                return result.ToArray();
            }

        }
        #endregion

        public static FFT_Configurator _FFT_Configurator = new FFT_Configurator();

        #region FFT_Configurator
        public class FFT_Configurator : Base
        {
            private uint _nfft;
            public uint nfft { get { return _nfft; } }

            internal override void privateCalculate()
            {
                // Exports only log2 of NFFT, truncated toward zero.
                _nfft = (uint)Math.Log(configurator.currentContainer.currentState.NFFT, 2);
                configReady.Set();
            }
        }
        #endregion

        public static ABS_Configurator _ABS_Configurator = new ABS_Configurator();

        #region ABS_Configurator
        public class ABS_Configurator : Base
        {
            private uint _ashift;
            public uint ashift { get { return _ashift; } }

            private uint _aresi;
            public uint aresi { get { return _aresi; } }

            private uint _aresq;
            public uint aresq { get { return _aresq; } }

            private uint _aress;
            public uint aress { get { return _aress; } }

            private uint _abypass;
            public uint abypass { get { return _abypass; } }

            private uint _aready;
            public uint aready { get { return _aready; } }

            internal override void privateCalculate()
            {
                // Fixed settings: ashift is 2 and every other output is 0, whatever the state.
                _ashift = (uint)Math.Pow(2, 1);
                _aresi = 0;
                _aresq = 0;
                _aress = 0;
                _aready = 0;
                _abypass = 0;
                configReady.Set();
            }
        }
        #endregion


        public static VBW_Configurator _VBW_Configurator = new VBW_Configurator();

        #region VBW_Configurator
        public class VBW_Configurator : Base
        {
            private uint _qhval;
            public uint qhval { get { return _qhval; } }

            private uint _vbwready;
            public uint vbwready { get { return _vbwready; } }

            private uint _r3;
            public uint r3 { get { return _r3; } }

            private uint _r4;
            public uint r4 { get { return _r4; } }

            private uint _dftps2;
            public uint dftps2 { get { return _dftps2; } }

            private uint _tbypass;
            public uint tbypass { get { return _tbypass; } }

            private uint _qbypass;
            public uint qbypass { get { return _qbypass; } }

            private uint _fbypass;
            public uint fbypass { get { return _fbypass; } }

            private uint _fstep;
            public uint fstep { get { return _fstep; } }

            private uint _ffftlen;
            public uint ffftlen { get { return _ffftlen; } }

            private int _fa1;
            public int fa1 { get { return _fa1; } }

            private uint _fb0;
            public uint fb0 { get { return _fb0; } }

            private uint _qstep;
            public uint qstep { get { return _qstep; } }

            private uint _qhold;
            public uint qhold { get { return _qhold; } }

            private uint _qkc;
            public uint qkc { get { return _qkc; } }

            private uint _qkd;
            public uint qkd { get { return _qkd; } }

            private int _GD;
            public int GD { get { return _GD; } set { _GD = value; } }

            private double _Tm;
            public double Tm { get { return _Tm; } set { _Tm = value; } }

            private double _Tc;
            public double Tc { get { return _Tc; } set { _Tc = value; } }

            private double _Td;
            public double Td { get { return _Td; } set { _Td = value; } }

            private bool _bypass;
            public bool bypass { get { return _bypass; } set { _bypass = value; } }

            /// <summary>
            /// GD starts at -1, so NCO_DIGITAL skips its fstep term until a group delay has been
            /// computed.
            /// </summary>
            public VBW_Configurator()
            {
                GD = -1;
            }

            /// <summary>
            /// Picks the filter mode and rates from the GUI state, then either runs
            /// VBW_VelnorexCalc or writes bypass values. The FFT path uses RBW with mode 1 and
            /// vbwready 1, the sweep path the timepath rate with mode 2, and the VideoBW detector
            /// overrides with mode 3.
            /// </summary>
            internal override void privateCalculate()
            {
                double RBW;
                uint mode;
                uint NFFT = configurator.currentContainer.currentState.NFFT;
                uint Nsnap = 0;
                double FSout = configurator.currentContainer.currentState.VBW;
                uint QPD_mode = 0;
                uint qval = 0;
                uint vbwready_in = 0;

                if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel)
                {
                    RBW = configurator.currentContainer.currentState.RBW;
                    mode = 1;
                    vbwready_in = 1;
                }
                else
                {
                    // In sweep mode RBW becomes the timepath FSGF_Setup of ADC16 when
                    // current_path_sweep has an even numeric value, and of ADC12 when it is odd,
                    // so the order of that enum matters.
                    RBW = ((int)configurator.currentContainer.currentDTO.current_path_sweep % 2 == 0) ? configurator.currentContainer.currentDTO.ADC16.timepath.FSGF_Setup : configurator.currentContainer.currentDTO.ADC12.timepath.FSGF_Setup;
                    mode = 2;
                    vbwready_in = 0;
                }

                // The VideoBW detector forces mode 3 and chooses QPD_mode from RBW: above 1 up to
                // 200 gives 1, up to 9000 gives 2, below 10,000,000 gives 3. Anything else leaves
                // 0, where both QPD times stay 0 and the coefficients below reduce to 1 - e^-1/4 ≈
                // 0.221.
                if (configurator.currentContainer.currentState.DetectorType == DetectorType.VideoBW)
                {
                    mode = 3;
                    if ((configurator.currentContainer.currentState.RBW > 1) && (configurator.currentContainer.currentState.RBW <= 200))
                        QPD_mode = 1;
                    else if ((configurator.currentContainer.currentState.RBW > 200) && (configurator.currentContainer.currentState.RBW <= 9_000))
                        QPD_mode = 2;
                    else if ((configurator.currentContainer.currentState.RBW > 9_000) && (configurator.currentContainer.currentState.RBW < 10_000_000))
                        QPD_mode = 3;

                }
                // The video filter is computed when VBW differs from RBW or the detector is
                // VideoBW. With RBW equal to VBW and any other detector, every output is zero and
                // the FFT length passes through unchanged.
                if (configurator.currentContainer.currentState.RBW != configurator.currentContainer.currentState.VBW || configurator.currentContainer.currentState.DetectorType == DetectorType.VideoBW)
                {
                    // VBW goes in as the cutoff Fc and the RBW chosen above as the rate Fs.
                    var resultofcalcs = VBW_VelnorexCalc(mode, QPD_mode, NFFT, FSout, RBW, qval, Nsnap, vbwready_in);

                    _qkd = resultofcalcs.qkd;
                    _qkc = resultofcalcs.qkc;
                    _qhold = resultofcalcs.qhold;
                    _fa1 = resultofcalcs.fa1;
                    _fb0 = resultofcalcs.fb0;
                    _fstep = resultofcalcs.fstep;
                    _ffftlen = resultofcalcs.ffftlen;
                    _qbypass = resultofcalcs.tbypass;
                    _fbypass = resultofcalcs.fbypass;
                    _tbypass = resultofcalcs.dftps2;
                    _dftps2 = resultofcalcs.r4;
                    _vbwready = resultofcalcs.vbwready;
                    _qhval = resultofcalcs.qhval;
                    _qstep = resultofcalcs.qstep;
                    _r3 = resultofcalcs.r3;
                    _r4 = resultofcalcs.qbypass;
                }
                else
                {
                    _bypass = true;
                    _qkd = 0;
                    _qkc = 0;
                    _qhold = 0;
                    _fa1 = 0;
                    _fb0 = 0;
                    _fstep = 0;
                    _ffftlen = NFFT;
                    _qbypass = 0;
                    _fbypass = 0;
                    _tbypass = 0;
                    _dftps2 = 0;
                    _vbwready = vbwready_in;
                    _qhval = 0;
                    _qstep = 0;
                    _r3 = 0;
                    _r4 = 0;
                }
                configReady.Set();
            }
            /// <summary>
            /// Group delay, in samples, of the filter b(z)/a(z) at the frequency n in radians per
            /// sample (w returns that frequency): the delay of the numerator less that of the
            /// denominator, each Re(sum k*c_k*e^-jnk / sum c_k*e^-jnk). It does the work the
            /// native Windows gd.dll did here.
            /// </summary>
            public static void gd(double[] b, double[] a, double n, out double delay, out double w)
            {
                // Re(Σ k·c_k·e^-jnk / Σ c_k·e^-jnk) for one coefficient vector. For [b0, b0] at n
                // = 1 this is Re(1/(1 + e^j)) = (1 + cos 1)/(2 + 2 cos 1) = 0.5 exactly. For [1,
                // 0] it is 0.
                static double Delay(double[] c, double n)
                {
                    System.Numerics.Complex sum = 0, ksum = 0;
                    for (int k = 0; k < c.Length; k++)
                    {
                        var term = c[k] * System.Numerics.Complex.Exp(new System.Numerics.Complex(0, -n * k));
                        sum += term;
                        ksum += k * term;
                    }
                    return (ksum / sum).Real;
                }
                w = n;
                // With a1 = 0 the filter delay is 0.5 - 0 = 0.5 samples, which VBW_VelnorexCalc
                // truncates to GD 0.
                delay = Delay(b, n) - Delay(a, n);
            }
            /// <summary>
            /// Mode 3 sets the QPD coefficients and step count, and modes 1 and 2 only choose the
            /// bypasses. For 0 &lt; Fc &lt; Fs/2 a first-order filter b0(1 + z^-1)/(1 + a1 z^-1) is
            /// then designed and quantised, and its group delay updates GD.
            /// </summary>
            private (uint qkd, uint qkc, uint qhold, int fa1, uint fb0, uint fstep, uint ffftlen,
                uint tbypass, uint fbypass, uint dftps2, uint r4, uint vbwready, uint qhval, uint qstep,
                uint r3, uint qbypass) VBW_VelnorexCalc(uint VBWmode, uint QPDmode, uint NFFT, double Fc, double Fs, uint qhold, uint qval, uint vbwready_in)
            {
                // Every output starts at 0; qhold is reset here regardless of the argument.
                uint qkd = 0; uint qkc = 0; qhold = 0; int fa1 = 0; uint fb0 = 0; uint fstep = 0; uint ffftlen = 0; uint qstep = 0;
                uint qbypass = 0; uint fbypass = 0; uint tbypass = 0; uint dftps2 = 0; uint qhval = 0; uint r3 = 0; uint r4 = 0;
                uint optimalRBW = 300_000;
                ffftlen = NFFT;
                double quickRBWFactor = 3.7877223;
                double requiredAttenuationInDb = 0.1;
                double QPDRBW = 0;
                double QPDVBW = 0;
                int NumOfPointsGD = 31;
                if (VBWmode == 3)
                {
                    if (QPDmode == 1)
                    {
                        QPDRBW = 45.0 / 1000.0;
                        QPDVBW = 500.0 / 1000.0;
                    }
                    if (QPDmode == 2)
                    {
                        QPDRBW = 1.0 / 1000.0;
                        QPDVBW = 160.0 / 1000.0;
                    }
                    if (QPDmode == 3)
                    {
                        QPDRBW = 1.0 / 1000.0;
                        QPDVBW = 550.0 / 1000.0;
                    }
                    Fc = configurator.currentContainer.currentState.VBW;
                    // One-pole smoothing constants 1 - e^(-1/(Fs·T + 4)). With Fs 1e6 and QPDRBW
                    // 0.001 this is about 9.955e-4, which times 2^31 is about 2.138e6. qkc uses
                    // QPDVBW and the scale 2^34.
                    double qkda = 1 - Math.Exp(-1.0 / (Fs * QPDRBW + 4));
                    double  qkca = 1 - Math.Exp(-1.0 / (Fs * QPDVBW + 4));

                    qkd = (uint)(qkda * Math.Pow(2.0, 25) * Math.Pow(2.0, 6));
                    qkc = (uint)(qkca * Math.Pow(2.0, 25) * Math.Pow(2.0, 9));
                    
                    // qstep is about 4.47 time constants of the charge filter, for example 0.16 ×
                    // 1e6 × 4.47 ≈ 715200 samples. A value of 2^32 or more is logged and replaced
                    // by 0.
                    if (Math.Ceiling(QPDVBW * Fs * 4.47) < Math.Pow(2, 32))
                    {
                        qstep = (uint)Math.Ceiling(QPDVBW * Fs * 4.47);
                    }
                    else
                    {
                        qstep = 0;
                        configurator.Log.Fatal("QPDStepResp Error: qstep > 2^32");
                    }

                    tbypass = 1;
                    fbypass = 0;
                    dftps2 = 1;
                    r4 = 1;
                }
                else if (VBWmode == 1)
                {
                    ffftlen = NFFT;
                    tbypass = 0;
                    fbypass = 1;
                    dftps2 = 0;
                    r4 = 0;
                    // Mode 1 uses a 0.066 dB settling tolerance instead of 0.1 dB.
                    requiredAttenuationInDb = 0.066;
                }
                else if (VBWmode == 2)
                {
                    tbypass = 0;
                    fbypass = 0;
                    dftps2 = 1;
                    r4 = 1;
                }
                double b0aa = 1;
                double a1aa = 0;
                double a = 0;
                double b = 0;
                if (VBWmode != 4)
                {
                    // alpha = tan(π·Fc/Fs), b0 = alpha/(1 + alpha) and a1 = -(1 - alpha)/(1 +
                    // alpha). Fc/Fs = 0.1 gives alpha 0.3249, b0 0.2452 and a1 -0.5095. Outside
                    // the range b0 stays 1, a1 0 and fstep 0.
                    if (Fc > 0 && Fc < Fs / 2)
                    {
                        double alpha = Math.Tan(Fc * Math.PI / Fs);
                        double K1 = -1;
                        double K2 = alpha;
                        double K3 = alpha * K1;
                        double K4 = (1 + K3) / (1 - K3);
                        b0aa = K2 / (1 - K3);
                        a1aa = -K4;

                        double coeff = 1 - 1/Math.Pow(10, (requiredAttenuationInDb / 20));

                        double fstepa;
                        if (Math.Abs(a1aa) > 0 && Math.Abs(a1aa) < 1)
                        {
                            // Samples until the step response is within the tolerance: with 0.1
                            // dB, coeff = 1 - 10^-0.005 ≈ 0.01145. For a1 -0.5095 this is
                            // ceil(log10 0.01145 / log10 0.5095) = ceil(6.63) = 7.
                            fstepa = Math.Ceiling(Math.Log10(coeff) / Math.Log10(Math.Min(Math.Abs(a1aa), Math.Abs(1 - a1aa))));
                            if (VBWmode == 1)
                            {
                                // Mode 1 replaces the design with a one-pole average: fstep =
                                // ceil(Fs/Fc × 3.7877223), capped at 300000, and b0 = 1 -
                                // e^(-4.47/fstep). Fs/Fc = 10 gives fstep 38 and b0 ≈ 0.111.
                                fstepa = Math.Ceiling((double)(Fs) / Fc * (quickRBWFactor));
                                if(fstepa > optimalRBW)
                                {
                                    fstepa = optimalRBW;
                                }
                                a1aa = 0;
                                b0aa = 1.0 - Math.Exp(-1.0 / (fstepa/4.47));
                                if(fstepa <= 0)
                                {
                                    b0aa = 1;
                                }
                            }
                        }
                        else
                        {
                            // An |a1| of 1 or more, or exactly 0, ends here. The exception reaches
                            // Base.Calculate, which logs it and signals readiness while the
                            // previous outputs stay in place.
                            configurator.Log.Fatal("Coeffs Error: abs(a) >= 1");
                            throw new Exception("Coeffs Error: abs(a) >= 1");
                        }
                        fstep = (uint)fstepa;
                        if (fstep > (Math.Pow(2, 32) - 1))
                        {
                            fstep = 0;
                            configurator.Log.Fatal("StepResp Error: fstep > 2^32");
                        }
                    }
                    // Quantised by truncation toward zero, a1 on a signed 2^31 - 1 scale and b0 on
                    // an unsigned 2^32 - 1 scale. a1 = -0.5095 gives about -1.094e9, and b0 =
                    // 0.2452 gives about 1.053e9.
                    a = Math.Round((Math.Pow(2, NumOfPointsGD) - 1) * a1aa, MidpointRounding.ToZero); // (-2^31; 2^31-1)
                    b = Math.Round((Math.Pow(2, NumOfPointsGD + 1) - 1) * b0aa, MidpointRounding.ToZero); // (0; 2^32-1)
                }
                fa1 = (int)a;
                fb0 = (uint)b;
                double delay, w;
                // gd returns the filter's group delay at 1.0 radian per sample, in samples.
                gd(new double[2] { b0aa, b0aa }, new double[2] { 1, a1aa }, 1.0, out delay, out w);

                // With the VideoBW detector GD keeps its previous value, which is -1 until set.
                if(configurator.currentContainer.currentState.DetectorType != DetectorType.VideoBW)
                {
                    GD = (int)delay;
                }

                // vbwready echoes the input, and qhval and r3 are always 0.
                return (qkd, qkc, qhold, fa1, fb0, fstep, ffftlen,
                        tbypass, fbypass, dftps2, r4, vbwready_in, qhval, qstep, r3, qbypass);
            }
        }
        #endregion

        public static FFTCut_Configurator _FFTCut_Configurator = new FFTCut_Configurator();

        #region FFTCut_Configurator
        public class FFTCut_Configurator : Base
        {
            private UInt64 a_coeff;
            public UInt64 A_coeff { get { return a_coeff; } }

            private UInt64 b_coeff;
            public UInt64 B_coeff { get { return b_coeff; } }

            private UInt64 flb_coeff;
            public UInt64 FLB_coeff { get { return flb_coeff; } }

            private UInt64 flc_coeff;
            public UInt64 FLC_coeff { get { return flc_coeff; } }

            private UInt64 k_coeff;
            public UInt64 K_coeff { get { return k_coeff; } }

            internal override void privateCalculate()
            {
                // Copies the analog point's cut coefficients. k is the digital point count minus
                // one on the FFT path and the full count on the sweep path, so 8 points give 7 and
                // 8.
                a_coeff = configurator.currentContainer.currentAP.a_coeff;
                b_coeff = configurator.currentContainer.currentAP.b_coeff;
                flb_coeff = configurator.currentContainer.currentAP.flb_coeff;
                flc_coeff = configurator.currentContainer.currentAP.flc_coeff;
                k_coeff = configurator.currentContainer.currentAP.digitalPointsCount - 1;
                if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.Sweep_sel)
                {
                    k_coeff += 1;
                }


                configReady.Set();
            }
        }
        #endregion

        public static TimePath_Configurator _TimePath_Configurator = new TimePath_Configurator();

        #region TimePath_Configurator
        public class TimePath_Configurator : Base
        {
            private double _sigma;
            public double sigma { get { return _sigma; } }

            private uint _step_resp;
            public uint step_resp { get { return _step_resp; } }

            private byte[] _coeffs;
            public byte[] coeffs { get { return _coeffs; } }

            /// <summary>
            /// Drives L in make_gauss_fxp2, the step term in NCO_DIGITAL, step_resp and the LPF
            /// order. With 120, the slice in create_lpf keeps 60 taps.
            /// </summary>
            public int fir_length = 120;
            private Vector<System.Numerics.Complex> _matched; public Vector<System.Numerics.Complex> Matched { get { return _matched; } }

            /// <summary>
            /// Outside demodulation, builds a Gaussian chirp-matched filter from the timepath
            /// settings: ADC16's for DC and ADC16, ADC12's otherwise. In demodulation it builds a
            /// windowed low-pass instead. Both wait for AnalogNCO's control, which sets the
            /// decimation.
            /// </summary>
            internal override void privateCalculate()
            {
                byte[] fir_coeff;
                if (!configurator.demod)
                {
                    _AnalogNCO_Configurator.configReady.WaitOne();
                    if (configurator.currentContainer.current_span.span_path == SpanPath.DC || configurator.currentContainer.current_span.span_path == SpanPath.ADC16)
                    {
                        fir_coeff = make_gauss_fxp2(systemState.ADC16_o.FS, (int)_AnalogNCO_Configurator.control, configurator.currentContainer.currentDTO.ADC16.timepath.SR_Setup, configurator.currentContainer.currentDTO.ADC16.timepath.SigmaF_Setup, fir_length);
                        _sigma = configurator.currentContainer.currentDTO.ADC16.timepath.SigmaF_Setup;
                    }
                    else {
                        fir_coeff = make_gauss_fxp2(systemState.ADC12_o.FS, (int)_AnalogNCO_Configurator.control, configurator.currentContainer.currentDTO.ADC12.timepath.SR_Setup, configurator.currentContainer.currentDTO.ADC12.timepath.SigmaF_Setup, fir_length);
                        _sigma = configurator.currentContainer.currentDTO.ADC12.timepath.SigmaF_Setup;
                    }
                }
                else
                {
                    _AnalogNCO_Configurator.configReady.WaitOne();
                    // The cutoff is DemodBW as a fraction of the decimated bandwidth BW/2^control:
                    // BW 1e8, control 10 and DemodBW 2e4 give 2e4/97656.25 ≈ 0.205.
                    fir_coeff = create_lpf(fir_length - 1, configurator.currentContainer.currentState.DemodBW / (systemState.ADC16_o.BW / Math.Pow(2, _AnalogNCO_Configurator.control)));
                }
                _coeffs = fir_coeff;
                // step_resp is fir_length - 1, so 119 for the default length.
                _step_resp = (uint)(fir_length - 1);
                configReady.Set();
            }

            /// <summary>
            /// nfilt = 2^HB_num is the decimation, L half the FIR length (60 for 120), and sigma_t
            /// = 1/(2π·sigma_f). With sigma_f 1e5, NSigma 4, FS 1e8 and nfilt 64, r_xcorr =
            /// ceil(9.95) - 1 = 9, giving ten taps that are padded with 50 zeros to 60.
            /// </summary>
            public byte[] make_gauss_fxp2(double FS, int HB_num, double sweepRate, double sigma_f, int fir_length)
            {
                var builder = Vector<double>.Build;
                var builder1 = Vector<System.Numerics.Complex>.Build;
                int nfilt = (int)Math.Pow(2, (double)HB_num);
                int L = (int)(fir_length / 2);
                double sigma_t = 1 / (2 * Math.PI * sigma_f);
                // r_xcorr is the one-sided length of the matched filter in decimated samples,
                // NSigma standard deviations long. It must stay below half the FIR length, or the
                // taps would not fit and the method throws.
                int r_xcorr = (int)(Math.Ceiling(sigma_t * systemState.NSigma * FS / nfilt)) - 1;
                // The failure is logged and thrown; Base.Calculate catches it and still signals
                // readiness, so _coeffs keeps the previous taps.
                if (r_xcorr >= L)
                {
                    configurator.Log.Fatal("Вера: если это случится, то проблема в сетап скрипте Игоря");
                    throw new Exception("Вера: если это случится, то проблема в сетап скрипте Игоря");
                }
                // Sample times at the decimated rate FS/nfilt for taps 0..r_xcorr, covering one
                // side of the filter only.
                var ts = builder.Dense(r_xcorr + 1, i => i).Divide(FS / nfilt);
                var chirp_ph = Math.PI * sweepRate * ts.PointwisePower(2);
                var exp = builder1.Dense(chirp_ph.Count, i => new System.Numerics.Complex(0, chirp_ph[i] * (-1))).PointwiseExp();
                var ampl = (-1.0 / 2.0 * ts.Divide(sigma_t).PointwisePower(2)).PointwiseExp().Multiply(1 / sigma_t / Math.Sqrt(2 * Math.PI) / FS * nfilt);
                // Each tap is a Gaussian amplitude, scaled by nfilt/(FS·sigma_t·√(2π)), times
                // e^(+jπ·sweepRate·t²), the conjugate of the negated chirp phase.
                var temp = exp.Conjugate().PointwiseMultiply(builder1.Dense(ampl.Count, i => new System.Numerics.Complex(ampl[i], 0)));
                // Pads with L - r_xcorr - 1 zeros to exactly L taps; at r_xcorr = L - 1 no padding
                // is needed.
                if (temp.Count < L)
                {
                    temp = builder1.DenseOfArray(temp.Concat(builder1.Dense(L - r_xcorr - 1, new System.Numerics.Complex(0, 0))).ToArray());
                }
                List<int> output = new List<int>();
                List<byte> fxp = new List<byte>();

                // Keeps the unquantised complex taps for readers of Matched.
                _matched = temp;
                double nOut = Math.Pow(2, 23);
                // Walks from the last tap down in pairs, emitting Im and Re of tap i, then Im and
                // Re of tap i-1, on the 2^23 - 1 scale. This needs an even tap count: with 60 taps
                // i runs 59, 57 ... 1, giving 120 words, 480 bytes.
                for (int i = (int)temp.Count - 1; i >= 0; i -= 2)
                {
                    output.Add((int)(temp[i].Imaginary * (nOut - 1)));
                    output.Add((int)(temp[i].Real * (nOut - 1)));
                    output.Add((int)(temp[i - 1].Imaginary * (nOut - 1)));
                    output.Add((int)(temp[i - 1].Real * (nOut - 1)));
                }
                for (int i = 0; i < output.Count; i++)
                {
                    fxp.AddRange(BitConverter.GetBytes(output[i]).Reverse().ToList());
                }
                return fxp.ToArray();
            }

            /// <summary>
            /// Frequency-sampling low-pass: samples an ideal response with linear phase,
            /// inverse-transforms it, tapers it with a Hamming window and normalises it. The result
            /// is packed in the same word layout and length as the Gaussian taps.
            /// </summary>
            public byte[] create_lpf(int filter_order, double wc)
            {
                int i, j;
                double[] n = new double[filter_order];
                double[] w = new double[filter_order];
                double[] Hd_transit = new double[filter_order];
                double[] phase = new double[filter_order];
                System.Numerics.Complex[] H_transit = new System.Numerics.Complex[filter_order];
                double[] nn = new double[filter_order];
                double[] wm = new double[filter_order];
                double[] WR = new double[filter_order];
                System.Numerics.Complex[] H = new System.Numerics.Complex[filter_order];
                double[] Hd = new double[filter_order];
                double sum = 0;
                double[] h = new double[filter_order];
                for (i = 0; i < filter_order; i++)
                {
                    n[i] = -(double)filter_order / 2 + 1 + i;
                    w[i] = 2 * Math.PI * n[i] / filter_order;
                    // n takes half-integer values -58.5 to 59.5 for order 119, and a sample passes
                    // when |n|/order ≤ wc. With wc 0.1 that is |n| ≤ 11.9, so the 24 samples from
                    // -11.5 to 11.5 pass.
                    if (Math.Abs(w[i] / (2 * Math.PI)) <= wc)
                    {
                        Hd_transit[i] = 1;
                    }
                    else
                    {
                        Hd_transit[i] = 0;
                    }
                    phase[i] = -w[i] * ((filter_order - 1) / 2d);
                }
                // The ideal response and phase are reordered by fftshift and then rotated right by
                // one before the transform below.
                Hd_transit = fftshift(Hd_transit);
                phase = fftshift(phase);
                Hd_transit = circshift(Hd_transit, 1);
                phase = circshift(phase, 1);
                for (i = 0; i < filter_order; i++)
                {
                    H_transit[i] = Hd_transit[i] * System.Numerics.Complex.Exp(System.Numerics.Complex.ImaginaryOne * phase[i]);
                    nn[i] = (double)(i) / (double)filter_order;
                    wm[i] = 2 * Math.PI * nn[i];
                    WR[i] = 0.54 - 0.46 * Math.Cos(wm[i]);
                }
                // A direct O(N²) sum with a positive exponent, i.e. an inverse DFT without the 1/N
                // factor; that scale drops out when the taps are divided by their sum. Only the
                // real part is kept, weighted by 0.54 - 0.46·cos(2πi/N).
                for (i = 0; i < filter_order; i++)
                {
                    System.Numerics.Complex temp = System.Numerics.Complex.Zero;
                    for (j = 0; j < filter_order; j++)
                    {
                        temp += H_transit[j] * (System.Numerics.Complex.Exp(System.Numerics.Complex.ImaginaryOne * (2 * Math.PI * (double)(j) * i / (double)filter_order)));
                    }
                    H[i] = temp;
                    Hd[i] = H[i].Real * WR[i];
                    sum = sum + Hd[i];
                }
                for (i = 0; i < filter_order; i++)
                {
                    // At this point the full set of taps sums to 1.
                    h[i] = Hd[i] / sum;
                }
                // Keeps indices 59 onward; with filter_order 119 that is 60 taps.
                h = h[59..h.Length];
                List<int> temp1 = new List<int>();
                double nOut = Math.Pow(2, 23);
                // The first two pairs come out swapped (h1, h0, h3, h2) and later pairs in order
                // (h4, h5, ...). Each value is preceded by a zero word and scaled by 2^23 - 1; 60
                // taps give 120 words, 480 bytes.
                for (int i1 = 0; i1 < 4; i1 += 2)
                {
                    temp1.Add(0);
                    temp1.Add((int)(h[i1 + 1] * (nOut - 1)));
                    temp1.Add(0);
                    temp1.Add((int)(h[i1] * (nOut - 1)));
                }
                for (int i1 = 4; i1 < h.Count(); i1 += 2)
                {
                    temp1.Add(0);
                    temp1.Add((int)(h[i1] * (nOut - 1)));
                    temp1.Add(0);
                    temp1.Add((int)(h[i1 + 1] * (nOut - 1)));
                }
                List<byte> fake = new List<byte>();
                for (int i1 = 0; i1 < temp1.Count; i1++)
                {
                    fake.AddRange(BitConverter.GetBytes(temp1[i1]).Reverse().ToList());
                }

                return fake.ToArray();
            }

            /// <summary>
            /// Moves the first floor(N/2) elements behind the rest into a new array: [a, b, c, d,
            /// e] becomes [c, d, e, a, b].
            /// </summary>
            private double[] fftshift(double[] _Vector)
            {
                double[] CV = new double[_Vector.Length];
                Span<double> spanFirstArray = new Span<double>(_Vector, 0, _Vector.Length / 2);
                Span<double> spanSecondArray = new Span<double>(_Vector, spanFirstArray.Length, _Vector.Length - spanFirstArray.Length);
                spanSecondArray.ToArray().CopyTo(CV, 0);
                spanFirstArray.ToArray().CopyTo(CV, spanSecondArray.Length);
                return CV;
            }
            /// <summary>
            /// Rotates right by _Dir modulo the length: [a, b, c, d, e] by 1 becomes [e, a, b, c,
            /// d]. A shift of 0 returns the same array instance rather than a copy, and a negative
            /// shift throws.
            /// </summary>
            private double[] circshift(double[] _Vector, int _Dir)
            {
                double[] CV;
                if (_Dir > 0)
                {
                    _Dir %= _Vector.Length;
                    CV = new double[_Vector.Length];
                    Span<double> spanFirstArray = new Span<double>(_Vector, 0, _Vector.Length - _Dir);
                    Span<double> spanSecondArray = new Span<double>(_Vector, spanFirstArray.Length, _Vector.Length - spanFirstArray.Length);
                    spanSecondArray.ToArray().CopyTo(CV, 0);
                    spanFirstArray.ToArray().CopyTo(CV, spanSecondArray.Length);
                }
                else if (_Dir == 0)
                {
                    CV = _Vector;
                }
                else
                {
                    throw new NotImplementedException("Left circshift is not implemented");
                }
                return CV;
            }
        }
        #endregion

        public static SEGM_Configurator _SEGM_Configurator = new SEGM_Configurator();

        #region SEGM_Configurator
        public class SEGM_Configurator : Base
        {
            private UInt64 d_coeff;
            public UInt64 D_coeff { get { return d_coeff; } }

            private UInt64 q_coeff;
            public UInt64 Q_coeff { get { return q_coeff; } }

            private uint m_coeff;
            public uint M_coeff { get { return m_coeff; } }

            private double _pixelStep;
            public double pixelStep { get { return _pixelStep; } }

            private double _pixelStart;
            public double pixelStart { get { return _pixelStart; } }

            private double _segmCoeff;
            public double segmCoeff { get { return _segmCoeff; } }

            /// <summary>
            /// P is the number of input points for the current mode and path, with DC bins added
            /// for the mixed paths; it stays 0 if no case matches. The outputs spread P points over
            /// the Detector_len pixels: M pixels, D + 1 points per segment and Q points left over.
            /// </summary>
            internal override void privateCalculate()
            {
                UInt64 P = 0;
                if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel)
                {
                    if (configurator.currentContainer.currentDTO.current_path_fft == SPAN_setup_enum.FFT_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.DC.NBins;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_fft == SPAN_setup_enum.FFT_ADC16__no_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC16.NBins_IFpath;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_fft == SPAN_setup_enum.FFT_ADC12__no_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC12.NBins_IFpath;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_fft == SPAN_setup_enum.FFT_ADC16__with_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC16.NBins_IFpath + (UInt64)configurator.currentContainer.currentDTO.DC.NBins;

                    }
                    else if (configurator.currentContainer.currentDTO.current_path_fft == SPAN_setup_enum.FFT_ADC12__with_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC12.NBins_IFpath + (UInt64)configurator.currentContainer.currentDTO.DC.NBins;
                    }
                }
                else if (configurator.currentContainer.currentState.SpanMode == DALVIRA.SoftwareManager.Abstractions.SpanModeEnum.SingleFrequency)
                {
                    if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_ADC12__no_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC12.timepath.NPoints_Setup;
                    }
                    else
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC16.timepath.NPoints_Setup;
                    }
                }
                else
                {
                    if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.DC.NBins_Sweep;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_ADC16__no_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC16.timepath.N_samp_noDC_SPAN_Sweep;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_ADC12__no_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC12.timepath.N_samp_noDC_SPAN_Sweep;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_ADC16__with_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC16.timepath.N_samp_noDC_SPAN_Sweep + (UInt64)configurator.currentContainer.currentDTO.DC.NBins_Sweep;
                    }
                    else if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_ADC12__with_mix_DC)
                    {
                        P = (UInt64)configurator.currentContainer.currentDTO.ADC12.timepath.N_samp_noDC_SPAN_Sweep + (UInt64)configurator.currentContainer.currentDTO.DC.NBins_Sweep;
                    }
                }

                // Points per pixel: P 4500 on 1000 pixels gives 4.5.
                double _segm_coeff = (double)P / (double)systemState.Detector_len;
                this._segmCoeff = _segm_coeff;

                if (configurator.currentContainer.currentState.SpanMode == DALVIRA.SoftwareManager.Abstractions.SpanModeEnum.SingleFrequency)
                {
                    // Single-frequency mode steps in time, dividing points per pixel (at least 1)
                    // by the sample rate.
                    this._pixelStep = ((P < systemState.Detector_len) ? 1 : _segm_coeff) / (configurator.currentContainer.currentDTO.current_path_result == SPAN_setup_enum.FFT_ADC12__no_mix_DC ? configurator.currentContainer.currentDTO.ADC12.timepath.FSGF_Setup : configurator.currentContainer.currentDTO.ADC16.timepath.FSGF_Setup);
                    this._pixelStart = 0;
                }
                else if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel)
                {
                    this._pixelStep = ((P < systemState.Detector_len) ? 1 : _segm_coeff) * (configurator.currentContainer.currentDTO.current_path_result == SPAN_setup_enum.FFT_ADC12__no_mix_DC ? configurator.currentContainer.currentDTO.ADC12.FFTbin_BW : configurator.currentContainer.currentDTO.ADC16.FFTbin_BW);
                    // Pixel step is points per pixel (at least 1) times the bin width. When a
                    // pixel covers more than one point, the start moves to the middle of the first
                    // segment: with 4.5 points per pixel it is the lower bound plus 1.75 bins.
                    this._pixelStart = _segm_coeff > 1 ? configurator.currentContainer.currentState.SpanLowerBound + ((_segm_coeff) - 1) / 2 * (configurator.currentContainer.currentDTO.current_path_result == SPAN_setup_enum.FFT_ADC12__no_mix_DC ? configurator.currentContainer.currentDTO.ADC12.FFTbin_BW : configurator.currentContainer.currentDTO.ADC16.FFTbin_BW) : configurator.currentContainer.currentState.SpanLowerBound;
                }
                else
                {
                    Double _pixelStep_Store = ((P < systemState.Detector_len) ? 1 : _segm_coeff) * (configurator.currentContainer.currentDTO.current_path_result == SPAN_setup_enum.FFT_ADC12__no_mix_DC ? configurator.currentContainer.currentDTO.ADC12.timepath.Sweep_step : configurator.currentContainer.currentDTO.ADC16.timepath.Sweep_step);
                    this._pixelStep = _pixelStep_Store;
                    // Same as the FFT case, using the sweep step instead of the bin width.
                    this._pixelStart = _segm_coeff > 1 ? configurator.currentContainer.currentState.SpanLowerBound + ((_segm_coeff) - 1) / 2 * (configurator.currentContainer.currentDTO.current_path_result == SPAN_setup_enum.FFT_ADC12__no_mix_DC ? configurator.currentContainer.currentDTO.ADC12.timepath.Sweep_step : configurator.currentContainer.currentDTO.ADC16.timepath.Sweep_step) : configurator.currentContainer.currentState.SpanLowerBound;
                }

                // Fewer points than pixels gives one point per pixel: P 800 gives M 800 and D = Q
                // = 0. Otherwise P 4500 on 1000 pixels gives M 1000, D = floor(4.5) - 1 = 3 and Q
                // = 4500 mod 1000 = 500.
                if (P < systemState.Detector_len)
                {
                    m_coeff = (uint)P;
                    d_coeff = 0;
                    q_coeff = 0;
                }
                else
                {
                    m_coeff = systemState.Detector_len;
                    d_coeff = (UInt64)(Math.Floor(_segm_coeff) - 1);
                    long q;
                    Math.DivRem((long)P, (long)systemState.Detector_len, out q);
                    q_coeff = (UInt64)q;
                }
                configReady.Set();
            }
        }
        #endregion

        public static DC_Corr_Configurator _DC_Corr_Configurator = new DC_Corr_Configurator();

        #region DC_Corr_Configurator
        public class DC_Corr_Configurator : Base
        {
            private UInt64 _Correction_points;
            public UInt64 Correction_points { get { return _Correction_points; } }

            private UInt64 _pinc_start;
            public UInt64 pinc_start { get { return _pinc_start; } }

            private UInt64 _pinc_offset;
            public UInt64 pinc_offset { get { return _pinc_offset; } }

            internal byte[] _coeffs;
            public byte[] coeffs { get { return _coeffs; } }

            /// <summary>
            /// Only meaningful for the DC path. It sets the number of correction points and the
            /// start and per-point phase of the corrector from the span's lower bound and its bin
            /// width or sweep step, both normalised to 2.5e8.
            /// </summary>
            internal override void privateCalculate()
            {
                if (configurator.currentContainer.current_span.span_path == SpanPath.DC)
                {
                    double fc;
                    double delta_f;
                    double nbins;
                    if (configurator.currentContainer.currentState.FFT_Sweep_sel == Path_enum.FFT_sel)
                    {
                        if (configurator.currentContainer.currentDTO.current_path_fft == SPAN_setup_enum.FFT_DC) nbins = configurator.currentContainer.currentDTO.DC.NBins_One;
                        else nbins = configurator.currentContainer.currentDTO.DC.NBins_Mix;
                        fc = (configurator.currentContainer.currentState.SpanLowerBound) / 2.5e8;
                        delta_f = configurator.currentContainer.currentDTO.DC.FFTbin_BW / 2.5e8;
                    }
                    else
                    {
                        if (configurator.currentContainer.currentDTO.current_path_sweep == SPAN_setup_enum.FFT_DC) nbins = configurator.currentContainer.currentDTO.DC.NBins_One_Sweep;
                        else nbins = configurator.currentContainer.currentDTO.DC.NBins_Mix_Sweep;
                        fc = ((configurator.currentContainer.currentState.SpanLowerBound)) / 2.5e8;
                        delta_f = Math.Abs(configurator.currentContainer.currentDTO.DC.timepath.Sweep_step) / 2.5e8;
                    }

                    _Correction_points = (UInt64)nbins;
                    // Same 48-bit and 64-bit phase scaling as the digital NCO: a lower bound of
                    // 1e6 gives fc 0.004 and a start of about 1.126e12.
                    _pinc_start = fc >= 0 ? (UInt64)(fc * 2 * Math.Pow(2, 47)) : (UInt64)(fc * 2 * Math.Pow(2, 47) + Math.Pow(2, 48));
                    _pinc_offset = delta_f >= 0 ? (UInt64)(delta_f * 2 * Math.Pow(2, 63)) : (UInt64)(delta_f * 2 * Math.Pow(2, 63) + Math.Pow(2, 64));
                }
                else
                {
                    // A non-DC path is logged and thrown; Base.Calculate catches it, so
                    // configReady is still set and the previous outputs remain.
                    configurator.Log.Fatal("Вы нафига вообще решили считать DC корректор для АЦП-пути???");
                    throw new Exception("Вы нафига вообще решили считать DC корректор для АЦП-пути???");
                }
                configReady.Set();
            }
        }
        #endregion

        public static PixDet_Configurator _PixDet_Configurator = new PixDet_Configurator();

        #region PixDet_Configurator
        public class PixDet_Configurator : Base
        {
            private ulong _seglength;
            public ulong SegLength { get { return _seglength; } }

            private double _limitNotRiseAndFall;
            public double LimitNotRiseAndFall { get { return _limitNotRiseAndFall; } set { _limitNotRiseAndFall = value; } }

            private byte _useHalf;
            public byte UseHalf { get { return _useHalf; } }

            private PixDetLUTType _lutType;
            public PixDetLUTType LUTType { get { return _lutType; } }

            private uint _shift;
            public uint Shift { get { return _shift; } }

            private uint _limit;
            public uint Limit { get { return _limit; } }

            private byte[] _lut;

            public byte[] LUT { get {return _lut; } }

            private uint half_seg_offset;

            public uint HalfSegOffset { get { return half_seg_offset; } }

            /// <summary>
            /// Bit positions of the 14-bit table address (16384 entries). Bit 11 is not read by any
            /// of the tables.
            /// </summary>
            private const int START_SEGMENT_BIT = 13;
            private const int END_SEGMENT_BIT = 12;
            private const int SEGLENPLUSONE_BIT = 11;
            private const int EVEN_ODD_SEG_BIT = 10;
            private const int CUR_RISE_BIT = 9;
            private const int CUR_FALL_BIT = 8;
            private const int PREV_RISE_BIT = 7;
            private const int PREV_FALL_BIT = 6;
            private const int NEXT_RISE_BIT = 5;
            private const int NEXT_FALL_BIT = 4;
            private const int NEXT_CUR_MAX_BIT = 3;
            private const int PREV_CUR_MAX_BIT = 2;
            private const int NEXT_CUR_MIN_BIT = 1;
            private const int PREV_CUR_MIN_BIT = 0;
            /// <summary>
            /// Values the tables return; the numeric results 0..7 below coincide with these
            /// constants, so 1 is CUR_MAX and 5 is CUR_MIN.
            /// </summary>
            private const int NEXT_MAX = 0;
            private const int CUR_MAX = 1;
            private const int PREV_MAX = 2;
            private const int MAX_DATA = 3;
            private const int NEXT_MIN = 4;
            private const int CUR_MIN = 5;
            private const int PREV_MIN = 6;
            private const int MIN_DATA = 7;

            private byte[] LUT_GAMMA = new byte[16384];
            private byte[] LUT_GAMMA12 = new byte[16384];
            private byte[] LUT_GAMMA23 = new byte[16384];
            private byte[] LUT_OldKeysight = new byte[16384];
            private byte[] LUT_NewKeysight = new byte[16384];

            /// <summary>
            /// Builds all five 16384-entry tables once per instance, so each calculation only picks
            /// one.
            /// </summary>
            public PixDet_Configurator()
            {

                for (int i = 0; i < 16384; i++)
                {
                    LUT_GAMMA[i] = (byte)getLUTValueGAMMA(i);
                    LUT_GAMMA12[i] = (byte)getLUTValueGAMMA12(i);
                    LUT_GAMMA23[i] = (byte)getLUTValueGAMMA23(i);
                    LUT_OldKeysight[i] = (byte)getLUTValueKeysightOld(i);
                    LUT_NewKeysight[i] = (byte)getLUTValueKeysightNew(i);
                }
            }

            /// <summary>
            /// Waits for SEGM, then derives the segment length D + 1 and the table from it: length
            /// 1 uses GAMMA12, length 2 GAMMA23, anything longer GAMMA. With D 3: segment length 4,
            /// limit floor(1.6) = 1, shift 2, half offset 2.
            /// </summary>
            internal override void privateCalculate()
            {
                _SEGM_Configurator.configReady.WaitOne();
                _seglength = _SEGM_Configurator.D_coeff + 1;
                _limit = (uint)Math.Floor(0.4 * _seglength);

                if (_seglength == 1)
                    _lutType = PixDetLUTType.GAMMA12;
                else if (_seglength == 2)
                    _lutType = PixDetLUTType.GAMMA23;
                else
                    _lutType = PixDetLUTType.GAMMA;
                if (_lut != null)
                {
                    _lut = null;
                }
                _lut = new byte[16384];
                // LUT ends up referring to the precomputed table itself, so writing into what LUT
                // returns changes that table for later calculations.
                getLUT(ref _lut, _lutType);
                _useHalf = 1;
                _shift = (uint)Math.Floor(Math.Log2(_seglength));
                half_seg_offset = (uint)Math.Floor((_SEGM_Configurator.D_coeff + 1) / 2.0);
                configReady.Set();
            }

            private void getLUT(ref byte[] LUT, PixDetLUTType lutType)
            {
                switch (lutType)
                {
                    case PixDetLUTType.GAMMA:
                        LUT = LUT_GAMMA;
                        break;

                    case PixDetLUTType.GAMMA12:
                        LUT = LUT_GAMMA12;
                        break;

                    case PixDetLUTType.GAMMA23:
                        LUT = LUT_GAMMA23;
                        break;

                    case PixDetLUTType.OldKeysight:
                        LUT = LUT_OldKeysight;
                        break;

                    case PixDetLUTType.NewKeysight:
                        LUT = LUT_NewKeysight;
                        break;

                    default:
                        LUT = null;
                        break;
                }
            }

            /// <summary>
            /// True when the given bit of the address is set: address 0x3000 has both segment bits,
            /// and every table returns 1 for it.
            /// </summary>
            private Boolean getBit(int address, int bit)
            {
                if (((address >> bit) & 1) <= 0)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Rising or falling current samples pick the current (1) or next (0) value. Segment
            /// starts and ends look only at neighbours that are neither rising nor falling. Inner
            /// samples compare against the neighbours, using the max values (0 to 3) on even
            /// segments and the min values (4 to 7) on odd ones. Example: CUR_RISE plus
            /// NEXT_CUR_MAX (address 520) returns 0.
            /// </summary>
            private int getLUTValueGAMMA(int address)
            {
                Boolean start_segment_bit = getBit(address, START_SEGMENT_BIT);
                Boolean end_segment_bit = getBit(address, END_SEGMENT_BIT);
                if (start_segment_bit && end_segment_bit)
                    return 1;
                Boolean cur_rise_bit = getBit(address, CUR_RISE_BIT);
                Boolean cur_fall_bit = getBit(address, CUR_FALL_BIT);
                Boolean next_cur_max_bit = getBit(address, NEXT_CUR_MAX_BIT);
                Boolean next_cur_min_bit = getBit(address, NEXT_CUR_MIN_BIT);
                Boolean next_rise_bit = getBit(address, NEXT_RISE_BIT);
                Boolean next_fall_bit = getBit(address, NEXT_FALL_BIT);
                Boolean prev_rise_bit = getBit(address, PREV_RISE_BIT);
                Boolean prev_fall_bit = getBit(address, PREV_FALL_BIT);
                Boolean even_odd_seg = getBit(address, EVEN_ODD_SEG_BIT);
                Boolean prev_cur_max_bit = getBit(address, PREV_CUR_MAX_BIT);
                Boolean prev_cur_min_bit = getBit(address, PREV_CUR_MIN_BIT);

                if (cur_rise_bit || cur_fall_bit)
                {
                    if (cur_rise_bit)
                    {
                        if (next_cur_max_bit && !end_segment_bit)
                            return 0;
                        else
                            return 1;
                    }
                    else
                    {
                        if (!next_cur_min_bit && !end_segment_bit)
                            return 0;
                        else
                            return 1;
                    }
                }

                if (start_segment_bit)
                {
                    if (!next_rise_bit && !next_fall_bit)
                    {
                        if (next_cur_max_bit)
                            return 0;
                        else
                            return 1;
                    }
                    else
                    {
                        return 1;
                    }
                }

                if (end_segment_bit)
                {
                    if (!prev_rise_bit && !prev_fall_bit)
                    {
                        if (!even_odd_seg)
                        {
                            if (prev_cur_max_bit)
                                return 2;
                            else
                                return 1;
                        }
                        else
                        {
                            if (prev_cur_min_bit)
                                return 6;
                            else
                                return 5;
                        }
                    }
                    else
                    {
                        if (prev_rise_bit)
                            return 1;
                        else
                            return 5;
                    }
                }

                // A rising previous sample next to any rise or fall gives 1, and a falling one
                // gives 5.
                if (prev_rise_bit && (next_rise_bit | next_fall_bit))
                    return 1;
                else
                    if (prev_fall_bit && (next_rise_bit | next_fall_bit))
                    return 5;

                if (!even_odd_seg)
                {
                    if (!next_rise_bit && !prev_rise_bit)
                    {
                        if (prev_cur_max_bit)
                        {
                            if (next_cur_max_bit)
                                return 3;
                            else
                                return 2;
                        }
                        else
                        {
                            if (next_cur_max_bit)
                                return 0;
                            else
                                return 1;
                        }
                    }
                    else
                    {
                        if (!next_rise_bit && prev_rise_bit)
                        {
                            if (prev_cur_max_bit)
                                return 2;
                            else
                                return 1;
                        }
                        else
                        {
                            // Both neighbours rising, or both falling on odd segments, fall
                            // through to the final return 1.
                            if (next_rise_bit && !prev_rise_bit)
                                if (next_cur_max_bit)
                                    return 0;
                                else
                                    return 1;
                        }
                    }
                }
                else
                {
                    if (!next_fall_bit && !prev_fall_bit)
                    {
                        if (prev_cur_min_bit)
                        {
                            if (next_cur_min_bit)
                                return 7;
                            else
                                return 6;
                        }
                        else
                        {
                            if (next_cur_min_bit)
                                return 4;
                            else
                                return 5;
                        }
                    }
                    else
                    {
                        if (!next_fall_bit && prev_fall_bit)
                        {
                            if (prev_cur_min_bit)
                                return 6;
                            else
                                return 5;
                        }
                        else
                        {
                            if (next_fall_bit && !prev_fall_bit)
                                if (next_cur_min_bit)
                                    return 4;
                                else
                                    return 5;
                        }
                    }
                }
                return 1;
            }

            /// <summary>
            /// Returns 1 at a segment start or on even segments and 5 on odd ones; all other bits
            /// are ignored.
            /// </summary>
            private int getLUTValueGAMMA12(int address)
            {
                Boolean start_segment_bit = getBit(address, START_SEGMENT_BIT);
                Boolean end_segment_bit = getBit(address, END_SEGMENT_BIT);
                if (start_segment_bit && end_segment_bit)
                    return 1;
                Boolean cur_rise_bit = getBit(address, CUR_RISE_BIT);
                Boolean cur_fall_bit = getBit(address, CUR_FALL_BIT);
                Boolean next_cur_max_bit = getBit(address, NEXT_CUR_MAX_BIT);
                Boolean next_cur_min_bit = getBit(address, NEXT_CUR_MIN_BIT);
                Boolean next_rise_bit = getBit(address, NEXT_RISE_BIT);
                Boolean next_fall_bit = getBit(address, NEXT_FALL_BIT);
                Boolean prev_rise_bit = getBit(address, PREV_RISE_BIT);
                Boolean prev_fall_bit = getBit(address, PREV_FALL_BIT);
                Boolean even_odd_seg = getBit(address, EVEN_ODD_SEG_BIT);
                Boolean prev_cur_max_bit = getBit(address, PREV_CUR_MAX_BIT);
                Boolean prev_cur_min_bit = getBit(address, PREV_CUR_MIN_BIT);

                if (start_segment_bit)
                    return 1;
                if (!even_odd_seg)
                    return 1;
                return 5;
            }

            /// <summary>
            /// Like GAMMA, except that segment start and end ignore the neighbours' rise and fall
            /// bits and look only at the max and min comparisons.
            /// </summary>
            private int getLUTValueGAMMA23(int address)
            {
                Boolean start_segment_bit = getBit(address, START_SEGMENT_BIT);
                Boolean end_segment_bit = getBit(address, END_SEGMENT_BIT);
                if (start_segment_bit && end_segment_bit)
                    return 1;
                Boolean cur_rise_bit = getBit(address, CUR_RISE_BIT);
                Boolean cur_fall_bit = getBit(address, CUR_FALL_BIT);
                Boolean next_cur_max_bit = getBit(address, NEXT_CUR_MAX_BIT);
                Boolean next_cur_min_bit = getBit(address, NEXT_CUR_MIN_BIT);
                Boolean next_rise_bit = getBit(address, NEXT_RISE_BIT);
                Boolean next_fall_bit = getBit(address, NEXT_FALL_BIT);
                Boolean prev_rise_bit = getBit(address, PREV_RISE_BIT);
                Boolean prev_fall_bit = getBit(address, PREV_FALL_BIT);
                Boolean even_odd_seg = getBit(address, EVEN_ODD_SEG_BIT);
                Boolean prev_cur_max_bit = getBit(address, PREV_CUR_MAX_BIT);
                Boolean prev_cur_min_bit = getBit(address, PREV_CUR_MIN_BIT);

                if (cur_rise_bit || cur_fall_bit)
                {
                    if (cur_rise_bit)
                    {
                        if (next_cur_max_bit && !end_segment_bit)
                            return 0;
                        else
                            return 1;
                    }
                    else
                    {
                        if (!next_cur_min_bit && !end_segment_bit)
                            return 0;
                        else
                            return 1;
                    }
                }

                if (start_segment_bit)
                {
                    if (next_cur_max_bit)
                        return 0;
                    else
                        return 1;
                }

                if (end_segment_bit)
                {
                    if (!even_odd_seg)
                    {
                        if (prev_cur_max_bit)
                            return 2;
                        else
                            return 1;
                    }
                    else
                    {
                        if (prev_cur_min_bit)
                            return 6;
                        else
                            return 5;
                    }
                }

                if (!even_odd_seg)
                {
                    if (prev_cur_max_bit && next_cur_max_bit)
                        return 3;
                    if ((prev_cur_max_bit && !next_cur_max_bit))
                        return 2;
                    if (!prev_cur_max_bit && next_cur_max_bit)
                        return 0;
                    if (!prev_cur_max_bit && !next_cur_max_bit)
                        return 1;
                }
                else
                {
                    if (next_cur_min_bit && prev_cur_min_bit)
                        return 7;
                    if ((!next_cur_min_bit && prev_cur_min_bit))
                        return 6;
                    if (next_cur_min_bit && !prev_cur_min_bit)
                        return 4;
                    if (!next_cur_min_bit && !prev_cur_min_bit)
                        return 5;
                }

                return 1;
            }

            /// <summary>
            /// Rising or falling current samples give 1. Otherwise even segments give 5, odd
            /// segments give 2 when PREV_CUR_MAX is set and 1 when it is not; the segment bits
            /// matter only when both are set.
            /// </summary>
            private int getLUTValueKeysightOld(int address)
            {
                Boolean start_segment_bit = getBit(address, START_SEGMENT_BIT);
                Boolean end_segment_bit = getBit(address, END_SEGMENT_BIT);
                if (start_segment_bit && end_segment_bit)
                    return 1;
                Boolean cur_rise_bit = getBit(address, CUR_RISE_BIT);
                Boolean cur_fall_bit = getBit(address, CUR_FALL_BIT);
                Boolean next_cur_max_bit = getBit(address, NEXT_CUR_MAX_BIT);
                Boolean next_cur_min_bit = getBit(address, NEXT_CUR_MIN_BIT);
                Boolean next_rise_bit = getBit(address, NEXT_RISE_BIT);
                Boolean next_fall_bit = getBit(address, NEXT_FALL_BIT);
                Boolean prev_rise_bit = getBit(address, PREV_RISE_BIT);
                Boolean prev_fall_bit = getBit(address, PREV_FALL_BIT);
                Boolean even_odd_seg = getBit(address, EVEN_ODD_SEG_BIT);
                Boolean prev_cur_max_bit = getBit(address, PREV_CUR_MAX_BIT);
                Boolean prev_cur_min_bit = getBit(address, PREV_CUR_MIN_BIT);

                if (cur_rise_bit || cur_fall_bit)
                {
                    return 1;
                }

                if (!even_odd_seg)
                {
                    return 5;
                }
                else
                {
                    if (prev_cur_max_bit)
                    {
                        return 2;
                    }
                }
                return 1;
            }

            /// <summary>
            /// Like GAMMA23, except that a rising or falling current sample always gives 1.
            /// </summary>
            private int getLUTValueKeysightNew(int address)
            {
                Boolean start_segment_bit = getBit(address, START_SEGMENT_BIT);
                Boolean end_segment_bit = getBit(address, END_SEGMENT_BIT);
                if (start_segment_bit && end_segment_bit)
                    return 1;
                Boolean cur_rise_bit = getBit(address, CUR_RISE_BIT);
                Boolean cur_fall_bit = getBit(address, CUR_FALL_BIT);
                Boolean next_cur_max_bit = getBit(address, NEXT_CUR_MAX_BIT);
                Boolean next_cur_min_bit = getBit(address, NEXT_CUR_MIN_BIT);
                Boolean next_rise_bit = getBit(address, NEXT_RISE_BIT);
                Boolean next_fall_bit = getBit(address, NEXT_FALL_BIT);
                Boolean prev_rise_bit = getBit(address, PREV_RISE_BIT);
                Boolean prev_fall_bit = getBit(address, PREV_FALL_BIT);
                Boolean even_odd_seg = getBit(address, EVEN_ODD_SEG_BIT);
                Boolean prev_cur_max_bit = getBit(address, PREV_CUR_MAX_BIT);
                Boolean prev_cur_min_bit = getBit(address, PREV_CUR_MIN_BIT);

                if (cur_rise_bit || cur_fall_bit)
                {
                    return 1;
                }

                if (start_segment_bit)
                {
                    if (next_cur_max_bit)
                        return 0;
                    else
                        return 1;
                }

                if (end_segment_bit)
                {
                    if (!even_odd_seg)
                    {
                        if (prev_cur_max_bit)
                            return 2;
                        else
                            return 1;
                    }
                    else
                    {
                        if (prev_cur_min_bit)
                            return 6;
                        else
                            return 5;
                    }
                }

                if (!even_odd_seg)
                {
                    if (prev_cur_max_bit && next_cur_max_bit)
                        return 3;
                    if (prev_cur_max_bit)
                        return 2;
                    if (next_cur_max_bit)
                        return 0;
                    if (!prev_cur_max_bit && !next_cur_max_bit)
                        return 1;
                }
                else
                {
                    if (prev_cur_min_bit && next_cur_min_bit)
                        return 7;
                    if ((prev_cur_min_bit))
                        return 6;
                    if (next_cur_min_bit)
                        return 4;
                    if (!prev_cur_min_bit && !next_cur_min_bit)
                        return 5;
                }

                return 1;
            }
        }
        #endregion

        public static FMDemod_Configurator _FMDemod_Configurator = new FMDemod_Configurator();

        public class FMDemod_Configurator : Base
        {
            private uint _normalized_coeff;
            public uint normalized_coeff { get { return _normalized_coeff; } }

            internal override void privateCalculate()
            {
                _AnalogNCO_Configurator.configReady.WaitOne();
                // BW/2^control divided by 0.4·DemodBW, by π and by 4, then scaled by 2^13. BW 1e8,
                // control 10 and DemodBW 2e5 give about 0.0971, stored as 795.
                double _normalized_coeff_temp = systemState.ADC16_o.BW / Math.Pow(2, _AnalogNCO_Configurator.control) / (configurator.currentContainer.currentState.DemodBW / 2 * 0.8) / Math.PI / 4;
                this._normalized_coeff = (UInt32)(_normalized_coeff_temp * Math.Pow(2, 13));
                configReady.Set();
            }
        }

        public static DemodSwitch_Configurator _DemodSwitch_Configurator = new DemodSwitch_Configurator();

        public class DemodSwitch_Configurator : Base
        {
            private uint _demod_sel;
            public uint demod_sel { get { return _demod_sel; } }

            internal override void privateCalculate()
            {
                // The cast of -1 gives all bits set, 4294967295, for FM; every other modulation
                // gives 0.
                _demod_sel = (uint)(configurator.currentContainer.currentState.ModulationType == ModulationEnum.FM ? -1 : 0);
                configReady.Set();
            }
        }

        public static HB2_Configurator _HB2_Configurator = new HB2_Configurator();

        public class HB2_Configurator : Base
        {
            private uint _hbf_num;
            public uint hbf_num { get { return _hbf_num; } }

            internal override void privateCalculate()
            {
                _AnalogNCO_Configurator.configReady.WaitOne();
                // Counts halfband stages above the minimum control of 6, so demodulation's 6..12
                // maps to 0..6. A control below 6 wraps around in unsigned arithmetic.
                _hbf_num = _AnalogNCO_Configurator.control - 6;
                configReady.Set();
            }
        }
    }
}
