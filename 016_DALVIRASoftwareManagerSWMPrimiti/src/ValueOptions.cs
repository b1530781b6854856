using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    /// A settable options object carrying one flag, IsResetDefault, for value setters.
    /// </summary>
    public class ValueOptions : IValueOptions
    {
        public bool IsResetDefault { get; set; }
    }
}
