using DALVIRA.Abstraction;
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    #region IHardwarePropery<----
    /// <summary>
    /// Handlers build or return the property described by the args; the result may be null.
    /// </summary>
    public delegate IHardwareProperty HardwarePropertyRequestEvent(object sender, HWPropArgs args);
    /// <summary>
    /// Hardware property = Virtual Value + Support methods. 
    /// For complex value copound hardware property contains set of all values
    /// which allow to parametrized same hardware
    /// </summary>
    public interface IHardwareProperty : IArtifact
    {
        //валуиду всегда вызывает UI, это возможно только в том случае если хотячто-то меняет
        event System.EventHandler OnHardwarePropetyUpdate;

        /// <summary>
        /// Raised after requestRounding so the value can be snapped to an allowed step.
        /// </summary>
        event System.EventHandler RoundingRequested;
        //признак того, что свойство заблокировано для записи
        bool IsLocked { get; }
        //массив виртуальных значенийресурса. Естественно может поддерживать индексацию по номеру канал
        //Не подразумевает что данные получены
        IVirtualValue Value { get; }
        void requestRounding();
        /// <summary>
        /// False means the string was rejected and the value is unchanged.
        /// </summary>
        bool SetValue(object sender, string value);
        bool SetValue(object sender, string value, IValueOptions valueOptions);
        /// <summary>
        /// Writes the current value back to the hardware without an outside sender.
        /// </summary>
        void SelfSetValue();
        bool IsAvailable { get; set; }
        bool IsEnabled { get; set; }
        bool IsFocused { get; set; }
        bool IsFocusChanged { get; set; }
    }
    public interface IHardwareProperty<VType>: IHardwareProperty, IArtifact
    {
        // Value
        IVirtualValue<VType> Value { get; }

        // Property proxies hardware's value
        Action<VType> UpdateAction { get; set; }
        /// <summary>
        /// Gets the new value and event args when the hardware value changes.
        /// </summary>
        Action<VType, EventArgs> UpdateValueHandler { get; set; }
    }
    #endregion>------
}
