/*
 * Event arguments that carry one ServerPack and an IsAsync flag, both settable after construction.
 */
using System;

namespace DALVIRA.SWManagers.IPCManager {
    public class PackEventArgs : EventArgs {
        public bool IsAsync { get; set; }
        public ServerPack Pack { get; set; }

        public PackEventArgs() {
        }
    }
}
