namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// The style codes the GUI draws a UI type with; constants, since UIStyleAttribute takes a ushort.
    /// </summary>
    public static class UIStyleEnum
    {
        public const ushort Tab = 0;
        public const ushort VBox = 1;
        public const ushort Label = 2;
        public const ushort ReadOnly = 3;
        public const ushort Hide = 4;
        public const ushort Bool = 5;
        public const ushort Versus = 6;
        public const ushort ComboBox = 7;
        public const ushort EditComboBox = 8;
        public const ushort Zebra = 9;
        public const ushort Table = 10;
        public const ushort Grid = 11;
        public const ushort ScrollArea = 12;
        public const ushort Split = 13;
        public const ushort StackedComboBox = 14;
        public const ushort GroupBox = 15;
        public const ushort ButtonGroup = 16;
        public const ushort ButtonGroupSys = 17;
    }
}
