namespace DALVIRA.SoftwareManager.Abstractions
{
    //используется для card_mode, bypass_model, dsp_path, uc_source_adc, etc
    public enum ADC16ChannelModeEnum
    {
        /// <summary>
        /// Explicit values from 0 to 3 keep the numeric code fixed if members are reordered.
        /// </summary>
        [Description("Ch1")]
        Ch1 = 0,
        [Description("Ch2")]
        Ch2 = 1,
        [Description("Sum")]
        Sum = 2,
        [Description("Dif")]
        Diff = 3
    }
    public enum AutoManual//используется для автоматического/ручного определения параметра
    {
        /// <summary>
        /// The third argument is GUIOrder, so Auto shows first in menus and Manual second; SCPI OFF
        /// maps to Manual and ON maps to Auto.
        /// </summary>
        [Description("Manual", "OFF", 1)]
        Manual,
        [Description("Auto", "ON", 0)]
        Auto,
        Man = Manual
    }// Auto/manual mode

    //SPAN_AVERAGE_TYPE, Averaging type
    public enum AverageTypeEnum
    {
        /// <summary>
        /// Short SCPI forms are uppercase letters only: SCAL, LOG, RMS.
        /// </summary>
        [Description("Voltage", "SCALar")]
        Voltage,
        [Description("LogPower", "LOG")]
        LogPower,
        [Description("RMS", "RMS")]
        RMS
    }//AverageTypeEnum

    public enum AxisStyle
    {
        [Description("Linear")]
        Linear,
        [Description("Log")]
        Log
    }//AxisStyle

    //Path_list, bypass_model, Digital Signal Processing Mode
    public enum DigitalSignalProcessingMode
    {
        [Description("FFTPath")]
        FFTPath,
        [Description("TimePath")]
        TimePath,
        [Description("ZeroSpan")]
        ZeroSpan,
        [Description("Bypass30MHz")]
        Bypass30MHz
    }//DigitalSignalProcessingMode

    public enum DigitalSignalProcessingSource
    {
        [Description("ADC12")]
        ADC12,
        [Description("Internal generator")]
        InternalGenerator,
        [Description("ADC16")]
        ADC16
    }//DigitalSignalProcessingSource

    //SPAN_DETECTOR_TYPE, Detector type
    public enum DetectorType
    {
        /// <summary>
        /// Values start at 1, so default(DetectorType), which is 0, is not a defined member.
        /// </summary>
        [Description("Sample", SCPIpseudonym = "SAMP")]
        Sample = 1,
        [Description("Peak", SCPIpseudonym = "POS")]
        MaximumPeak = 2,
        [Description("Negative Peak", SCPIpseudonym = "NEG")]
        MinimumPeak = 3,
        /// <summary>
        /// Three members share the alias "AVER", so SCPI lookup by alias always returns Power
        /// Averaging; the other two are reachable only by their descriptions.
        /// </summary>
        [Description("Power Averaging", SCPIpseudonym = "AVER")]
        PowerAveraging = 4,
        [Description("Voltage Averaging", SCPIpseudonym = "AVER")]
        VoltageAveraging = 5,
        [Description("Log Power Averaging", SCPIpseudonym = "AVER")]
        LogPowerAveraging = 6,
        /// <summary>
        /// Short alias NORM is the same as the full alias, since the alias is all uppercase.
        /// </summary>
        [Description("Normal", SCPIpseudonym = "NORM")]
        Normal = 7,
        [Description("Quasi Peak", SCPIpseudonym = "QPE")]
        QuasiPeak = 8,
        VideoBW = QuasiPeak,
        FreqCounter = 9
    }//DetectorType

    public enum DeviceType
    {
        VerB,
        VerB2,
        VerBM,
        Std = VerB, Wide = VerBM
    }

    public enum EmiBands
    {
        [Description("Band A")]
        BandA,
        [Description("Band B")]
        BandB,
        [Description("Band C/D")]
        BandCD
    }
    public enum ExtRefInType//SPAN_EXT_REF_IN
    {
        /// <summary>
        /// Short forms are INT, EXT and SENS.
        /// </summary>
        [Description("Internal", "INTernal")]
        ExtRefInINT,
        [Description("External", "EXTernal")]
        ExtRefInEXT,
        [Description("Sense", "SENSe")]
        ExtRefInSENSE,
    }
    public enum ExtRefOutFreqType
    {
        [Description("10MHz")]
        ExtRefOut10MHz,
        [Description("100MHz")]
        ExtRefOut100MHz
    }//ExtRefOutFreqType

    public enum IOAREFerenceTypeEnum
    {
        /// <summary>
        /// Short forms are REF50 and REFN; digits are kept in the short form.
        /// </summary>
        [Description("50 MHz", "REF50")]
        ARef50,
        [Description("Ref Noise", "REFNoise")]
        ARefNoise
    }//IOAREFerenceTypeEnum
    public enum IOAlignTypeEnum
    {
        [Description("Off")]
        AlignOff,
        [Description("Partial")]
        AlignPartial,
        [Description("Light")]
        AlignLight,
        [Description("Normal")]
        AlignNormal
    }//IOAlignTypeEnum
    public enum IOInputTypeEnum
    {
        /// <summary>
        /// Short forms are INP, INPS, INPT and EXTM; distinct from each other, so lookup is
        /// unambiguous.
        /// </summary>
        [Description("RF Input", "INPut")]
        RFInput,
        [Description("RF Input2", "INPSecond")]
        RFInput2,
        [Description("RF Input3", "INPThird")]
        RFInput3,
        [Description("Ext Mixer", "EXTMixer")]
        ExtMixer
    }//IOInputTypeEnum
    public enum IOInputZCorrectionEnum
    {
        [Description("50Ω")]
        InputZCorrection50,
        [Description("75Ω")]
        InputZCorrection75
    }//IOInputZCorrectionEnum
    public enum IOOscDP1SelectedEnum
    {
        [Description("Calibrated", "CALibrated")]
        Calibrated,
        [Description("User", "USEr")]
        User
    }//IOOscDP1SelectedEnum
    public enum IORFCouplingEnum
    {
        [Description("AC", "AC")]
        AC,
        [Description("DC", "DC")]
        DC
    }//IORFCouplingEnum
    public enum IOSelectCorrectionEnum
    {
        [Description("Correction 1")]
        Correction1,
        [Description("Correction 2")]
        Correction2,
        [Description("Correction 3")]
        Correction3,
        [Description("Correction 4")]
        Correction4,
        [Description("Correction 5")]
        Correction5,
        [Description("Correction 6")]
        Correction6,
        [Description("Correction 7")]
        Correction7,
        [Description("Correction 8")]
        Correction8
    }
    public enum MSNFEEnum
    {
        [Description("Off")]
        MSNFEOff,
        [Description("Adaptive")]
        MSNFEAdaptive,
        [Description("Full")]
        MSNFEFull
    }//MSNFEEnum
    public enum MSTGSourceEnum
    {
        [Description("Off")]
        MSTGSourceOff,
        [Description("Tracking")]
        MSTGSourceTracking,
        [Description("Independed")]
        MSTGSourceIndepended
    }//MSTGSourceEnum

    public enum MarkerMode
    {
        /// <summary>
        /// Normal is exposed over SCPI as POSition, which gives the short form POS.
        /// </summary>
        [Description("Off", "OFF")]
        Off,
        [Description("Normal", "POSition")]
        Normal,
        [Description("Delta", "DELTa")]
        Delta,
        [Description("Fixed", "FIXed")]
        Fixed
    }

    public enum MessageType
    {
        Window,
        ODD,
        Both,
        // The names PhaseManager uses: a message goes to the footer only, an async one to the window only.
        message = ODD, async = Window
    }

    public enum NFFT
    {
        /// <summary>
        /// The integer value is the FFT size itself, so casting to int gives the point count, e.g.
        /// NFFT4096 casts to 4096.
        /// </summary>
        [Description("256", "256")]
        NFFT256 = 256,
        [Description("512", "512")]
        NFFT512 = 512,
        [Description("1024", "1024")]
        NFFT1024 = 1024,
        [Description("2048", "2048")]
        NFFT2048 = 2048,
        [Description("4096", "4096")]
        NFFT4096 = 4096,
        [Description("8192", "8192")]
        NFFT8192 = 8192,
        [Description("16384", "16384")]
        NFFT16384 = 16384
    }//NFFT
    public enum OnOff
    {
        /// <summary>
        /// The third argument is GUIOrder: On displays before Off.
        /// </summary>
        [Description("Off", "OFF", 1)]
        Off,
        [Description("On", "ON", 0)]
        On
    }

    public enum Path_enum
    {
        [Description("FFT")]
        FFT,
        /// <summary>
        /// The member TimePath is shown to the user as "Sweep".
        /// </summary>
        [Description("Sweep")]
        TimePath,
        /// <summary>
        /// The path a zero span takes (SystemState.Selected_path), also called Zero.
        /// </summary>
        One,
        Zero = One, Sweep = TimePath, Sweep_sel = TimePath, FFT_sel = FFT
    }//Digital Signal Processing Path
    public enum PreampGainBandEnum
    {
        /// <summary>
        /// Short forms are LOW and FULL, the same as the full aliases.
        /// </summary>
        [Description("Low Band [4 GHz]", "LOW")]
        PreampGainBandLow,
        [Description("Full Range [40 GHz]", "FULL")]
        PreampGainBandFull
    }//PreampGainBandEnum

    public enum PreselTypeEnum
    {
        /// <summary>
        /// Short forms are STD, LNP and PBP.
        /// </summary>
        [Description("Standard path", "STD")]
        StandardPath,
        [Description("Low-noise path", "LNPass")]
        LowNoisePath,
        [Description("Presel ByPass (4G)", "PBPass")]
        PreselBypass
    }
    /// <summary>
    /// Numbers are wire IDs shared with the UI side, not ordered by value, so every member must
    /// keep its number.
    /// </summary>
    public enum PropertyId
    {
        //QWidget properties
        Caption = 3,// String - "caption"
        Enable = 57,// Boolean - "enable"
        Accessibility = 58,// Long - "accessibility"
        Visible = 24,// Boolean - "visible" //QWidget::isVisible()-диаграмма
        Visibility = 25,// QString - "visibility"
        FullScreen = 104,// Boolean - "fullScreen"
        Clicked = 105,// Void - "clicked"
        //QAbstractGird properties (Для STETableWidget
        Captions = 5,
        TopSpacer = 107,
        BottomSpacer = 108,
        LeftSpacer = 109,
        RightSpacer = 110,
        //Beauty
        ToolTip = 26,

        //QAbstractButton
        Checked = 4,// Boolean - "checked" 0 - false, 1 - true

        //QAbstractItemView
        Selected = 113,// Boolean -"selected" 
        //QListWidget commands use variable "Current_Item_Value" and "Values" similarly with STETableWidget
        //QAbstractTableView
        ColumnCount = 1,// Number - "colCount - Устанавливает количество колонок (колонки задаются от 1 до N)
        /// <summary>
        /// Counts are 1-based, while SelectedRow and SelectedColumn are 0-based.
        /// </summary>
        RowCount = 2,// Number - "rowCount" - устанавливает количество строк (строки задаются от 1 до N)
        RowCaptions = 116,// Array of strings - "rowCaptions"
        //для SelectedColumn и SelectedRow 0<=Value<=n
        SelectedColumn = 22,// Number - "selectedColumn" - колонка, которая выбрана, в таблице (значение задается от 0 до N-1).
        SelectedRow = 21,// Number - "selectedRow" - строка, которая выбрана, в таблице (значение задается от 0 до N-1).
        /// <summary>
        /// One ID is reused by list widgets and scroll bars.
        /// </summary>
        CurrentItem =20,//borrowed for listwidget and scrollbar
        //QTableViewSTE
        Values = 23,
        DataValues = 19,

        Text = 28,
        ExecuteJSFunction = 60,

        //Scrollbar - NexTableView
        LeftButton = 124,
        RightButton = 125,

        Shown = 65,
        Width = 126,
        Height = 127,

        //STE tables
        TabPosition = 27,//IViewableControl::Position
        SizePolicy = 129,
        Focused = 130,
        FocusedChild = 131,

        MinX = 10,// Number - "minimum"
        MaxX = 11,// Number - "maximum"
        MinY = 12,// Number - "minimum"
        MaxY = 13,// Number - "maximum"
        XAxisType = 31,
        YAxisType = 32,
        XTicksLabel = 35,// String
        YTicksLabel = 36,// String

        //Trace/Line and Markers
        TracesCount = 43,
        MarkersCount = 37,
        LinesCount = 46,


        XValues = 14,// Double Array are X values - "x-Values"
        YValues = 15,// Double Array are Y values - "y-Values"
        TraceIds = 44,// Bytes array
        TraceColors = 45,// STE_COLOR_ARRAY: 10-"Blue", 11-"Green", 14-"Yellow", 17-"Orange"
        MarkerIds = 38,//String Array
        MarkerColor = 42,
        MarkerXValues = 40,// Double
        MarkerYValues = 41,// Double
        MarkerTypes = 39,//STE_MARKER_TYPE_LIST
        LineIds = 47,// Bytes array
        LineColors = 52,// STE_COLOR_ARRAY
        LineOrientations = 48,//STE_LINE_ORIENTATION
        LineTypes = 49,//STE_LINE_TYPE_ARRAY: 0="Default" 1="Dash...."
        LineValues = 50,// Double Array
        LineLabels = 51,// String array

        //Horizontal lines/bands
        BandColors = 53,// STE_COLOR_ARRAY
        BandLabels = 54,// String
        BandXValues = 55,// Double Array
        BandPercents = 56,// Double Array

        //STE_GRAPH QCustomPlot
        STEGraphXTicksIsCustom = 61,
        STEGraphYTicksIsCustom = 62,
        STEGraphXTicksCustomLabels = 63,// Double Array
        STEGraphYTicksCustomLabels = 64,
        STETextEditWidth = 8,
        STETextEditHeigth = 9,
        ChildPosition = 128,
        Actual = 59,
        BoxListLength = 18,
        LineEditLength = 16,
        BtnImg = 100,
        LabelImg = 101,
    }//STE property
    #region////////////////////КЛАВИАТУРА QT 6.126
    /// <summary>
    /// Основной QT6 набор клавиш. Набор целочисленных переменных для быстрого доступа а также конвертера Qt в C#.
    /// Подробное описание каждой константы - https://doc.qt.io/qt-6/qt.html#Key-enum
    /// </summary>
    public static class QTEnums
    {
        public enum QtKey
        {
            /// <summary>
            /// Sentinel value for no key; it lies outside the range of the defined keys.
            /// </summary>
            NoKey = 0x00efefef,
            Key_0 = 0x30,
            Key_1 = 0x31,
            Key_2 = 0x32,
            Key_3 = 0x33,
            Key_4 = 0x34,
            Key_5 = 0x35,
            Key_6 = 0x36,
            Key_7 = 0x37,
            Key_8 = 0x38,
            Key_9 = 0x39,
            Key_Colon = 0x3a,
            Key_Semicolon = 0x3b,
            Key_Less = 0x3c,
            Key_Equal = 0x3d,
            Key_Greater = 0x3e,
            Key_Question = 0x3f,
            Key_At = 0x40,
            Key_A = 0x41,
            Key_B = 0x42,
            Key_C = 0x43,
            Key_D = 0x44,
            Key_E = 0x45,
            Key_F = 0x46,
            Key_G = 0x47,
            Key_H = 0x48,
            Key_I = 0x49,
            Key_J = 0x4a,
            Key_K = 0x4b,
            Key_L = 0x4c,
            Key_M = 0x4d,
            Key_N = 0x4e,
            Key_O = 0x4f,
            Key_P = 0x50,
            Key_Q = 0x51,
            Key_R = 0x52,
            Key_S = 0x53,
            Key_T = 0x54,
            Key_U = 0x55,
            Key_V = 0x56,
            Key_W = 0x57,
            Key_X = 0x58,
            Key_Y = 0x59,
            Key_Z = 0x5a,
            Key_F1 = 0x01000030,
            Key_F2 = 0x01000031,
            Key_F3 = 0x01000032,
            Key_F4 = 0x01000033,
            Key_F5 = 0x01000034,
            Key_F6 = 0x01000035,
            Key_F7 = 0x01000036,
            Key_F8 = 0x01000037,
            Key_F9 = 0x01000038,
            Key_F10 = 0x01000039,
            Key_F11 = 0x0100003a,
            Key_F12 = 0x0100003b,
            /// <summary>
            /// F13 and above continue the extended Qt key range that F1 to F12 also use.
            /// </summary>
            Key_F13 = 0x0100003c,
            Key_F14 = 0x0100003d,
            Key_F15 = 0x0100003e,
            Key_F16 = 0x0100003f,
            Key_F17 = 0x01000040,
            Key_F18 = 0x01000041,
            Key_F19 = 0x01000042,
            Key_F20 = 0x01000043,
            Key_F21 = 0x01000044,
            Key_F22 = 0x01000045,
            Key_F23 = 0x01000046,
            Key_F24 = 0x01000047,
            Key_F25 = 0x01000048,
            Key_F26 = 0x01000049,
            Key_F27 = 0x0100004a,
            Key_F28 = 0x0100004b,
            Key_F29 = 0x0100004c,
            Key_F30 = 0x0100004d,
            Key_F31 = 0x0100004e,
            Key_F32 = 0x0100004f,
            Key_F33 = 0x01000050,
            Key_F34 = 0x01000051,
            Key_F35 = 0x01000052
        }
    }
    #endregion
    public enum SignalSourceEnum
    {
        [Description("ADC", "ADC")]
        ADC,
        [Description("TSTSig", "TSTSig")]
        TSTSig
    }

    public enum SpanModeEnum
    {
        [Description("Swept Span", "SWSPan")]
        SweptSpan,
        [Description("Zero Span", "ZSPan")]
        ZeroSpan,
        Zero = ZeroSpan, SingleFrequency = ZeroSpan
    }
    public enum SpanPurposeEnum
    {
        RegularSweep,
        FrequencyCounter,
        Standart = RegularSweep, Sweep = RegularSweep, FreqCounter = FrequencyCounter, FreqCounterPoints = FrequencyCounter
    }

    public enum SweepModeEnum
    {
        /// <summary>
        /// Single maps to SCPI continuous OFF, and Sweep maps to continuous ON.
        /// </summary>
        [Description("Single", "OFF")]
        Single,
        [Description("Continuous", "ON")]
        Sweep,
    }
    public enum TraceTypeEnum//SPAN_TRACE_TYPE, SPAN_TRACE_x_TYPE
    {
        [Description("Blank", "BLANk")]
        Blank,
        [Description("Write", "WRITe")]
        Write,
        [Description("Max Hold", "MAXHold")]
        MaxHold,
        [Description("Min Hold", "MINHold")]
        MinHold,
        [Description("Average", "AVERage")]
        Average,
        [Description("View", "VIEW")]
        View
    }//Trace type list
    #region File formats
    //Допустимые расширения файлов для сохранения/чтения шаблонов, спектра и др.
    //ВАЖНО!Если этот параметр изменен, необходимо внести изменения в Filter (GUImain.cs)
    //ВАЖНО!порядок должен быть таким же, как и в Filter (GUImain.cs)
    public enum UIFileFilter
    {
        /// <summary>
        /// Numbers must match the order of the filter list; value 1 is unused, so xml is 2 and
        /// images is 3, and all is -1 because it sits outside that list.
        /// </summary>
        all = -1,
        csv = 0,
        xml = 2,
        images = 3,
        // The names ArkGUIManager uses.
        ALL = all, CSV = csv, XML = xml, WP = images
    }
    #endregion
}
