using DALVIRA.SoftwareManager.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace BelnoLin.SchedulerDataTypes
{
    /// <summary>
    /// One frequency span of a sweep, with its bin bandwidth and the analog points it is split
    /// into.
    /// </summary>
    public class Span
    {

        public uint Dec_sat;

        /// <summary>
        /// Enum values serialize to JSON as their names, not numbers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        /// <summary>
        /// A span's place in the sweep, under the names PathProcessor (OnlyStart, OnlyStop,
        /// StartAndStop), SpanConfigurator (Start, Trace) and DigitalConfigurator use: segmenting
        /// and the pixel detector run in First and Single spans (IQ, NORMAL_SPAN) only, as
        /// PredictConfigSize counts them.
        /// </summary>
        public enum SpanType
        {
            First,
            Last,
            Single,
            Another,
            OnlyStart = First, Start = First, IQ = First,
            OnlyStop = Last, ZERO_SPAN = Last,
            StartAndStop = Single, Trace = Single, NORMAL_SPAN = Single,
            DEMOD = Another
        };

        public SpanType span_type { get; set; }

        public SpanPath span_path { get; set; }

        public double spanStartFreq { get; set; }

        public double spanStoptFreq { get; set; }

        public double BinBW { get; set; }

        public List<AnalogPoint> analogPoints { get; set; }

        public SpanPurposeEnum spanPurpose { get; set; }

        /// <summary>
        /// A new span starts as First with purpose zero and an empty point list, so the list is
        /// never null.
        /// </summary>
        public Span()
        {
            this.span_type = SpanType.First;
            this.spanPurpose = 0;
            this.analogPoints = new List<AnalogPoint>();
        }

    }

    /// <summary>
    /// One analog tuning point inside a span, with the digital points derived from it.
    /// </summary>
    public class AnalogPoint
    {

        [JsonConverter(typeof(StringEnumConverter))]
        /// <summary>
        /// An analog point's place in its span, under PathProcessor's (Start, Middle, Stop),
        /// BlocksConfigurator's (Full, Interp, NotInterp) and DigitalConfigurator's names: First
        /// and Single points take the full digital chain (ANALOG_FORMULA, ANALOG_SEGMENT), the
        /// others the short one (DIRECT_LINE, ANALOG_DEMOD), as PredictConfigSize counts them.
        /// </summary>
        public enum AnalogPointType
        {
            First,
            Last,
            Single,
            Another,
            Start = First, Full = First, ANALOG_FORMULA = First,
            Stop = Last, ANALOG_DEMOD = Last,
            NotInterp = Single, ANALOG_SEGMENT = Single,
            Middle = Another, Interp = Another, DIRECT_LINE = Another
        };

        public AnalogPointType point_type { get; set; }

        public double analogPointFrequency { get; set; }

        public double analogPointBW { get; set; }

        public ulong digitalPointsCount { get; set; }

        public ulong binsPointsCount { get; set; }
        public double digitalPointsStep { get; set; }

        public double digitalPointsStart { get; set; }

        public bool isInverted { get; set; }

        public SpanPath subspan { get; set; }

        /// <summary>
        /// Reconfiguration flags, coefficients and bin bandwidth are left out of JSON output.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, bool> reconf { get; set; }

        [JsonIgnore]
        public ulong a_coeff { get; set; }

        [JsonIgnore]
        public ulong b_coeff { get; set; }

        [JsonIgnore]
        public ulong flb_coeff { get; set; }

        [JsonIgnore]
        public ulong flc_coeff { get; set; }

        [JsonIgnore]
        public double binBW { get; set; }

        /// <summary>
        /// Starts with no digital points, an empty flag dictionary and type First.
        /// </summary>
        public AnalogPoint()
        {
            digitalPointsCount = 0;
            reconf = new Dictionary<string, bool>();
            point_type = AnalogPointType.First;
        }

    }

    public class DigitalPoint
    {

        /// <summary>
        /// A digital point's place in its analog point, under AnalogConfigurator's (CurrentFirst,
        /// CurrentMiddle, LastFirst, EmptyFirst) and DigitalConfigurator's names: the first point
        /// runs the whole chain, the middle ones repeat as one DUMMY group, the last reruns the
        /// FFT; a lone point runs the whole chain and waits for the segment output.
        /// FreqCounterPoint is the frequency counter's point.
        /// </summary>
        public enum DigitalPointType
        {
            First,
            Last,
            Single,
            Another,
            FreqCounterPoint,
            CurrentFirst = First, FORMULA_ONLY = First,
            LastFirst = Last, FFT_ONLY = Last,
            EmptyFirst = Single, SEGMENT_FORMULA = Single,
            CurrentMiddle = Another, DUMMY = Another
        };

        public DigitalPointType type;

    }
}
