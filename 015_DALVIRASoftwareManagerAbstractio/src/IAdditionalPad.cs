/*
 * A uniquely identified pad grouping additional cells, with an HTML form and hotkeys keyed by
 * number.
 */
using System.Collections.Generic;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IAdditionalPad : IUnique
    {
        ICollection<IAdditionalCell> Pads { get; }
        string HTML { get; }
        IDictionary<uint, QTEnums.QtKey> contentHotkeys { get; }
    }
}
