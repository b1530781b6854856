/*
 * Holds the scheduler's system state: measurement settings in GUI_o, ADC and hardware constants,
 * derived DSP values and a frequency plan, shared through getInstance. Values arrive either from a
 * JSON file, copied field by field from a deserialized copy, or from a hardware data source by
 * reflection, matching fields tagged with DataSourceParameterName against property IDs.
 * UpdateInternalValues then recomputes the 60 dB RBW from the selected window and can raise
 * SomeDataWasUpdated on a background task, while the ChangesHandled and HostDontMakeHisChanges
 * wait handles coordinate with the host. LoadFreqPlan has to run before CheckInversion, which
 * searches the sorted plan for the band that holds a frequency.
 */
using BelnoLin.SchedulerDataTypes;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace BelnoLin.SystemState
{
    /// <summary>
    /// Reports a constant IArtifact identity: Type, ID and Parameter never vary, so every instance,
    /// clones included, presents the same artifact.
    /// </summary>
    public class SystemState : IArtifact
    {
        [JsonIgnore]
        static private SystemState instance;

        private NLog.Logger Log;
        public string Type => "sw_scheduler";

        public string ID => "system_state";

        public string Parameter => "";

        [JsonIgnore]
        public SettingsPreprocessor SettingsPreprocessor_o = null;
        
        /// <summary>
        /// Creates the shared instance on first call and returns that same object afterwards. The
        /// public constructor still allows separate instances, as SyncStates(string) does when it
        /// deserializes a temporary copy.
        /// </summary>
        static public SystemState getInstance()
        {
            if (instance == null)
            {
                instance = new SystemState();
            }
            return instance;
        }

        /// <summary>
        /// Backing delegate for the SomeDataWasUpdated accessors; OnSomeDataWasUpdated invokes it
        /// directly instead of going through the event.
        /// </summary>
        private EventHandler _SomeDataWasUpdated; // _SomeDataWasUpdated may be null if no one subscribed
        public ManualResetEvent scriptCompleted = new ManualResetEvent(false);

        [JsonIgnore]
        public FreqPlanWrapper freqPlanWrapper = new();
        /// <summary>
        /// Starts signaled, so a raise proceeds at once unless the host has reset it; while it is
        /// reset, OnSomeDataWasUpdated blocks before calling subscribers.
        /// </summary>
        [JsonIgnore]
        public ManualResetEvent HostDontMakeHisChanges = new ManualResetEvent(true);
        /// <summary>
        /// Starts signaled; UpdateInternalValues resets it and sets it again only after the
        /// notification task ends, or at once when no event was requested, so callers can wait for
        /// subscribers to finish.
        /// </summary>
        [JsonIgnore]
        public ManualResetEvent ChangesHandled = new ManualResetEvent(true);

        /// <summary>
        /// Lives on this class rather than on GUI, so it is filled by the second loop of
        /// SyncStates(object).
        /// </summary>
        [DataSourceParameterName(".InverseInverse")]
        public OnOff InverseInverse;

        /// <summary>
        /// Shape of one entry in the frequency-plan JSON. Flo1_sign defaults to 1 when an entry
        /// omits it, so CheckInversion treats such a band as non-inverted.
        /// </summary>
        class FreqPlanObject
        {
            public int Band;
            public string Comment;
            public Int64 Fin_stop;
            public Int64 Fif;
            public int Flo1_sign = 1;
            public int Flo1_xKoeff;
            public Int64 Flo2;
        }

        /// <summary>
        /// Each setting pairs an internal backing field, tagged with its data-source name, with a
        /// public property. SyncStates(object) writes the backing fields directly by reflection, so
        /// any logic in the setters is bypassed. Being a record, two GUI objects compare equal when
        /// all their fields match.
        /// </summary>
        public record GUI
        {
            [DataSourceParameterName(".CenterFrequency")]
            internal double _CF;
            public double CF { // THz
                get => _CF;
                set => _CF = value;
            }

            [DataSourceParameterName(".Span")]
            internal double _SPAN;
            public double SPAN
            { // THz
                get => _SPAN; 
                set => _SPAN = value;
            }

            [DataSourceParameterName(".SpanStart")]
            internal double _SpanLowerBound;
            public double SpanLowerBound
            { // THz
                get => _SpanLowerBound;
                set => _SpanLowerBound = value;
            }

            [DataSourceParameterName(".SpanStop")]
            internal double _SpanUpperBound;
            public double SpanUpperBound
            { // THz
                get => _SpanUpperBound;
                set => _SpanUpperBound = value;
            }

            [DataSourceParameterName(".RBW")]
            internal double _RBW;
            public double RBW
            { //kHz 
                get => _RBW;
                set => _RBW = value;
            }

            [DataSourceParameterName(".VBW")]
            internal double _VBW;
            public double VBW
            { // kHz
                // The getter clamps VBW to RBW, while the setter stores the raw value: with _RBW
                // 100 and _VBW 300 it returns 100, and if RBW later rises to 500 it returns 300
                // again.
                get => (_VBW > _RBW) ? _RBW : _VBW;
                set => _VBW = value;
            }

            [DataSourceParameterName(".VBWMode")]
            internal AutoManual _VBW_Auto;
            public AutoManual VBW_Auto
            {
                get => _VBW_Auto;
                set => _VBW_Auto = value;
            }

            [DataSourceParameterName(".RBWMode")]
            internal AutoManual _RBW_Auto;
            public AutoManual RBW_Auto
            {
                get => _RBW_Auto;
                set => _RBW_Auto = value;
            }

            [DataSourceParameterName(".RBWVBWRatio")]
            internal double _VBW_RBW_Rate;
            public double RBW_VBW_Rate
            {
                get => _VBW_RBW_Rate;
                set => _VBW_RBW_Rate = value;
            }

            [DataSourceParameterName(".SpanRBWRatio")]
            internal double _SPAN_RBW_Rate;
            public double SPAN_RBW_Rate
            {
                get => _SPAN_RBW_Rate;
                set => _SPAN_RBW_Rate = value;
            }

            [DataSourceParameterName(".SpanMode")]
            internal SpanModeEnum _SpanMode;
            public SpanModeEnum SpanMode
            {
                get => _SpanMode;
                set => _SpanMode = value;
            }

            [DataSourceParameterName(".PixelDetector")]
            internal DetectorType _DetectorType; // enum HW.Types.DetectorType
            public DetectorType DetectorType
            {
                get => _DetectorType;
                set => _DetectorType = value;
            }

            [DataSourceParameterName(".RefLevel")]
            internal double _REF_level;
            public double REF_level
            {
                get => _REF_level;//dBm
                set => _REF_level = value;
            }

            [DataSourceParameterName(".RBWLevel")]
            internal double _RBW_level;
            public double RBW_level
            {
                get => _RBW_level;//dBm
                set => _RBW_level = value;
            }

            /// <summary>
            /// Has no data-source attribute and is not among the fields SyncStates(string) copies,
            /// so it changes only through its setter.
            /// </summary>
            internal double _ADC_manual; // dBm need set 201 at usage enum HW.Types.ADC_Att_Level
            public double ADC_manual
            {
                get => _ADC_manual;
                set => _ADC_manual = value;
            }
            [DataSourceParameterName(".AutoDSPPath")]
            internal AutoManual _FFT_Sweep_auto;
            public AutoManual FFT_Sweep_auto
            {
                get => _FFT_Sweep_auto; 
                set => _FFT_Sweep_auto = value;
            }

            [DataSourceParameterName(".RBWVBWRatioMode")]
            internal AutoManual _VBW_RBW_Rate_Auto;
            public AutoManual RBW_VBW_Rate_Auto
            {
                get => _VBW_RBW_Rate_Auto;
                set => _VBW_RBW_Rate_Auto = value;
            }

            [DataSourceParameterName(".SpanRBWRatioMode")]
            internal AutoManual _SPAN_RBW_Rate_Auto;
            public AutoManual SPAN_RBW_Rate_Auto
            {
                get => _SPAN_RBW_Rate_Auto;
                set => _SPAN_RBW_Rate_Auto = value;
            }

            [DataSourceParameterName(".DSPPath")]
            internal Path_enum _FFT_Sweep_sel; // enum HW.Types.Path_enum used at code with value-1
            public Path_enum FFT_Sweep_sel
            {
                get => _FFT_Sweep_sel;
                set => _FFT_Sweep_sel = value;
            }

            [DataSourceParameterName(".SweepTime")]
            internal double _SweepTime;
            public double SweepTime
            { //[sec]
                get => _SweepTime;
                set => _SweepTime = value;
            }


            [DataSourceParameterName(".AutoSweepTime")]
            internal AutoManual _SweepTimeAuto;
            public AutoManual SweepTimeAuto
            {
                get => _SweepTimeAuto;
                set => _SweepTimeAuto = value;
            }

            /// <summary>
            /// Has no data-source attribute, so hardware sync skips it; only SyncStates(string) and
            /// the setter change it.
            /// </summary>
            internal bool _WideDynON;
            public bool WideDynON
            {
                get => _WideDynON ;
                set => _WideDynON = value;
            }


            [DataSourceParameterName(".WinType")]
            internal WIN_Type _FFT_WIN;
            public WIN_Type FFT_WIN
            {
                get => _FFT_WIN;
                set => _FFT_WIN = value;
            }

            /// <summary>
            /// Protected and untagged, so both sync methods leave it alone.
            /// </summary>
            protected ModulationEnum _ModulationType;// enum HW_Types.ModulType
            public ModulationEnum ModulationType
            {
                get => _ModulationType;
                set => _ModulationType = value;
            }

            internal double _DemodBW;
            public double DemodBW
            { 
                get => _DemodBW;
                set => _DemodBW = value;
            }


            [DataSourceParameterName(".NFFTDebug")]
            internal NFFT _NFFT;

            /// <summary>
            /// Converts by plain cast between the enum and uint, so the enum's underlying number is
            /// the FFT length that FFT_FS multiplies by RBW.
            /// </summary>
            public uint NFFT
            { 
                get => (uint)_NFFT;
                set => _NFFT = (NFFT)value;
            }

            /// <summary>
            /// In zero span this always reports Path_enum.One, whatever FFT_Sweep_sel holds;
            /// UpdateRBW_60dB chooses its ratio from this value.
            /// </summary>
            public Path_enum Selected_path// Costily
            {
                get { return SpanMode != SpanModeEnum.Zero ? FFT_Sweep_sel : Path_enum.One; }
            }
        }

        public event System.EventHandler OnArtifactEvent;
        /// <summary>
        /// Custom accessors add to and remove from the private delegate so that
        /// OnSomeDataWasUpdated can test it for null and call it.
        /// </summary>
        public event EventHandler SomeDataWasUpdated
        {
            add // Подписаться
            { 
                _SomeDataWasUpdated += value; 
            }
            remove // Отписаться
            { _SomeDataWasUpdated -= value; }
        }

        /// <summary>
        /// Returns without waiting when nobody has subscribed. Otherwise it blocks until
        /// HostDontMakeHisChanges is signaled, then calls every subscriber synchronously with null
        /// sender and arguments; an exception from a subscriber propagates to the caller.
        /// </summary>
        public void OnSomeDataWasUpdated()
        {
            if (_SomeDataWasUpdated != null)
            {
                Log.Info("Ожидание окончания обновления состояния системы...");
                // Blocks with no timeout; when called from UpdateInternalValues this runs on a
                // pool thread, and ChangesHandled stays reset for as long as it waits.
                HostDontMakeHisChanges.WaitOne();
                Log.Info("Поднятие эвента!");
                _SomeDataWasUpdated(null, null); // вызов всех подписчиков, null-заглушка для EventArgs (анализ свойств)
            }
        }
        public bool lastCalcSucceed=true;
        /// <summary>
        /// Sorted ascending by Fin_stop once LoadFreqPlan has run, and empty before that;
        /// CheckInversion depends on this order because each band begins just above the previous
        /// band's stop.
        /// </summary>
        public List<(int Band, string Comment, Int64 Fin_stop, Int64 Fif, int Flo1_sign, int Flo1_xKoeff, Int64 Flo2)> freqplanlist = new();
        /*
         * Записывает freqplan.json в память, упорядочивая диапазоны по Fin_stop.
         * В заявке указано, что freqplan.json - постоянная только на уровне соо внутри прибора.
         *  otes:
                Для проектирования и отладки соо напишите собственный JSON с частотным планом. 
                В дальнейшем, когда будет получен реальный прибор, freqplan.json необходимо будет перезаписать.
         */
        public void LoadFreqPlan(string freqplan_path)
        {
            // Reads the whole file and expects a JSON array of entry objects; fields absent from
            // an entry keep their defaults. If the file holds JSON null, the list is null and the
            // loop below throws NullReferenceException.
            List<FreqPlanObject> DeserializedList = JsonConvert.DeserializeObject<List<FreqPlanObject>>(System.IO.File.ReadAllText(freqplan_path));
            List<(int Band, string Comment, Int64 Fin_stop, Int64 Fif, int Flo1_sign, int Flo1_xKoeff, Int64 Flo2)> resultList = new();
            foreach (var widget in DeserializedList)
            {
                resultList.Add((widget.Band, widget.Comment, widget.Fin_stop, widget.Fif, widget.Flo1_sign, widget.Flo1_xKoeff, widget.Flo2));
            }
            // Replaces the plan wholesale rather than merging. OrderBy is stable, so entries with
            // equal Fin_stop keep their file order.
            freqplanlist = resultList.OrderBy(x => x.Fin_stop).ToList();
        }

        /// <summary>
        /// Shallow copy: GUI_o, ADC12_o, ADC16_o, HW_Constants_o, freqplanlist, the wait handles
        /// and the event delegates are shared, so setting clone.GUI_o.CF also changes the original.
        /// </summary>
        public SystemState Clone() => (SystemState)MemberwiseClone();

        /// <summary>
        /// GUI_o is created here because SyncStates(string) and the GUI reflection loop dereference
        /// it; Json.NET also runs this constructor when it deserializes.
        /// </summary>
        public SystemState()
        {
            GUI_o = new GUI();
            Log = NLog.LogManager.GetCurrentClassLogger();
        }

        public GUI GUI_o;
        public ADC12 ADC12_o = new ADC12();
        public ADC16 ADC16_o = new ADC16();
        public HW_Constants HW_Constants_o = new HW_Constants();

        public void SyncStates(string json_path)
        {
            // Builds a throwaway SystemState whose public properties and fields Json.NET fills
            // from the file; the property setters write the backing fields read below. Only the
            // listed values are copied, so settings such as SpanMode, DetectorType, RBW_Auto and
            // max_N_AP keep their current values.
            var ss = JsonConvert.DeserializeObject<SystemState>(System.IO.File.ReadAllText(json_path));

            GUI_o._CF = ss.GUI_o._CF;
            GUI_o._SPAN = ss.GUI_o._SPAN;
            GUI_o._SpanLowerBound = ss.GUI_o._SpanLowerBound;
            GUI_o._SpanUpperBound = ss.GUI_o._SpanUpperBound;
            GUI_o._RBW = ss.GUI_o._RBW;
            // Goes through the property setter, which has the same effect as assigning the backing
            // field like its neighbours.
            GUI_o.RBW_level = ss.GUI_o._RBW_level;
            GUI_o._VBW = ss.GUI_o._VBW;
            GUI_o._REF_level = ss.GUI_o._REF_level;
            GUI_o._FFT_Sweep_sel = ss.GUI_o._FFT_Sweep_sel;
            GUI_o._WideDynON = ss.GUI_o._WideDynON;
            GUI_o._FFT_WIN = ss.GUI_o._FFT_WIN;

            Bin_Ratio_3dB = ss.Bin_Ratio_3dB ;
            Bin_Ratio_60dB = ss.Bin_Ratio_60dB ;

            ADC12_o.FS = ss.ADC12_o.FS;
            ADC12_o.BW = ss.ADC12_o.BW;
            ADC12_o.FreqOffset = ss.ADC12_o.FreqOffset;

            ADC16_o.FS = ss.ADC16_o.FS;
            ADC16_o.BW = ss.ADC16_o.BW;
            ADC16_o.Freq_IF = ss.ADC16_o.Freq_IF;

            HW_Constants_o.DC_RFmax=ss.HW_Constants_o.DC_RFmax;
            HW_Constants_o.IF3_RFmin = ss.HW_Constants_o.IF3_RFmin;
            HW_Constants_o.IF2_RFmin = ss.HW_Constants_o.IF2_RFmin;
            HW_Constants_o.RFmax = ss.HW_Constants_o.RFmax;
            HW_Constants_o.HiGain_RefLevel =ss.HW_Constants_o.HiGain_RefLevel;

            Fcut_HBF = ss.Fcut_HBF;
            Dec_max = ss.Dec_max;
            GLPF_maxBW_ratio=ss.GLPF_maxBW_ratio;
            GLPF_60_3_Ratio = ss.GLPF_60_3_Ratio;

            Detector_len= ss.Detector_len;
            WideBW_freq = ss.WideBW_freq;

            _Bin_Ratio_3dB = ss._Bin_Ratio_3dB;
            _Bin_Ratio_60dB = ss._Bin_Ratio_60dB;
           
            _Dec_max = ss._Dec_max;
            _Detector_len = ss._Detector_len;
            _Fcut_HBF = ss._Fcut_HBF;
            _GLPF_maxBW_ratio = ss._GLPF_maxBW_ratio;
            GUI_o._NFFT = ss.GUI_o._NFFT;
            _WideBW_freq = ss._WideBW_freq;
            _Dec_min_ADC12 = ss._Dec_min_ADC12;
            _Dec_min_ADC16 = ss._Dec_min_ADC16;
            _maxLen_SF = ss._maxLen_SF;
            _NSigma = ss._NSigma;
            _SweepTime_K1 = ss.SweepTime_K1;
            GUI_o._SweepTime = ss.GUI_o.SweepTime;
            GUI_o._SweepTimeAuto = ss.GUI_o.SweepTimeAuto;
            GUI_o._VBW_Auto = ss.GUI_o.VBW_Auto; 
            _min_len_WinFFT = ss._min_len_WinFFT;
        }

        /// <summary>
        /// Copies hardware property values into fields that carry DataSourceParameterName: first
        /// the GUI fields, then this object's own instance fields. A property matches
        /// when its ID ends with the attribute name, so any suffix match counts, and if several
        /// match, the last one in field order wins.
        /// </summary>
        public void SyncStates(object Datasource)
        {
            // Collects non-public instance fields, of the source's runtime type, whose declared
            // type implements IHardwareProperty; reflection on a derived type does not return
            // private fields declared in its base classes.
            List<FieldInfo> datasourcefields = Datasource.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType.GetInterfaces().Contains(typeof(IHardwareProperty))).ToList();
            // The second loop covers public and non-public instance fields of this class that
            // carry the attribute.
            List<FieldInfo> mystate_fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).ToList();

            // Walks every non-public instance field of GUI; those without the attribute are
            // skipped, and the rest are matched against each data-source property.
            foreach (var i in typeof(GUI).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).ToList())
            {
                string Paramname = ((DataSourceParameterName)i.GetCustomAttribute(typeof(DataSourceParameterName)))?.Name;
                if (Paramname != null)
                {
                    Log.Info($"Sync {Paramname}");
                    // The current boxed value's runtime type chooses the conversion: numeric
                    // fields take the property's NeutralValue through dynamic, enum and bool
                    // fields take Prop.Value.Value cast to that enum. For example, _RBW holds a
                    // double, so NeutralValue is cast to double.
                    dynamic ReceiverVal = i.GetValue(GUI_o);
                    foreach (var j in datasourcefields)
                    {
                        IHardwareProperty Prop = (IHardwareProperty)j.GetValue(Datasource);
                        // Properties that are null or have a null ID are skipped, as the
                        // comparison yields null rather than true.
                        if (Prop?.ID?.EndsWith(Paramname) == true)
                        {
                            Log.Info($"{Paramname} founded");

                            // A receiver type not covered below only logs a warning, leaving the
                            // field at its earlier value.
                            if (ReceiverVal is uint)
                                i.SetValue(GUI_o, (uint)((dynamic)Prop).NeutralValue);
                            else
                            if (ReceiverVal is int)
                                i.SetValue(GUI_o, (int)((dynamic)Prop).NeutralValue);
                            else
                            if (ReceiverVal is double)
                                i.SetValue(GUI_o, (double)((dynamic)Prop).NeutralValue);
                            else
                            if (ReceiverVal is AutoManual)
                                i.SetValue(GUI_o, (AutoManual)Prop.Value.Value);
                            else
                            if (ReceiverVal is Path_enum)
                                i.SetValue(GUI_o, (Path_enum)Prop.Value.Value);
                            else
                            if (ReceiverVal is OnOff)
                                i.SetValue(GUI_o, (OnOff)Prop.Value.Value);
                            else
                            if (ReceiverVal is WIN_Type)
                                i.SetValue(GUI_o, (WIN_Type)Prop.Value.Value);
                            else
                            if (ReceiverVal is NFFT)
                                i.SetValue(GUI_o, (NFFT)Prop.Value.Value);
                            else
                            if (ReceiverVal is SpanModeEnum)
                                    i.SetValue(GUI_o, (SpanModeEnum)Prop.Value.Value);
                                else
                            if (ReceiverVal is DetectorType)
                                    i.SetValue(GUI_o, (DetectorType)Prop.Value.Value);
                                else
                            if (ReceiverVal is bool)
                                i.SetValue(GUI_o, Prop.Value.Value);
                            else
                                Log.Warn($"{Paramname} type missed");

                        }
                    }
                }
            }

            // Covers the fields of this class itself; the nested objects GUI_o, ADC12_o, ADC16_o
            // and HW_Constants_o carry no attribute and are skipped, so only tagged fields such as
            // InverseInverse are matched.
            foreach (var i in mystate_fields)
            {
                string Paramname = ((DataSourceParameterName)i.GetCustomAttribute(typeof(DataSourceParameterName)))?.Name;
                if (Paramname != null)
                {
                    Log.Info($"Sync {Paramname}");
                    dynamic ReceiverVal = i.GetValue(this);
                    foreach (var j in datasourcefields)
                    {
                        IHardwareProperty Prop = (IHardwareProperty)j.GetValue(Datasource);
                        if (Prop?.ID?.EndsWith(Paramname) == true)
                        {
                            Log.Info($"{Paramname} founded");

                            if (ReceiverVal is uint)
                                i.SetValue(this, (uint)((dynamic)Prop).NeutralValue);
                            else
                            if (ReceiverVal is int)
                                i.SetValue(this, (int)((dynamic)Prop).NeutralValue);
                            else
                            if (ReceiverVal is double)
                                i.SetValue(this, (double)((dynamic)Prop).NeutralValue);
                            else
                            if (ReceiverVal is AutoManual)
                                i.SetValue(this, (AutoManual)Prop.Value.Value);
                            else
                            if (ReceiverVal is Path_enum)
                                i.SetValue(this, (Path_enum)Prop.Value.Value);
                            else
                            if (ReceiverVal is OnOff)
                                i.SetValue(this, (OnOff)Prop.Value.Value);
                            else
                            if (ReceiverVal is NFFT)
                                i.SetValue(this, (NFFT)Prop.Value.Value);
                            else
                            if (ReceiverVal is SpanModeEnum)
                                i.SetValue(GUI_o, (SpanModeEnum)Prop.Value.Value);
                            else
                            if (ReceiverVal is DetectorType)
                                i.SetValue(GUI_o, (DetectorType)Prop.Value.Value);
                            else
                            if (ReceiverVal is bool)
                                i.SetValue(this, Prop.Value.Value);
                            else
                            Log.Warn($"{Paramname} type missed");
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Recomputes RBW_60dB first; if the window lookup fails it throws before ChangesHandled is
        /// touched. With isevent the notification runs on a pool task and this method returns
        /// before the subscribers do; subscriber errors are logged, and the finally block sets
        /// ChangesHandled so waiters are released even then.
        /// </summary>
        public void UpdateInternalValues(bool isevent = false)
        {
            UpdateRBW_60dB();
            ChangesHandled.Reset();
            if (isevent)
                Task.Factory.StartNew(() => { try { OnSomeDataWasUpdated(); } catch (Exception ex) { Log.Error(ex, "Ошибка обработчика обновления состояния системы"); } finally { ChangesHandled.Set(); } });
            else
                ChangesHandled.Set();
        }
        /// <summary>
        /// Reads the WindowLevels attribute of the current FFT window and stores its 3 dB and 60 dB
        /// bin ratios; any failure is rethrown as a plain Exception, so the original cause is lost.
        /// </summary>
        private void UpdateRBW_60dB()
        {
            try
            {
                WindowLevels Met; 
                    Tools.GetAttribute<WIN_Type, WindowLevels>(GUI_o.FFT_WIN, out Met);

                Bin_Ratio_3dB = Met.Level3dB;
                Bin_Ratio_60dB = Met.Level60dB;
            }
            catch
            {
                throw new Exception("Ошибка определения параметров оконной функции!");
            }
            
            // Double division does not throw: a zero Bin_Ratio_3dB gives infinity or NaN, which
            // then flows into RBW_60dB.
            double Win_60_3_Ratio = Bin_Ratio_60dB / Bin_Ratio_3dB;
            double DSP_60_3_Ratio = GLPF_60_3_Ratio;
            // On path Zero the window's own ratio applies, otherwise GLPF_60_3_Ratio. Example: RBW
            // 10 with bin ratios 2 and 6 gives 10 * 3 = 30 on path Zero; with GLPF_60_3_Ratio 4
            // another path gives 40. Zero span always takes the GLPF branch through Selected_path.
            if (GUI_o.Selected_path== Path_enum.Zero)
                _RBW_60dB = GUI_o._RBW * Win_60_3_Ratio;
            else//GLPF
                _RBW_60dB = GUI_o._RBW * DSP_60_3_Ratio;
        }

        /*
         * Проверка попадает ли измеряемая частота в диапазон работы смесителей
         * 
         * freq - Измереямая частота
        */
        public bool CheckInversion(double freq)
        {
            // Bands are contiguous and inclusive: the first runs from -DC_RFmax to its Fin_stop,
            // and each later band from the previous Fin_stop + 1 to its own. Example: stops 100
            // and 200 with DC_RFmax 50 give bands -50..100 and 101..200, so 150 falls in the
            // second. A fractional value such as 100.5 fits neither band and throws.
            for (int i = 0; i < freqplanlist.Count; i++)
            {
                // The cast truncates DC_RFmax toward zero before negating it.
                Int64 FreqStart = -(Int64)HW_Constants_o.DC_RFmax;
                if (i > 0)
                {
                    FreqStart = freqplanlist[i - 1].Fin_stop + 1;
                }
                if (freq >= FreqStart && freq <= freqplanlist[i].Fin_stop)
                {
                    // Only a sign of exactly -1 counts as inverted; 0, 1 or any other value
                    // returns true.
                    return freqplanlist[i].Flo1_sign != -1;
                }
            }
            // Reached for an empty plan, for frequencies outside every band, and for those in the
            // gaps between integer band edges.
            throw new Exception("нужная частота не нашлась в частотном плане");
        }

        //Internal vars 
        [JsonIgnore]
        public double FFT_FS => (GUI_o.NFFT * GUI_o._RBW) / _Bin_Ratio_3dB;

        /// <summary>
        /// Written by UpdateRBW_60dB; a value set here lasts only until the next
        /// UpdateInternalValues.
        /// </summary>
        internal double _RBW_60dB;
        public double RBW_60dB
        { // [kHz]
            get => _RBW_60dB;
            set => _RBW_60dB = value;
        }

        internal double _ZoomInterpCheck;
        /// <summary>
        /// Divides Detector_len by the number of 3 dB bins across the span, SPAN / (RBW /
        /// Bin_Ratio_3dB), with a floor of 1. Example: Detector_len 1000 over 500 bins gives 2;
        /// over 2000 bins it gives 0.5, so 1 is returned. A zero span makes the quotient infinite,
        /// or NaN when Detector_len is 0, and NaN also returns 1.
        /// </summary>
        public double ZoomInterpCheck
        { // [] 
            get
            {
                double
                _val = Detector_len / (GUI_o.SPAN / (GUI_o.RBW / Bin_Ratio_3dB));
                return _val > 1 ? _val : 1;
            }
        }

        DeviceType _deviceType;
        /// <summary>
        /// Setting the device type overwrites HW_Constants_o.RFmax, with unknown types taking the
        /// Std value. SyncStates(string) also copies RFmax, so whichever of the two runs last
        /// decides the value.
        /// </summary>
        public DeviceType deviceType
        {
            get { return _deviceType; }
            set 
            {
                _deviceType = value;
                switch (deviceType)
                {
                    case DeviceType.Std:
                        HW_Constants_o.RFmax = 40.10E9;
                        break;
                    case DeviceType.Wide:
                        HW_Constants_o.RFmax = 26.60E9;
                        break;
                    default:
                        HW_Constants_o.RFmax = 40.10E9;
                        break;
                }
            }
        }
        #region CONSTANTS
        /// <summary>
        /// Overwritten from the window attribute on every UpdateRBW_60dB, so a value loaded from
        /// JSON lasts only until then; FFT_FS and ZoomInterpCheck divide by it.
        /// </summary>
        internal double _Bin_Ratio_3dB;
        public double Bin_Ratio_3dB
        {
            get => _Bin_Ratio_3dB;
            set => _Bin_Ratio_3dB = value;
        }

        internal double _Bin_Ratio_60dB;
        public double Bin_Ratio_60dB
        { 
            get => _Bin_Ratio_60dB;
            set => _Bin_Ratio_60dB = value;
        }

        /// <summary>
        /// Used as the 60/3 dB ratio on every path except Path_enum.Zero in UpdateRBW_60dB.
        /// </summary>
        internal double _GLPF_60_3_Ratio;
        public double GLPF_60_3_Ratio
        {
            get => _GLPF_60_3_Ratio;
            set => _GLPF_60_3_Ratio = value;
        }
        /// <summary>
        /// This field, min_len_WinFFT and NSigma are set from JSON by SyncStates(string) and are
        /// not read anywhere else in this class.
        /// </summary>
        internal double _maxLen_SF;
        public double maxLen_SF
        {
            get => _maxLen_SF;
            set => _maxLen_SF = value;
        }

        internal double _min_len_WinFFT;
        public double min_len_WinFFT
        { 
            get => _min_len_WinFFT;
            set => _min_len_WinFFT = value;
        }
        internal double _NSigma;
        public double NSigma
        { 
            get => _NSigma;
            set => _NSigma = value;
        }

        #endregion
        #region CORRELATIONS
        internal double _Dec_min_ADC12;
        public double Dec_min_ADC12 // min ADC12 decimation
        { 
            get => _Dec_min_ADC12;
            set => _Dec_min_ADC12 = value;
        }

        internal double _Dec_min_ADC16;
        public double Dec_min_ADC16 // min ADC16 decimation
        { 
            get => _Dec_min_ADC16;
            set => _Dec_min_ADC16 = value;
        }
        #endregion

        #region AUTO CORRECT
        internal double _Fcut_HBF;
        public double Fcut_HBF
        {
            get => _Fcut_HBF;
            set => _Fcut_HBF = value;
        }

        internal UInt32 _Dec_max;
        public UInt32 Dec_max
        { //
            get => _Dec_max;
            set => _Dec_max = value;
        }

        internal UInt32 _SweepTime_K1;
        public UInt32 SweepTime_K1
        { // [sec]
            get => _SweepTime_K1;
            set => _SweepTime_K1 = value;
        }

        internal double _GLPF_maxBW_ratio;
        public double GLPF_maxBW_ratio
        { //[Hz]
            get => _GLPF_maxBW_ratio;
            set => _GLPF_maxBW_ratio = value;
        }
        #endregion
        #region ManualCalc
        /// <summary>
        /// Starts at its initializer value and is not copied by SyncStates(string), so it changes
        /// only through the setter.
        /// </summary>
        internal double _max_N_AP = 4000;
        public double max_N_AP
        {
            get => _max_N_AP ;
            set => _max_N_AP = value;
        }


        /// <summary>
        /// Numerator of ZoomInterpCheck; copied from JSON through both the property and the backing
        /// field.
        /// </summary>
        internal UInt32 _Detector_len;
        public UInt32 Detector_len 
        {
            get => _Detector_len;
            set => _Detector_len = value;
        }


        internal double _WideBW_freq;
        public double WideBW_freq
        {//THz
            get => _WideBW_freq;
            set => _WideBW_freq = value;
        }
        #endregion

        /// <summary>
        /// Plain value holder; SyncStates(string) copies FS, BW and FreqOffset one by one, and
        /// deviceType does not touch it.
        /// </summary>
        public class ADC12
        {
            internal double _FS;
            public double FS
            { // kHz
                get => _FS;
                set => _FS = value;
            }

            internal double _BW;
            public double BW
            { // kHz
                get => _BW;
                set => _BW = value;
            }

            internal double _FreqOffset;
            public double FreqOffset
            { // kHz
                get => _FreqOffset;
                set => _FreqOffset = value;
            }
        }

        /// <summary>
        /// Plain value holder whose three values SyncStates(string) copies one by one.
        /// </summary>
        public class ADC16
        {
            internal double _FS;
            public double FS
            { // kHz
                get => _FS;
                set => _FS = value;
            }

            internal double _BW;
            public double BW
            { // kHz
                get => _BW;
                set => _BW = value;
            }

            internal double _Freq_IF;
            public double Freq_IF
            { // kHz
                get => _Freq_IF;
                set => _Freq_IF = value;
            }
        }
        
        /// <summary>
        /// DC_RFmax, negated, is the lower edge of the first band in CheckInversion; RFmax is also
        /// rewritten whenever deviceType is set.
        /// </summary>
        public class HW_Constants
        {
            internal double _DC_RFmax;
            public double DC_RFmax
            { // max RF for direct conversion mode frequency LO1 = 0
                get => _DC_RFmax;
                set => _DC_RFmax = value;
            }

            internal double _IF3_RFmin;
            public double IF3_RFmin
            { // min RF for signal IF3
                get => _IF3_RFmin;
                set => _IF3_RFmin = value;
            }

            internal double _IF2_RFmin;
            public double IF2_RFmin
            { // min RF for signal IF2
                get => _IF2_RFmin;
                set => _IF2_RFmin = value;
            }

            internal double _RFmax;
            public double RFmax
            { // max RF for signal IF2
                get => _RFmax;
                set => _RFmax = value;
            }

            internal double _HiGain_RefLevel;
            public double HiGain_RefLevel
            {
                get => _HiGain_RefLevel;
                set => _HiGain_RefLevel = value;
            }
        }

    }
}
