using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    ///     Аргументы события изменения значения физической величины
    /// </summary>
    public class VirtualValueEventArgs : EventArgs
    {
        /// <summary>
        ///     Value is changed
        /// </summary>
        public bool IsValueChanged { get; set; }
    }

    /// <summary>
    ///     Аргументы события изменения значения физической величины
    /// </summary>
    public class PhysicalValueEventArgs : VirtualValueEventArgs
    {
        /// <summary>
        ///     Dimension is changed
        /// </summary>
        public bool IsDimensionChanged { get; set; }

        /// <summary>
        ///     Физические параметры
        /// </summary>
        public IValueOptions PhysicalValueOptions { get; set; }
    }
}
