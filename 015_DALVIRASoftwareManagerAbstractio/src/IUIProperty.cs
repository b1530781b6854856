/*
 * Binds a hardware property to a screen control, with its pad, caption, control type, hotkey and
 * style.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IUIProperty: IUnique
    {
        IPad Pad { get; }
        string Caption { get; }
        IHardwareProperty HWProperty { get; }
        UITypeEnum UIType { get; }
        uint HotKey { get; }
        ushort Style { get; }
    }
}
