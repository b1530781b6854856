using System.Collections.Generic;
using DALVIRA.SoftwareManager.Abstractions;
using DALVIRA.SoftwareManager.PhaseManager.SystemMenu.Volume;
using DALVIRA.SoftwareManager.SWMPrimitives;
using Newtonsoft.Json;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu
{
    /// <summary>
    /// The system menu page: its title and the sound switch, whose property drives the volume.
    /// IDs are taken once, so every build of the page keeps them.
    /// </summary>
    public class SystemMenu
    {
        private readonly SystemMenuBuilder builder;
        private readonly long rootId, titleId, soundBoxId, soundSwitchId;
        private readonly WrappedProperty<OnOff> sound;
        private readonly VolumeController volume = new VolumeController();

        public uint SystemPageId { get; }
        public string Json { get; private set; }
        public List<WrappedUiElement> Widgets { get; } = new List<WrappedUiElement>();

        public SystemMenu(PhaseManager manager, SystemMenuBuilder builder, IUniqueSource uniqueSource)
        {
            this.builder = builder;
            SystemPageId = uniqueSource.UniqueID;
            rootId = uniqueSource.UniqueID;
            titleId = uniqueSource.UniqueID;
            soundBoxId = uniqueSource.UniqueID;
            soundSwitchId = uniqueSource.UniqueID;
            sound = new WrappedProperty<OnOff>(new ListValue<OnOff>(OnOff.On), "system.Sound");
            sound.UpdateAction = value =>
            {
                volume.SetValue(value == OnOff.On ? 100 : 0);
                Rebuild();
            };
        }

        /// <summary>
        /// Builds the page from the current values into Json and Widgets.
        /// </summary>
        public void Build()
        {
            var windows = new WindowsList();
            var window = new Window(SystemPageId, Tr.labelSystemMenu);
            windows.Windows.Add(window);
            var root = new UIElementItem(rootId, "SystemMenuLayout", (int)UITypeEnum.VerticalAlignments, 0);
            WidgetWrapper.AddLabel(window, root, titleId, Tr.labelSystemMenu);
            var soundBox = WidgetWrapper.AddGroupBox(window, root, soundBoxId, Tr.boxSound, true);
            var soundSwitch = WidgetWrapper.AddContentSwitch(window, soundBox, soundSwitchId, Tr.controlSound, sound.Value.Value == OnOff.On, new[] { "Off", "On" });
            window.Elements.Add(root);

            Widgets.Clear();
            Widgets.Add(new WrappedUiElement(soundSwitch, sound));
            Json = JsonConvert.SerializeObject(windows, Formatting.Indented);
        }

        /// <summary>
        /// Builds the page again and sends it, so the GUI shows the current values.
        /// </summary>
        public void Rebuild()
        {
            Build();
            builder.OutputToGUIForm(8, Json, (ushort)SystemPageId);
        }
    }
}
