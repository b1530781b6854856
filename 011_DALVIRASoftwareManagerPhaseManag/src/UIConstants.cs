using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// Marks the properties a UIElementItem carries, whatever their value type.
    /// </summary>
    public interface IUIElementProperty { }

    /// <summary>
    /// Property codes of the GUI controls, as longs for the UIElementProperty constructor. Each is
    /// the 015 PropertyId of the same meaning; the last six have no PropertyId and take free codes.
    /// </summary>
    public static class PropertyTypesEnum
    {
        public const long Caption = (long)PropertyId.Caption;
        public const long Text = (long)PropertyId.Text;
        public const long ToolTip = (long)PropertyId.ToolTip;
        public const long Enabled = (long)PropertyId.Enable;
        public const long Visible = (long)PropertyId.Visible;
        public const long FullScreen = (long)PropertyId.FullScreen;
        public const long BottomSpacer = (long)PropertyId.BottomSpacer;
        public const long PressedCheckedSelected = (long)PropertyId.Checked;
        public const long ListCaptions = (long)PropertyId.Captions;
        public const long ListValues = (long)PropertyId.DataValues;
        public const long BoxListLength = (long)PropertyId.BoxListLength;
        public const long BoxListSelectedIndex = (long)PropertyId.CurrentItem;
        public const long LineEditLength = (long)PropertyId.LineEditLength;
        public const long ColumnCount = (long)PropertyId.ColumnCount;
        public const long RowCount = (long)PropertyId.RowCount;
        public const long TableWidgetColumnCount = (long)PropertyId.ColumnCount;
        public const long TableWidgetColumnName = (long)PropertyId.Captions;
        public const long TableWidgetCellValues = (long)PropertyId.Values;
        public const long Width = (long)PropertyId.Width;
        public const long Height = (long)PropertyId.Height;
        public const long SizePolicy = (long)PropertyId.SizePolicy;
        public const long Orientation = (long)PropertyId.TabPosition;
        public const long XYGraphMinX = (long)PropertyId.MinX;
        public const long XYGraphMaxX = (long)PropertyId.MaxX;
        public const long isActual = (long)PropertyId.Actual;
        public const long HTMLSource = 132;
        public const long HTMLHeight = 133;
        public const long HotKeys = 134;
        public const long Stretch = 135;
        public const long ConfigMenuButton = 136;
        public const long SystemMenuButton = 137;
    }

    /// <summary>
    /// The same property codes under the names the system menu widgets use.
    /// </summary>
    public enum UIElementPropertyName
    {
        Caption = PropertyId.Caption,
        Tooltip = PropertyId.ToolTip,
        Enabled = PropertyId.Enable,
        Visible = PropertyId.Visible,
        Width = PropertyId.Width,
        Height = PropertyId.Height,
        Image = PropertyId.BtnImg,
        LabelImage = PropertyId.LabelImg,
        Actual = PropertyId.Actual,
        PressedCheckedSelected = PropertyId.Checked,
        BoxListCaptions = PropertyId.Captions,
        BoxListValues = PropertyId.DataValues,
        BoxListLength = PropertyId.BoxListLength,
        BoxListSelectedIndex = PropertyId.CurrentItem,
        LineEditLength = PropertyId.LineEditLength,
        LineEditText = PropertyId.Text,
        ColumnCount = PropertyId.ColumnCount,
        TableWidgetCellValues = PropertyId.Values,
        MinValue = PropertyId.MinX,
        MaxValue = PropertyId.MaxX,
    }

    /// <summary>
    /// Form events sent to the GUI: 2 shows a window from its JSON, 3 closes it.
    /// </summary>
    public enum UIOperation : byte
    {
        ShowForm = 2,
        CloseForm = 3
    }

    /// <summary>
    /// Window IDs of the forms (the configuration chooser is window 250).
    /// </summary>
    public enum UIAction : ushort
    {
        MessageBox = 251
    }

    /// <summary>
    /// Event 1 carries property values to the GUI's controls.
    /// </summary>
    public enum InfoType : byte
    {
        Request = 1
    }

    /// <summary>
    /// The footer text box is HTML; its text is set by running a script in it.
    /// </summary>
    public enum TextBoxEvents
    {
        EV_SetText = PropertyId.ExecuteJSFunction
    }

    /// <summary>
    /// UI type codes of the message window's elements.
    /// </summary>
    public enum UIElement
    {
        UI_InfoTextBox = UITypeEnum.ContentHTMLWidget,
        UI_ConfiguredLayout = UITypeEnum.ScrollArea,
        UI_PushButton = UITypeEnum.ContentButton
    }

    /// <summary>
    /// Side of a tab widget its tabs are drawn on.
    /// </summary>
    public enum TabWidgetSideEnum
    {
        top,
        bottom,
        left,
        right
    }
}
