using System;

namespace DALVIRA.SoftwareManager.Abstractions

{
    /// <summary>
    /// Dimsion base type. 
    /// Dimension is a mesures unit set. These set related by
    /// neutralization and finalization methods. Action of 
    /// neutralization-finalization cycle  should not cause to losses.
    /// </summary>
    public interface IDimension
    {
        string Name { get; }
        /// <summary>
        /// ToNeutral followed by FromNeutral must give back the input, e.g. converting 2 MHz to 2e6
        /// Hz and back yields 2 MHz.
        /// </summary>
        Func<double, double> ToNeutral { get; }
        Func<double, double> FromNeutral { get; }
    }
}
