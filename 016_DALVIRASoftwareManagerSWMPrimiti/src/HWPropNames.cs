/*
 * Holds string keys for hardware configuration properties, each a dot-prefixed suffix. The first
 * group covers general sweep settings; the last three are debug settings.
 */
namespace DALVIRA.SoftwareManager.SWMPrimitives
{
	public static class HWPropNames {
		// параметры конфигурации общие
		public const string CF_Name = ".CenterFrequency";
		public const string SPAN_Name = ".Span";
		public const string LowerBound_Name = ".SpanStart";
		public const string UpperBound_Name = ".SpanStop";
		public const string RBW_Name = ".RBW";
		public const string VBW_Name = ".VBW";
		/// <summary>
		/// Mode and value are separate keys. The ratio and its mode switch are set independently,
		/// as are the SPAN/RBW ratio with its mode and RBW with its mode.
		/// </summary>
		public const string VBW_RBW_Rate_Auto = ".RBWVBWRatioMode";
		public const string VBW_RBW_Rate_Name = ".RBWVBWRatio";
		public const string VBW_Auto_Name = ".VBWMode";
		public const string SPAN_RBW_Rate_Auto = ".SpanRBWRatioMode";
		public const string SPAN_RBW_Rate_Name = ".SpanRBWRatio";
		public const string RBW_Auto_Name = ".RBWMode";
		public const string RefLevel_Name = ".RefLevel";
		public const string RBW_Level_Name = ".RBWLevel";
		public const string SweepTime_Name = ".SweepTime";
		public const string SpanMode_Name = ".SpanMode";
		public const string ZeroSpan_Name = ".ZeroSpan";
		public const string FullSpan_Name = ".FullSpan";
		public const string PixelDetector_Name = ".PixelDetector";
		public const string SweepTime_Auto_Name = ".AutoSweepTime";
        public const string DSPPathName = ".DSPPath";
		public const string FFTSweepAutoName = ".AutoDSPPath";

		// параметры конфигурации отладочные
		public const string DebugNFFTName = ".NFFTDebug";
        public const string DebugWinTypeName = ".WinType";
		public const string DebugADC16ModeName = ".ADC16Mode";
	}
}
