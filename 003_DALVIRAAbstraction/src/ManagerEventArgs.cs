using System;

namespace DALVIRA.Abstraction
{
    /// <summary>
    /// Carries the state a manager has moved into when it raises its state-changed event.
    /// </summary>
    public class ManagerEventArgs : EventArgs
    {
        /// <summary>
        /// The new manager state
        /// </summary>
        public ManagerState State { get; set; }
    }
}
