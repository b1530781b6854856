/*
 * A uniquely identified cell holding text strings read back by index.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IAdditionalCell : IUnique
    {
        string GetContent(int strNum);
        void AddContent(string value);
        int StringsCount { get; }
    }
}
