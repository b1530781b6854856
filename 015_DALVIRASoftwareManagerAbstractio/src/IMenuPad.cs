/*
 * A pad holding a collection of tab pads, activated as a whole.
 */
using System.Collections.Generic;

namespace DALVIRA.SoftwareManager.Abstractions
{
    public interface IMenuPad : IPad
    {
        ICollection<IPad> Tabs { get; }
        void Activate();
    }
}
