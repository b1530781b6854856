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
        public enum SpanType
        {
            First,
            Last,
            Single,
            Another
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
        public enum AnalogPointType
        {
            First,
            Last,
            Single,
            Another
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

        public enum DigitalPointType
        {
            First,
            Last,
            Single,
            Another
        };

        public DigitalPointType type;

    }
}
