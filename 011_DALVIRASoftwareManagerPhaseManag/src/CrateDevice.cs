/*
 * Builds the PhaseManager's device with two configurations, Swept Span and Zero Span. Each is a
 * measurement screen holding a menu pad with Frequency and BW tabs, selector controls over
 * double-valued properties, a header naming the configuration, and a footer with a FULL cell and a
 * message cell. Every ID comes from the shared unique source, so SetUniqueSpource must precede
 * Init. Each property's update action stores an incoming neutral value, converted to the
 * property's display dimension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using DALVIRA.SoftwareManager.SWMPrimitives;
using NLog;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// The device the PhaseManager shows: one configuration per span mode (Swept Span, Zero Span).
    /// No instrument is attached, so each setting the user makes is accepted as given and
    /// confirmed back to its property.
    /// </summary>
    public class CrateDevice : ICrateDevice
    {
        /// <summary>
        /// Handed to each configuration in Init; if it is still null there, the configuration
        /// constructor throws.
        /// </summary>
        private IUniqueSource uniqueSource;

        public event ManagerRequestEvent OnAsyncArtifactRequired;
        public event HardwarePropertyRequestEvent OnHardwarePropertyRequest;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        public ICollection<IDataSource> DataSources { get; } = new List<IDataSource>();
        public ICollection<ICrateConfiguration> AvailableConfigurations { get; } = new List<ICrateConfiguration>();
        public ICrateConfiguration CurrentConfiguration { get; set; }

        public void SetUniqueSpource(IUniqueSource uniqueSource) => this.uniqueSource = uniqueSource;

        public void Init()
        {
            // Each call to Init adds two more configurations.
            foreach (var mode in new[] { SpanModeEnum.SweptSpan, SpanModeEnum.ZeroSpan })
                AvailableConfigurations.Add(new CrateConfiguration(mode, uniqueSource));
            // The first one added, Swept Span, becomes current.
            CurrentConfiguration = AvailableConfigurations.First();
        }
    }

    /// <summary>
    /// One span mode: a menu pad with the frequency and bandwidth settings, a header and a footer.
    /// </summary>
    public class CrateConfiguration : ICrateConfiguration
    {
        /// <summary>
        /// Shared by all properties: each dimension converts to and from the neutral value in
        /// hertz, for example 1 GHz to 1e9 and 100 kHz to 1e5.
        /// </summary>
        static readonly Unit FrequencyUnit = new Unit(1, new IDimension[]
        {
            new Dimension("GHz", v => v * 1e9, v => v / 1e9),
            new Dimension("MHz", v => v * 1e6, v => v / 1e6),
            new Dimension("kHz", v => v * 1e3, v => v / 1e3),
            new Dimension("Hz", v => v, v => v),
        });

        private Logger Log { get; } = LogManager.GetCurrentClassLogger();

        public CrateConfiguration(SpanModeEnum mode, IUniqueSource uniqueSource)
        {
            // The mode's description serves as the configuration ID, the property-name prefix and
            // the header text.
            ID = mode.GetDescription();
            var ui = new UIMeasurement(uniqueSource.UniqueID);
            var pad = new MenuPad(uniqueSource.UniqueID, ID);
            var frequency = new Pad(uniqueSource.UniqueID, "Frequency");
            var bandwidth = new Pad(uniqueSource.UniqueID, "BW");
            pad.Tabs.Add(frequency);
            pad.Tabs.Add(bandwidth);
            ui.Pads.Add(pad);

            // Each row holds the tab, caption, property name, display dimension and default value
            // in that dimension.
            var settings = new List<(Pad, string, string, string, double)>
            {
                (frequency, "Center Frequency", HWPropNames.CF_Name, "GHz", 1),
                (frequency, "Span", HWPropNames.SPAN_Name, "MHz", 100),
                (bandwidth, "RBW", HWPropNames.RBW_Name, "kHz", 100),
                (bandwidth, "VBW", HWPropNames.VBW_Name, "kHz", 100),
            };
            // Zero span has no span to set.
            if (mode == SpanModeEnum.ZeroSpan)
                settings.RemoveAt(1);
            foreach (var (tab, caption, name, dimension, value) in settings)
            {
                // The name drops the spaces of the ID, so Swept Span's center frequency is named
                // SweptSpan followed by CF_Name, which keeps the two configurations' names
                // distinct.
                var property = new WrappedProperty<double>(new NeutralizablePhysicalValue(FrequencyUnit, dimension, value), ID.Replace(" ", "") + name);
                // The update takes a neutral value and stores it in the property's own dimension:
                // 2e9 arriving for Center Frequency, kept in GHz, is stored as 2.
                property.UpdateAction = neutral => property.Value.Value = property.Value.Dimension.FromNeutral(neutral);
                // Every control draws a fresh unique ID.
                ui.UIs.Add(new UIProperty(uniqueSource.UniqueID, tab, caption, property));
            }

            // The header shows the configuration's ID.
            ui.Header = new AdditionalPad(uniqueSource.UniqueID, "header.html", new AdditionalCell(uniqueSource.UniqueID, ID));
            // The footer pairs a FULL cell with the message cell, which starts empty.
            ui.Footer = new AdditionalPad(uniqueSource.UniqueID, "footer.html", new AdditionalCell(uniqueSource.UniqueID, "FULL"), new MessageCell(uniqueSource.UniqueID));
            UI = ui;
        }

        public string Type => "configuration";
        public string ID { get; }
        public string Parameter => "";
        public event EventHandler OnArtifactEvent;
        public event HardwarePropertyRequestEvent OnHardwarePropertyRequest;
        public event ManagerRequestEvent OnAsyncArtifactRequired;

        public ICollection<(string, string)> InternalParams { get; } = new List<(string, string)>();
        public IUIMeasurement UI { get; }

        /// <summary>
        /// Activation and deactivation only log.
        /// </summary>
        public void Activate() => Log.Info("Конфигурация {0} активирована", ID);
        public void Deactivate() => Log.Info("Конфигурация {0} деактивирована", ID);
    }

    /// <summary>
    /// The measurement screen: a single-view layout with its controls, menu pads, header and
    /// footer; its ID is fixed at creation.
    /// </summary>
    public class UIMeasurement : IUIMeasurement
    {
        public UIMeasurement(uint id) => ID = id;
        public uint ID { get; }
        public ViewConfiguration ViewConfig => ViewConfiguration.Solo;
        public ICollection<IView> Views { get; } = new List<IView>();
        public ICollection<IUIProperty> UIs { get; } = new List<IUIProperty>();
        public ICollection<IMenuPad> Pads { get; } = new List<IMenuPad>();
        public IAdditionalPad Header { get; set; }
        public IAdditionalPad Footer { get; set; }
    }

    /// <summary>
    /// A tab of a menu pad.
    /// </summary>
    public class Pad : IPad
    {
        public Pad(uint id, string caption)
        {
            ID = id;
            Caption = caption;
        }
        public uint ID { get; }
        /// <summary>
        /// No hotkey; ActualID is always 0, and Activate does nothing.
        /// </summary>
        public uint Hotkey => (uint)QTEnums.QtKey.NoKey;
        public string Caption { get; }
        public uint ActualID => 0;
        public void Activate() { }
    }

    public class MenuPad : Pad, IMenuPad
    {
        public MenuPad(uint id, string caption) : base(id, caption) { }
        public ICollection<IPad> Tabs { get; } = new List<IPad>();
    }

    /// <summary>
    /// A control of the side menu, over one hardware property.
    /// </summary>
    public class UIProperty : IUIProperty
    {
        public UIProperty(uint id, IPad pad, string caption, IHardwareProperty property)
        {
            ID = id;
            Pad = pad;
            Caption = caption;
            HWProperty = property;
        }
        public uint ID { get; }
        public IPad Pad { get; }
        public string Caption { get; }
        public IHardwareProperty HWProperty { get; }
        /// <summary>
        /// Every control is a selector, with the selector's style and no hotkey.
        /// </summary>
        public UITypeEnum UIType => UITypeEnum.Selector;
        public uint HotKey => (uint)QTEnums.QtKey.NoKey;
        public ushort Style => UIStyleAttribute.GetStyle(UITypeEnum.Selector);
    }

    /// <summary>
    /// An information strip (header or footer) of cells.
    /// </summary>
    public class AdditionalPad : IAdditionalPad
    {
        public AdditionalPad(uint id, string html, params IAdditionalCell[] cells)
        {
            ID = id;
            HTML = html;
            // The cells are copied into a new list, so later additions don't touch the caller's
            // array.
            Pads = cells.ToList();
        }
        public uint ID { get; }
        public ICollection<IAdditionalCell> Pads { get; }
        public string HTML { get; }
        public IDictionary<uint, QTEnums.QtKey> contentHotkeys { get; } = new Dictionary<uint, QTEnums.QtKey>();
    }

    /// <summary>
    /// A cell holding lines of text, the newest last.
    /// </summary>
    public class AdditionalCell : IAdditionalCell
    {
        private readonly List<string> strings = new List<string>();
        public AdditionalCell(uint id, params string[] content)
        {
            ID = id;
            strings.AddRange(content);
        }
        public uint ID { get; }
        /// <summary>
        /// strNum counts from 0 in insertion order; an index outside 0 to StringsCount-1 throws.
        /// </summary>
        public string GetContent(int strNum) => strings[strNum];
        public void AddContent(string value) => strings.Add(value);
        public int StringsCount => strings.Count;
    }

    /// <summary>
    /// The footer cell that keeps the operator messages.
    /// </summary>
    public class MessageCell : AdditionalCell
    {
        /// <summary>
        /// Starts with no lines, unlike the header and FULL cells, which start with one.
        /// </summary>
        public MessageCell(uint id) : base(id) { }
    }
}
