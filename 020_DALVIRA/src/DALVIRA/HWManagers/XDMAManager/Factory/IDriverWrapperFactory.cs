/*
 * Declares how callers obtain the IDriverWrapper that IP core classes use.
 */
using DALVIRA.HWManagers.XDMAManager.Wrapper;

namespace DALVIRA.HWManagers.XDMAManager.Factory
{
    public interface IDriverWrapperFactory
    {
        public IDriverWrapper GetWrapperInstance();
    }
}
