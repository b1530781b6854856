using System;

namespace BelnoLin.SystemState
{
    /// <summary>
    /// Names the data-source parameter a state field is synced from: SyncStates(object) takes the
    /// data source's IHardwareProperty whose ID ends with Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataSourceParameterName : Attribute
    {
        public string Name { get; }
        public DataSourceParameterName(string name) { Name = name; }
    }

    /// <summary>
    /// Settings preprocessing stage; SystemState only holds a reference to it (none is set).
    /// </summary>
    public class SettingsPreprocessor { }
}
