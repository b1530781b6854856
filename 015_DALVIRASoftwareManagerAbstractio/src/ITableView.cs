/*
 * A uniquely identified view that reports its row and column counts.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface ITableView : IView, IUnique
    {
        int RowCount { get; }
        int ColumnCount { get; }
    }
}
