using System;
using System.Collections.Generic;

namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// Axis abstraction.
    /// </summary>
    public interface IAxis : IEquatable<IAxis>
    {
        #region Common properties
        /// <summary>
        /// Axis minimum value.
        /// </summary>
        double Minimum { get; }
        /// <summary>
        /// Axis maximum value.
        /// </summary>
        double Maximum { get; }
        /// <summary>
        /// Axis name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Axis measurement unit. Unit is a string representation for IUnit
        /// <see cref="IUnit" />.
        /// </summary>
        string Unit { get; }
        /// <summary>
        /// Limits and presents Axis. It is impossible to determine that Axis supports measurement units. 
        /// </summary>
        bool IsUnitsVisible { get; }
        /// <summary>
        /// Determines that ticks should be calculated uniform.
        /// </summary>
        bool IsLogarithmic { get; }

        /// <summary>
        /// Determines that graph should be calculated uniform.
        /// </summary>
        bool IsLogarithmicTicks { get; }

        /// <summary>
        /// Precision for field labels.
        /// </summary>
        int Precision { get; }
        /// <summary>
        /// Recommended ticks amount.
        /// </summary>
        int TicksAmount { get; }
        /// <summary>
        /// Determines that axis should be displayer with posted customisator.
        /// </summary>
        bool IsCustom { get; }
        /// <summary>
        /// Displayed value = customisator.Invoke(Value).
        /// Example: Custom = Amp => mW = 10^(Amp/10)
        /// </summary>
        Func<double, double> Customisator { get; }
        /// <summary>
        /// Predetermined displayed values.
        /// </summary>
        ICollection<string> CustomDisplayTicks { get; }
        /// <summary>
        /// To recognize Axis in UI system.
        /// </summary>
        int Hash { get; }
        /// <summary>
        /// Axis auto ticks.
        /// </summary>
        ICollection<double> AxisTicks { get; }
        #endregion
    }
    /// <summary>
    /// The class provides Axis List.
    /// </summary>
    public interface IAxisSource
    {
        /// <summary>
        /// Pairs of name and axis; names are not forced to be unique.
        /// </summary>
        ICollection<KeyValuePair<string, IAxis>> Axis { get; }
    }
}
