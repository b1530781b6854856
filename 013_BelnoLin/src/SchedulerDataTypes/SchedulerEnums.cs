using DALVIRA.SoftwareManager.Abstractions;
using BelnoLin.BitFieldConstructor;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace BelnoLin.SchedulerDataTypes
{
  public enum ADC_enum { ADC12, ADC16 }
  /// <summary>
  /// FailSpan is one member of this set, alongside the DC and ADC paths. The other names are the
  /// same paths as PathProcessor (NULL: no path fits) and BlocksConfigurator (FFT_...) call them.
  /// </summary>
  public enum SPAN_setup_enum
  {
    DC, DC_ADC12, DC_ADC16, ADC12, ADC16, FailSpan,
    NULL = FailSpan, FFT_DC = DC, FFT_ADC12__no_mix_DC = ADC12, FFT_ADC16__no_mix_DC = ADC16,
    FFT_ADC12__with_mix_DC = DC_ADC12, FFT_ADC16__with_mix_DC = DC_ADC16
  }
  /// <summary>
  /// FFT: each analog point is split into FFT digital points (the size predictor's ByAtt, the
  /// analog configurator's time sweep); TimePath: the swept path (Sweep, frequency); ZeroSpan:
  /// one point (Zero, dot2dot, OneSweep).
  /// </summary>
  public enum SweepTypeEnum
  {
    FFT, TimePath, ZeroSpan,
    ByAtt = FFT, time = FFT, Sweep = TimePath, frequency = TimePath, Zero = ZeroSpan, dot2dot = ZeroSpan, OneSweep = ZeroSpan
  }
  public enum SigModes
  {
    [Description("Prbs7")] Prbs7,
    [Description("Ramp")] Ramp,
    [Description("AWGN")] AWGN,
    [Description("SingleTone")] SingleTone,
    [Description("Impulse")] Impulse
  }
  /// <summary>
  /// Each window carries two WindowLevels numbers, which are read through the attribute.
  /// </summary>
  public enum WIN_Type
  {
    [Description("Rectangle")]
    [WindowLevels(0.8845, 1.998)] Rectangle,
    [Description("Gauss")]
    [WindowLevels(3.0, 13.393443900000001)] Gauss,
    Gaussian = Gauss,
    [Description("Hann")]
    [WindowLevels(1.4382, 3.99)] Hann,
    [Description("Hamming")]
    [WindowLevels(1.3008, 3.972)] Hamming,
    [Description("Welch")]
    [WindowLevels(1.1535, 2.858)] Welch,
    [Description("Bartlett")]
    [WindowLevels(1.2736, 3.878)] Bartlett,
    /// <summary>
    /// The display text is "Flattop" while the member name is HFT169D, so lookups by description
    /// and by name give different strings.
    /// </summary>
    [Description("Flattop")]
    [WindowLevels(4.7588, 12.59)] HFT169D
  }
  public enum ModulationEnum
  {
    [Description("Analog Modulation")] AM,
    [Description("Frequency Modulation")] FM
  }
  /// <summary>
  /// Each ValidityProportion is a ratio. For example, ADC16 is 4/5 = 0.8 and ADC12 is 24/25 = 0.96.
  /// </summary>
  public enum ValidCases
  {
    [Description("Full")]
    [ValidityProportion(1, 1)] Full,
    [Description("ADC16")]
    [ValidityProportion(4, 5)] ADC16,
    [Description("ADC12")]
    [ValidityProportion(24, 25)] ADC12,
    [Description("Half")]
    [ValidityProportion(1, 2)] Half
  }
  /// <summary>
  /// The DC path is the straight one, which bypasses the filter corrector (Straight, Bypass1).
  /// </summary>
  public enum SpanPath { DC, ADC16, ADC12, Straight = DC, Bypass1 = DC }
}
