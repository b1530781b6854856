/*
 * A comparable virtual value that also exposes its index within a list.
 */
using System;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IListValue : IVirtualValue, IComparable
    {
        int Index { get; }
    }
}
