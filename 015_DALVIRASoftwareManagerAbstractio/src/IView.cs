/*
 * Declares a positioned view with top and bottom tables, a draw-complete event, and the gesture
 * kinds it can receive.
 */
namespace DALVIRA.SoftwareManager.Abstractions
{
    public enum GraphicUserInputType
    {
        HorisontalShift,
        VerticalShift,
        HorisontalScaleUp,
        HorisontalScaleDown,
        VerticalScaleUp,
        VerticalScaleDown
    }

    public interface IView : IUnique
    {
        ViewPosition Position { get; }

        event System.EventHandler OnDrawComplete;

        bool IsVisible { get; }

        ITableView TopODD { get; }

        ITableView BottomODD { get; }

        ushort Style { get; }

        /// <summary>
        /// StartRender, StopRender and HandleGesture have empty default bodies, so implementers
        /// need not override them, and calls through the interface do nothing unless they do.
        /// </summary>
        public void StartRender() { }
        public void StopRender() { }
        public void HandleGesture(GraphicUserInputType type, double start, double stop) { }
    }
}
