/*
 * Gathers what a measurement shows on screen: view configuration, views, property controls, menu
 * pads, and header and footer pads.
 */
using System.Collections.Generic;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IUIMeasurement : IUnique
    {
        ViewConfiguration ViewConfig { get; }
        ICollection<IView> Views { get; }
        ICollection<IUIProperty> UIs { get; }
        ICollection<IMenuPad> Pads { get; }
        IAdditionalPad Header { get; }
        IAdditionalPad Footer { get; }
    }
}
