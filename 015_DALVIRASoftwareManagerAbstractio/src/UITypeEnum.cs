/*
 * Gives each widget kind a numeric code and, through a UIStyle attribute, a style from
 * UIStyleEnum. The first block defines the distinct codes. The trailing block adds more names that
 * reuse those codes. An alias has the same number as its target, so a style read by member name
 * comes from that alias's own attribute. A style looked up from a bare number cannot tell which of
 * the names sharing it was meant.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum UITypeEnum
    {
        /// <summary>
        /// Declared first but valued 0x0008; the order of members here carries no meaning, only
        /// their numbers do.
        /// </summary>
        [UIStyle(UIStyleEnum.Tab)]
        LayoutTabWidget = 0x0008,
        [UIStyle(UIStyleEnum.VBox)]
        VBoxWidget = 0x0000,
        [UIStyle(UIStyleEnum.VBox)]
        HBoxWidget = 0x0001,

        [UIStyle(UIStyleEnum.Label)]
        ContentLabel = 0x8000,
        [UIStyle(UIStyleEnum.ReadOnly)]
        ContentButton = 0x8100,
        [UIStyle(UIStyleEnum.Hide)]
        ContentCheckBox = 0x8101,
        [UIStyle(UIStyleEnum.Hide)]
        ContentRadioButton = 0x8102,
        [UIStyle(UIStyleEnum.Bool)]
        ContentSwitch = 0x8103,

        [UIStyle(UIStyleEnum.Versus)]
        ContentXYGraph = 0x8200,

        [UIStyle(UIStyleEnum.Hide)]
        ContentLineEdit = 0x8300,
        [UIStyle(UIStyleEnum.Hide)]
        ContentTextEdit = 0x8301,
        [UIStyle(UIStyleEnum.ComboBox)]
        ContentComboBox = 0x8302,
        [UIStyle(UIStyleEnum.Hide)]
        ContentListBox = 0x8303,
        [UIStyle(UIStyleEnum.Hide)]
        ContentSpinSlider = 0x8304,
        [UIStyle(UIStyleEnum.Hide)]
        ContentSpinBox = 0x8305,
        [UIStyle(UIStyleEnum.Hide)]
        ContentSlider = 0x8306,
        [UIStyle(UIStyleEnum.EditComboBox)]
        ContentEditComboBox = 0x8307,
        [UIStyle(UIStyleEnum.Zebra)]
        ContentRadioButtonGroup = 0x8309,
        
        [UIStyle(UIStyleEnum.Table)]
        ContentTableWidget = 0x8400,
        [UIStyle(UIStyleEnum.Hide)]
        ContentHTMLWidget = 0x8500,

        [UIStyle(UIStyleEnum.Hide)]
        ContentSystemButton = 0x830B,

        /// <summary>
        /// GridWidget (0x0011) falls between VSplitWidget (0x0010) and VGroupBox (0x0012), so
        /// sorting by value mixes these layout kinds together.
        /// </summary>
        [UIStyle(UIStyleEnum.Grid)]
        GridWidget = 0x0011,

        [UIStyle(UIStyleEnum.ScrollArea)]
        ScrollArea = 0x9012,

        [UIStyle(UIStyleEnum.Split)]
        VSplitWidget = 0x0010,
        [UIStyle(UIStyleEnum.Split)]
        HSplitWidget = 0x0020,
        [UIStyle(UIStyleEnum.StackedComboBox)]
        LayoutComboStackedWidget = 0x000B,
        [UIStyle(UIStyleEnum.Hide)]
        StackedWidget = 0x9021,
        /// <summary>
        /// Slider (0x9015) is a separate code from ContentSlider (0x8306); the alias SliderLocal
        /// points at ContentSlider, not at this member.
        /// </summary>
        [UIStyle(UIStyleEnum.Hide)]
        Slider = 0x9015,
        
        [UIStyle(UIStyleEnum.GroupBox)]
        VGroupBox = 0x0012,
        [UIStyle(UIStyleEnum.GroupBox)]
        HGroupBox = 0x0013,
        [UIStyle(UIStyleEnum.ButtonGroup)]
        VButtonGroup = 0x0014,
        [UIStyle(UIStyleEnum.ButtonGroup)]
        HButtonGroup = 0x0015,
        [UIStyle(UIStyleEnum.ButtonGroupSys)]
        ButtonGroupSys = 0x0016,

        // The names PhaseManager uses; each carries its member's style, since GetStyle may meet either name.
        [UIStyle(UIStyleEnum.VBox)] VerticalWidgetContainer = VBoxWidget,
        [UIStyle(UIStyleEnum.VBox)] VerticalAlignments = VBoxWidget,
        [UIStyle(UIStyleEnum.VBox)] VertBoxMenu = VBoxWidget,
        /// <summary>
        /// The horizontal aliases carry the VBox style to match HBoxWidget's own VBox attribute, so
        /// each alias and its target resolve to the same style.
        /// </summary>
        [UIStyle(UIStyleEnum.VBox)] HorizontalWidgetContainer = HBoxWidget,
        [UIStyle(UIStyleEnum.VBox)] HorizontalAlignments = HBoxWidget,
        [UIStyle(UIStyleEnum.Label)] CaptionLabel = ContentLabel,
        [UIStyle(UIStyleEnum.Label)] UintDisplay = ContentLabel,
        /// <summary>
        /// Button, PushButton and ContentButton all hold 0x8100, so ToString on that value may
        /// return any of the three names; .NET does not specify which.
        /// </summary>
        [UIStyle(UIStyleEnum.ReadOnly)] Button = ContentButton,
        [UIStyle(UIStyleEnum.ReadOnly)] PushButton = ContentButton,
        [UIStyle(UIStyleEnum.Hide)] Checkbox = ContentCheckBox,
        [UIStyle(UIStyleEnum.Bool)] Switch = ContentSwitch,
        [UIStyle(UIStyleEnum.Bool)] ToggleButton = ContentSwitch,
        [UIStyle(UIStyleEnum.Versus)] XYGraph = ContentXYGraph,
        [UIStyle(UIStyleEnum.Hide)] DoubleMeasureDisplay = ContentLineEdit,
        [UIStyle(UIStyleEnum.ComboBox)] ComboBox = ContentComboBox,
        [UIStyle(UIStyleEnum.ComboBox)] Input = ContentComboBox,
        [UIStyle(UIStyleEnum.EditComboBox)] Selector = ContentEditComboBox,
        [UIStyle(UIStyleEnum.EditComboBox)] LineComboBoxCaption = ContentEditComboBox,
        [UIStyle(UIStyleEnum.Hide)] SliderLocal = ContentSlider,
        [UIStyle(UIStyleEnum.Zebra)] RadioButtonGroup = ContentRadioButtonGroup,
        [UIStyle(UIStyleEnum.Table)] TableView = ContentTableWidget,
        [UIStyle(UIStyleEnum.Table)] DataGridView = ContentTableWidget,
        [UIStyle(UIStyleEnum.Hide)] HTMLView = ContentHTMLWidget,
        [UIStyle(UIStyleEnum.Tab)] TabWidget = LayoutTabWidget,
        /// <summary>
        /// Only the vertical split has an alias here; HSplitWidget (0x0020) is reached by its own
        /// name alone.
        /// </summary>
        [UIStyle(UIStyleEnum.Split)] vSplitter = VSplitWidget,
        [UIStyle(UIStyleEnum.StackedComboBox)] CSidebarWidget = LayoutComboStackedWidget,
        [UIStyle(UIStyleEnum.Hide)] CStackedWidget = StackedWidget,
        [UIStyle(UIStyleEnum.Hide)] StackedView = StackedWidget,
        [UIStyle(UIStyleEnum.GroupBox)] VerticalGroupbox = VGroupBox,
        [UIStyle(UIStyleEnum.GroupBox)] HorizontalGroupbox = HGroupBox,
    }
}
