namespace DALVIRA.SoftwareManager.Abstractions
{
    /// <summary>
    /// Single measurement Unit. Each unit contain it's dimensions and dimensions limitation
    /// </summary>
    public interface IUnit
    {
        //C# RuntimeHelper.GetHascode should not be used - it unsafe ) 
        uint ID { get; }
        //Unit dimension
        IDimension[] Dimensions { get; }
        /// <summary>
        /// Compare units with this rather than by reference or ID, because the ID is not derived
        /// from a runtime hash.
        /// </summary>
        bool AreEquals(IUnit value);
    }
}
