/*
 * Declares the shared contracts of the abstraction layer, with no logic of their own. These are
 * interfaces for panels, graph and table panels, hardware properties, SCPI value access, UI
 * properties and views, plus the delegates that give their events their signatures. Enums and
 * structs list panel positions, data kinds, axis scaling, measurement units, ranges and table
 * cells. Several interfaces redeclare a member of the interface they extend, so implementers must
 * provide both versions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace VelleVo.AbstractionLayer
{
    /// <summary>
    /// Event signature used by IHardwareProperty.OnHardwarePropetyUpdate.
    /// </summary>
    public delegate void HardwarePropertyUpdate(Object _Sender, HardwareEventArgs _Arguments);

    /// <summary>
    /// Data here hides IPanel.Data with a GraphPanelData array. Which one a caller gets therefore
    /// depends on the static type it uses, and an implementer must provide both.
    /// </summary>
    public interface IGraphPanel : IPanel
    {
        GraphPanelData[] Data { get; }
        GraphPanelStyle Style { get; }
        int Width { get; set; }
        
        /// <summary>
        /// Each limit carries its own Auto flag beside Begin and End.
        /// </summary>
        GraphPanelRange XLimits { get; set; }
        GraphPanelRange YLimits { get; set; }
        event Resize OnResize;
        event Restyle OnRestyle;

        AxisMeasurement Abscissa { get; }
        AxisMeasurement Ordinate { get; }
    }

    /// <summary>
    /// ID hides ISCPIProvider.ID. SetValue is overloaded: the HardwareValue form comes from here
    /// and the string form from ISCPIProvider.
    /// </summary>
    public interface IHardwareProperty : ISCPIProvider
    {
        string ID { get; }
        HardwareValue Value { get; }
        void SetValue(object _Sender, HardwareValue _Value);
        void SelfSetValue();
        /// <summary>
        /// The event name is spelled as it stands, so subscribers must use that exact spelling.
        /// </summary>
        public event HardwarePropertyUpdate OnHardwarePropetyUpdate;
    }

    public interface IPad
    {
        object Caption { get; }
        ConsoleKeyInfo? Hotkey { get; }
    }

    public interface IPanel
    {
        string Name { get; }
        PanelPosition Position { get; set; }
        IPanelData[] Data { get; }
    }

    public interface IPanelData
    {
        int Length { get; }
    }

    /// <summary>
    /// Values cross this interface as text: SetValue takes a string and GetValue takes a string
    /// argument and returns one.
    /// </summary>
    public interface ISCPIProvider
    {
        string ID { get; }
        bool isOverlappedSCPI { get; }
        void SetValue(Object _Sender, string strValue);
        string GetValue(string argument);
        event EventHandler OnCompleted;
    }

    /// <summary>
    /// Data again hides IPanel.Data, this time with a TablePanelData array.
    /// </summary>
    public interface ITablePanel : IPanel
    {
        Table[] Tables { get; }
        TablePanelData[] Data { get; }

    }

    /// <summary>
    /// IsFocused can only be set, never read back. WheelRotate takes a signed offset.
    /// </summary>
    public interface IUIProperty
    {
        UIType Type { get; }
        IHardwareProperty Hardware { get; }
        IPad Pad { get; }

        ConsoleKeyInfo? HotKey { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        bool IsFocused { set; }

        event UIPropertyChanged OnUIPropertyChanged;
        void WheelRotate(int _Offset);
    }

    /// <summary>
    /// Keeps its synchronization objects beside the Panels list. LockPanels is a Mutex, so it must
    /// be released by the thread that took it. NeedAction is an AutoResetEvent, which lets one
    /// waiting thread through for each Set.
    /// </summary>
    public interface IView
    {
        List<IPanel> Panels { get; }

        ViewConfiguration Configuration { get; }

        Action SchedullerAction { get; }
        System.Threading.AutoResetEvent NeedAction { get; }
        bool IsInitialized { get; } // потокобезопасность
        System.Threading.Mutex LockPanels { get; }

        event NewDataCollected OnNewDataCollected;
        event PanelsUpdated OnPanelUpdated;
    }

    public delegate void NewDataCollected(Object _Sender, ViewEventArgs _Args);

    public delegate void PanelsUpdated(Object _Sender, PanelEventArgs _Args);
    public delegate void QuickMeasUpdate(Object _Sender, EventArgs _Args);

    public delegate void Resize(IGraphPanel _Sender, ResizeEventArgs _Args);
    public delegate void Restyle(IGraphPanel _Sender, RestyleEventArgs _Args);

    public enum PanelPosition
    {
        Solo,
        Left,
        Right,
        Top,
        Bottom,
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom,
        Disabled
    }

    public enum DataType
    {
        Points,
        Lines,
        PolyLine,
        Marker,
        Carret,
        Disabled,
        VerticalLine,
        HorisontalLine,
        SpanPower
    }

    public struct GraphPanelStyle
    {
        public string XAxisName;
        public string YAxisName;
        public string XAxisUnit;
        public string YAxisUnit;
        public int XAxisDivisions;
        public int YAxisDivisions;
        public AxisStyle XScaling;
        public AxisStyle YScaling;
        public ColourStruct AxisColour;
    }

    public enum AxisStyle
    {
        [Description ("Linear")]
        Linear,
        [Description ("Log")]
        Log
    }

    /// <summary>
    /// YAmplitudeUnits is the subset without prefixed units, and the numbers differ between the two
    /// enums (V is 8 here and 4 there). Converting between them by name keeps the unit, whereas
    /// casting the number does not.
    /// </summary>
    public enum AmplitudeUnits
    {
        [Description("dBm")]
        dBm,
        [Description("dBµV")]
        dBµV,
        [Description("dBµW")]
        dBµW,
        [Description("W")]
        W,
        [Description("mW")]
        mW,
        [Description("µW")]
        µW,
        [Description("nW")]
        nW,
        [Description("pW")]
        pW,
        [Description("V")]
        V,
        [Description("mV")]
        mV,
        [Description("µV")]
        µV,
        [Description("A")]
        A,
        [Description("mA")]
        mA,
        [Description("µA")]
        µA
    }

    public enum YAmplitudeUnits
    {
        [Description("dBm")]
        dBm,
        [Description("dBµV")]
        dBµV,
        [Description("dBµW")]
        dBµW,
        [Description("W")]
        W,
        [Description("V")]
        V,
        [Description("A")]
        A
    }
    
    public enum PadType
    {
        Frequence,
        Level
    }

    public enum ScreenPadHPosition
    {
        Left,
        Middle,
        Right
    }
    
    public enum ScreenPadVPosition
    {
        Top,
        Bottom
    }
    /// <summary>
    /// These units use Display(Description = ...) rather than the Description attribute used above,
    /// so code that reads one attribute will not find the other.
    /// </summary>
    public enum TimeUnits
    {
        [Display(Description = "ns")]
        ns,
        [Display(Description = "µs")]
        µs,
        [Display(Description = "ms")]
        ms,
        [Display(Description = "s")]
        s,
        [Display(Description = "ks")]
        ks
    }

    public enum FrequencyUnits
    {
        [Display(Description = "Hz")]
        Hz,
        [Display(Description = "kHz")]
        kHz,
        [Display(Description = "MHz")]
        MHz,
        [Display(Description = "GHz")]
        GHz
    }

    public delegate void UIPropertyChanged(Object _Sender, UIEventArgs _Args);

    public enum UIType // тип UI-елемента
    {
        ComboBox,
        Separator,
        Button,
        List,
        EditBox,
        Switch,
        CheckBox,
        CheckList,
        ColourSelector
    }
    /// <summary>
    /// Inside this namespace the name ValueType resolves to this enum rather than to
    /// System.ValueType.
    /// </summary>
    public enum ValueType
    {
        Value,
        List,
        Event
    }

    public enum ViewConfiguration
    {
        Solo,
        DVertical,
        DHorizontal,
        TLeftVertical,
        TRightVertical,
        TTopHorizontal,
        TBottomHorizontal,
        Quadro
    }

    public enum AxisMeasurement
    {
        Frequency,
        Time,
        Amplitude
    }

    public enum StyleEventTypeEnum
    {
        AxisScaling,       // Лин/лог
        AxisUnit,          // Единица измерения
        AxisColor,         // Цвет осей
        FullReset,         // Обобщенная характеристика
        AxisDivisions      // Кол-во точек разметки
    }

    public enum EventTypeEnum
    {
        XRange,	    // По горизонтали (частота или котнинентальный)
        YRange,	    // По вертикали Амплитуда
        Width       // ширина панели (не обязательно WPF тоже можно)
    }
    /// <summary>
    /// The default value is Begin 0, End 0 with Auto false.
    /// </summary>
    public struct GraphPanelRange
    {
        public double Begin;
        public double End;
        public bool Auto;

    }
    /// <summary>
    /// When marshalled to native code, Value is passed as a pointer to a null-terminated UTF-16
    /// string.
    /// </summary>
    public struct TableValue
    {
        public int TableID;
        public int CellID;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string Value;
        public ColourStruct Background;
        public ColourStruct Foreground;
    }

    /// <summary>
    /// A default TableCell has RowSpan and ColumnSpan at 0.
    /// </summary>
    public struct TableCell
    {
        public int Row;
        public int Column;
        public int RowSpan;
        public int ColumnSpan;
        public TableValue Default;
    }
}
