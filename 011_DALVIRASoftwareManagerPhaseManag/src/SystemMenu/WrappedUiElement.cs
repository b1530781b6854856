/*
 * Adapts a UIElementItem to IUIProperty by copying its identifier, caption, type, hot key and
 * style into read-only properties and pairing it with a hardware property.
 */
using DALVIRA.SoftwareManager.Abstractions;
using System;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu
{
    public class WrappedUiElement : IUIProperty
    {
        public WrappedUiElement(UIElementItem item, IHardwareProperty hwProperty)
        {
            uiElementItem = item;
            ID = (uint)item.Identificator;
            Pad = null;

            Caption = "";
            // Caption comes from the first string property named "Caption"; if there is none, it
            // stays an empty string.
            foreach (var prop in item.Properties)
            {
                if (prop is UIElementProperty<string> && (prop as UIElementProperty<string>).Name == "Caption")
                {
                    Caption = (prop as UIElementProperty<string>).Value;
                    break;
                }
                    
            }

            HWProperty = hwProperty;
            // The type goes through its string form into Enum.Parse, which throws if that string
            // is neither a UITypeEnum name nor a number.
            UIType = Enum.Parse<UITypeEnum>(item.Type.ToString());
            HotKey = item.HotKey;
            Style = item.Style;
        }

        public UIElementItem uiElementItem { get; }
        public uint ID { get; }
        public IPad Pad { get; }
        public string Caption { get; }
        public IHardwareProperty HWProperty { get; }
        public UITypeEnum UIType { get; }
        public uint HotKey { get; }
        public ushort Style { get; }
    }
}
