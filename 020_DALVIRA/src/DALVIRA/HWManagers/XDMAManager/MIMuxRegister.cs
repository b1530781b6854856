/*
 * Lays out a 128-byte mux register block with a control word at 0x00 and sixteen mux entries from
 * 0x40.
 */
using System;
using System.Runtime.InteropServices;

namespace DALVIRA.HWManagers.XDMAManager
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Serializable]
    public unsafe struct MIMuxRegister
    {
        //Регистры mimux
        public UInt32 dwControl;
        /// <summary>
        /// Fifteen padding words keep MIMux at offset 0x40.
        /// </summary>
        public fixed uint Reserved[15];
        public fixed uint MIMux[16];
    }
}
