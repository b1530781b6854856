using System;
using System.IO.Ports;
using DALVIRA.HWManagers.Common;
using DALVIRA.Abstraction;

namespace VelleVo.FPGADevice.SharedModules.Hardware
{
    /// <summary>
    /// Аргумент события об изменении переключателей "Согласование - Ручное"
    /// </summary>
    public class APCUEventArgs : EventArgs
    {
        /// <summary>
        /// Если true - согласование
        /// </summary>
        public Boolean IFState { get; set; }
    }
}
